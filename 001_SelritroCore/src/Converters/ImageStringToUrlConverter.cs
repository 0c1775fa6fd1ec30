/*
 * Turns a bound image string into an absolute URL by handing it to ImageHelper.ToAbsoluteImageUrl
 * together with an image type read from the converter parameter as an integer. A null value gives
 * an empty string.
 */
using System;
using System.Globalization;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class ImageStringToUrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // If the parameter text is not an integer, TryParse leaves x at 0 and the ImageType
            // with value 0 is passed on.
            int.TryParse(parameter.ToString(), out int x);
            var imageType = (CommonEnums.ImageType)x;
            return ImageHelper.ToAbsoluteImageUrl(value.ToString(), imageType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
