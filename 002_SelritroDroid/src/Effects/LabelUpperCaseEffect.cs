/*
 * Uppercases a native TextView's current text once, when the Core LabelUpperCaseEffect is
 * attached.
 */
using System.Linq;
using Android.Widget;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.Effects
{
    public class LabelUpperCaseEffect : PlatformEffect
    {
        /// <summary>
        /// Method when entering the effect
        /// </summary>
        protected override void OnAttached()
        {
            if (!(Control is TextView label))
                return;

            Selritro.Core.Effects.LabelUpperCaseEffect effect = (Selritro.Core.Effects.LabelUpperCaseEffect)Element.Effects.FirstOrDefault(item => item is Selritro.Core.Effects.LabelUpperCaseEffect);
            if (effect != null)
                label.Text = label.Text.ToUpper();
        }

        /// <summary>
        /// Method when exiting the effect
        /// </summary>
        protected override void OnDetached() { }
    }
}
