/*
 * Shows two colored tiles with the share of collections and of one-shots as percentages. The
 * constructor passes the base a ProIcon accessory when the current user is not IsUnlimited. For
 * those users the tiles are painted "EmptyDark" and both percentages show 0%. AddContentZone is
 * called twice during construction. Each call adds a star-width column holding a rounded
 * background and a percent-and-title stack, and returns the percent label that
 * OnBindingContextChanged fills later.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Displays the distribution of comics owned by the user (collections vs oneshots).
    /// </summary>
    public class MyCollectionDistributionView : MyCollectionWidgetView
    {
        private readonly Grid content;

        private readonly Label collectionsPercent;

        private readonly Label oneShotsPercent;
        
        /// <summary>
        /// The accessory is chosen once, from the IsUnlimited value at construction time.
        /// </summary>
        public MyCollectionDistributionView() : base(CommonSettings.CurrentUserLogged.IsUnlimited ? CommonEnums.MyCollectionWidgetAccessory.None : CommonEnums.MyCollectionWidgetAccessory.ProIcon)
        {
            Margin = new Thickness(0);
            Content.RowSpacing = 24;
            
            Title = Strings.Strings.Distribution;

            // Holds the tiles; it starts with no column definitions because AddContentZone adds
            // one per tile.
            content = new Grid()
            {
                HeightRequest = 106,
                VerticalOptions = LayoutOptions.Start,
                ColumnSpacing = 12
            };

            // The call order sets the column order: collections in the first column, one-shots in
            // the second.
            collectionsPercent = AddContentZone(Strings.Strings.Collections, "Collection");
            oneShotsPercent = AddContentZone(Strings.Strings.OneShots, "Accent");
            
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(content, Content.RowDefinitions.Count - 1);
            Content.Children.Add(content);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section)
            {
                // The Collections > 0 test keeps the integer division below from dividing by zero;
                // otherwise both labels fall through to 0%.
                if (CommonSettings.CurrentUserLogged.IsUnlimited & section.Statistics.Collections > 0)
                {
                    // Integer division truncates: 1 one-shot out of 3 collections gives 100 / 3 =
                    // 33, so collections shows 67%. Because the collections value is computed as
                    // the remainder, the two labels always add up to 100.
                    int oneShotsPercentage = section.Statistics.OneShots * 100 / section.Statistics.Collections;
                    collectionsPercent.Text = FormatPercent(100 - oneShotsPercentage);
                    oneShotsPercent.Text = FormatPercent(oneShotsPercentage);
                }
                else
                {
                    // A chained assignment sets both labels to "0%".
                    collectionsPercent.Text = oneShotsPercent.Text = FormatPercent(0);
                }
            }
        }

        /// <summary>
        /// backgroundColor is a theme key passed to ColorHelper.Theme, not a color value, and it is
        /// replaced by "EmptyDark" for users who are not IsUnlimited.
        /// </summary>
        private Label AddContentZone(string title, string backgroundColor)
        {
            var background = new BoxView
            {
                BackgroundColor = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? backgroundColor : "EmptyDark"),
                CornerRadius = 10,
            };

            var percent = new Label
            {
                TextColor = Color.White,
                FontSize = 40,
                HorizontalTextAlignment = TextAlignment.Center,
                Effects = { new LabelLineSpacingEffect { IncludeFontPadding = false } }
            };
            percent.SetRobotoCondensed();

            var titleLabel = new Label
            {
                TextColor = percent.TextColor,
                FontSize = 14,
                HorizontalTextAlignment = percent.HorizontalTextAlignment,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = title.FirstLetterToUpperCase()
            };

            // The top margin is computed by FontHelper.CompensateLineHeight from 0 and the 40 font
            // size of the percent label.
            var container = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Margin = new Thickness(0, FontHelper.CompensateLineHeight(0, percent.FontSize), 0, 0),
                Children = { percent, titleLabel }
            };

            // Allows to fit into its grid column
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The column index is read after the definition is added, so each call places its tile
            // in its own new column. The background is added before the stack so the text is drawn
            // over it.
            Grid.SetColumn(background, content.ColumnDefinitions.Count - 1);
            Grid.SetColumn(container, content.ColumnDefinitions.Count - 1);
            
            content.Children.Add(background);
            content.Children.Add(container);
            return percent;
        }

        private string FormatPercent(int percent)
        {
            return $"{percent}%";
        }
    }
}
