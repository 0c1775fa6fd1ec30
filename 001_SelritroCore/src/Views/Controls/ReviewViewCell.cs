/*
 * Builds a list cell for an ExternalReview. It shows a header with the site name and a friendly
 * local date, the review title, a description of up to three lines, and a cover anchored to the
 * bottom-right corner. The constructor creates and positions each view once inside an
 * AbsoluteLayout. OnBindingContextChanged fills them from the bound review and attaches a cover
 * tap that runs CoverTapCommand with the review.
 */
using System;

using Xamarin.Forms;

using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Helpers;
using Selritro.Core.Effects;
using Selritro.Core.Services;
using System.Windows.Input;

using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views.Controls
{
    public class ReviewViewCell : ViewCell
    {
        private AbsoluteLayout container;
        private Image image;
        private Label header;
        private Label title;
        private Label description;

        public static readonly BindableProperty CoverTapCommandProperty = BindableProperty.Create(nameof(CoverTapCommand), typeof(ICommand), typeof(ReviewViewCell), default(ICommand), BindingMode.TwoWay);

        public ReviewViewCell() : base()
        {
            int coverWidth = 62;
            int coverHeight = 95;
            int coverMargin = 16;
            int coverMarginR = 7;

            // No size is requested here; the layout bounds below decide the cover's size.
            image = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources[ResourceKeys.CoverBackGrey],
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(0, 0, coverMarginR, coverMargin)
            };
            // Proportional position (1, 1) anchors the cover to the bottom-right corner. The
            // absolute size of 70 by 111 also holds the 7-unit right margin and the 16-unit bottom
            // margin, so the drawn height is 95.
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(1.0, 1, coverWidth + (1 + coverMarginR), coverHeight + coverMargin));
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.PositionProportional);

            header = new Label
            {
                FontSize = 13,
                Margin = new Thickness(coverMargin, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            AbsoluteLayout.SetLayoutBounds(header, new Rectangle(0.0, 15.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // The right margin of 16 + 62 + 13 = 91 keeps the title from running under the cover.
            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources[ResourceKeys.Title],
                Margin = new Thickness(coverMargin, 0, coverMargin + coverWidth + 13, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // iOS gets bold text and Android a medium font family; other platforms keep the
            // default.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    title.FontAttributes = FontAttributes.Bold;
                    break;

                case Device.Android:
                    title.FontFamily = "sans-serif-medium";
                    break;

                default:
                    break;
            }
            // The title sits at y 42, below the header at y 15.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0.0, 40.0 + 2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            description = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources[ResourceKeys.Subtitle],
                Margin = new Thickness(coverMargin, 0, coverMargin + coverWidth + 13, coverMargin),
                MaxLines = 3,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Sets the description's line spacing to 1.2 through a custom effect.
            description.Effects.Add(new LabelLineSpacingEffect
            {
                LineSpacing = 1.2
            });
            // The description starts at y 75, and its bottom margin of 16 matches the cover's.
            AbsoluteLayout.SetLayoutBounds(description, new Rectangle(0.0, 70.0 + 5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));


            // The image is added last, so it is drawn above the text views wherever they overlap.
            container = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(8, 10, 8, 0),
                Children =
                {
                    header, title, description, image
                }
            };

            View = container;
        }

        public ICommand CoverTapCommand
        {
            get { return (ICommand)GetValue(CoverTapCommandProperty); }
            set { SetValue(CoverTapCommandProperty, value); }
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context, including null, leaves the previous review's content in
            // place.
            if (BindingContext is ExternalReview review)
            {
                title.Text = review.Title;
                description.Text = review.Description;

                // The header is two spans: the site name followed by two spaces, then the date in
                // a lighter colour.
                FormattedString formattedString = new FormattedString();
                var date = DateHelper.LocalFriendlyDate(review.CDate, false);
                formattedString.Spans.Add(new Span
                {
                    Text = review.SiteName + "  ",
                    ForegroundColor = (Color)Application.Current.Resources[ResourceKeys.DefaultTextAlt]
                });
                formattedString.Spans.Add(new Span
                {
                    Text = date,
                    ForegroundColor = (Color)Application.Current.Resources[ResourceKeys.TextLightGray]
                });
                header.FormattedText = formattedString;

                // May contain the previous image sometimes while dragging. 
                // Source is set to null so it doesn't appear randomly.
                image.Source = null;
                image.Source = ImageHelper.ToAbsoluteImage(review.ImgUrl, ImageType.Small, review.Pegi);

                // A fresh recognizer replaces the old one on each bind, so only the current review
                // is passed, and CoverTapCommand is read at bind time.
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Command = CoverTapCommand;
                tapGestureRecognizer.CommandParameter = review;
                image.GestureRecognizers.Clear();
                image.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }
    }
}
