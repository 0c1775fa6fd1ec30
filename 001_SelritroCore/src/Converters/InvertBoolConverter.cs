/*
 * Returns the negation of the bound value, read as a bool through its text. Anything other than
 * "true" or "false" therefore counts as false and yields true. ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;
            bool.TryParse(value.ToString(), out result);
            return !result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
