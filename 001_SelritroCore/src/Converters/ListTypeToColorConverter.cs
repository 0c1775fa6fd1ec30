/*
 * Maps a list type to a colour from the running application's resource dictionary, for use as a
 * Xamarin.Forms binding converter.
 */
using System;
using System.Globalization;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class ListTypeToColorConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The bound value must be a ListType, or this cast throws.
			var listType = (CommonEnums.ListType)value;
			// Any list type other than the two handled below stays transparent.
			Color color = Color.Transparent;

			if (listType == CommonEnums.ListType.Crossover)
			{
				color = (Color)Application.Current.Resources["ListTypeCrossover"];
			}
			else if (listType == CommonEnums.ListType.ReadingGuide)
			{
				color = (Color)Application.Current.Resources["ListTypeReadingGuide"];
			}

			return color;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
