/*
 * Applies line spacing and font padding from the attached Core LabelLineSpacingEffect to a native
 * TextView once, at attach time.
 */
using System.Linq;
using Android.Widget;
using Selritro.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.Effects
{
    public class LabelLineSpacingEffect : PlatformEffect
    {
        /// <summary>
        /// Method when entering the effect
        /// </summary>
        protected override void OnAttached()
        {
            if (!(Control is TextView label))
                return;

            var effect = (Selritro.Core.Effects.LabelLineSpacingEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.LabelLineSpacingEffect);

            if (effect != null)
            {
                if (effect.LineSpacing > 0)
                    label.SetLineSpacing(1f, (float)effect.LineSpacing);

                // Font padding is assigned only when it differs from the current setting.
                if (effect.IncludeFontPadding != label.IncludeFontPadding)
                    label.SetIncludeFontPadding(effect.IncludeFontPadding);
            }
        }

        /// <summary>
        /// Method when exiting the effect
        /// </summary>
        protected override void OnDetached() { }
    }
}
