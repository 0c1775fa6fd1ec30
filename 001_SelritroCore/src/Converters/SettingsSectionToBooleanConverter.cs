/*
 * Returns true when the bound settings section equals the section named by the string parameter,
 * so one converter can drive several section-specific views.
 */
using System;
using System.Globalization;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Converters
{
	public class SettingsSectionToBooleanConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CommonEnums.SettingsSection section;
			// If the parameter does not parse, section keeps the enum's default value and then
			// matches whichever section has that value.
			Enum.TryParse((string)parameter, out section);
			return (CommonEnums.SettingsSection)value == section;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}

		#endregion
	}
}
