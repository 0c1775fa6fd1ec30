/*
 * Chooses the foreground colour of a reading-progress pie chart. It uses the default resource
 * colour until progress reaches 1, then the colour passed as the converter parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class PieChartProgressToForegroundColorConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Color color = (Color)Application.Current.Resources["ReadingProgressChartForegroundColor"];
			// A parameter that is not a Color makes the cast throw, and the catch keeps the
			// default resource colour.
			try
			{
				color = (Color)parameter;
			}
			catch
			{
				// In case there's no color parameter
			}
			if (value == null)
				value = 0;
			double doubleValue = 0;
			// Unparsable values leave doubleValue at 0 and show the default colour. For example,
			// 0.75 keeps the default, while 1 or more switches to the parameter colour.
			double.TryParse(value.ToString(), out doubleValue);
			return doubleValue < 1 ? (Color)Application.Current.Resources["ReadingProgressChartForegroundColor"] : color;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
