/*
 * Adds four bindable styling values to a TableView: group header color, group header separator
 * color, text color and font size. The properties are created in the static constructor, which
 * runs before any instance is used, so the static fields are set before the wrappers call
 * GetValue. The class itself only stores these values and never reads them.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ColoredTableView : TableView
    {
        public static BindableProperty GroupHeaderColorProperty;
        public static BindableProperty GroupHeaderSeparatorColorProperty;
        public static BindableProperty TextColorProperty;
        public static BindableProperty FontSizeProperty;

        public Color GroupHeaderColor
        {
            get => (Color)GetValue(GroupHeaderColorProperty);
            set => SetValue(GroupHeaderColorProperty, value);
        }

        public Color GroupHeaderSeparatorColor
        {
            get => (Color)GetValue(GroupHeaderSeparatorColorProperty);
            set => SetValue(GroupHeaderSeparatorColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public float FontSize
        {
            // The getter unboxes to float, matching the declared property type.
            get => (float)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public ColoredTableView() : base()
        {
        }

        static ColoredTableView()
        {
            GroupHeaderColorProperty = BindableProperty.Create(nameof(GroupHeaderColor), typeof(Color), typeof(ColoredTableView), Color.White, BindingMode.TwoWay);
            GroupHeaderSeparatorColorProperty = BindableProperty.Create(nameof(GroupHeaderSeparatorColor), typeof(Color), typeof(ColoredTableView), Color.White, BindingMode.TwoWay);
            TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ColoredTableView), Color.White, BindingMode.TwoWay);
            // The default is cast to float so it matches the declared type; all four properties
            // bind two-way by default.
            FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(float), typeof(ColoredTableView), (float)14, BindingMode.TwoWay);
        }
    }
}
