// Stand-in for the DLToolkit FlowListView fork that was compiled into Selritro.Core, whose source is lost: a ListView
// that lays FlowItemsSource out in rows of equal columns, each item made from FlowColumnTemplate. FlowColumnExpand,
// IFlowViewCell and Epsilon stay in the app's FlowListViewTypes.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// List of items shown several to a row, each made from FlowColumnTemplate.
    /// </summary>
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowItemsSourceProperty = BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null, BindingMode.TwoWay, propertyChanged: OnFlowItemsSourceChanged);
        public static readonly BindableProperty FlowColumnTemplateProperty = BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty FlowColumnMinWidthProperty = BindableProperty.Create(nameof(FlowColumnMinWidth), typeof(double), typeof(FlowListView), 50d, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty FlowMinColumnCountProperty = BindableProperty.Create(nameof(FlowMinColumnCount), typeof(int), typeof(FlowListView), 1, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty FlowColumnSpacingProperty = BindableProperty.Create(nameof(FlowColumnSpacing), typeof(double), typeof(FlowListView), 0d, propertyChanged: OnLayoutChanged);
        public static readonly BindableProperty FlowItemMarginProperty = BindableProperty.Create(nameof(FlowItemMargin), typeof(Thickness), typeof(FlowListView), default(Thickness), propertyChanged: OnLayoutChanged);

        private readonly ObservableCollection<FlowRow> rows = new ObservableCollection<FlowRow>();
        private double columnWidth = -1;

        public FlowListView()
        {
            SelectionMode = ListViewSelectionMode.None;
            ItemTemplate = new DataTemplate(() => new FlowRowCell(this));
            ItemsSource = rows;
            ItemAppearing += OnRowAppearing;
        }

        /// <summary>Raised for each item of a row that comes into view; Item is the item, not the row.</summary>
        public event EventHandler<ItemVisibilityEventArgs> FlowItemAppearing;

        /// <summary>Raised when the column width changes.</summary>
        public event EventHandler<ColumnsChangedEventArgs> FlowColumnSizeChanged;

        public IList FlowItemsSource
        {
            get => (IList)GetValue(FlowItemsSourceProperty);
            set => SetValue(FlowItemsSourceProperty, value);
        }

        public DataTemplate FlowColumnTemplate
        {
            get => (DataTemplate)GetValue(FlowColumnTemplateProperty);
            set => SetValue(FlowColumnTemplateProperty, value);
        }

        /// <summary>Kept for the XAML; columns always share the width evenly, as with None.</summary>
        public FlowColumnExpand FlowColumnExpand { get; set; } = FlowColumnExpand.None;

        public double FlowColumnMinWidth
        {
            get => (double)GetValue(FlowColumnMinWidthProperty);
            set => SetValue(FlowColumnMinWidthProperty, value);
        }

        public int FlowMinColumnCount
        {
            get => (int)GetValue(FlowMinColumnCountProperty);
            set => SetValue(FlowMinColumnCountProperty, value);
        }

        /// <summary>Gap between columns, in units.</summary>
        public double FlowColumnSpacing
        {
            get => (double)GetValue(FlowColumnSpacingProperty);
            set => SetValue(FlowColumnSpacingProperty, value);
        }

        /// <summary>Margin around each item.</summary>
        public Thickness FlowItemMargin
        {
            get => (Thickness)GetValue(FlowItemMarginProperty);
            set => SetValue(FlowItemMarginProperty, value);
        }

        /// <summary>Kept for the XAML; rows are always a Grid.</summary>
        public bool FlowUseAbsoluteLayoutInternally { get; set; }

        /// <summary>Columns per row: as many as FlowColumnMinWidth fits in the width, at least FlowMinColumnCount.</summary>
        public int ColumnCount
        {
            get
            {
                int min = Math.Max(1, FlowMinColumnCount);
                return Width > 0 && FlowColumnMinWidth > 0 ? Math.Max(min, (int)Math.Floor(Width / FlowColumnMinWidth)) : min;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            Relayout(false);
        }

        private static void OnFlowItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (FlowListView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= view.OnItemsChanged;
            }
            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += view.OnItemsChanged;
            }
            view.Regroup(false);
        }

        private static void OnLayoutChanged(BindableObject bindable, object oldValue, object newValue) => ((FlowListView)bindable).Relayout(true);

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Regroup(false);

        private void Relayout(bool rebuildRows)
        {
            if (Width > 0)
            {
                int n = ColumnCount;
                double width = (Width - FlowColumnSpacing * (n - 1)) / n - FlowItemMargin.HorizontalThickness;
                if (Math.Abs(width - columnWidth) > Epsilon.DoubleValue)
                {
                    columnWidth = width;
                    var args = new ColumnsChangedEventArgs(width);
                    FlowColumnSizeChanged?.Invoke(this, args);
                    if (args.FixedHeight > 0)
                    {
                        RowHeight = (int)Math.Ceiling(args.FixedHeight + FlowItemMargin.VerticalThickness);
                    }
                }
            }
            Regroup(rebuildRows);
        }

        /// <summary>
        /// Groups the items into rows, changing only rows whose items differ so paging keeps the scroll position.
        /// </summary>
        private void Regroup(bool rebuildRows)
        {
            int n = ColumnCount;
            // Items are always split into flat rows here, even when IsGroupingEnabled is set;
            // DLToolkit's FlowListView can instead group FlowItemsSource into sections when
            // grouping is enabled.
            var items = FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var grouped = new List<FlowRow>();
            for (int i = 0; i < items.Count; i += n)
            {
                grouped.Add(new FlowRow(items.GetRange(i, Math.Min(n, items.Count - i)), n));
            }
            if (rebuildRows)
            {
                rows.Clear();
            }
            for (int i = 0; i < grouped.Count; i++)
            {
                if (i >= rows.Count)
                {
                    rows.Add(grouped[i]);
                }
                else if (!rows[i].SameAs(grouped[i]))
                {
                    rows[i] = grouped[i];
                }
            }
            while (rows.Count > grouped.Count)
            {
                rows.RemoveAt(rows.Count - 1);
            }
        }

        private void OnRowAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item is FlowRow row && FlowItemAppearing != null)
            {
                int first = rows.IndexOf(row) * row.Columns;
                for (int i = 0; i < row.Count; i++)
                {
                    FlowItemAppearing(this, new ItemVisibilityEventArgs(row[i], first + i));
                }
            }
        }

        /// <summary>Makes one column's view for an item.</summary>
        internal View CreateItemView(object item)
        {
            var template = FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : FlowColumnTemplate;
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new ContentView();
            view.BindingContext = item;
            if (FlowItemMargin != default(Thickness))
            {
                view.Margin = FlowItemMargin;
            }
            return view;
        }

        /// <summary>One row: up to Columns items.</summary>
        private sealed class FlowRow : List<object>
        {
            public FlowRow(IEnumerable<object> items, int columns) : base(items)
            {
                Columns = columns;
            }

            public int Columns { get; }

            public bool SameAs(FlowRow other) => Columns == other.Columns && this.SequenceEqual(other);
        }

        /// <summary>Cell showing a row as a Grid of equal columns.</summary>
        private sealed class FlowRowCell : ViewCell
        {
            private readonly FlowListView owner;

            public FlowRowCell(FlowListView owner)
            {
                this.owner = owner;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                if (!(BindingContext is FlowRow row))
                {
                    View = null;
                    return;
                }
                var grid = new Grid { ColumnSpacing = owner.FlowColumnSpacing, RowSpacing = 0, Padding = 0 };
                for (int i = 0; i < row.Columns; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                }
                for (int i = 0; i < row.Count; i++)
                {
                    grid.Children.Add(owner.CreateItemView(row[i]), i, 0);
                }
                View = grid;
            }
        }
    }
}
