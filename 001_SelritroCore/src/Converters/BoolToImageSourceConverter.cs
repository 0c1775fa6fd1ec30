using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class BoolToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return "";
            }

            if (value == null)
            {
                return $"{parameter}_off.png";
            }

            // The cast throws if the bound value is neither null nor a bool.
            if ((bool)value)
            {
                return $"{parameter}_on.png";
            }
            else
            {
                return $"{parameter}_off.png";
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
