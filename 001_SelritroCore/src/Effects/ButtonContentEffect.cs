/*
 * Carries button content settings (alignment, spacing, all caps) to the platform effect registered
 * under EffectIds.ButtonContentEffect.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ButtonContentEffect : RoutingEffect
    {
        public LayoutAlignment ContentAlignment { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset can be told apart from a spacing of zero.
        /// </summary>
        public int? Spacing { get; set; }

        public bool AllCaps { get; set; }

        public ButtonContentEffect() : base(EffectIds.ButtonContentEffect)
        {
            ContentAlignment = LayoutAlignment.Center;

            // Original button all caps using
            // 4914739 at com/android/internal/R$styleable.class
            if (Device.RuntimePlatform == Device.Android)
            {
                AllCaps = true;
            }

        }
    }
}
