/*
 * Picks the app culture from the device culture reported by the platform ILocalizeService: English
 * devices map to culture 9, and every other language maps to the fallback culture 10. UpdateLocale
 * then sets the string resources' culture, passes it back to the service, and installs the
 * matching English or Spanish DateHelper formats. SetCurrentLocale must therefore run before
 * DateHelper formats anything.
 */
using System.Globalization;
using Selritro.Core.Services;
using Xamarin.Forms;

namespace Selritro.Core.Helpers
{
    public static class LocalizeHelper
    {
        public static void SetCurrentLocale()
        {
            UpdateLocale(FindNearestCulture(DependencyService.Get<ILocalizeService>().GetCurrentCultureInfo()));
        }

        static void UpdateLocale(CultureInfo culture)
        {
            var localizedService = DependencyService.Get<ILocalizeService>();
            Strings.Strings.Culture = culture;
            localizedService.SetLocale(Strings.Strings.Culture);

            if (culture.TwoLetterISOLanguageName == "en")
            {
                DateHelper.CurrentFormat = Services.LocalizeService.LocalizedDateFormat.English();
            }
            else
            {
                DateHelper.CurrentFormat = Services.LocalizeService.LocalizedDateFormat.Spanish();
            }
        }

        static CultureInfo FindNearestCulture(CultureInfo culture)
        {
            if (culture.TwoLetterISOLanguageName == "en")
            {
                return new CultureInfo(9, false);
            }

            // General fallback
            else
            {
                return new CultureInfo(10, false);
            }
        }
    }
}
