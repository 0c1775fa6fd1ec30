/*
 * Attaches the platform effect registered as EffectIds.LabelStrikethroughEffect; it has no
 * properties.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class LabelStrikethroughEffect : RoutingEffect
    {
        public LabelStrikethroughEffect() : base(EffectIds.LabelStrikethroughEffect)
        {
        }
    }
}
