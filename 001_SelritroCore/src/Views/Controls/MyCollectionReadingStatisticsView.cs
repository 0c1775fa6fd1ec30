/*
 * Shows a reading-statistics widget: a pie chart with a large percentage of comics read, then a
 * row of read totals for all time, this year and this month. Everything is laid out in the
 * constructor by adding rows to the inherited content grid below its title row. The numbers are
 * filled in whenever the binding context becomes a MyCollectionSection, and tapping reaches the
 * view-more command only while the accessory is visible.
 */
using System;
using System.Collections.Generic;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;
namespace Selritro.Core.Views.Controls
{
	public class MyCollectionReadingStatisticsView : MyCollectionWidgetView
    {
        readonly SimplePieChart chart;
        readonly Label readPercent;
        readonly InfoRepeaterView statistics;

        /// <summary>
        /// Starts at -1 so the first bound section rebuilds the statistics list unless its
        /// TotalRead is also -1.
        /// </summary>
        int previousTotalRead = -1;

        public MyCollectionReadingStatisticsView()
        {
            HeightRequest = 232;
            Title = Strings.Strings.ReadingStatistics;

            // Both the chart size and the height of the first grid are tied to this value, so
            // changing it resizes both.
            const int circleSize = 100;

            var readingGrid = new Grid
            {
                HeightRequest = circleSize,
                Margin = new Thickness(0,14,0,0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = GridLength.Star}
                },
                ColumnSpacing = 20
            };

            chart = new SimplePieChart
            {
                WidthRequest = circleSize,
                HeightRequest = circleSize,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                ForegroundColor = ColorHelper.Theme("Read"),
                InnerColor = ColorHelper.Theme("ReadLighter"),
                StrokeWidth = 12
            };
            Grid.SetColumn(chart, 0);
            readingGrid.Children.Add (chart);


            var youHaveReadCaption = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                TextColor = ColorHelper.Theme("DefaultTextAlt"),
                FontSize = 16,
                Text = Strings.Strings.YouHaveRead
            };

            // Takes the chart's foreground color so the number matches the filled arc.
            readPercent = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = chart.ForegroundColor,
                FontSize = 40,
                Effects =
                {
                    new LabelLineSpacingEffect{IncludeFontPadding = false}
                }
            };
            readPercent.SetRobotoCondensed();

            var ofYourCollection = new Label
            {
                VerticalOptions = LayoutOptions.End,
                TextColor = ColorHelper.Theme("DefaultTextAltLight"),
                FontSize = 14,
                Text = Strings.Strings.OfYourCollection,
                Margin = new Thickness(0,0,0, FontHelper.CompensateLineHeight(10, 14))
            };

            Grid.SetColumn(youHaveReadCaption, 1);
            Grid.SetColumn(readPercent, 1);
            Grid.SetColumn(ofYourCollection, 1);

            readingGrid.Children.Add (youHaveReadCaption);
            readingGrid.Children.Add (readPercent);
            readingGrid.Children.Add (ofYourCollection);

            // Fixes the row height at 100 + 14 = 114 so the top margin is not cut from the chart
            // area; the title row is already row 0, so this becomes row 1.
            Content.RowDefinitions.Add(new RowDefinition{Height = readingGrid.HeightRequest + readingGrid.Margin.Top});
            Grid.SetRow(readingGrid, Content.RowDefinitions.Count-1);
            Content.Children.Add(readingGrid);

            statistics = new InfoRepeaterView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                NumberFontSize = 18,
                UseCondensedFont = false,
                UseSingleLineCaptions = true,
                NumberTextColor = ColorHelper.Theme("Read"),
                CaptionTextColor = ColorHelper.Theme("Read")
            };
            // The negative left and right margins move the repeater outward by its caption margin,
            // and the top margin comes from the line-height helper for the number font size.
            statistics.Margin = new Thickness(-statistics.CaptionHorizontalMargin, 
                    FontHelper.CompensateLineHeight(0, statistics.NumberFontSize), -statistics.CaptionHorizontalMargin, 0);
            // The star row takes the height left over inside the fixed 232-unit widget.
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(statistics, Content.RowDefinitions.Count-1);
            Content.Children.Add(statistics);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section)
            {
                // The arrow, and with it tap navigation, is shown only once a first-read date is
                // recorded.
                ShowAccessory = section.Content.ReadingList.Statistics.FirstReadDate > 0;
                // Read share is (Comics - Unread) / Comics rounded to three decimals, with 0 when
                // there are no comics to avoid dividing by zero; for example, 3 comics with 1
                // unread give 0.667.
                chart.Percentage = section.Statistics.Comics > 0
                    ? Math.Round((double)(section.Statistics.Comics - section.Statistics.Unread) / section.Statistics.Comics, 3)
                    : 0;

                // 0.667 * 100 = 66.7 rounds to 67, so the label reads "67%".
                readPercent.Text = $"{Math.Round(chart.Percentage * 100)}%";

                // The list is rebuilt only when the all-time total changes, so a change in only
                // the yearly or monthly count does not update the repeater.
                if (section.Content.ReadingList.Statistics.TotalRead != previousTotalRead)
                {
                    statistics.ItemsSource = new List<KeyValuePair<string, string>>
                    {
                        new KeyValuePair<string, string>(Strings.Strings.Total, section.Content.ReadingList.Statistics.TotalRead.ToString()),
                        new KeyValuePair<string, string>(Strings.Strings.ThisYear, section.Content.ReadingList.Statistics.ReadThisYear.ToString()),
                        new KeyValuePair<string, string>(Strings.Strings.ThisMonth, section.Content.ReadingList.Statistics.ReadThisMonth.ToString()),
                    };    
                }

                // Stored after the comparison so the next binding is compared with this one.
                previousTotalRead = section.Content.ReadingList.Statistics.TotalRead;
            }
        }

        protected override void ViewMoreCommandExecute()
        {
            // Any tap when no first-read date is recorded does nothing.
            if (ShowAccessory)
            {
                base.ViewMoreCommandExecute();
            }
        }
    }
}
