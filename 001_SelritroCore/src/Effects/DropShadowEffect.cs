/*
 * Routing effect carrying a shadow Offset; the parameterless constructor leaves it at 0 so it can
 * be assigned later, as from XAML.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
	public class DropShadowEffect : RoutingEffect
	{
        public DropShadowEffect(float offset) : base(EffectIds.DropShadowEffect)
        {
            Offset = offset;

        }

        public DropShadowEffect() : base(EffectIds.DropShadowEffect)
        {

        }

		public float Offset { get; set; }
	}
}
