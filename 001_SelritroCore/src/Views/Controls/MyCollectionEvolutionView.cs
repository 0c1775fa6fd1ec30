/*
 * Draws a two-series monthly bar chart of comics purchased and comics read, with a legend row
 * underneath. The constructor appends two rows to the inherited Content grid: a fixed-height row
 * for the chart and a star row for the legend. When a MyCollectionSection is bound, IsUnlimited
 * users see the section's monthly data in theme colors. Other users see a fixed list of twelve
 * values per series in muted colors, labelled with the current month and the eleven before it,
 * next to the ProIcon accessory given to the base.
 */
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Displays the monthly evolution of comics purchased and read.
    /// </summary>
    public class MyCollectionEvolutionView : MyCollectionWidgetView
    {
        private readonly BarsChart chart;
        
        public MyCollectionEvolutionView() : base(CommonSettings.CurrentUserLogged.IsUnlimited ? CommonEnums.MyCollectionWidgetAccessory.None : CommonEnums.MyCollectionWidgetAccessory.ProIcon)
        {
            Margin = new Thickness(0);
            Content.RowSpacing = 11;
            Title = Strings.Strings.Evolution;

            chart = new BarsChart
            {
                HeightRequest = 110,
                Margin = new Thickness(0, 6, 0, 0)
            };
            
            // The row height is 110 + 6 = 116, the chart's height plus its top margin, so the
            // chart fits its row exactly.
            Content.RowDefinitions.Add(new RowDefinition { Height = chart.HeightRequest + chart.Margin.Top });
            Grid.SetRow(chart, Content.RowDefinitions.Count - 1);
            Content.Children.Add(chart);

            const int fontSize = 13;
            // The legend colors follow the same IsUnlimited choice as the series colors set at
            // bind time, so the legend matches the bars.
            var purchasedLabel = new Label
            {
                TextColor = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "Comic" : "EmptyDarker"),
                FontSize = fontSize,
                Text = Strings.Strings.ComicsPurchased
            };
            
            var readLabel = new Label
            {
                TextColor = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "Read" : "EmptyDarker"),
                FontSize = fontSize,
                Text = Strings.Strings.ComicsRead
            };

            var legendContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 32,
                Children = { purchasedLabel, readLabel }
            };
            
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(legendContainer, Content.RowDefinitions.Count - 1);
            Content.Children.Add(legendContainer);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section)
            {
                var purchasedSerie = new BarsChartDataSet { Color = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "Comic" : "EmptyLight") };
                var readSerie = new BarsChartDataSet { Color = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "ReadLight" : "Empty") };
                // A new Labels list on each bind stops months from earlier binds piling up.
                chart.Labels = new List<string>();
                
                if (CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    // Taking the smaller of the two list lengths keeps index i valid in both; for
                    // example 12 purchase entries and 10 read entries give 10 bars per series and
                    // 10 labels.
                    int monthsCount = System.Math.Min(section.Content.Comic.Addings.Count, section.Content.ReadingList.Statistics.MonthlyReadComicsCount.Count);
                    for (int i = 0; i < monthsCount; i++)
                    {
                        readSerie.Values.Add(section.Content.ReadingList.Statistics.MonthlyReadComicsCount[i].ReadComicsCount);
                        var comicEntry = section.Content.Comic.Addings[i];
                        purchasedSerie.Values.Add(comicEntry.Value);
                        // The month label comes from the purchase entry's Label, not from the
                        // reading statistics.
                        chart.Labels.Add(CommonFunctions.GetMonthAbbreviation(comicEntry.Label));
                    }
                }
                else
                {
                    // Twelve values per series, matching the twelve labels built below.
                    purchasedSerie.Values = new List<double> { 6, 5, 7, 5, 9, 6, 6, 4, 6, 3, 2, 4 };
                    readSerie.Values = new List<double> { 10, 5, 7, 2, 6, 5, 2, 7, 4, 1, 3, 6 };
                    var date = System.DateTime.Now;
                    for (int i = 0; i < 12; i++)
                    {
                        // i = 0 is the current month and i = 11 is eleven months back, so these
                        // labels run newest first.
                        chart.Labels.Add(CommonFunctions.GetMonthAbbreviation(date.AddMonths(-i)));
                    }
                }

                // Purchased is the first data set and read the second, the same order as the
                // legend.
                chart.DataSets = new List<BarsChartDataSet> { purchasedSerie, readSerie };
            }
        }
    }
}
