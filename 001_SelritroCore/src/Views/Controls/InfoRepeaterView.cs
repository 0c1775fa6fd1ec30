/*
 * Renders a sequence of key/value pairs as a single Grid row of figures. Every bindable property
 * shares OnLayoutPropertyChanged, which calls BuildItems; that method throws away all children and
 * column definitions and creates them again. The colors, sizes and flags are read only while
 * building, so changing one of them rebuilds the whole row. No RowDefinitions are added, so
 * everything sits in one implicit row whose height comes from the tallest item.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Row of figures: one equal-width column per item, the Value as a big number over the Key as
    /// its caption, with a thin separator between columns. The row is rebuilt whenever
    /// ItemsSource or any of the styling properties changes.
    /// </summary>
    public class InfoRepeaterView : Grid
    {
        #region Bindable properties

        /// <summary>
        /// A rebuild happens only when the property is assigned. Changing the contents of the same
        /// collection leaves the row as it was, because nothing else calls BuildItems.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<KeyValuePair<string, string>>), typeof(InfoRepeaterView), null, propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// The defaultValueCreator resolves the theme color for each instance instead of storing
        /// one fixed value on the property.
        /// </summary>
        public static readonly BindableProperty NumberTextColorProperty =
            BindableProperty.Create(nameof(NumberTextColor), typeof(Color), typeof(InfoRepeaterView), defaultValueCreator: (b) => ColorHelper.Theme("Title"), propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty CaptionTextColorProperty =
            BindableProperty.Create(nameof(CaptionTextColor), typeof(Color), typeof(InfoRepeaterView), defaultValueCreator: (b) => ColorHelper.Theme("Subtitle"), propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(InfoRepeaterView), defaultValueCreator: (b) => ColorHelper.Theme("Separator"), propertyChanged: OnLayoutPropertyChanged);

        /// <summary>
        /// This is a double, so XAML or code must supply a double; the default 28 is written as 28d
        /// for that reason.
        /// </summary>
        public static readonly BindableProperty NumberFontSizeProperty =
            BindableProperty.Create(nameof(NumberFontSize), typeof(double), typeof(InfoRepeaterView), 28d, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty UseCondensedFontProperty =
            BindableProperty.Create(nameof(UseCondensedFont), typeof(bool), typeof(InfoRepeaterView), true, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty UseSingleLineCaptionsProperty =
            BindableProperty.Create(nameof(UseSingleLineCaptions), typeof(bool), typeof(InfoRepeaterView), false, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty CaptionHorizontalMarginProperty =
            BindableProperty.Create(nameof(CaptionHorizontalMargin), typeof(double), typeof(InfoRepeaterView), 8d, propertyChanged: OnLayoutPropertyChanged);

        #endregion

        #region Constructors

        /// <summary>
        /// Zero spacing makes the 1-unit separator columns the only gaps between the figures.
        /// </summary>
        public InfoRepeaterView()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Key is the caption and Value the number, e.g. ("Total", "120").
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ItemsSource
        {
            get => (IEnumerable<KeyValuePair<string, string>>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color NumberTextColor
        {
            get => (Color)GetValue(NumberTextColorProperty);
            set => SetValue(NumberTextColorProperty, value);
        }

        public Color CaptionTextColor
        {
            get => (Color)GetValue(CaptionTextColorProperty);
            set => SetValue(CaptionTextColorProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        public double NumberFontSize
        {
            get => (double)GetValue(NumberFontSizeProperty);
            set => SetValue(NumberFontSizeProperty, value);
        }

        public bool UseCondensedFont
        {
            get => (bool)GetValue(UseCondensedFontProperty);
            set => SetValue(UseCondensedFontProperty, value);
        }

        public bool UseSingleLineCaptions
        {
            get => (bool)GetValue(UseSingleLineCaptionsProperty);
            set => SetValue(UseSingleLineCaptionsProperty, value);
        }

        /// <summary>
        /// Space kept on each side of every column's number and caption. Hosts that need the
        /// figures flush with their own edges give the view this much negative margin.
        /// </summary>
        public double CaptionHorizontalMargin
        {
            get => (double)GetValue(CaptionHorizontalMarginProperty);
            set => SetValue(CaptionHorizontalMarginProperty, value);
        }

        #endregion

        #region Private methods

        static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((InfoRepeaterView)bindable).BuildItems();
        }

        /// <summary>
        /// Item i goes in column 2i and the separator before it in column 2i - 1, so n items take
        /// 2n - 1 columns: star columns for the figures and 1-unit columns for the separators.
        /// </summary>
        void BuildItems()
        {
            // Both collections are cleared before the null check, so setting ItemsSource to null
            // empties the view.
            Children.Clear();
            ColumnDefinitions.Clear();

            if (ItemsSource == null)
            {
                return;
            }

            // A single counter places both separators and items, so each new column definition's
            // index matches the column set on its child.
            var column = 0;
            foreach (var item in ItemsSource)
            {
                // The first item gets no separator. For example, three items produce columns star,
                // 1, star, 1, star; on a 302-wide view each star column is (302 - 2) / 3 = 100.
                if (column > 0)
                {
                    ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                    var separator = new BoxView
                    {
                        WidthRequest = 1,
                        BackgroundColor = SeparatorColor,
                        VerticalOptions = LayoutOptions.Fill
                    };
                    // With VerticalOptions Fill, the separator stretches to the row height that
                    // the tallest item sets.
                    Grid.SetColumn(separator, column);
                    Children.Add(separator);
                    column++;
                }

                // This star column is added after any separator column, so its index equals the
                // current column value.
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var number = new Label
                {
                    FontSize = NumberFontSize,
                    TextColor = NumberTextColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MaxLines = 1,
                    Text = item.Value
                };
                if (UseCondensedFont)
                {
                    number.SetRobotoCondensed();
                }

                // Without a MaxLines limit, the caption can wrap and make the whole row as tall as
                // the longest caption.
                var caption = new Label
                {
                    FontSize = 14,
                    TextColor = CaptionTextColor,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = item.Key
                };
                // With single-line captions, a long key is cut with an ellipsis instead of growing
                // the row.
                if (UseSingleLineCaptions)
                {
                    caption.MaxLines = 1;
                    caption.LineBreakMode = LineBreakMode.TailTruncation;
                }

                // The margin sits inside the star column. With the default of 8, each figure is 16
                // narrower than its column.
                var itemLayout = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(CaptionHorizontalMargin, 0),
                    VerticalOptions = LayoutOptions.Start,
                    Children = { number, caption }
                };
                Grid.SetColumn(itemLayout, column);
                Children.Add(itemLayout);
                // Increments after each item, so the next separator lands in the column right
                // after it.
                column++;
            }
        }

        #endregion
    }
}
