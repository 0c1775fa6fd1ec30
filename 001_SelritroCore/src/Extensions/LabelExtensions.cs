/*
 * Applies platform-specific fonts to labels: a medium weight (the Android system family, bold
 * elsewhere) and a condensed face named differently per platform.
 */
using Xamarin.Forms;

namespace Selritro.Core.Extensions
{
    public static class LabelExtensions
    {
        const string ROBOTO_MEDIUM = "sans-serif-medium";
        /// <summary>
        /// The Android form names the bundled font file, with the face name after the hash; other
        /// platforms use the face name alone.
        /// </summary>
        const string ROBOTO_CONDENSED_ANDROID = "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular";
        const string ROBOTO_CONDENSED_IOS = "RobotoCondensed-Regular";

        public static void SetFontWeightMedium(this Label self)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                self.FontFamily = ROBOTO_MEDIUM;
            }
            else {
                self.FontAttributes = FontAttributes.Bold;
            }
        }

        public static void SetRobotoCondensed(this Label self)
        {
            self.FontFamily = Device.RuntimePlatform == Device.Android ? ROBOTO_CONDENSED_ANDROID : ROBOTO_CONDENSED_IOS;
        }
    }
}
