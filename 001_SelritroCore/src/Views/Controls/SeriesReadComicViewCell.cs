/*
 * Builds a list cell for one comic issue with a read toggle: a cover on the left, the issue number
 * and a two-line title beside it, and a square button at the right edge. The button's look comes
 * from two visual states registered in the constructor. A tap jumps to the state opposite the
 * item's Readed flag and hands the item to IReadTapCommand, which is left to change the item.
 * OnBindingContextChanged fills the labels and cover from a CollectionItem and resets the button
 * state from Readed.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SeriesReadComicViewCell : ViewCell
    {
        /// <summary>
        /// These must match the VisualState names below, because the tap handler and
        /// OnBindingContextChanged select states by these strings.
        /// </summary>
        const string STATE_READ_ON = "ReadOn";
        const string STATE_READ_OFF = "ReadOff";

        readonly Image cover;
        readonly Label issueNumber;
        readonly Label title;
        readonly ImageButton read;

        public SeriesReadComicViewCell()
        {
            // Set default values
            var coverHeight = 90;
            var coverWidth = 59;
            var verticalMargin = 8;

            cover = new Image { WidthRequest = coverWidth, HeightRequest = coverHeight, Aspect = Aspect.Fill, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverBackGrey"] };
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, verticalMargin, coverWidth, coverHeight));

            issueNumber = new Label { FontSize = 17, FontAttributes = FontAttributes.Bold, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverTitleGrey"]};
            AbsoluteLayout.SetLayoutBounds(issueNumber, new Rectangle(coverWidth + 16, verticalMargin, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // WidthProportional makes the title span the full width. Margins of 75 left and 80
            // right keep it beside the cover and clear of the 36-wide button, and y = 8 + 32 = 40
            // puts it under the issue number.
            title = new Label { FontSize = 14.0d, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DefaultTextAlt"], Margin = new Thickness(coverWidth + 16, 0, 80, 0), MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation};
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, verticalMargin + 32, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            read = new ImageButton
            {
                WidthRequest = 36,
                HeightRequest = 36,
                Padding = new Thickness(0, 9),
                CornerRadius = 2,
                BorderWidth = 1,
                BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["SeriesComicRead"],
                Command = new Command(() => {
                    // The state flips before the command runs, so the button changes at once. If
                    // no command is bound, only the look changes and Readed stays as it was.
                    if ((BindingContext as CollectionItem).Readed)
                    {
                        VisualStateManager.GoToState(read, STATE_READ_OFF);
                    }
                    else
                    {
                        VisualStateManager.GoToState(read, STATE_READ_ON);
                    }
                    IReadTapCommand?.Execute((BindingContext as CollectionItem));
                })
            };
            // XProportional with x = 1 right-aligns the button inside the padded layout.
            AbsoluteLayout.SetLayoutBounds(read, new Rectangle(1, verticalMargin, 36, 36));
            AbsoluteLayout.SetLayoutFlags(read, AbsoluteLayoutFlags.XProportional);

            // States
            VisualStateGroup StateGroup = new VisualStateGroup { Name = "ReadStates" };
            // ReadOn reuses the owned-on image with the read colour as its background; ReadOff
            // uses a white background and its own image.
            VisualState ReadOn = new VisualState { Name = STATE_READ_ON };
            ReadOn.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = (Color)Xamarin.Forms.Application.Current.Resources["SeriesComicRead"] });
            ReadOn.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = "comic_owned_on.png" });
            StateGroup.States.Add(ReadOn);

            VisualState ReadOff = new VisualState { Name = STATE_READ_OFF };
            ReadOff.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            ReadOff.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = "comic_read_off_dark.png" });
            StateGroup.States.Add(ReadOff);

            VisualStateGroupList VisualStateGroups = new VisualStateGroupList();
            VisualStateGroups.Add(StateGroup);
            VisualStateManager.SetVisualStateGroups(read, VisualStateGroups);

            var mainLayout = new AbsoluteLayout { Padding = new Thickness(14, 0, 17, 0) };
            mainLayout.Children.Add(cover);
            mainLayout.Children.Add(issueNumber);
            mainLayout.Children.Add(title);
            mainLayout.Children.Add(read);

            mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            View = mainLayout;
        }

        public ICommand IReadTapCommand
        {
            get => (ICommand)GetValue(IReadTapCommandProperty);
            set => SetValue(IReadTapCommandProperty, value);
        }

        /// <summary>
        /// The property is bindable one way with a null default, so a list's item template can
        /// supply the command.
        /// </summary>
        public static readonly BindableProperty IReadTapCommandProperty =
            BindableProperty.Create(propertyName: "IReadTapCommand",
                                   returnType: typeof(ICommand),
                                   declaringType: typeof(SeriesReadComicViewCell),
                                   defaultValue: default(ICommand),
                                   defaultBindingMode: BindingMode.OneWay);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is CollectionItem item)
            {
                this.issueNumber.Text = item.IssueNumber;
                this.title.Text = item.Subtitle;
                // The cover is cleared on every bind, so an item without an image name shows only
                // the grey background instead of the previous cover.
                this.cover.Source = null;
                if (!String.IsNullOrEmpty(item.Image))
                {
                    this.cover.Source = ImageHelper.ToAbsoluteImage(item.Image, CommonEnums.ImageType.Small, item.Pegi);
                }

                // The state is set from the data on every bind, so a state change from a tap on an
                // earlier item is not carried over.
                VisualStateManager.GoToState(read, item.Readed ? STATE_READ_ON : STATE_READ_OFF);
            }
        }
    }
}
