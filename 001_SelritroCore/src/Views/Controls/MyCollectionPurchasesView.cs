/*
 * Shows the Purchases widget, with a bar chart on top and a row of three totals below it. The
 * constructor stacks the two controls in grid rows it appends itself. When the binding context
 * becomes a MyCollectionSection, the chart and the totals are rebuilt.
 * CommonSettings.CurrentUserLogged.IsUnlimited decides the accessory icon, the colours, and
 * whether real section data or fixed placeholders are shown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.Helpers;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Purchases widget: a monthly bar chart above a row of three totals. Users who are not
    /// unlimited get fixed placeholder bars, dashes for the numbers, and the ProIcon accessory.
    /// </summary>
    public class MyCollectionPurchasesView : MyCollectionWidgetView
    {
        #region Constructors

        /// <summary>
        /// The user's status is read once here to pick the accessory. It is read again on every
        /// binding-context change, so the two can differ if the status changes in between.
        /// </summary>
        public MyCollectionPurchasesView()
            : base(CommonSettings.CurrentUserLogged.IsUnlimited
                   ? CommonEnums.MyCollectionWidgetAccessory.None : CommonEnums.MyCollectionWidgetAccessory.ProIcon)
        {
            Margin = new Thickness(0);
            Content.RowSpacing = 11;
            Title = Strings.Strings.Purchases;
            chart = new BarsChart() { HeightRequest = 102, Margin = new Thickness(0, 2, 0, 0) };
            // The row height is 102 + 2 = 104, so the chart's top margin fits inside the row.
            Content.RowDefinitions.Add(new RowDefinition() { Height = chart.HeightRequest + chart.Margin.Top });
            // Count - 1 targets the row added just above, so each row must be added before its
            // child is placed.
            Grid.SetRow(chart, Content.RowDefinitions.Count - 1);
            Content.Children.Add(chart);
            statistics = new InfoRepeaterView
            {
                WidthRequest = (double)Application.Current.Resources["MaxControlWidth"],
                VerticalOptions = LayoutOptions.Start,
                NumberFontSize = 18,
                UseCondensedFont = false,
                NumberTextColor = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "Comic" : "EmptyDarker"),
                CaptionTextColor = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "Comic" : "EmptyDarker"),
                UseSingleLineCaptions = true
            };
            // The negative side margins pull the repeater outward by its caption margin, so the
            // caption text lines up with the chart edges. The top offset is derived from the
            // 18-point number font.
            statistics.Margin = new Thickness(
                -statistics.CaptionHorizontalMargin,
                FontHelper.CompensateLineHeight(0, statistics.NumberFontSize),
                -statistics.CaptionHorizontalMargin,
                0);
            Content.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            Grid.SetRow(statistics, Content.RowDefinitions.Count - 1);
            Content.Children.Add(statistics);
        }

        #endregion
        #region Private methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is MyCollectionSection section)
            {
                // All chart and statistics collections are created anew each time, so nothing from
                // an earlier binding context carries over.
                var dataSet = new BarsChartDataSet { Color = ColorHelper.Theme(CommonSettings.CurrentUserLogged.IsUnlimited ? "Comic" : "Empty") };
                chart.Labels = new List<string>();
                var values = new List<KeyValuePair<string, string>>();

                if (CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    // Each addition becomes one bar and one month label, in the order the section
                    // lists them, so the labels and values stay paired.
                    foreach (var addition in section.Content.Comic.Addings)
                    {
                        dataSet.Values.Add(addition.Value);
                        chart.Labels.Add(CommonFunctions.GetMonthAbbreviation(addition.Label));
                    }
                    values.Add(new KeyValuePair<string, string>(Strings.Strings.Total, section.Statistics.Comics.ToString()));
                    values.Add(new KeyValuePair<string, string>(Strings.Strings.ThisYear, section.Content.Comic.AddedThisYear.ToString()));
                    values.Add(new KeyValuePair<string, string>(Strings.Strings.ThisMonth, section.Content.Comic.AddedThisMonth.ToString()));
                }
                else
                {
                    // The twelve placeholder values pair with the twelve labels built below.
                    dataSet.Values = new List<double> { 6, 5, 7, 5, 9, 6, 6, 4, 6, 3, 2, 4 };
                    var date = DateTime.Now;
                    // Labels run backwards from the current month: index 0 is this month and index
                    // 11 is eleven months earlier.
                    for (var index = 0; index < 12; index++)
                    {
                        chart.Labels.Add(CommonFunctions.GetMonthAbbreviation(date.AddMonths(-index)));
                    }
                    values.Add(new KeyValuePair<string, string>(Strings.Strings.Total, "-"));
                    values.Add(new KeyValuePair<string, string>(Strings.Strings.ThisYear, "-"));
                    values.Add(new KeyValuePair<string, string>(Strings.Strings.ThisMonth, "-"));
                }
                // Assigning new list instances instead of changing the existing ones hands the
                // chart and the repeater complete replacements.
                chart.DataSets = new List<BarsChartDataSet> { dataSet };
                statistics.ItemsSource = values;
            }
        }

        #endregion
        #region Controls

        private readonly BarsChart chart;
        private readonly InfoRepeaterView statistics;

        #endregion
    }
}
