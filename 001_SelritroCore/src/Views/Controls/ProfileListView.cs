/*
 * Displays one collection as a tappable row: a square cover on the left, a one-line title at the
 * top and an info line at the bottom. The info line holds a lock icon and an issue count, plus a
 * coloured list-type tag. The constructor builds and positions every child once.
 * OnBindingContextChanged refills the same children from a CollectionItem each time the binding
 * context changes. A tap anywhere on the row passes the current item to ItemTapCommand.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ProfileListView : AbsoluteLayout
    {
        /// <summary>
        /// Bindable, so a page can bind it. It has no default value, so taps do nothing until a
        /// command is assigned.
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create(
          "ItemTapCommand",
            typeof(ICommand),
            typeof(ProfileListView)
        );

        public ICommand ItemTapCommand
        {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        /// <summary>
        /// Created once in the constructor and reused. Binding-context changes only replace their
        /// content and visibility.
        /// </summary>
        Image cover;
        Image isPrivate;
        Label title;
        Label info;
        StackLayout infoContainer;

        public ProfileListView()
        {
            // Side of the square cover and also the row height. The text margins of 78 are this 62
            // plus a 16 gap.
            var width = 62;

            cover = new Image
            {
                WidthRequest = width,
                HeightRequest = width,
                Aspect = Aspect.AspectFill,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };
            // No layout flags are set, so these bounds are absolute units: a 62x62 box pinned to
            // the top-left corner.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0, width, width));

            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["Title"],
                Margin = new Thickness(78, 0, 16, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Emphasises the title per platform. Any other platform keeps the label's default
            // font.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    title.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    title.FontFamily = "sans-serif-medium";
                    break;
            }

            // Auto-sized at the origin. The title is pushed right of the cover by its left margin,
            // not by these bounds.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // Hidden until a bound item shows it. The right margin of 14 separates it from the
            // info text.
            isPrivate = new Image
            {
                Source = "locked.png",
                WidthRequest = 18,
                HeightRequest = 18,
                Margin = new Thickness(0, 0, 14, 0),
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false
            };

            info = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            infoContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(78, 0, 16, 12)
            };
            infoContainer.Children.Add(isPrivate);
            infoContainer.Children.Add(info);
            // With position proportional, (0,1) puts the row at the bottom-left, and width 1 spans
            // the whole layout. The bottom margin of 12 lifts it, and the left margin of 78 lines
            // it up with the title.
            AbsoluteLayout.SetLayoutBounds(infoContainer, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(infoContainer, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.PositionProportional);

            Children.Add(cover);
            Children.Add(title);
            Children.Add(infoContainer);

            // Making the row as tall as the cover lets the title at the top and the info line at
            // the bottom span the cover's height.
            HeightRequest = width;

            Margin = new Thickness(0, 0, 0, 16);

            // Attached to the whole layout, so a tap on any child fires OnItemTapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Command = new Command(OnItemTapped);

            GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Passes null when the binding context is not a CollectionItem.
        /// </summary>
        void OnItemTapped()
        {
            ItemTapCommand?.Execute(BindingContext as CollectionItem);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A non-CollectionItem context changes nothing, so the previous item's content stays
            // on screen.
            if (BindingContext is CollectionItem item)
            {
                // Source is set to null first, so the previous item's image is cleared before the
                // new source is assigned.
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(item.Image, CommonEnums.ImageType.Small, item.Pegi);
                title.Text = item.Title;

                // The lock icon's visibility follows Owned directly.
                isPrivate.IsVisible = item.Owned;

                // For example, IssuesCount 1 gives "1 " plus ComicCountSingle, while 0 or 3 use
                // ComicCount.
                var stringIssues = $"{item.IssuesCount} {(item.IssuesCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";
                // The list type comes from RateAverage cast to ListType. Any value other than
                // Personal and ReadingGuide gets the crossover tag.
                var listType = (CommonEnums.ListType)item.RateAverage;

                // Personal lists get plain Text. Every other list type gets FormattedText.
                if (listType == CommonEnums.ListType.Personal)
                {
                    info.Text = stringIssues;
                }
                else
                {
                    // The count span uses the "Value" colour. The tag span follows with three
                    // leading spaces and its own colour, then a bold span with no text.
                    var formattedString = new FormattedString();
                    formattedString.Spans.Add(new Span
                    {
                        Text = stringIssues,
                        TextColor = (Color)Application.Current.Resources["Value"],
                    });
                    var spaceSpan = new Span();
                    spaceSpan.FontAttributes = FontAttributes.Bold;
                    if (listType == CommonEnums.ListType.ReadingGuide)
                    {
                        formattedString.Spans.Add(new Span
                        {
                            Text = "   " + Strings.Strings.ReadingGuide,
                            TextColor = (Color)Application.Current.Resources["ListTypeReadingGuide"],
                        });
                    }
                    else
                    {
                        formattedString.Spans.Add(new Span
                        {
                            Text = "   " + Strings.Strings.Crossover,
                            TextColor = (Color)Application.Current.Resources["ListTypeCrossover"],
                        });
                    }
                    formattedString.Spans.Add(spaceSpan);

                    info.FormattedText = formattedString;

                }
            }
        }
    }
}
