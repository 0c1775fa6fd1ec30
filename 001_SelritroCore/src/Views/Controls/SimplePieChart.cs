/*
 * Declares the bindable state for a ring- or pie-style progress chart, on top of BoxView: a
 * foreground and inner colour, a stroke width and a percentage. Both colour defaults are read from
 * Application.Current.Resources inside static field initializers. Those lookups therefore run when
 * the type is first initialized, so the application and its "Owned" and "OwnedProgressBackground"
 * keys must already exist before any SimplePieChart is created. A missing key makes the
 * ResourceDictionary indexer throw, and the type then fails to initialize.
 */
using System;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SimplePieChart : BoxView
    {
        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }
        /// <summary>
        /// The resource lookup happens once, when the type is first used, so later changes to this
        /// resource are not picked up as the default.
        /// </summary>
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(propertyName: "ForegroundColor", returnType: typeof(Color), declaringType: typeof(SimplePieChart), defaultValue: (Color)Xamarin.Forms.Application.Current.Resources["Owned"], defaultBindingMode: BindingMode.TwoWay);

        public Color InnerColor
        {
            get => (Color)GetValue(InnerColorProperty);
            set => SetValue(InnerColorProperty, value);
        }
        public static readonly BindableProperty InnerColorProperty = BindableProperty.Create(propertyName: "InnerColor", returnType: typeof(Color), declaringType: typeof(SimplePieChart), defaultValue: (Color)Xamarin.Forms.Application.Current.Resources["OwnedProgressBackground"], defaultBindingMode: BindingMode.TwoWay);

        public double StrokeWidth
        {
            get => (double)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }
        /// <summary>
        /// Default stroke width is 6 device-independent units.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(propertyName: "StrokeWidth", returnType: typeof(double), declaringType: typeof(SimplePieChart), defaultValue: 6d, defaultBindingMode: BindingMode.TwoWay);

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
        /// Starts at 0, and bound sources receive updates through the two-way default.
        /// </summary>
        public static readonly BindableProperty PercentageProperty = BindableProperty.Create(propertyName: "Percentage", returnType: typeof(double), declaringType: typeof(SimplePieChart), defaultValue: 0d, defaultBindingMode: BindingMode.TwoWay);
    }
}
