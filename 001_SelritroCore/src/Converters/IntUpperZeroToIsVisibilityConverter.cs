/*
 * Maps a number to a bool for visibility bindings. A value above zero returns the parameter flag,
 * and zero, negative, null or non-numeric values return its opposite. With parameter "false", for
 * example, 5 gives false and 0 gives true. ConvertBack is not supported and returns null.
 */
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class IntUpperZeroToIsVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // The true default is kept when the parameter is missing or not
            // "true"/"false".
            var result = true;
            if (!bool.TryParse((string)parameter, out result)) result = true;
            if(value == null)
            {
                value = 0;
            }

            var number = 0;
            // Text that is not a whole number, such as "2.5", fails to parse and leaves number at
            // 0, so it counts as not above zero.
            int.TryParse(value.ToString(), out number);
            
            if(number > 0)
            {
                return result;
            }
            else
            {
                return !result;
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
