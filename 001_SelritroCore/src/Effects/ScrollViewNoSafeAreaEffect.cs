/*
 * Attaches the platform effect registered as EffectIds.ScrollViewNoSafeAreaEffect; it passes no
 * settings.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ScrollViewNoSafeAreaEffect : RoutingEffect
    {
        public ScrollViewNoSafeAreaEffect() : base(EffectIds.ScrollViewNoSafeAreaEffect)
        {
        }
    }
}
