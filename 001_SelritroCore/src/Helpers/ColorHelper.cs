/*
 * Reads theme colors by key from the application resources, which are captured when the class is
 * first used; Application.Current must already exist at that point.
 */
using Xamarin.Forms;

namespace Selritro.Core.Helpers
{
    public static class ColorHelper
    {
        private static readonly ResourceDictionary resources;

        static ColorHelper()
        {
            resources = Application.Current.Resources;
        }

        public static Color Theme(string key)
        {
            return (Color)resources[key];
        }
    }
}
