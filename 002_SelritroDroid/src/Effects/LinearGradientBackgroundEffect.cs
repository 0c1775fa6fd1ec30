/*
 * Paints a view's background, container first and else control, with a linear gradient between the
 * shared effect's start and end colours. The gradient comes from a rectangular PaintDrawable with
 * a shader factory. Errors are logged to the console.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using View = Android.Views.View;
using ViewGroup = Android.Views.ViewGroup;
using XPEffect = Selritro.Core.Effects.LinearGradientBackgroundEffect;

namespace Selritro.Droid.Effects
{
	/// <summary>
	/// Adds a linear gradient to the background of a view.
	/// </summary>
	public class LinearGradientBackgroundEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			View nativeControl = Container ?? Control;

			if (nativeControl == null)
			{
				return;
			}

			// only change background gradient if it defined
			try
			{
				var effect = (XPEffect)Element.Effects.FirstOrDefault(item => item is XPEffect);

				if (effect != null)
				{
					var gradientBackground = new PaintDrawable();
					gradientBackground.Shape = new Android.Graphics.Drawables.Shapes.RectShape();
					// A shader factory lets the drawable rebuild its shader whenever its bounds
					// change. Shader.TileMode.Mirror makes the colours repeat mirrored past the
					// gradient's ends.
					gradientBackground.SetShaderFactory(new LinearGradientShaderFactory(effect.StartColor.ToAndroid(), effect.EndColor.ToAndroid(), Shader.TileMode.Mirror));

					nativeControl.SetBackground(gradientBackground);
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
