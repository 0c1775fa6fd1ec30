/*
 * Attaches the platform effect registered as EffectIds.LabelUpperCaseEffect and carries a
 * LineSpacing value for it.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class LabelUpperCaseEffect : RoutingEffect
    {
        public double LineSpacing { get; set; }

        public LabelUpperCaseEffect() : base(EffectIds.LabelUpperCaseEffect)
        {
        }
    }
}
