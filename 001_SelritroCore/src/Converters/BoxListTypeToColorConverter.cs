/*
 * Binding converter that colors an item red when its numeric value matches the converter parameter
 * and light gray otherwise, both colors taken from application resources.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class BoxListTypeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = (Color)Application.Current.Resources["TextLightGray"];
            // If either side fails to parse as an integer, the gray default is kept, while a null
            // value or parameter throws on ToString.
            if (int.TryParse(value.ToString(), out int type) && int.TryParse(parameter.ToString(), out int cType))
            {
                if (type == cType)
                {
                    color = (Color)Application.Current.Resources["HighlightRed"];
                }
            }

            return color;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
