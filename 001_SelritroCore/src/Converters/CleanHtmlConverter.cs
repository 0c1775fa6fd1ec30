/*
 * Binding converter that strips markup tags from bound text; converting back passes the value
 * through.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class CleanHtmlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The lazy .*? removes each tag on its own, so "<b>Hi</b>" yields "Hi".
            return Regex.Replace(value.ToString(), "<.*?>", string.Empty);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
