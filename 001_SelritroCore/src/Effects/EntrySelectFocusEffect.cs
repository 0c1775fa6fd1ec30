/*
 * Attaches the platform effect registered as EffectIds.EntrySelectFocusEffect; it carries no
 * settings.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EntrySelectFocusEffect : RoutingEffect
    {
        public EntrySelectFocusEffect() : base(EffectIds.EntrySelectFocusEffect)
        {
        }
    }
}
