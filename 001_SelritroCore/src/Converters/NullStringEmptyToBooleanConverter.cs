/*
 * Converts a string to a boolean for bindings, and the string parameter chooses which result
 * stands for blank text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class NullStringEmptyToBooleanConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var text = (string)value;

			bool parameterValue = false;
			bool.TryParse((string)parameter, out parameterValue);

			// With parameter "true", null, empty or whitespace-only text gives true and any other
			// text false. A missing or unparsable parameter acts as "false", so non-blank text
			// gives true.
			bool state = !parameterValue;
			if (string.IsNullOrWhiteSpace(text))
			{
				state = parameterValue;
			}

			return state;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
