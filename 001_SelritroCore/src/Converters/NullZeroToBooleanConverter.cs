/*
 * Maps a bound value to a boolean: null or numeric zero yields the parameter's boolean, any other
 * value its negation; ConvertBack returns null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class NullZeroToBooleanConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool parameterValue = false;
			// A missing or unparsable parameter leaves false, so null or zero give false and other
			// values give true.
			bool.TryParse((string)parameter, out parameterValue);

			// As NullToBooleanConverter, with a number of zero counting as null.
			if (value == null || System.Convert.ToDouble(value, CultureInfo.InvariantCulture) == 0)
			{
				return parameterValue;
			}

			return !parameterValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
