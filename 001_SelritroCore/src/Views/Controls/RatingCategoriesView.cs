/*
 * Shows three rating categories side by side in a fixed-size grid. Each category is a ring chart
 * with a centred label in the same column, holding a large average and a small caption. The
 * constructor builds all six children and the three 74-unit columns. Three write-only properties
 * update each column afterwards: each maps an average on a 0–5 scale to the chart's fill fraction
 * and to the number shown.
 */
using System;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class RatingCategoriesView : Grid
    {
        /// <summary>
        /// The top of the rating scale. Dividing an average by it gives the chart's fill fraction.
        /// </summary>
        const int MAX_RATING = 5;

        /// <summary>
        /// Each category keeps its chart, its label and the number span as fields, so a setter can
        /// change only the number and leave the caption span alone.
        /// </summary>
        SimplePieChart scriptChart;
        Label script;
        Span scriptRate;

        SimplePieChart drawingChart;
        Label drawing;
        Span drawingRate;

        SimplePieChart publishingChart;
        Label publishing;
        Span publishingRate;

        public RatingCategoriesView()
        {
            // All three charts share these colours and the stroke width, and differ only in their
            // column.
            scriptChart = new SimplePieChart()
            {
                BackgroundColor = Color.Transparent,
                ForegroundColor = (Color)Application.Current.Resources["SerieRatingForeground"],
                InnerColor = (Color)Application.Current.Resources["SerieRatingBackground"],
                StrokeWidth = 3
            };
            Grid.SetColumn(scriptChart, 0);

            // Android references the bundled font as "file#name", while other platforms use the
            // font name alone.
            scriptRate = new Span()
            {
                ForegroundColor = (Color)Application.Current.Resources["Value"],
                FontSize = 24,
                FontFamily = Device.RuntimePlatform == Device.Android ? "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular" : "RobotoCondensed-Regular"
            };

            // The label shares column 0 with the chart and is centred both ways, so the number and
            // caption sit inside the ring. The negative top margin nudges it up: -5 on Android, -3
            // elsewhere.
            script = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, Device.RuntimePlatform == Device.Android ? -5 : -3, 0, 0),
                FormattedText = new FormattedString
                {
                    Spans = {
                        scriptRate,
                        new Span
                        {
                            Text = Strings.Strings.Script,
                            ForegroundColor = (Color)Application.Current.Resources["ValueLabel"],
                            FontSize = 12,
                        }
                    }
                }
            };
            Grid.SetColumn(script, 0);

            drawingChart = new SimplePieChart()
            {
                BackgroundColor = Color.Transparent,
                ForegroundColor = (Color)Application.Current.Resources["SerieRatingForeground"],
                InnerColor = (Color)Application.Current.Resources["SerieRatingBackground"],
                StrokeWidth = 3
            };
            Grid.SetColumn(drawingChart, 1);

            drawingRate = new Span()
            {
                ForegroundColor = (Color)Application.Current.Resources["Value"],
                FontSize = 24,
                FontFamily = Device.RuntimePlatform == Device.Android ? "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular" : "RobotoCondensed-Regular"
            };

            drawing = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, Device.RuntimePlatform == Device.Android ? -5 : -3, 0, 0),
                FormattedText = new FormattedString
                {
                    Spans = {
                        drawingRate,
                        new Span
                        {
                            Text = Strings.Strings.Drawing,
                            ForegroundColor = (Color)Application.Current.Resources["ValueLabel"],
                            FontSize = 12,
                        }
                    }
                }
            };
            Grid.SetColumn(drawing, 1);

            publishingChart = new SimplePieChart()
            {
                BackgroundColor = Color.Transparent,
                ForegroundColor = (Color)Application.Current.Resources["SerieRatingForeground"],
                InnerColor = (Color)Application.Current.Resources["SerieRatingBackground"],
                StrokeWidth = 3
            };
            Grid.SetColumn(publishingChart, 2);

            publishingRate = new Span()
            {
                ForegroundColor = (Color)Application.Current.Resources["Value"],
                FontSize = 24,
                FontFamily = Device.RuntimePlatform == Device.Android ? "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular" : "RobotoCondensed-Regular"
            };

            publishing = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, Device.RuntimePlatform == Device.Android ? -5 : -3, 0, 0),
                FormattedText = new FormattedString
                {
                    Spans = {
                        publishingRate,
                        new Span
                        {
                            Text = Strings.Strings.Edition,
                            ForegroundColor = (Color)Application.Current.Resources["ValueLabel"],
                            FontSize = 12,
                        }
                    }
                }
            };
            Grid.SetColumn(publishing, 2);

            // Three 74-wide columns plus two 34-wide gaps total 74*3 + 34*2 = 290, matching this
            // width. A height of 74 makes each cell square.
            WidthRequest = 290;
            HeightRequest = 74;
            ColumnSpacing = 34;
            HorizontalOptions = LayoutOptions.Center;
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(74)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(74)
                },
                new ColumnDefinition
                {
                    Width = new GridLength(74)
                }
            };

            // Each chart is added before its label, so the label is drawn above the chart in the
            // shared cell.
            Children.Add(scriptChart);
            Children.Add(script);
            Children.Add(drawingChart);
            Children.Add(drawing);
            Children.Add(publishingChart);
            Children.Add(publishing);
        }

        /// <summary>
        /// Write-only. For example, 3.5 sets Percentage to 3.5/5 = 0.7 and the text to "3.5" plus a
        /// newline. A value of 0 or below shows "-". The trailing newline puts the caption span on
        /// the next line.
        /// </summary>
        public double RateScriptAvg
        {
            set
            {
                scriptChart.Percentage = value / MAX_RATING;
                scriptRate.Text = (value > 0 ? value.ToString("0.0") : "-") + "\n";
            }
        }

        public double RateDrawingAvg
        {
            set
            {
                // Same mapping as RateScriptAvg, applied to the drawing column: 4 gives 0.8 and
                // "4.0".
                drawingChart.Percentage = value / MAX_RATING;
                drawingRate.Text = (value > 0 ? value.ToString("0.0") : "-") + "\n";
            }
        }

        public double RatePublishingAvg
        {
            set
            {
                // Same mapping for the publishing column, whose caption is the Edition string.
                publishingChart.Percentage = value / MAX_RATING;
                publishingRate.Text = (value > 0 ? value.ToString("0.0") : "-") + "\n";
            }
        }
    }
}
