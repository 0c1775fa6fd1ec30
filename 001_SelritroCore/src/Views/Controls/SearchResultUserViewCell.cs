/*
 * Builds a search result row for a user and fills it from a CollectionItem whenever the cell gets
 * a new binding context. The constructor stacks the round avatar and a text column on top of each
 * other inside one AbsoluteLayout. OnBindingContextChanged then sets the image source, name and
 * subtitle directly rather than through bindings. A context of any other type leaves the previous
 * values in place.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// User result row: a round 70-unit avatar on the left and the name above the item's subtitle.
    /// </summary>
    public class SearchResultUserViewCell : ViewCell
    {
        private readonly AbsoluteLayout container;

        private readonly Image avatar;

        private readonly StackLayout info;

        private readonly Label name;

        private readonly Label subtitle;

        public SearchResultUserViewCell()
        {
            int iconSize = 70;
            int iconMargin = 17;

            this.avatar = new Image
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };
            this.avatar.Effects.Add(new CircleEffect());
            // Y of 0.5 is proportional, so the avatar is vertically centred; X of 17 and the 70x70
            // size are absolute.
            AbsoluteLayout.SetLayoutBounds(this.avatar, new Rectangle(iconMargin, 0.5, iconSize, iconSize));
            AbsoluteLayout.SetLayoutFlags(this.avatar, AbsoluteLayoutFlags.YProportional);

            this.name = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            this.subtitle = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The 100-unit left margin clears the avatar, which ends at 17 + 70 = 87, with 13
            // units to spare; the right margin reuses the avatar's 17.
            this.info = new StackLayout()
            {
                Spacing = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(100, 0, iconMargin, 0)
            };
            // Width and height of 1 are proportional, so the stack covers the whole cell and only
            // its margins keep the text off the avatar.
            AbsoluteLayout.SetLayoutBounds(this.info, new Rectangle(0, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this.info, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.SizeProportional);

            this.info.Children.Add(this.name);
            this.info.Children.Add(this.subtitle);

            this.container = new AbsoluteLayout();
            this.container.Children.Add(this.avatar);
            this.container.Children.Add(this.info);

            View = this.container;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var user = BindingContext as CollectionItem;
            if (user != null)
            {
                // The source is cleared before it is set, so a rebound cell drops the previous
                // user's image before the new one is assigned.
                this.avatar.Source = null;
                this.avatar.Source = ImageHelper.ToAbsoluteImage(user.Image, CommonEnums.ImageType.Avatar);
                this.name.Text = user.Title;
                this.subtitle.Text = user.Subtitle;
                // A null or empty subtitle hides its label, which also removes the 12-unit
                // spacing, so the name stays centred on its own.
                this.subtitle.IsVisible = !string.IsNullOrEmpty(user.Subtitle);
            }
        }
    }
}
