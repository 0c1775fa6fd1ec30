using Xamarin.Forms;

namespace Selritro.Core.Effects
{
	/// <summary>
	/// The platform effect paints the element's background as a gradient from StartColor to EndColor.
	/// </summary>
	public class LinearGradientBackgroundEffect : RoutingEffect
	{
        public LinearGradientBackgroundEffect() : base(EffectIds.LinearGradientBackgroundEffect)
        {

        }

		public Color StartColor { get; set; }

		public Color EndColor { get; set; }
	}
}
