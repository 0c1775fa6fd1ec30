/*
 * Builds a list cell that summarises one collected series: a cover, a title, a forward arrow, and
 * either an ownership progress bar with a status line or a one-shot label. The constructor lays
 * the children out once in an absolute layout and styles the title per platform.
 * OnBindingContextChanged fills the children from a MySeriesItem. It picks the status text from
 * item.Status and uses the item's type to choose between the bar and the label.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SeriesOwnedViewCell : ViewCell
    {
        readonly Image cover;
        readonly Image navigateTo;
        readonly Label title;
        readonly SimpleHBarChart hBar;
        readonly Label status;
        readonly Label oneShot;

        public SeriesOwnedViewCell()
        {
            var coverHeight = 90;
            var coverWidth = 59;
            var verticalMargin = 12;

            cover = new Image { Aspect = Aspect.Fill, BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverBackGrey"] };
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, verticalMargin, coverWidth, coverHeight));

            navigateTo = new Image { Source = "forwardArrow.png" };
            // PositionProportional (1, .5) pins the 7x12 arrow to the right edge and centres it
            // vertically.
            AbsoluteLayout.SetLayoutBounds(navigateTo, new Rectangle(1, .5, 7, 12));
            AbsoluteLayout.SetLayoutFlags(navigateTo, AbsoluteLayoutFlags.PositionProportional);

            title = new Label { FontSize = 14.0d, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverTitleGrey"], MaxLines = 1, LineBreakMode = LineBreakMode.TailTruncation};
            // The title is bold on iOS and uses the medium sans-serif family on Android; other
            // platforms keep the default.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    title.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    title.FontFamily = "sans-serif-medium";
                    break;
            }
            // The title starts at 59 + 16 = 75, beside the cover. Its width of 0.758 is a fraction
            // of the layout width, and the text is cut to one line with an ellipsis.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(coverWidth + 16, verticalMargin, 0.758, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            hBar = new SimpleHBarChart { BackgroundColor = Color.Transparent, BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["OwnedStatusBackground"], BarForegroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Owned"] };
            // The bar and the one-shot label share x = 75 and the vertical centre, so only one of
            // them is shown at a time.
            AbsoluteLayout.SetLayoutBounds(hBar, new Rectangle(coverWidth + 16, .5, 150, 10));
            AbsoluteLayout.SetLayoutFlags(hBar, AbsoluteLayoutFlags.YProportional);

            status = new Label { FontSize = 10.0f, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextLightGray"] }; //If you mofidy this font size change "AbsoluteLayout.SetLayoutBounds(status" below;
            // Unlike the bar's, this y of 76 is absolute rather than proportional, so the label
            // does not move with the cell height.
            AbsoluteLayout.SetLayoutBounds(status, new Rectangle(coverWidth + 16, 76, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)); //One line below because of this

            oneShot = new Label { FontSize = 10, TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TextLightGray"], Text = Strings.Strings.OneShot.ToUpper() };
            AbsoluteLayout.SetLayoutBounds(oneShot, new Rectangle(coverWidth + 16, .5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(oneShot, AbsoluteLayoutFlags.YProportional);

            var absoluteLayout = new AbsoluteLayout { Padding = new Thickness(14, 0, 17, 0) };
            absoluteLayout.Children.Add(cover);
            absoluteLayout.Children.Add(navigateTo);
            absoluteLayout.Children.Add(title);
            absoluteLayout.Children.Add(hBar);
            absoluteLayout.Children.Add(status);
            absoluteLayout.Children.Add(oneShot);

            this.View = absoluteLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is MySeriesItem item)
            {
                this.title.Text = item.Title;

                // A null or empty image name leaves the cover blank; in both branches the old
                // source is cleared.
                if (!String.IsNullOrEmpty(item.Image))
                {
                    this.cover.Source = null;
                    this.cover.Source = ImageHelper.ToAbsoluteImage(item.Image, CommonEnums.ImageType.Small, item.Pegi);
                }
                else
                {
                    this.cover.Source = null;
                }

                // Status codes 0 to 3 choose the text; any other value leaves the previous text in
                // place.
                switch (item.Status)
                {
                    case 0:
                        status.Text = Strings.Strings.SerieIsCompleted;
                        break;
                    case 1:
                        status.Text = Strings.Strings.SerieIsUpdated;
                        break;
                    case 2:
                        // Example: IssuesCount 10 and OwnedCount 7 give a difference of 3, so the
                        // upper-case plural text is followed by 3. A difference of 1 uses the
                        // singular text instead.
                        int difference = item.IssuesCount - item.OwnedCount;
                        status.Text = String.Format("{0} {1}", difference == 1 ? Strings.Strings.YouAreMissingOne.ToUpper() : Strings.Strings.YouAreMissingMany.ToUpper(), difference);
                        break;
                    case 3:
                        status.Text = Strings.Strings.NoComplete.ToUpper();
                        break;
                }

                // Comic-type items get the one-shot label instead of the bar, and the status line
                // follows the bar's visibility.
                hBar.IsVisible = !(item.TypeId == (int)Models.Enums.CollectionItemType.Comic);
                oneShot.IsVisible = !hBar.IsVisible;
                status.IsVisible = hBar.IsVisible;

                // Colour and percentage are updated only while the bar is shown; a NotComplete
                // status draws the bar in the lighter colour.
                if (hBar.IsVisible)
                {
                    hBar.BarForegroundColor = item.Status == (int)Models.Enums.MySeriesItemStatus.NotComplete ? (Color)Xamarin.Forms.Application.Current.Resources["OwnedStatusForegroundLight"] : (Color)Xamarin.Forms.Application.Current.Resources["Owned"];
                    hBar.Percentage = item.PercentOwned;
                }
            }
        }
    }
}
