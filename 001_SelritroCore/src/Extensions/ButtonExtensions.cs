/*
 * Gives a button a medium-weight look: on Android the font family becomes the system medium
 * family, while on other platforms the text is made bold and the family is left as it was.
 */
using System.Linq.Expressions;
using Xamarin.Forms;

namespace Selritro.Core.Extensions
{
    public static class ButtonExtensions
    {
        const string ROBOTO_MEDIUM = "sans-serif-medium";

        public static void SetFontWeightMedium(this Button self)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                self.FontFamily = ROBOTO_MEDIUM;
            }
            else
            {
                self.FontAttributes = FontAttributes.Bold;
            }
        }

    }
}
