/*
 * Draws one comic issue row as an absolute layout. It shows a fixed-size cover on the left, the
 * issue number and a two-line title beside it, and on the right either an ownership toggle or a
 * "soon" icon with a publication date. When the binding context becomes a CollectionItem,
 * OnBindingContextChanged copies its fields into the children and picks the right-hand group
 * through ShowOwnedButton. The toggle's look comes from two visual states built in the
 * constructor, and a tap switches between them before handing the item to IOwnedTapCommand.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SeriesComicView : AbsoluteLayout
    {
        /// <summary>
        /// These must match the VisualState names registered below, because the tap handler and
        /// OnBindingContextChanged select states by these strings.
        /// </summary>
        const string STATE_OWNED_ON = "OwnedOn";
        const string STATE_OWNED_OFF = "OwnedOff";

        /// <summary>
        /// Backing field for ShowOwnedButton; assigning it directly would skip the visibility
        /// updates done in the setter.
        /// </summary>
        bool showOwnedButton;

        readonly Image cover;
        readonly Label issueNumber;
        readonly ImageButton owned;
        readonly Label title;
        readonly Image soonIcon;
        readonly Label pubDate;

        public SeriesComicView()
        {
            Padding = new Thickness(14, 0, 17, 0);
            VerticalOptions = LayoutOptions.FillAndExpand;

            // Set default values
            showOwnedButton = true;

            // Sizes are in device units. The text column starts at coverWidth + 16 = 75, and
            // verticalMargin is the top offset shared by the cover, the issue number, the button,
            // the icon and the date.
            var coverHeight = 90;
            var coverWidth = 59;
            var verticalMargin = 8;

            // Nested items
            cover = new Image { WidthRequest = coverWidth, HeightRequest = coverHeight, Aspect = Aspect.Fill, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverBackGrey"] };
            SetLayoutBounds(cover, new Rectangle(0, verticalMargin, coverWidth, coverHeight));

            issueNumber = new Label { FontSize = 17, FontAttributes = FontAttributes.Bold, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverTitleGrey"] };
            SetLayoutBounds(issueNumber, new Rectangle(coverWidth + 16, verticalMargin, AutoSize, AutoSize));

            title = new Label { FontSize = 14.0d, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DefaultTextAlt"], Margin = new Thickness(coverWidth + 16, 0, 64, 0), MaxLines = 2, LineBreakMode = LineBreakMode.TailTruncation};
            // A width of 1 with WidthProportional spans the whole layout. The title's margins of
            // 75 left and 64 right keep it beside the cover and clear of the 36-wide button, and y
            // = 8 + 32 = 40 places it under the issue number.
            SetLayoutBounds(title, new Rectangle(0, verticalMargin + 32, 1, AutoSize));
            SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            owned = new ImageButton
            {
                WidthRequest = 36,
                HeightRequest = 36,
                Padding = new Thickness(0, 9),
                CornerRadius = 2,
                BorderWidth = 1,
                BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Owned"],
                Command = new Command(() => {
                    // The state moves to the opposite of the current Owned value before the
                    // command runs, so the button changes look at once. Owned itself is not
                    // changed here; that is left to IOwnedTapCommand, and with no command bound
                    // only the look flips.
                    if ((BindingContext as CollectionItem).Owned)
                    {
                        VisualStateManager.GoToState(owned, STATE_OWNED_OFF);
                    }
                    else
                    {
                        VisualStateManager.GoToState(owned, STATE_OWNED_ON);
                    }
                    IOwnedTapCommand?.Execute((BindingContext as CollectionItem));
                })
            };
            // XProportional with x = 1 aligns the button's right edge with the right edge of the
            // padded layout.
            SetLayoutBounds(owned, new Rectangle(1, verticalMargin, 36, 36));
            SetLayoutFlags(owned, AbsoluteLayoutFlags.XProportional);

            soonIcon = new Image { Source = "soon_hl.png" };
            SetLayoutBounds(soonIcon, new Rectangle(1, verticalMargin, 20, 20));
            SetLayoutFlags(soonIcon, AbsoluteLayoutFlags.XProportional);

            // The right margin of 28 leaves room for the 20-wide soon icon at the right edge, and
            // end alignment keeps the date next to it.
            pubDate = new Label { FontSize = 14, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["ComicPubDate"], Margin = new Thickness(0, 0, 28, 0), HorizontalTextAlignment = TextAlignment.End };
            SetLayoutBounds(pubDate, new Rectangle(0, verticalMargin, 1, AutoSize));
            SetLayoutFlags(pubDate, AbsoluteLayoutFlags.WidthProportional);

            // States
            VisualStateGroup StateGroup = new VisualStateGroup { Name = "OwnedStates" };
            VisualState OwnedOn = new VisualState { Name = STATE_OWNED_ON };
            OwnedOn.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = (Color)Xamarin.Forms.Application.Current.Resources["Owned"] });
            OwnedOn.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = "comic_owned_on.png" });
            StateGroup.States.Add(OwnedOn);

            VisualState OwnedOff = new VisualState { Name = STATE_OWNED_OFF };
            OwnedOff.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            OwnedOff.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = "comic_owned_off_dark.png" });
            StateGroup.States.Add(OwnedOff);

            VisualStateGroupList VisualStateGroups = new VisualStateGroupList();
            VisualStateGroups.Add(StateGroup);
            VisualStateManager.SetVisualStateGroups(owned, VisualStateGroups);

            Children.Add(cover);
            Children.Add(issueNumber);
            Children.Add(title);
            Children.Add(owned);
            Children.Add(soonIcon);
            Children.Add(pubDate);
        }

        public bool ShowOwnedButton
        {
            get => this.showOwnedButton;
            set
            {
                // The setter shows either the owned button or the soon icon plus the date, never
                // both at once.
                this.showOwnedButton = value;
                this.owned.IsVisible = value;
                this.soonIcon.IsVisible = !value;
                this.pubDate.IsVisible = !value;
            }
        }

        public ICommand IOwnedTapCommand
        {
            get => (ICommand)GetValue(IOwnedTapCommandProperty);
            set => SetValue(IOwnedTapCommandProperty, value);
        }

        /// <summary>
        /// The property is bindable so a list template can supply the command; it defaults to null
        /// and flows one way into the view.
        /// </summary>
        public static readonly BindableProperty IOwnedTapCommandProperty =
            BindableProperty.Create(propertyName: "IOwnedTapCommand",
                                   returnType: typeof(ICommand),
                                   declaringType: typeof(SeriesComicView),
                                   defaultValue: default(ICommand),
                                   defaultBindingMode: BindingMode.OneWay);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is CollectionItem item)
            {
                this.issueNumber.Text = item.IssueNumber;
                this.title.Text = item.Subtitle;
                // The source is cleared first so the previous item's cover is dropped before the
                // new one is assigned.
                this.cover.Source = null;
                this.cover.Source = ImageHelper.ToAbsoluteImage(item.Image, CommonEnums.ImageType.Small, item.Pegi);

                // The button is shown when the issue is owned or already published. For example,
                // Owned false and IsPublished false shows the soon icon and the date instead.
                ShowOwnedButton = (item.Owned || item.IsPublished);
                if (ShowOwnedButton)
                {
                    // The state is reset from the data so a newly bound item doesn't inherit the
                    // state left by an earlier tap.
                    VisualStateManager.GoToState(owned, item.Owned ? STATE_OWNED_ON : STATE_OWNED_OFF);
                }
                else // We show the pubDate instead of the owned button
                {
                    // A null PubDate leaves the label empty instead of formatting a default date.
                    pubDate.Text = item.PubDate == null ? string.Empty : DateHelper.FriendlyReleaseDate(item.PubDate.GetValueOrDefault(), false);
                }
            }
        }
    }
}
