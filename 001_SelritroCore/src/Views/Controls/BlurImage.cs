/*
 * An Image that blurs whatever source it is given. On iOS it also turns on the platform's dark
 * blur style, and whenever Source changes it tags the new ImageSource with the current Radius and
 * Darker through BlurImageSourceHelper.SetBlur.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System.Runtime.CompilerServices;

namespace Selritro.Core.Views.Controls
{
    public class BlurImage : Image
    {
        public int Radius { get; set; } = 25;
        public double Darker { get; set; } = 0.7;

        public BlurImage() {
            this.On<iOS>().UseBlurEffect(BlurEffectStyle.Dark);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Radius and Darker are read only at the moment Source changes, so set them before
            // assigning Source; changing them afterwards leaves the values already on the source
            // untouched.
            if (propertyName == SourceProperty.PropertyName && Source != null)
            {
                Source.SetBlur(true, Radius, Darker);
            }

            base.OnPropertyChanged(propertyName);
        }
    }
}
