/*
 * Clips a view, container first and else control, to a rounded rectangle whose radius comes from
 * the shared effect. Failures are swallowed.
 */
using System.Linq;
using Android.Graphics;
using Android.Views;
using Selritro.Core.Common;
using Xamarin.Forms.Platform.Android;
using PEffects = Selritro.Core.Effects;

namespace Selritro.Droid.Effects
{
	public class RoundCornersEffect : PlatformEffect
	{
		PEffects.RoundCornersEffect effect;

		protected override void OnAttached()
		{
			try
			{
				var nativeControl = Container ?? Control;
				if (nativeControl == null)
				{
					return;
				}

				effect = (PEffects.RoundCornersEffect)Element.Effects.FirstOrDefault(item => item is PEffects.RoundCornersEffect);
				// A radius of zero or less leaves the view unclipped.
				if (effect != null && effect.CornerRadius > 0)
				{
					nativeControl.ClipToOutline = true;
					// The radius is scaled from density-independent units. For example, 12 × 3.0 =
					// 36 pixels.
					nativeControl.OutlineProvider = new RoundedOutlineProvider(effect.CornerRadius * CommonSettings.DpiToPixelFactor);
				}
			}
			catch
			{
			}
		}

		protected override void OnDetached()
		{
		}

		public class RoundedOutlineProvider : ViewOutlineProvider
		{
			/// <summary>
			/// The radius is fixed when the provider is created, so a later change to CornerRadius
			/// has no effect until the effect is attached again.
			/// </summary>
			readonly float _radius;
			public RoundedOutlineProvider(float radius)
			{
				_radius = radius;
			}

			public override void GetOutline(View view, Outline outline)
			{
				outline?.SetRoundRect(0, 0, view.Width, view.Height, _radius);
			}
		}
	}
}
