/*
 * Attaches the platform effect registered as EffectIds.EntryWithoutAccesoryEffect, with no
 * settings of its own.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EntryWithoutAccesoryEffect : RoutingEffect
    {
        public EntryWithoutAccesoryEffect() : base(EffectIds.EntryWithoutAccesoryEffect)
        {
        }
    }
}
