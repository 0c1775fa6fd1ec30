/*
 * Sets the native control's OverScrollMode to Never when the Core ScrollViewNoOverScrollEffect is
 * attached. This removes the edge glow or stretch shown at the scroll limits.
 */
using System.Linq;
using Selritro.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(Selritro.Droid.Effects.ScrollViewNoOverScrollEffect), "ScrollViewNoOverScrollEffect")]
namespace Selritro.Droid.Effects
{
    public class ScrollViewNoOverScrollEffect : PlatformEffect
    {
        /// <summary>
        /// Method when entering the effect
        /// </summary>
        protected override void OnAttached()
        {
            // Any native view type is accepted, since OverScrollMode exists on every Android View.
            if (Control == null)
                return;

            var effect = (Selritro.Core.Effects.ScrollViewNoOverScrollEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.ScrollViewNoOverScrollEffect);
            // Detaching does not restore the earlier mode.
            if (effect != null)
                Control.OverScrollMode = Android.Views.OverScrollMode.Never;
        }

        /// <summary>
        /// Method when exiting the effect
        /// </summary>
        protected override void OnDetached() { }
    }
}
