/*
 * Draws a bar chart from an observable collection of entries, as a row of bars with a legend strip
 * under them. It works either as a scrollable picker that selects the bar nearest the center or as
 * a static strip that fills its width. Setting ItemsSource runs the DrawChart coerce callback; the
 * first time a non-null collection arrives, it posts work to the main thread that builds the
 * grids, waits briefly for layout, then adds one bar and one legend label per entry, positioned by
 * negative TranslationX offsets. In interactive mode, pan steps shift every bar and label
 * together, and PerformSelection recolors the centered bar and raises ItemSelected,
 * ItemSelectedCommand and, near the end of the list, LoadMoreItems. Entries added later to the
 * collection are appended through CollectionChanged, and Dispose removes the pan and collection
 * handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Selritro.Core.Effects;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// A ContentView that owns its whole visual tree: mainGrid holds contentGrid for bars, an
    /// optional axis line, and legendGrid for labels. Each bar and its label get the same
    /// TranslationX, and every later shift is applied to both grids so labels stay under their
    /// bars.
    /// </summary>
    public class HorizontalBarChartView : ContentView, IDisposable
    {
        //
        // PUBLIC REQUIRED PROPERTIES
        //
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(int), typeof(HorizontalBarChartView), default(int), propertyChanged: null, coerceValue: null);
        /// <summary>
        /// Maximum is the value that maps to full bar height, which is the content height minus
        /// BarTopMargin. In the static layout with automatic gaps, DrawChart overwrites it with the
        /// largest shown value. Like the other properties here it has no change callback, so a new
        /// value only affects bars, lines and grids created afterwards.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(int), typeof(HorizontalBarChartView), 100, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty AverageProperty = BindableProperty.Create(nameof(Average), typeof(int), typeof(HorizontalBarChartView), default(int), propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(int), typeof(HorizontalBarChartView), default(int), propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty MinColumnSpacingProperty = BindableProperty.Create(nameof(MinColumnSpacing), typeof(int), typeof(HorizontalBarChartView), default(int), propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ColumnWidthProperty = BindableProperty.Create(nameof(ColumnWidth), typeof(int), typeof(HorizontalBarChartView), default(int), propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty BarFontSizeProperty = BindableProperty.Create(nameof(BarFontSize), typeof(int), typeof(HorizontalBarChartView), 16, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty LegendFontSizeProperty = BindableProperty.Create(nameof(LegendFontSize), typeof(int), typeof(HorizontalBarChartView), 12, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty AverageLineDashWidthProperty = BindableProperty.Create(nameof(AverageLineDashWidth), typeof(int), typeof(HorizontalBarChartView), 7, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty AverageLineDashSpacingProperty = BindableProperty.Create(nameof(AverageLineDashSpacing), typeof(int), typeof(HorizontalBarChartView), 2, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty LegendHeightProperty = BindableProperty.Create(nameof(LegendHeight), typeof(int), typeof(HorizontalBarChartView), 40, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ShadowSizeProperty = BindableProperty.Create(nameof(ShadowSize), typeof(int), typeof(HorizontalBarChartView), 50, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty BarTopMarginProperty = BindableProperty.Create(nameof(BarTopMargin), typeof(int), typeof(HorizontalBarChartView), default(int), propertyChanged: null, coerceValue: null);
        /// <summary>
        /// How close to the end of ItemsSource the selected entry must be before more items are
        /// requested; see CheckForMoreItems for the comparison.
        /// </summary>
        public static readonly BindableProperty ElementsRemainingUntilLoadMoreProperty = BindableProperty.Create(nameof(ElementsRemainingUntilLoadMore), typeof(int), typeof(HorizontalBarChartView), 6, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ChartBackgroundColorProperty = BindableProperty.Create(nameof(ChartBackgroundColor), typeof(Color), typeof(HorizontalBarChartView), Color.Transparent, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ChartBarColorProperty = BindableProperty.Create(nameof(ChartBarColor), typeof(Color), typeof(HorizontalBarChartView), Color.Violet, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ChartTextColorProperty = BindableProperty.Create(nameof(ChartTextColor), typeof(Color), typeof(HorizontalBarChartView), Color.White, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ChartSelectedBarColorProperty = BindableProperty.Create(nameof(ChartSelectedBarColor), typeof(Color), typeof(HorizontalBarChartView), Color.DarkViolet, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ChartSelectedTextColorProperty = BindableProperty.Create(nameof(ChartSelectedTextColor), typeof(Color), typeof(HorizontalBarChartView), Color.LightPink, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty LegendBackgroundColorProperty = BindableProperty.Create(nameof(LegendBackgroundColor), typeof(Color), typeof(HorizontalBarChartView), Color.White, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty LegendTextColorProperty = BindableProperty.Create(nameof(LegendTextColor), typeof(Color), typeof(HorizontalBarChartView), Color.DarkGray, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty LegendSelectedTextColorProperty = BindableProperty.Create(nameof(LegendSelectedTextColor), typeof(Color), typeof(HorizontalBarChartView), Color.DarkGray, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty AverageLineColorProperty = BindableProperty.Create(nameof(AverageLineColor), typeof(Color), typeof(HorizontalBarChartView), Color.Gold, propertyChanged: null, coerceValue: null);
        /// <summary>
        /// This default, and the one for EmptyMessageTextColor, is read from
        /// Application.Current.Resources while the static fields initialize. An application holding
        /// those resource keys must therefore exist before the class is first used.
        /// </summary>
        public static readonly BindableProperty BottomLineColorProperty = BindableProperty.Create(nameof(BottomLineColor), typeof(Color), typeof(HorizontalBarChartView), (Color)Application.Current.Resources["ReadingStatisticsChartLine"], propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty EmptyMessageBackgroundColorProperty = BindableProperty.Create(nameof(EmptyMessageBackgroundColor), typeof(Color), typeof(HorizontalBarChartView), Color.White, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty EmptyMessageTextColorProperty = BindableProperty.Create(nameof(EmptyMessageTextColor), typeof(Color), typeof(HorizontalBarChartView), (Color)Application.Current.Resources["ReadingStatisticsNoDataMessage"], propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty EmptyMessageTextProperty = BindableProperty.Create(nameof(EmptyMessageText), typeof(string), typeof(HorizontalBarChartView), null, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty IsInteractiveProperty = BindableProperty.Create(nameof(IsInteractive), typeof(bool), typeof(HorizontalBarChartView), true, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty IsAverageLineOnFrontProperty = BindableProperty.Create(nameof(IsAverageLineOnFront), typeof(bool), typeof(HorizontalBarChartView), true, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ShowValueOnChartProperty = BindableProperty.Create(nameof(ShowValueOnChart), typeof(bool), typeof(HorizontalBarChartView), true, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ShowAverageLineProperty = BindableProperty.Create(nameof(ShowAverageLine), typeof(bool), typeof(HorizontalBarChartView), true, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ShowShadowsProperty = BindableProperty.Create(nameof(ShowShadows), typeof(bool), typeof(HorizontalBarChartView), false, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ShowBottomLineProperty = BindableProperty.Create(nameof(ShowBottomLine), typeof(bool), typeof(HorizontalBarChartView), false, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty ItemSelectedCommandProperty = BindableProperty.Create(nameof(ItemSelectedCommand), typeof(ICommand), typeof(HorizontalBarChartView), null, propertyChanged: null, coerceValue: null);
        public static readonly BindableProperty LoadMoreItemsCommandProperty = BindableProperty.Create(nameof(LoadMoreItemsCommand), typeof(ICommand), typeof(HorizontalBarChartView), null, propertyChanged: null, coerceValue: null);
        /// <summary>
        /// ItemsSource is the only property with a callback, and it is a coerce callback: DrawChart
        /// runs on every assignment and its return value is what gets stored, so null stays null
        /// and a collection is stored unchanged.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<HorizontalBarEntry>), typeof(HorizontalBarChartView), null, propertyChanged: null, coerceValue: new BindableProperty.CoerceValueDelegate(DrawChart), defaultValueCreator: null);
        /// <summary>
        /// Set by LaunchSelection; since it has no callback, setting it from outside neither moves
        /// nor recolors any bar.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(HorizontalBarEntry), typeof(HorizontalBarChartView), null, propertyChanged: null, coerceValue: null);

        //
        // PRIVATE REQUIRED PROPERTIES
        //
        private Grid mainGrid;
        private Grid contentGrid;
        private Grid legendGrid;

        /// <summary>
        /// Created only in interactive mode and attached to mainGrid; Dispose detaches its handler.
        /// </summary>
        private PanGestureRecognizer scrollRecognizer;
        /// <summary>
        /// Each interactive bar on iOS gets its own tap recognizer; this field is overwritten for
        /// each bar and ends up holding the one created last.
        /// </summary>
        private TapGestureRecognizer itemTapGesture;

        /// <summary>
        /// Distance between the centers of neighbouring bars in interactive mode; with ColumnWidth
        /// 40 and ColumnSpacing 20 it is 60.
        /// </summary>
        private int TotalItemWidth => ColumnWidth + ColumnSpacing;
        /// <summary>
        /// One pan step moves the strip by a quarter of an item, 15 for a 60-wide item, so four
        /// steps move it by exactly one item.
        /// </summary>
        private double BigIncrement => TotalItemWidth / 4d;
        /// <summary>
        /// Finger travel needed since the last step point before another step is taken: a tenth of
        /// an item, 6 for a 60-wide item.
        /// </summary>
        private double SmallIncrement => TotalItemWidth / 10d;

        /// <summary>
        /// TotalX at which the last pan step was attempted. It is reset to 0 whenever the gesture
        /// is not Running, because TotalX counts from the start of each new gesture.
        /// </summary>
        private double lastPanX = 0;
        /// <summary>
        /// Set when the first draw is posted. From then on DrawChart builds nothing.
        /// </summary>
        private bool initializationComplete;

        /// <summary>
        /// Raised from LaunchSelection each time a bar is in the center window, which can happen
        /// many times for the same entry during one pan.
        /// </summary>
        public event EventHandler<HorizontalBarChartItemSelectedEventArgs> ItemSelected;
        /// <summary>
        /// Raised by CheckForMoreItems with the last entry of ItemsSource when the selection comes
        /// within ElementsRemainingUntilLoadMore of the end.
        /// </summary>
        public event EventHandler<HorizontalBarChartLoadMoreItemsEventArgs> LoadMoreItems;

        public ICommand ItemSelectedCommand
        {
            get { return (ICommand)GetValue(ItemSelectedCommandProperty); }
            set { SetValue(ItemSelectedCommandProperty, value); }
        }
        public ICommand LoadMoreItemsCommand
        {
            get { return (ICommand)GetValue(LoadMoreItemsCommandProperty); }
            set { SetValue(LoadMoreItemsCommandProperty, value); }
        }
        /// <summary>
        /// The chart is built once, from the collection held when the posted draw runs. Later
        /// assignments are stored but do not rebuild the chart.
        /// </summary>
        public ObservableCollection<HorizontalBarEntry> ItemsSource
        {
            get { return (ObservableCollection<HorizontalBarEntry>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public HorizontalBarEntry SelectedItem
        {
            get { return (HorizontalBarEntry)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
        public int Average
        {
            get { return (int)GetValue(AverageProperty); }
            set { SetValue(AverageProperty, value); }
        }
        /// <summary>
        /// When greater than 0 it fixes the gap between bars. At 0 the static layout may compute
        /// its own gap from MinColumnSpacing.
        /// </summary>
        public int ColumnSpacing
        {
            get { return (int)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }
        public int MinColumnSpacing
        {
            get { return (int)GetValue(MinColumnSpacingProperty); }
            set { SetValue(MinColumnSpacingProperty, value); }
        }
        /// <summary>
        /// When 0, CreateBar and CreateBarLabel divide the content width among all items instead of
        /// using a fixed width.
        /// </summary>
        public int ColumnWidth
        {
            get { return (int)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }
        public int BarFontSize
        {
            get { return (int)GetValue(BarFontSizeProperty); }
            set { SetValue(BarFontSizeProperty, value); }
        }
        public int LegendFontSize
        {
            get { return (int)GetValue(LegendFontSizeProperty); }
            set { SetValue(LegendFontSizeProperty, value); }
        }
        public int AverageLineDashWidth
        {
            get { return (int)GetValue(AverageLineDashWidthProperty); }
            set { SetValue(AverageLineDashWidthProperty, value); }
        }
        public int AverageLineDashSpacing
        {
            get { return (int)GetValue(AverageLineDashSpacingProperty); }
            set { SetValue(AverageLineDashSpacingProperty, value); }
        }
        public int LegendHeight
        {
            get { return (int)GetValue(LegendHeightProperty); }
            set { SetValue(LegendHeightProperty, value); }
        }
        public int ShadowSize
        {
            get { return (int)GetValue(ShadowSizeProperty); }
            set { SetValue(ShadowSizeProperty, value); }
        }
        public int BarTopMargin
        {
            get { return (int)GetValue(BarTopMarginProperty); }
            set { SetValue(BarTopMarginProperty, value); }
        }
        public int ElementsRemainingUntilLoadMore
        {
            get
            {
                return (int)GetValue(ElementsRemainingUntilLoadMoreProperty);
            }
            set { SetValue(ElementsRemainingUntilLoadMoreProperty, value); }
        }
        public Color ChartBackgroundColor
        {
            get { return (Color)GetValue(ChartBackgroundColorProperty); }
            set { SetValue(ChartBackgroundColorProperty, value); }
        }
        public Color ChartBarColor
        {
            get { return (Color)GetValue(ChartBarColorProperty); }
            set { SetValue(ChartBarColorProperty, value); }
        }
        public Color ChartTextColor
        {
            get { return (Color)GetValue(ChartTextColorProperty); }
            set { SetValue(ChartTextColorProperty, value); }
        }
        public Color ChartSelectedBarColor
        {
            get { return (Color)GetValue(ChartSelectedBarColorProperty); }
            set { SetValue(ChartSelectedBarColorProperty, value); }
        }
        public Color ChartSelectedTextColor
        {
            get { return (Color)GetValue(ChartSelectedTextColorProperty); }
            set { SetValue(ChartSelectedTextColorProperty, value); }
        }
        public Color LegendBackgroundColor
        {
            get { return (Color)GetValue(LegendBackgroundColorProperty); }
            set { SetValue(LegendBackgroundColorProperty, value); }
        }
        public Color LegendTextColor
        {
            get { return (Color)GetValue(LegendTextColorProperty); }
            set { SetValue(LegendTextColorProperty, value); }
        }
        public Color LegendSelectedTextColor
        {
            get { return (Color)GetValue(LegendSelectedTextColorProperty); }
            set { SetValue(LegendSelectedTextColorProperty, value); }
        }
        public Color AverageLineColor
        {
            get { return (Color)GetValue(AverageLineColorProperty); }
            set { SetValue(AverageLineColorProperty, value); }
        }
        public Color BottomLineColor
        {
            get { return (Color)GetValue(BottomLineColorProperty); }
            set { SetValue(BottomLineColorProperty, value); }
        }
        public Color EmptyMessageBackgroundColor
        {
            get { return (Color)GetValue(EmptyMessageBackgroundColorProperty); }
            set { SetValue(EmptyMessageBackgroundColorProperty, value); }
        }
        public Color EmptyMessageTextColor
        {
            get { return (Color)GetValue(EmptyMessageTextColorProperty); }
            set { SetValue(EmptyMessageTextColorProperty, value); }
        }
        public string EmptyMessageText
        {
            get { return (string)GetValue(EmptyMessageTextProperty); }
            set { SetValue(EmptyMessageTextProperty, value); }
        }
        /// <summary>
        /// Read only while the chart is built, when the posted draw runs. It chooses between the
        /// scrolling picker with pan and selection and the static strip, so changing it later has
        /// no effect on an existing chart.
        /// </summary>
        public bool IsInteractive
        {
            get { return (bool)GetValue(IsInteractiveProperty); }
            set { SetValue(IsInteractiveProperty, value); }
        }
        public bool IsAverageLineOnFront
        {
            get { return (bool)GetValue(IsAverageLineOnFrontProperty); }
            set { SetValue(IsAverageLineOnFrontProperty, value); }
        }
        public bool ShowAverageLine
        {
            get { return (bool)GetValue(ShowAverageLineProperty); }
            set { SetValue(ShowAverageLineProperty, value); }
        }
        public bool ShowValueOnChart
        {
            get { return (bool)GetValue(ShowValueOnChartProperty); }
            set { SetValue(ShowValueOnChartProperty, value); }
        }
        public bool ShowShadows
        {
            get { return (bool)GetValue(ShowShadowsProperty); }
            set { SetValue(ShowShadowsProperty, value); }
        }
        public bool ShowBottomLine
        {
            get { return (bool)GetValue(ShowBottomLineProperty); }
            set { SetValue(ShowBottomLineProperty, value); }
        }

        /// <summary>
        /// Builds nothing; the visual tree is created by the first draw of ItemsSource.
        /// </summary>
        public HorizontalBarChartView()
        {
        }

        // Draw chart with data if there is some data apply coerceValue
        private static object DrawChart(BindableObject bo, object value)
        {
            // If we get a notification that the binding has changed, but no data set
            if (bo == null || value == null)
                return null;

            var instance = (HorizontalBarChartView)bo;
            var items = (ObservableCollection<HorizontalBarEntry>)value;

            if (instance == null || items == null)
                return null;

            // After the first draw has been posted, new collections pass through unchanged,
            // without redrawing and without subscribing to their CollectionChanged.
            if (instance.initializationComplete)
                return items;

            // Set before posting, so a second assignment arriving before the posted work runs does
            // not post another draw.
            instance.initializationComplete = true;

            // The build runs later on the main thread, after this coerce callback has returned and
            // the collection has been stored.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // cont is the position of the current item in the collection, used to compute its
                // offset.
                var cont = 0;
                // Creates the grids on first use and waits for layout, so contentGrid.Width and
                // Height hold real sizes for the calculations below.
                await instance.SetupContainers(instance);

                double separation = 0;
                int dataCount = 0;
                // -1 means no limit, so the loop below draws every item.
                int numDataToShow = -1;

                // Static chart with automatic gaps: fit as many fixed-width bars as the width
                // allows, with at least MinColumnSpacing between them.
                if (!instance.IsInteractive && instance.ColumnSpacing == 0 && instance.ColumnWidth > 0 && instance.MinColumnSpacing > 0)
                {
                    // One bar fits at the end, plus one more for each bar-and-gap width. For width
                    // 300, ColumnWidth 40 and MinColumnSpacing 10 this is (260 / 50 = 5) + 1 = 6,
                    // capped at the item count.
                    numDataToShow = Math.Min((int)((instance.contentGrid.Width - instance.ColumnWidth) / (instance.ColumnWidth + instance.MinColumnSpacing)) + 1, instance.ItemsSource.Count);
                    // The leftover width is shared among the gaps: (300 - 6 * 40) / 5 = 12. With
                    // one bar or none there is no gap.
                    separation = numDataToShow > 1 ? (instance.contentGrid.Width - (instance.ColumnWidth * numDataToShow)) / (numDataToShow - 1) : 0;

                    // We only to show this number of first data
                    int maximum = 0;
                    // Bars are scaled to the tallest shown value rather than to the configured
                    // Maximum. If every shown value is 0 or less, it stays 0, and the empty
                    // message is shown later.
                    for (int i = 0; i < numDataToShow; i++)
                    {
                        if (instance.ItemsSource[i].Value > maximum)
                            maximum = instance.ItemsSource[i].Value;
                    }

                    instance.Maximum = maximum;
                }

                // Added before any bar, so the line becomes the first child of whichever grid it
                // goes to. It is skipped when Maximum is 0 because its position is divided by
                // Maximum.
                if (instance.ShowAverageLine && instance.Maximum > 0)
                {
                    instance.CreateAverageLine();
                }

                // The current ItemsSource is drawn, as a collection set again before this runs
                // replaces the one this draw was posted for.
                foreach (var item in instance.ItemsSource)
                {
                    // Each bar goes into contentGrid and its label into legendGrid in collection
                    // order; PerformSelection relies on that order to map a bar back to an entry.
                    var bar = instance.CreateBar(item);
                    instance.contentGrid.Children.Add(bar);

                    var barLabel = instance.CreateBarLabel(item.Legend);
                    instance.legendGrid.Children.Add(barLabel);

                    // Counts drawn items, including the one at which the static loop stops.
                    dataCount++;

                    if (instance.IsInteractive)
                    {
                        // Interactive bars are centered, so the first item sits in the middle and
                        // item n sits n item widths to its left; with a 60-wide item the third bar
                        // is at -120.
                        bar.TranslationX = -(cont * instance.TotalItemWidth);
                        barLabel.TranslationX = -(cont * instance.TotalItemWidth);
                    }
                    else
                    {
                        if (instance.ColumnSpacing > 0)
                        {
                            // Static bars are right-aligned, so item n sits n bar widths plus n
                            // gaps to the left of the right edge.
                            bar.TranslationX = -(cont * bar.WidthRequest + instance.ColumnSpacing * cont);
                            barLabel.TranslationX = -(cont * bar.WidthRequest + instance.ColumnSpacing * cont);
                        }
                        else
                        {
                            // With the computed gap of 12 and 40-wide bars, the third bar (cont 2)
                            // is at -(80 + 24) = -104.
                            bar.TranslationX = -(cont * bar.WidthRequest + separation * cont);
                            barLabel.TranslationX = -(cont * bar.WidthRequest + separation * cont);
                        }

                        // Stops after the last bar that fits; dataCount has already counted it.
                        if (numDataToShow > -1 && cont == numDataToShow - 1)
                            break;
                    }

                    cont++;
                }

                // Interactive charts select the centered first item at once and then track
                // additions to the collection. Static charts only check whether there is anything
                // to show.
                if (instance.IsInteractive)
                {
                    instance.PerformSelection();
                    instance.ItemsSource.CollectionChanged += instance.ItemsSource_CollectionChanged;
                }
                else if (dataCount == 0 || instance.Maximum == 0)
                {
                    // Fills the content area when nothing was drawn or no bar can have height,
                    // because there were no items or Maximum is 0.
                    var emptyMessageLabel = new ContentView()
                    {
                        Margin = new Thickness(0, 0, 0, 2),
                        BackgroundColor = instance.EmptyMessageBackgroundColor,
                        Content = new Label()
                        {
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 14,
                            Margin = new Thickness(16, 0),
                            Text = instance.EmptyMessageText,
                            TextColor = instance.EmptyMessageTextColor
                        }
                    };

                    instance.contentGrid.Children.Add(emptyMessageLabel);
                }

                // Stays set once drawing has run on the main thread.
                instance.initializationComplete = true;
            });

            return items;
        }

        /// <summary>
        /// Builds the container only while mainGrid is null; later calls return at once without
        /// waiting.
        /// </summary>
        private async Task SetupContainers(HorizontalBarChartView instance)
        {
            // The 150 ms wait after assigning Content lets layout give contentGrid a size, because
            // bar widths and heights are computed from it.
            if (instance.mainGrid == null)
            {
                instance.CreateContainer();
                instance.Content = instance.mainGrid;

                // We wait some time to give height to the elements
                await Task.Delay(150);
            }
        }

        /// <summary>
        /// Builds a star row for bars, an optional 2-unit axis row and a legend row of
        /// LegendHeight. The axis row moves the legend row from index 1 to 2.
        /// </summary>
        private void CreateContainer()
        {
            mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                RowSpacing = 0
            };

            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }); // ReadingStatistics Readers remaining

            if (ShowBottomLine)
                mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Absolute) }); // Bottom Axis Line

            mainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(LegendHeight, GridUnitType.Absolute) }); // Legends (Years)

            // Both child grids are created here and set their own row before being added below.
            CreateContentGrid();
            CreateLegendGrid();

            mainGrid.Children.Add(contentGrid);

            if (ShowBottomLine)
            {
                var axisLine = new BoxView
                {
                    BackgroundColor = this.BottomLineColor,
                    HeightRequest = 2,
                    VerticalOptions = LayoutOptions.Start
                };

                Grid.SetRow(axisLine, 1);
                mainGrid.Children.Add(axisLine);
            }

            mainGrid.Children.Add(legendGrid);

            // The pan recognizer sits on mainGrid, so dragging over bars or legend scrolls the
            // chart; static charts get none.
            if (IsInteractive)
            {
                scrollRecognizer = new PanGestureRecognizer();
                scrollRecognizer.PanUpdated += ScrollRecognizer_PanUpdated;
                mainGrid.GestureRecognizers.Add(scrollRecognizer);
            }
        }

        /// <summary>
        /// Bars all share this single-cell grid and are told apart only by alignment and
        /// TranslationX.
        /// </summary>
        private void CreateContentGrid()
        {
            contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = ChartBackgroundColor,
                RowSpacing = 0,
                InputTransparent = false
            };

            Grid.SetRow(contentGrid, 0);
        }

        private void CreateLegendGrid()
        {
            legendGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = LegendBackgroundColor,
                RowSpacing = 0,
                InputTransparent = false
            };

            // Must match the row layout built in CreateContainer.
            Grid.SetRow(legendGrid, ShowBottomLine ? 2 : 1);
        }

        /// <summary>
        /// Bar height is Value * (content height - BarTopMargin) / Maximum: with height 200,
        /// BarTopMargin 20 and Maximum 100, a value of 50 is 90 tall, and a value of 100 leaves a
        /// 20-unit gap at the top. With ColumnWidth 0 the width splits the content width: (300 - 10
        /// * 5 - 10) / 5 = 48 for width 300, spacing 10 and five items. The -1 bottom margin
        /// extends the bar one unit below the row's bottom edge.
        /// </summary>
        private ContentView CreateBar(HorizontalBarEntry value)
        {
            var grid = new ContentView()
            {
                HorizontalOptions = IsInteractive ? LayoutOptions.Center : LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = ChartBarColor,
                WidthRequest = this.ColumnWidth > 0 ? this.ColumnWidth : (((this.contentGrid.Width - this.ColumnSpacing * this.ItemsSource.Count)) - this.ColumnSpacing) / this.ItemsSource.Count,
                HeightRequest = Maximum > 0 ? value.Value * (this.contentGrid.Height - this.BarTopMargin) / Maximum : 0,
                InputTransparent = false,
                Margin = new Thickness(0, 0, 0, -1)
            };

            // The effect gets ShadowSize on Android and a fifth of it elsewhere, using integer
            // division, so 50 becomes 10.
            if (ShowShadows)
                grid.Effects.Add(new DropShadowEffect(Device.RuntimePlatform == "Android" ? ShadowSize : ShadowSize / 5));

            // The value label becomes the bar's content, which PerformSelection later unwraps as
            // ContentView, then Label, to recolor it.
            if (ShowValueOnChart)
            {
                var label = CreateBarValueLabel(value);
                grid.Content = label;
            }

            // Tap-to-select is added only for interactive charts on iOS; on other platforms
            // selection follows panning only.
            if (IsInteractive && Device.RuntimePlatform == "iOS")
                CreateTapCommandAction(grid);

            return grid;
        }

        /// <summary>
        /// Tapping a bar shifts all bars and labels by that bar's offset so it lands at 0, the
        /// center, and then recomputes the selection.
        /// </summary>
        private void CreateTapCommandAction(ContentView currentBar)
        {
            this.itemTapGesture = new TapGestureRecognizer
            {
                CommandParameter = currentBar,
                Command = new Command<ContentView>((bar) =>
                {
                    // Dividing and multiplying by the same width gives back the bar's own
                    // TranslationX, up to rounding; a tapped bar at -120 moves everything right by
                    // 120.
                    var correction = this.TotalItemWidth * (bar.TranslationX / this.TotalItemWidth);

                    // Walks the first ItemsSource.Count children of each grid by index, so bars
                    // and labels must be in item order.
                    for (int i = 0; i < this.ItemsSource.Count; i++)
                    {
                        contentGrid.Children[i].TranslationX -= correction;
                        legendGrid.Children[i].TranslationX -= correction;
                    }

                    PerformSelection();
                })
            };

            currentBar.GestureRecognizers.Add(this.itemTapGesture);
        }

        /// <summary>
        /// Reuses the legend label builder for the numeric value, then puts it at the top of the
        /// bar and makes it input transparent so taps reach the bar.
        /// </summary>
        private ContentView CreateBarValueLabel(HorizontalBarEntry value)
        {
            // Bar
            var currentBarView = CreateBarLabel(value.Value.ToString());
            currentBarView.InputTransparent = true;
            currentBarView.VerticalOptions = LayoutOptions.Start;
            currentBarView.Margin = new Thickness(0, 5, 0, 0);
            ((Label)currentBarView.Content).TextColor = this.ChartTextColor;
            ((Label)currentBarView.Content).FontSize = this.BarFontSize;

            return currentBarView;
        }

        /// <summary>
        /// Labels get the same width as a bar, so with the same TranslationX each lines up under or
        /// inside its bar.
        /// </summary>
        private ContentView CreateBarLabel(string value)
        {
            var grid = new ContentView()
            {
                HorizontalOptions = IsInteractive ? LayoutOptions.Center : LayoutOptions.End,
                WidthRequest = this.ColumnWidth > 0 ? this.ColumnWidth : (((this.contentGrid.Width - this.ColumnSpacing * this.ItemsSource.Count)) - this.ColumnSpacing) / this.ItemsSource.Count,
                VerticalOptions = LayoutOptions.Center,
                Content = new Label()
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = this.LegendTextColor,
                    Text = value,
                    FontSize = this.LegendFontSize
                }
            };

            return grid;
        }

        /// <summary>
        /// Positions a dashed line by bottom margin: Average * (content height - BarTopMargin) /
        /// Maximum - 2. That is 50 * 180 / 100 - 2 = 88 for Average 50, Maximum 100, height 200 and
        /// BarTopMargin 20.
        /// </summary>
        private BoxView CreateAverageLine()
        {
            var avgLine = new DashedLineView
            {
                BackgroundColor = this.AverageLineColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, (Average * (this.contentGrid.Height - this.BarTopMargin) / Maximum) - 2),
                DashWidth = this.AverageLineDashWidth,
                DashSpacing = this.AverageLineDashSpacing
            };

            Grid.SetRow(avgLine, 0);

            // In front it goes into mainGrid row 0, over the bars; otherwise it is the first child
            // of contentGrid, drawn behind the bars added after it.
            if (IsAverageLineOnFront)
                this.mainGrid.Children.Add(avgLine);
            else
                this.contentGrid.Children.Add(avgLine);

            return avgLine;
        }

        /// <summary>
        /// The selection window is the open interval of half an item either side of 0, using
        /// integer division, so a 60-wide item gives (-30, 30). With offsets changing in 15-unit
        /// steps, a bar at 15 is selected, while a bar at exactly 30 or -30 is neither selected nor
        /// reset, and no entry is raised.
        /// </summary>
        private void PerformSelection()
        {
            HorizontalBarEntry selectedEntry = null;

            // OfType<ContentView> skips the average line, which is a BoxView when it lives in
            // contentGrid.
            var currentBar = contentGrid.Children.OfType<ContentView>()
                .Where(c => c.TranslationX > -this.TotalItemWidth / 2 && c.TranslationX < this.TotalItemWidth / 2).FirstOrDefault();

            var currentLabel = (ContentView)legendGrid.Children
                .Where(c => c.TranslationX > -this.TotalItemWidth / 2 && c.TranslationX < this.TotalItemWidth / 2).FirstOrDefault();

            if (currentBar != null)
            {
                // The bar's position among the bars in contentGrid is used as the item index.
                selectedEntry = this.ItemsSource[contentGrid.Children.OfType<ContentView>().ToList().IndexOf(currentBar)];

                currentBar.BackgroundColor = ChartSelectedBarColor;
                if (ShowValueOnChart) ((Label)((ContentView)currentBar.Content).Content).TextColor = ChartSelectedTextColor;

                // Every bar outside the window gets the normal colors back; the casts assume the
                // value label built by CreateBarValueLabel.
                var disabledBars = contentGrid.Children.OfType<ContentView>()
                    .Where(c => c.TranslationX < -this.TotalItemWidth / 2 || c.TranslationX > this.TotalItemWidth / 2);

                foreach (var disabledBar in disabledBars)
                {
                    disabledBar.BackgroundColor = ChartBarColor;
                    if (ShowValueOnChart) ((Label)((ContentView)((ContentView)disabledBar).Content).Content).TextColor = ChartTextColor;
                }
            }

            // Legend labels follow the same window: bold with the selected color inside it, plain
            // outside.
            if (currentLabel != null)
            {
                ((Label)currentLabel.Content).FontAttributes = FontAttributes.Bold;
                ((Label)currentLabel.Content).TextColor = LegendSelectedTextColor;

                var disabledLabels = legendGrid.Children
                    .Where(c => c.TranslationX < -this.TotalItemWidth / 2 || c.TranslationX > this.TotalItemWidth / 2);

                foreach (var disabledLabel in disabledLabels)
                {
                    ((Label)((ContentView)disabledLabel).Content).FontAttributes = FontAttributes.None;
                    ((Label)((ContentView)disabledLabel).Content).TextColor = LegendTextColor;
                }
            }

            // Called even when no bar is in the window; LaunchSelection then does nothing.
            LaunchSelection(selectedEntry);
        }

        /// <summary>
        /// Publishes a selection through the SelectedItem property, then the event, then the
        /// command, and finally checks whether more data should be loaded.
        /// </summary>
        private void LaunchSelection(HorizontalBarEntry selectedEntry)
        {
            if (selectedEntry != null)
            {
                this.SelectedItem = selectedEntry;
                this.ItemSelected?.Invoke(this, new HorizontalBarChartItemSelectedEventArgs(selectedEntry));
                this.ItemSelectedCommand?.Execute(selectedEntry);
                CheckForMoreItems(selectedEntry);
            }
        }

        /// <summary>
        /// With 20 items and the default of 6, selecting index 14 (20 - 14 = 6) triggers a request
        /// and index 13 (7) does not. Each qualifying selection requests again.
        /// </summary>
        private void CheckForMoreItems(HorizontalBarEntry selectedEntry)
        {
            var index = this.ItemsSource.IndexOf(selectedEntry);

            if (this.ItemsSource.Count - index <= this.ElementsRemainingUntilLoadMore)
            {
                // The event carries the current last entry, while the command receives null.
                LoadMoreItems?.Invoke(this, new HorizontalBarChartLoadMoreItemsEventArgs(this.ItemsSource.LastOrDefault()));
                LoadMoreItemsCommand?.Execute(null);
            }
        }

        /// <summary>
        /// Appends bars for added entries to the left end of the strip. Notifications without new
        /// items, such as Remove or Reset, change nothing.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;

            int index = 1;
            foreach (HorizontalBarEntry item in e.NewItems)
            {
                var bar = CreateBar(item);
                var barLabel = CreateBarLabel(item.Legend);

                // The offset is one item width per loop step left of whichever bar is last in
                // contentGrid at that moment. With no bars it starts from TotalItemWidth, so the
                // first bar lands at 0; with a 60-wide item and a last bar at -120, a single added
                // entry goes to -180.
                bar.TranslationX = (this.contentGrid.Children.OfType<ContentView>().LastOrDefault()?.TranslationX ?? this.TotalItemWidth) - (index * this.TotalItemWidth);
                barLabel.TranslationX = (this.legendGrid.Children.LastOrDefault()?.TranslationX ?? this.TotalItemWidth) - (index * this.TotalItemWidth);

                contentGrid.Children.Add(bar);
                legendGrid.Children.Add(barLabel);

                index++;
            }
        }

        /// <summary>
        /// Turns continuous dragging into quarter-item steps: each time the finger moves more than
        /// SmallIncrement past the last step point, the whole strip moves BigIncrement that way,
        /// then selection is recomputed.
        /// </summary>
        private void ScrollRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (e.StatusType != GestureStatus.Running)
            {
                lastPanX = 0;
                return;
            }

            // Dragging right moves bars right, bringing later items, which sit to the left, toward
            // the center. It is allowed only while the last child is still left of center.
            if (e.TotalX - lastPanX > SmallIncrement)
            {
                // Are we trying to move behind the first element
                if (this.contentGrid.Children.LastOrDefault()?.TranslationX < 0)
                {
                    // Bars and labels move by the same step so each label stays under its bar.
                    foreach (var bar in contentGrid.Children)
                    {
                        bar.TranslationX += BigIncrement;
                    }

                    foreach (var label in legendGrid.Children)
                    {
                        label.TranslationX += BigIncrement;
                    }
                }

                // The step point advances whenever a step is attempted, even when the edge check
                // blocked the shift.
                lastPanX = e.TotalX;
            }
            else if (e.TotalX - lastPanX < -SmallIncrement)
            {
                // Are we trying to move behind behind the last element
                if (this.contentGrid.Children.FirstOrDefault()?.TranslationX > 0)
                {
                    // Dragging left is allowed only while the first child is right of center, so
                    // the first item cannot move past the middle.
                    foreach (var bar in contentGrid.Children)
                    {
                        bar.TranslationX -= BigIncrement;
                    }

                    foreach (var label in legendGrid.Children)
                    {
                        label.TranslationX -= BigIncrement;
                    }
                }

                lastPanX = e.TotalX;
            }

            // Runs on every Running update, including those that took no step, so ItemSelected may
            // fire repeatedly for the same entry.
            PerformSelection();
        }

        /// <summary>
        /// Unhooks the handlers this control added. The CollectionChanged handler is attached only
        /// in interactive mode, hence the IsInteractive check; the recognizers themselves stay
        /// attached.
        /// </summary>
        public void Dispose()
        {
            if (this.scrollRecognizer != null)
            {
                this.scrollRecognizer.PanUpdated -= ScrollRecognizer_PanUpdated;
            }
            if (IsInteractive && ItemsSource != null)
            {
                this.ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
            }
        }
    }
}
