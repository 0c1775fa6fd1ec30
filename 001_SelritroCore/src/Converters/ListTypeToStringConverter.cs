/*
 * Turns a list type into localized display text from the shared strings class, for use as a
 * binding converter.
 */
using System;
using System.Globalization;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class ListTypeToStringConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var listType = (CommonEnums.ListType)value;
			// Unhandled list types give an empty string rather than null, so a bound label shows
			// nothing.
			string text = "";

			if (listType == CommonEnums.ListType.Crossover)
			{
				text = Strings.Strings.Crossover;
			}
			else if (listType == CommonEnums.ListType.ReadingGuide)
			{
				text = Strings.Strings.ReadingGuide;
			}

			return text;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back always yields null.
			return null;
		}

		#endregion
	}
}
