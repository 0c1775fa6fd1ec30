/*
 * Attaches the platform effect registered as EffectIds.EntryFormEffect, carrying a
 * HasStatePlaceholder flag for it.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EntryFormEffect : RoutingEffect
    {
        public bool HasStatePlaceholder { get; set; }

        public EntryFormEffect() : base(EffectIds.EntryFormEffect)
        {
        }
    }
}
