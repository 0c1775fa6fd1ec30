/*
 * Binding converter that maps a whole-number rating from 1 to 5 to one of five localized label
 * strings.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Selritro.Core.Converters
{
    public class RateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A single space rather than an empty string is returned for null, unparsable or
            // out-of-range input.
            string rateString = " ";
            if (value == null)
                return rateString;

            int intValue = 0;
            // A failed parse leaves 0, which no case matches, so input such as "x" or "4.5" falls
            // back to the space.
            int.TryParse(value.ToString(), out intValue);

            // Ratings of 0, negative numbers or anything above 5 also match no case and keep the
            // space.
            switch (intValue)
            {
                case 1:
                    rateString = Strings.Strings.ComicRateIDidNotLikeAnything;
                    break;
                case 2:
                    rateString = Strings.Strings.ComicRateIDidNotLike;
                    break;
                case 3:
                    rateString = Strings.Strings.ComicRateNotBad;
                    break;
                case 4:
                    rateString = Strings.Strings.ComicRateILikeIt;
                    break;
                case 5:
                    rateString = Strings.Strings.ComicRateLikeItALot;
                    break;
            }

            return rateString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
