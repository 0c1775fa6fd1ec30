/*
 * Gives the native view, control first and else container, an Android elevation taken from the
 * shared effect's Offset. The platform then draws its own shadow; failures are logged to the
 * console.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PEffects = Selritro.Core.Effects;

namespace Selritro.Droid.Effects
{
	public class DropShadowEffect : PlatformEffect
	{
		public static void Init()
		{
		}

		protected override void OnAttached()
		{
			try
			{
				var nativeControl = Control ?? Container;

				var effect = (PEffects.DropShadowEffect)Element.Effects.FirstOrDefault(e => e is PEffects.DropShadowEffect);
				if (effect != null)
				{
					// Offset is assigned as-is, with no density conversion, so the value is read
					// as raw pixels of elevation.
					nativeControl.Elevation = effect.Offset;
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
