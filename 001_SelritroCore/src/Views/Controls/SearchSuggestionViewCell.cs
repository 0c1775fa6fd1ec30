/*
 * Builds one row of the search suggestion list and fills it from a SuggestSearch whenever the
 * binding context changes. The icon, label and description sit in a horizontal StackLayout.
 * OnBindingContextChanged sets their values directly, and a context that is not a SuggestSearch
 * leaves the row as it was.
 */
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// 50-high suggestion row: an icon telling history from search suggestions, then the label and,
    /// when present, the description after it.
    /// </summary>
    public class SearchSuggestionViewCell : ViewCell
    {
        private readonly Image icon;

        private readonly Label label;

        private readonly Label description;

        public SearchSuggestionViewCell()
        {
            this.icon = new Image
            {
                WidthRequest = 18,
                HeightRequest = 18,
                VerticalOptions = LayoutOptions.Center
            };

            this.label = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // EndAndExpand gives the description the row's spare width and pushes it to the right
            // end, after the label.
            this.description = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                Padding = new Thickness(16, 0),
                HeightRequest = 50,
                Children = { this.icon, this.label, this.description }
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var suggestion = BindingContext as SuggestSearch;
            if (suggestion != null)
            {
                // Every type other than History gets the search icon.
                this.icon.Source = suggestion.Type == CommonEnums.SuggestionType.History ? "search_history.png" : "search_s.png";
                this.label.Text = suggestion.Label;
                this.description.Text = suggestion.Description;
                // A null or empty description hides the label, so it takes no width in the row.
                this.description.IsVisible = !string.IsNullOrEmpty(suggestion.Description);
            }
        }
    }
}
