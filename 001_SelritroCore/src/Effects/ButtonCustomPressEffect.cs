/*
 * Routing effect whose only setting is a Name string, handed to the platform press effect.
 */
using Xamarin.Forms;

namespace Selritro.Core.Effects
{
    public class ButtonCustomPressEffect : RoutingEffect
    {
        public string Name { get; set; }

        public ButtonCustomPressEffect() 
            : base(EffectIds.ButtonCustomPressEffect)
        {

        }
    }
}
