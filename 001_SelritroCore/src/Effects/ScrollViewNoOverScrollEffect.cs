/*
 * Attaches the platform effect registered as EffectIds.ScrollViewNoOverScrollEffect; it passes no
 * settings.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ScrollViewNoOverScrollEffect : RoutingEffect
    {
        public ScrollViewNoOverScrollEffect() : base(EffectIds.ScrollViewNoOverScrollEffect)
        {
        }
    }
}
