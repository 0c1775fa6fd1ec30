/*
 * Routing effect for button press feedback; RippleShape is CircleDark unless set otherwise.
 */
using Selritro.Core.Common.CommonEnums;
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ButtonPressEffect : RoutingEffect
    {
        public RippleShape RippleShape { get; set; } = RippleShape.CircleDark;

        public ButtonPressEffect() : base(EffectIds.ButtonPressEffect)
		{
        }
    }
}
