/*
 * Attaches the platform effect registered as EffectIds.ScrollViewNoNestedScrollingEffect; it
 * passes no settings.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ScrollViewNoNestedScrollingEffect : RoutingEffect
    {
        public ScrollViewNoNestedScrollingEffect() : base(
            EffectIds.ScrollViewNoNestedScrollingEffect)
        {
        }
    }
}
