/*
 * Builds a search-result row with a square icon on the left and, beside it, a bold name above a
 * green caption. The public constructor fixes the author icon and caption, and the protected one
 * takes a caller's own. Only the name changes per item; it comes from a CollectionItem's Title
 * when the BindingContext changes.
 */
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SearchResultAuthorViewCell : ViewCell
    {
        private readonly AbsoluteLayout container;

        private readonly Image icon;

        private readonly StackLayout info;

        private readonly Label name;

        private readonly Label type;

        public SearchResultAuthorViewCell() : this("search_author.png", Strings.Strings.Author)
        {
        }

        /// <summary>
        /// Rows of other result types keep this layout with their own icon and caption.
        /// </summary>
        protected SearchResultAuthorViewCell(string iconFile, string caption)
        {
            // The 70x70 icon is inset 17 from the left. The info block's left margin of 100 leaves
            // a 13-unit gap after it (17 + 70 + 13).
            int iconSize = 70;
            int iconMargin = 17;


            this.icon = new Image
            {
                Source = ImageSource.FromFile(iconFile),
                Aspect = Aspect.AspectFill
            };
            AbsoluteLayout.SetLayoutBounds(this.icon, new Rectangle(iconMargin, 0.5, iconSize, iconSize));
            AbsoluteLayout.SetLayoutFlags(this.icon, AbsoluteLayoutFlags.YProportional);

            this.name = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            this.type = new Label
            {
                Text = caption,
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["HighlightGreen"]
            };

            this.info = new StackLayout()
            {
                Spacing = 12,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(100, 0, iconMargin, 0)
            };
            // Size-proportional 1x1 bounds stretch the stack over the whole container, so its
            // margins, not its bounds, place the text. The right margin of 17 mirrors the icon's
            // inset.
            AbsoluteLayout.SetLayoutBounds(this.info, new Rectangle(0, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(this.info, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.SizeProportional);

            this.info.Children.Add(this.name);
            this.info.Children.Add(this.type);

            this.container = new AbsoluteLayout();
            this.container.Children.Add(this.icon);
            this.container.Children.Add(this.info);

            View = this.container;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var author = BindingContext as CollectionItem;
            if (author != null)
            {
                // A context that is not a CollectionItem leaves the previous name in place.
                this.name.Text = author.Title;
            }
        }
    }
}
