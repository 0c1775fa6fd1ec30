/*
 * Binding converter that returns true when the bound value and the parameter read as the same
 * integer.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class IntEqualityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            int parameterValue = 0;
            int currentValue = 0;

            // Unparsable text leaves 0, so a value of "abc" with a null parameter compares 0 with
            // 0 and returns true. A null value throws instead.
            int.TryParse(value.ToString(), out currentValue);
            if (parameter != null)
                int.TryParse(parameter.ToString(), out parameterValue);

            if (currentValue == parameterValue)
                result = true;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
