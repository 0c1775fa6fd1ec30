/*
 * Attaches the platform effect registered as EffectIds.ListViewPaddingEffect with a Padding
 * thickness that defaults to zero on every side.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ListViewPaddingEffect : RoutingEffect
    {
        public Thickness Padding { get; set; }

        public ListViewPaddingEffect() : base(
            EffectIds.ListViewPaddingEffect)
        {
        }
    }
}
