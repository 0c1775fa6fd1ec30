/*
 * Routing effect with no settings, resolved through EffectIds.CircleEffect to its platform effect.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class CircleEffect : RoutingEffect
    {
        public CircleEffect() : base(EffectIds.CircleEffect)
        {
        }
    }
}
