/*
 * Attaches the platform effect registered as EffectIds.EntryKeyboardTypeEffect, exposing the
 * chosen EntryKeyboardType through its Type property.
 */
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EntryKeyboardTypeEffect : RoutingEffect
    {
        public CommonEnums.EntryKeyboardType Type { get; set; }

        public EntryKeyboardTypeEffect() : base(EffectIds.EntryKeyboardTypeEffect)
        {
        }
    }
}
