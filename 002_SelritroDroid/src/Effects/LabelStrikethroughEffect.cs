/*
 * Draws a strikethrough on a TextView when the element carries the shared strikethrough effect.
 * There is no try/catch here.
 */
using System.Linq;
using Android.Widget;
using Selritro.Core.Effects;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.Effects
{
    public class LabelStrikethroughEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var nativeControl = Control as TextView;

            if (nativeControl == null)
            {
                return;
            }

            var effect = (Selritro.Core.Effects.LabelStrikethroughEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.LabelStrikethroughEffect);

            if (effect != null)
            {
                // This is an assignment, not an OR, so any other paint flags on the TextView are
                // replaced and only StrikeThruText remains.
                nativeControl.PaintFlags = Android.Graphics.PaintFlags.StrikeThruText;
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
