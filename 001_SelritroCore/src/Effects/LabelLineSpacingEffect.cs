/*
 * Attaches the platform effect registered as EffectIds.LabelLineSpacingEffect, passing a
 * LineSpacing value and an IncludeFontPadding flag that defaults to true.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class LabelLineSpacingEffect : RoutingEffect
    {
        public double LineSpacing { get; set; }
        public bool IncludeFontPadding { get; set; } = true;

        public LabelLineSpacingEffect() : base(
            EffectIds.LabelLineSpacingEffect)
        {
        }
    }
}
