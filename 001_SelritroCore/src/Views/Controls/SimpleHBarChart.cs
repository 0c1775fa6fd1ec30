/*
 * Declares the bindable state for a horizontal bar chart: a percentage and the bar's background
 * and foreground colours. The class holds no drawing code, so the bar's appearance depends on
 * whatever reads these values. All three properties use two-way binding by default, so a change
 * made on the view side is written back to a bound source.
 */
using System;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SimpleHBarChart : View
    {
        public double Percentage
        {
            get => (double)GetValue(PercentageProperty);
            set
            {
                // Math.Max(value, 0) is never below value, so this Min expression passes value
                // through unchanged.
                var coercedValue = Math.Min(value, Math.Max(value, 0));
                SetValue(PercentageProperty, coercedValue);
            }
        }
        /// <summary>
        /// Starts at 0 and, being two-way, pushes changes back to the bound source.
        /// </summary>
        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(propertyName: "Percentage", returnType: typeof(double), declaringType: typeof(SimpleHBarChart), defaultValue: 0d, defaultBindingMode: BindingMode.TwoWay);

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }
        /// <summary>
        /// No default value is given here or for the foreground colour below.
        /// </summary>
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(propertyName: "BarBackgroundColor", returnType: typeof(Color), declaringType: typeof(SimpleHBarChart), defaultBindingMode: BindingMode.TwoWay);

        public Color BarForegroundColor
        {
            get => (Color)GetValue(BarForegroundColorProperty);
            set => SetValue(BarForegroundColorProperty, value);
        }
        public static readonly BindableProperty BarForegroundColorProperty = BindableProperty.Create(propertyName: "BarForegroundColor", returnType: typeof(Color), declaringType: typeof(SimpleHBarChart), defaultBindingMode: BindingMode.TwoWay);
    }
}
