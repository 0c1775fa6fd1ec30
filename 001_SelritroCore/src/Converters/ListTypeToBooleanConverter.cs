using System;
using System.Globalization;
using Selritro.Core.Common;
using Xamarin.Forms;


namespace Selritro.Core.Converters
{
    /// <summary>
    /// Returns false for a Personal list and true for any other list type.
    /// </summary>
    public class ListTypeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if value is not this enum boxed.
            var listType = (CommonEnums.ListType)value;
            var result = true;
            if(listType == CommonEnums.ListType.Personal)
            {
                result = false;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
