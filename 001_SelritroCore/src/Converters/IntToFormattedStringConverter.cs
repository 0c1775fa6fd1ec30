/*
 * Binding converter that reads the bound value as a number and formats it through
 * CommonFunctions.GetFormattedNumber; a null value gives an empty string.
 */
using System;
using System.Globalization;
using Selritro.Core.Common.CommonFunctions;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class IntToFormattedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            double intValue = 0;
            // Parsing uses the current culture, not the culture argument, and text that fails to
            // parse is formatted as zero.
            double.TryParse(value.ToString(), out intValue);

            return CommonFunctions.GetFormattedNumber(intValue, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
