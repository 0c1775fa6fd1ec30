/*
 * Reserves extra right-hand padding on an EditText when the shared effect says it has a state
 * placeholder. The left, top and bottom padding are kept. Errors are logged to the console rather
 * than thrown.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Renderscripts.Sampler;
using static Java.Security.Provider;
using static System.Net.Mime.MediaTypeNames;
using XPlatformEffect = Selritro.Core.Effects.EntryFormEffect;

namespace Selritro.Droid.Effects
{
	public class EntryFormEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			var nativeControl = Control as EditText;
			if (nativeControl == null)
			{
				return;
			}

			try
			{
				var effect = (XPlatformEffect)Element.Effects.FirstOrDefault(item => item is XPlatformEffect);
				// Without HasStatePlaceholder, the native padding is left untouched.
				if (effect != null && effect.HasStatePlaceholder)
				{
					// Only the right side changes: ToPixels(34) replaces it, which keeps text out
					// of that strip at the end of the field.
					nativeControl.SetPadding(nativeControl.PaddingLeft, nativeControl.PaddingTop, (int)CommonFunctions.ToPixels(34), nativeControl.PaddingBottom);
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
