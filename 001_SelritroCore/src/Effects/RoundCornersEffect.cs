/*
 * Attaches the platform effect registered as EffectIds.RoundCornersEffect, with CornerRadius
 * defaulting to 10.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class RoundCornersEffect : RoutingEffect
    {
        public float CornerRadius { get; set; } = 10f;

        public RoundCornersEffect() : base(EffectIds.RoundCornersEffect)
        {
        }
    }
}
