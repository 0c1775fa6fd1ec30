/*
 * Converts a bound value to a boolean that reports whether it is null or one of three particular
 * empty collection types. The parameter can invert the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class NullToBooleanConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool parameterValue = false;
			// A missing or unparsable parameter leaves parameterValue false, so by default present
			// values give true and null or empty ones give false.
			bool.TryParse((string)parameter, out parameterValue);

			bool state = !parameterValue;
			// Only these three collection types are checked for emptiness, so any other collection
			// counts as present even when it is empty.
			if (value == null
			    || (value is ObservableCollection<Dedication> && !(value as ObservableCollection<Dedication>).Any())
			    || (value is List<Review> && !(value as List<Review>).Any())
			    || (value is List<CollectionItem> && !(value as List<CollectionItem>).Any())
			    )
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
