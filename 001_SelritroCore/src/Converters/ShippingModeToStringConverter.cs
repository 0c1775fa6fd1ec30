/*
 * Maps a shipping mode to localized text that describes how an order is delivered, for use as a
 * binding converter.
 */
using System;
using System.Globalization;
using Selritro.Core.Common;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Converters
{
	public class ShippingModeToStringConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// ASM maps to the courier text and Correos to the post office text, and any other mode
			// gives an empty string. The cast throws if the value is not a ShippingMode.
			switch ((ShippingMode)value)
			{
				case ShippingMode.ASM:
					return Strings.Strings.ByCourier;
				case ShippingMode.Correos:
					return Strings.Strings.ByPostOffice;
				default:
					return String.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back yields an empty string.
			return String.Empty;
		}
		#endregion
	}
}
