/*
 * Gives an EditText a solid rounded background in the shared effect's colour and optionally
 * overrides its padding side by side. The control-type check sits outside the try, so only work on
 * a real EditText is guarded. Errors there are written to the console.
 */
using System;
using System.Linq;
using Android.Content;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using XPlatformEffect = Selritro.Core.Effects.EntryBorderlessEffect;

namespace Selritro.Droid.Effects
{
	public class EntryBorderlessEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			var nativeControl = Control as Android.Widget.EditText;
			if (nativeControl == null)
			{
				return;
			}

			try
			{
				var effect = (XPlatformEffect)Element.Effects.FirstOrDefault(item => item is XPlatformEffect);
				if (effect != null)
				{
					var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
					gradientDrawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
					// The radius of 5 is converted with ToPixels, so the rounding follows screen
					// density.
					gradientDrawable.SetCornerRadius(CommonFunctions.ToPixels(5));
					gradientDrawable.SetColor(Color.ParseColor(effect.BackgroundColor.GetHexValue()));

					nativeControl.SetBackground(gradientDrawable);

					if (!effect.Padding.IsEmpty())
					{
						// Each side the effect reports as empty keeps the EditText's existing
						// padding. Every other side is converted with ToPixels and truncated, so a
						// 4.5 pixel result becomes 4.
						nativeControl.SetPadding(effect.Padding.EmptyLeft() ? nativeControl.PaddingLeft : (int)CommonFunctions.ToPixels(effect.Padding.Left),
												 effect.Padding.EmptyTop() ? nativeControl.PaddingTop : (int)CommonFunctions.ToPixels(effect.Padding.Top),
												 effect.Padding.EmptyRight() ? nativeControl.PaddingRight : (int)CommonFunctions.ToPixels(effect.Padding.Right),
												 effect.Padding.EmptyBottom() ? nativeControl.PaddingBottom : (int)CommonFunctions.ToPixels(effect.Padding.Bottom));
					}
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
			}
		}

		protected override void OnDetached()
		{
		}
	}
}
