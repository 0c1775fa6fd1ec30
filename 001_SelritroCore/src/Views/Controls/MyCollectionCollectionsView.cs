/*
 * Builds a widget that shows how many collections are complete and how many are not. The left
 * column holds a pie chart with the completion percentage drawn over it, and the right column
 * holds two one-line rows giving the completed and incomplete counts. The constructor assembles
 * this layout once and appends it as a new star-height row of the inherited Content grid.
 * OnBindingContextChanged then fills the chart and the three labels from a MyCollectionSection's
 * Statistics. Any other binding context leaves the earlier values unchanged.
 */
using System;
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
    /// Displays statistics about completed collections.
    /// </summary>
    public class MyCollectionCollectionsView : MyCollectionWidgetView
    {
        /// <summary>
        /// Ring chart whose Percentage is a fraction from 0 to 1, rounded to three decimals, and
        /// read back to build the percentage text.
        /// </summary>
        private readonly SimplePieChart chart;

        /// <summary>
        /// Sits in the same grid cell as the chart so the number appears inside the ring.
        /// </summary>
        private readonly Label completePercent;

        private readonly Label completeCollections;

        private readonly Label incompleteCollections;
        
        public MyCollectionCollectionsView()
        {
            HeightRequest = 190;
            Title = Strings.Strings.MyCollections;

            // One value sets the first column width, the grid height and the chart's width and
            // height, so the chart fills a square cell; changing it resizes all of them together.
            int side = 110;
            double fontSize = 16;

            // The grid has two columns and two rows: the chart spans the left column, and the
            // completed and incomplete rows fill the right column; RowSpacing is derived from 26
            // and twice the font size (32) through FontHelper.CompensateLineHeight.
            var container = new Grid
            {
                HeightRequest = side,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(6, 16, 6, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = side },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnSpacing = 30,
                RowSpacing = FontHelper.CompensateLineHeight(26, fontSize * 2)
            };

            chart = new SimplePieChart
            {
                WidthRequest = side,
                HeightRequest = side,
                BackgroundColor = Color.Transparent,
                ForegroundColor = ColorHelper.Theme("Collection"),
                InnerColor = ColorHelper.Theme("CollectionLighter"),
                StrokeWidth = 12
            };

            container.Children.Add(chart, 0, 0);
            // Spanning both rows lets the chart use the full height of the left column instead of
            // one row.
            Grid.SetRowSpan(chart, 2);

            completePercent = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = chart.ForegroundColor,
                FontSize = 30,
                Effects = { new LabelLineSpacingEffect { IncludeFontPadding = false } }
            };
            completePercent.SetRobotoCondensed();

            // Added after the chart in the same cell and span, so the label is laid out on top of
            // the ring and centered by its Center options.
            container.Children.Add(completePercent, 0, 0);
            Grid.SetRowSpan(completePercent, 2);

            // End alignment pushes this row to the bottom of the top grid row, and the incomplete
            // row uses Start in the bottom row, so the two lines sit close together around the row
            // gap.
            var completeContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Spacing = 10
            };

            // StartAndExpand takes the free width and pushes the count to the right edge, and the
            // single-line tail truncation stops a long caption from wrapping.
            var completeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = fontSize,
                TextColor = ColorHelper.Theme("DefaultTextAlt"),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = Strings.Strings.CollectionsCompleted
            };
            completeContainer.Children.Add(completeLabel);

            completeCollections = new Label
            {
                FontSize = fontSize,
                TextColor = ColorHelper.Theme("Collection")
            };
            completeCollections.SetFontWeightMedium();
            completeContainer.Children.Add(completeCollections);

            container.Children.Add(completeContainer, 1, 0);

            var incompleteContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Spacing = completeContainer.Spacing
            };

            var incompleteLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = fontSize,
                TextColor = completeLabel.TextColor,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = Strings.Strings.CollectionIncompleted
            };
            incompleteContainer.Children.Add(incompleteLabel);

            incompleteCollections = new Label
            {
                FontSize = fontSize,
                TextColor = ColorHelper.Theme("Accent")
            };
            incompleteCollections.SetFontWeightMedium();
            incompleteContainer.Children.Add(incompleteCollections);

            container.Children.Add(incompleteContainer, 1, 1);

            // A row is appended to the base Content grid first and its index is read back as Count
            // - 1, so the container always goes into the row just added, below any rows already
            // there.
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(container, Content.RowDefinitions.Count - 1);
            Content.Children.Add(container);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section)
            {
                // Collections minus IncompleteCollections gives the completed count; for example 8
                // collections with 2 incomplete gives 6/8 = 0.75, and 3 with 1 incomplete gives
                // 0.6667, rounded to 0.667. Zero collections skips the division and shows 0.
                chart.Percentage = section.Statistics.Collections > 0
                    ? Math.Round((section.Statistics.Collections - section.Statistics.IncompleteCollections) / (double) section.Statistics.Collections, 3)
                    : 0;
                // 0.667 × 100 = 66.7, which rounds to "67%"; Math.Round uses banker's rounding by
                // default, so 0.125 gives 12.5, which rounds to "12%".
                completePercent.Text = $"{Math.Round(chart.Percentage * 100)}%";
                // Uses the same subtraction as the chart, so the count matches the ring.
                completeCollections.Text = (section.Statistics.Collections - section.Statistics.IncompleteCollections).ToString();
                incompleteCollections.Text = section.Statistics.IncompleteCollections.ToString();
            }
        }
    }
}
