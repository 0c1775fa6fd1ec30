/*
 * Shows or hides pie chart parts based on progress. It returns the parameter's visibility once
 * progress reaches 1 and the opposite below that.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class PieChartProgressToVisibilityConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool shouldBeVisible = true;
			// The true default is kept when the parameter is missing or not "true"/"false".
			if (!bool.TryParse((string)parameter, out shouldBeVisible)) shouldBeVisible = true;

			// Null counts as zero progress, and text that double.TryParse rejects also ends up as
			// 0.
			if (value == null)
				value = 0;
			double doubleValue = 0;
			double.TryParse(value.ToString(), out doubleValue);
			// For example, with no parameter 0.5 gives false and 1.0 gives true, and with "false"
			// the results swap.
			if (doubleValue < 1)
				return !shouldBeVisible;
				
			return shouldBeVisible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
