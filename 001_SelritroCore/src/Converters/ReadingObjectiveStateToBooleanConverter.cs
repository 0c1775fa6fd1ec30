using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    /// <summary>
    /// True when the ReadingObjectiveEditionState has the number given as parameter (0, 1 or 2).
    /// </summary>
    public class ReadingObjectiveStateToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && parameter != null && System.Convert.ToInt32(value) == int.Parse(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
