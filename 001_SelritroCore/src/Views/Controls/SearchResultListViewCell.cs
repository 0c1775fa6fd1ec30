/*
 * Draws a list-type search result: a square cover and, to its right, a title, a count line and a
 * type caption, all at fixed offsets in an AbsoluteLayout. The constructor builds the views once.
 * OnBindingContextChanged then fills them from a CollectionItem, using its Title, RateCount and
 * Subtitle for this row's three texts.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SearchResultListViewCell : ViewCell
    {
        public static readonly BindableProperty NavigateToListCommandProperty =
            BindableProperty.Create("NavigateToListCommand", typeof(ICommand), typeof(SearchResultListViewCell), null,
                BindingMode.TwoWay);

        private AbsoluteLayout container;

        private Image cover;

        private Label title;

        private Label comicCount;

        private Label type;

        public SearchResultListViewCell()
        {
            // The 62x62 cover sits at (10, 17). The text starts at x 82, leaving a 10-unit gap
            // after the cover (10 + 62 + 10).
            int coverHeight = 62;
            int coverOffset = 10;

            this.cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["Separator"],
                Aspect = Aspect.AspectFill,
            };
            AbsoluteLayout.SetLayoutBounds(this.cover, new Rectangle(coverOffset, 17, coverHeight, coverHeight));

            this.title = new Label()
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["Title"],
                Margin = new Thickness(82, 0, 15, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The title, count and type rows sit at fixed y values of 15, 40 and 65. The right
            // margins of 15 on the title and type keep their text off the right edge.
            AbsoluteLayout.SetLayoutBounds(this.title, new Rectangle(0, 15, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            this.comicCount = new Label()
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Value"]
            };
            AbsoluteLayout.SetLayoutBounds(this.comicCount, new Rectangle(82, 40, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            this.type = new Label()
            {
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["ListTypeReadingGuide"],
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 15, 0)
            };
            AbsoluteLayout.SetLayoutBounds(this.type, new Rectangle(82, 65, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            this.container = new AbsoluteLayout();
            this.container.Children.Add(this.cover);
            this.container.Children.Add(this.title);
            this.container.Children.Add(this.comicCount);
            this.container.Children.Add(this.type);

            View = this.container;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var list = BindingContext as CollectionItem;
            if (list != null)
            {
                // Setting null first clears any cover from the previous context before the new
                // source is assigned.
                this.cover.Source = null;
                this.cover.Source = ImageHelper.ToAbsoluteImage(list.Image, CommonEnums.ImageType.Small, list.Pegi);
                this.title.Text = list.Title;
                // Exactly 1 takes the singular string, and every other value, including 0, takes
                // the plural. For example, 3 gives "3 " followed by ComicCount.
                this.comicCount.Text = $"{list.RateCount} {(list.RateCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";
                this.type.Text = list.Subtitle;
            }
        }
    }
}
