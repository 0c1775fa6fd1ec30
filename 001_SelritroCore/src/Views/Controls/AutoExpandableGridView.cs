/*
 * Lays out the items of a bound collection in a grid whose column count and item size follow the
 * control's own width. A width change (only when positive and different from the last one)
 * recomputes columns, item size, spacing and per-column extra units in InitializeControl, then
 * clears the grid and refills it. A new ItemsSource or a collection change runs the same fill
 * through AddItems. AddItems keeps a running column/row cursor so appended items continue after
 * the last one, which is why ResetList must run before any refill from the start. Dispose detaches
 * the size and collection handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AutoExpandableGridView : Grid, IDisposable
    {
        /// <summary>
        /// Binds OneWayToSource, so the column count computed from the width flows out to the
        /// binding target rather than in; it stays 0 until the first width is known.
        /// </summary>
        public static readonly BindableProperty ColumnsProperty = BindableProperty.Create(
            nameof(Columns), typeof(int), typeof(AutoExpandableGridView), defaultValue: 0, defaultBindingMode: BindingMode.OneWayToSource);


        /// <summary>
        /// Changes go through OnItemsSourceChanged; the code casts the value to
        /// IEnumerable&lt;object&gt; before enumerating it.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable<object>), typeof(AutoExpandableGridView), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// Not a final item width: it only feeds the column-count estimate in InitializeControl
        /// together with NewColumnWidthFactor and SpacingRequest.
        /// </summary>
        public double ItemWidthRequest { get; set; } = 110;

        public double SpacingRequest { get; set; } = 10;

        public int MinColumns { get; set; } = 3;

        public int MaxColumns { get; set; } = 6;

        public double NewColumnWidthFactor { get; set; } = 1.5;

        /// <summary>
        /// Used only when AutoHeight is on and ItemHeightRequest is null: height = round(itemWidth
        /// * 1.52) + ExtraHeight, e.g. 126 gives 192.
        /// </summary>
        public double CoverAspectRatio { get; set; } = 1.52;

        public bool AutoHeight { get; set; } = true;

        public bool AutoRowSpacing { get; set; } = true;

        /// <summary>
        /// Remembers the last width handled so repeated SizeChanged events at the same width don't
        /// rebuild the grid.
        /// </summary>
        private double previousWidth;
        private double itemWidth;
        private double itemHeight;
        /// <summary>
        /// Extra 0 or 1 unit per column that absorbs rounding leftovers; it stays null until the
        /// first InitializeControl, so AddItems does nothing before a width is known.
        /// </summary>
        private int[] itemsMargin;
        /// <summary>
        /// Cursor for the next free cell; it only moves forward, and ResetList puts it back to 0,0.
        /// </summary>
        private int currentCol;
        private int currentRow;
        /// <summary>
        /// Set while AddItems runs; AddItems returns early and ResetItemsSource skips a source
        /// change when it is set.
        /// </summary>
        private bool isWorking;
        public static readonly BindableProperty SelectedItemCommandProperty = BindableProperty.Create(
            nameof(SelectedItemCommand), typeof(ICommand), typeof(AutoExpandableGridView));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            nameof(ItemTemplate), typeof(DataTemplate), typeof(AutoExpandableGridView), defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// No layout work happens here; columns and sizes are computed once SizeChanged reports a
        /// positive width.
        /// </summary>
        public AutoExpandableGridView()
        {
            SizeChanged += OnSizeChanged;
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }
        public ICommand SelectedItemCommand
        {
            get { return (ICommand)GetValue(SelectedItemCommandProperty); }
            set { SetValue(SelectedItemCommandProperty, value); }
        }

        /// <summary>
        /// When set, overrides the aspect-ratio height. When it is null and AutoHeight is off,
        /// itemHeight keeps its earlier value and rows are sized Auto.
        /// </summary>
        public double? ItemHeightRequest { get; set; }

        /// <summary>
        /// 0 means no row limit; otherwise AddItems stops once the cursor reaches this row.
        /// </summary>
        public int MaxRows { get; set; } = 0;

        public double ExtraHeight { get; set; } = 0;

        /// <summary>
        /// When the first fill has fewer items than columns, places them in one centered horizontal
        /// row instead of grid cells.
        /// </summary>
        public bool OneRowCenterAlign { get; set; }

        private StackLayout centeredRow;

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((AutoExpandableGridView)bindable).ResetItemsSource(oldValue, newValue);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (Width > 0 && previousWidth != Width)
            {
                previousWidth = Width;
                InitializeControl();
                if (ItemsSource != null)
                {
                    // Clears the old cells first so the cursor restarts at row 0 with the new
                    // column count.
                    if (Children.Count > 0)
                        ResetList();
                    var items = (IEnumerable<object>)ItemsSource;
                    if (items.Any())
                        AddItems(items.ToList());
                }
            }
        }

        /// <summary>
        /// Only Add is handled incrementally, because the cursor can only append. Replace, Remove,
        /// Move and Reset shift positions, so the whole grid is cleared and rebuilt from the
        /// source.
        /// </summary>
        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    ResetList();
                    AddItems(((IEnumerable<object>)ItemsSource).ToList());
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    var newItems = new List<object>();
                    foreach (var item in e.NewItems)
                    {
                        newItems.Add(item);
                    }
                    AddItems(newItems);
                    break;
                default:
                    break;
            }
        }

        private void InitializeControl()
        {
            // Example: width 402 with the defaults gives 402 / (1.5 * 110 + 10) = 2.3, rounded up
            // to 3, then clamped to 3..6, so 3 columns.
            Columns = (int)Math.Ceiling(Width / (NewColumnWidthFactor * ItemWidthRequest + SpacingRequest));

            if (Columns < MinColumns)
                Columns = MinColumns;
            else if (Columns > MaxColumns)
                Columns = MaxColumns;

            // Continuing with 402: totalWidth = 402 - 2 * 10 = 382 and itemWidth = floor(127.33) =
            // 127.
            double totalWidth = Width - ((Columns - 1) * SpacingRequest);
            itemWidth = Math.Floor(totalWidth / Columns);
            if (ItemHeightRequest != null)
                itemHeight = ItemHeightRequest.Value;
            else if (AutoHeight)
                itemHeight = Math.Round(itemWidth * CoverAspectRatio, 0) + ExtraHeight;

            ColumnSpacing = SpacingRequest;
            // Whole units left after flooring (382 - 381 = 1). Whole units per gap are added to
            // ColumnSpacing; here floor(1 / 2) = 0, so the spacing stays 10.
            double offset = totalWidth - (itemWidth * Columns);
            double newSpacing = Math.Floor(offset / (Columns - 1));
            if (newSpacing > 0)
            {
                ColumnSpacing += newSpacing;
                offset -= newSpacing * (Columns - 1);
            }

            if (AutoRowSpacing)
            {
                RowSpacing = ColumnSpacing;
            }

            // The remaining units go as 1 extra unit each to the last `offset` columns: with
            // offset 1 the widths become 127, 127, 128.
            itemsMargin = new int[Columns];
            for (var i = Columns - (int)offset; i < Columns; i++)
            {
                itemsMargin[i] = 1;
            }

            ColumnDefinitions = new ColumnDefinitionCollection();
            for (var i = 0; i < Columns; i++)
                ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = (itemWidth + itemsMargin[i])
                });
        }

        /// <summary>
        /// Appends items at the cursor. Nothing happens while another fill is running, without a
        /// template, before the first width is computed, at the row limit, or for an empty list.
        /// </summary>
        private void AddItems(List<object> items)
        {
            if (isWorking || ItemTemplate == null || itemsMargin == null)
                return;

            if ((MaxRows > 0 && currentRow >= MaxRows) || items.Count == 0)
                return;

            isWorking = true;

            // The centered row is created only when starting at row 0 with no existing centered
            // row; it spans all columns of the first row.
            if (OneRowCenterAlign && centeredRow == null && currentRow == 0 && items.Count < Columns)
            {
                centeredRow = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Spacing = ColumnSpacing };
                SetRow(centeredRow, currentRow);
                SetColumn(centeredRow, currentCol);
                SetColumnSpan(centeredRow, Columns);
                Children.Add(centeredRow);
            }

            for (var i = 0; i < items.Count; i++)
            {
                // A row definition is added each time the cursor starts a new row. Its height is
                // fixed to itemHeight with AutoHeight, otherwise Auto.
                if (currentCol == 0)
                {
                    if (RowDefinitions == null)
                        RowDefinitions = new RowDefinitionCollection();

                    RowDefinitions.Add(new RowDefinition()
                    {
                        Height = AutoHeight ? itemHeight : GridLength.Auto
                    });
                }

                var view = GetItemView(items[i]);

                // While the cursor is still on row 0, items also go into the centered row when it
                // exists, including items appended later, until the row wraps.
                if (OneRowCenterAlign && centeredRow != null && currentRow == 0)
                {
                    centeredRow.Children.Add(view);
                }
                else
                {
                    SetColumn(view, currentCol);
                    SetRow(view, currentRow);

                    Children.Add(view);
                }
                view.BindingContext = items[i];

                // Wraps the column, e.g. with 3 columns: 0, 1, 2, 0. Each wrap starts a new row.
                currentCol = (currentCol + 1) % Columns;

                if (currentCol == 0)
                {
                    currentRow++;
                    // Items beyond the row limit are dropped from this call.
                    if (MaxRows > 0 && currentRow >= MaxRows)
                        break;
                }
            }
            isWorking = false;
        }
        /// <summary>
        /// Clears all cells and row definitions and the cursor. Column definitions stay, since only
        /// InitializeControl replaces them.
        /// </summary>
        private void ResetList()
        {
            Children.Clear();
            RowDefinitions.Clear();
            currentCol = currentRow = 0;
            centeredRow = null;
        }

        /// <summary>
        /// Moves the collection-change subscription from the old source to the new one, then
        /// rebuilds the grid from the new items.
        /// </summary>
        protected virtual void ResetItemsSource(object oldValue, object newValue)
        {
            if (isWorking || oldValue == newValue)
                return;

            if (oldValue != null && oldValue is System.Collections.Specialized.INotifyCollectionChanged)
            {
                (oldValue as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;
            }
            ResetList();
            if (newValue != null)
            {
                if (ItemsSource is System.Collections.Specialized.INotifyCollectionChanged)
                {
                    (ItemsSource as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += OnCollectionChanged;
                }
                AddItems(((IEnumerable<object>)newValue).ToList());
            }
        }

        /// <summary>
        /// Reads currentCol for the margin, so it must run before AddItems advances the cursor.
        /// </summary>
        protected virtual View GetItemView(object item)
        {
            var view = ItemTemplate.CreateContent() as View;
            if (view == null)
                return null;

            view.WidthRequest = itemWidth;

            if (AutoHeight)
                view.HeightRequest = itemHeight;

            // The column's extra unit becomes a left margin, so the item stays itemWidth wide
            // inside the wider column.
            if (itemsMargin.Length > currentCol && itemsMargin[currentCol] > 0)
            {
                view.Margin = new Thickness(itemsMargin[currentCol], 0, 0, 0);
            }

            // Each tap runs the command with the item itself as its parameter.
            if (SelectedItemCommand != null)
            {
                var tapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = SelectedItemCommand,
                    CommandParameter = item
                };
                view.GestureRecognizers.Add(tapGestureRecognizer);
            }

            view.BindingContext = item;

            return view;
        }

        public void Dispose()
        {
            SizeChanged -= OnSizeChanged;
            if ((ItemsSource as System.Collections.Specialized.INotifyCollectionChanged) != null)
            {
                (ItemsSource as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= OnCollectionChanged;
            }
        }
    }
}
