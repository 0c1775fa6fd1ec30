/*
 * Routing effect with no settings, resolved through EffectIds.EditorFormEffect.
 */
using Selritro.Core.Common.CommonEnums;
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class EditorFormEffect : RoutingEffect
    {
        public EditorFormEffect() : base(EffectIds.EditorFormEffect)
        {

        }
    }
}
