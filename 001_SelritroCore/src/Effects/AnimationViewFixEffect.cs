/*
 * Routing effect with no settings, resolved to its platform effect through
 * EffectIds.AnimationViewFixEffect.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class AnimationViewFixEffect : RoutingEffect
    {
        public AnimationViewFixEffect() : base(EffectIds.AnimationViewFixEffect)
        {
        }
    }
}
