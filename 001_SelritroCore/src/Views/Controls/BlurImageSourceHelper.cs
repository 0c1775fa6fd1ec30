/*
 * Stores blur settings as attached bindable properties on an ImageSource itself, so the settings
 * travel with the source object rather than with any view. SetBlur writes all three values in one
 * call. The Get methods read them back and yield false, 25 and 0.7 for a source that was never
 * tagged.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public static class BlurImageSourceHelper
    {
        public static readonly BindableProperty HasBlurProperty =
            BindableProperty.CreateAttached("HasBlur", typeof(bool), typeof(ImageSource), false);

        public static readonly BindableProperty BlurRadiusProperty =
            BindableProperty.CreateAttached("BlurRadius", typeof(int), typeof(ImageSource), 25);

        public static readonly BindableProperty BlurDarkProperty =
            BindableProperty.CreateAttached("BlurDark", typeof(double), typeof(ImageSource), 0.7);

        /// <summary>
        /// The dark parameter defaults to 0, not to the attached property's 0.7, so SetBlur(true)
        /// alone stores a darkness of 0.
        /// </summary>
        public static void SetBlur(this ImageSource source, bool blur, int radius = 25, double dark = 0)
        {
            source.SetValue(HasBlurProperty, blur);
            source.SetValue(BlurRadiusProperty, radius);
            source.SetValue(BlurDarkProperty, dark);
        }

        /// <summary>
        /// Each getter casts to the type its property was created with, matching what SetBlur
        /// writes.
        /// </summary>
        public static bool GetHasBlur(this ImageSource source)
        {
            return (bool)source.GetValue(HasBlurProperty);
        }

        public static int GetBlurRadius(this ImageSource source)
        {
            return (int)source.GetValue(BlurRadiusProperty);
        }

        public static double GetBlurDark(this ImageSource source)
        {
            return (double)source.GetValue(BlurDarkProperty);
        }
    }
}
