/*
 * Clips a view to a rounded outline whose corner radius is half its shorter side, preferring the
 * container over the native control. Any failure while attaching is silently ignored.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.Effects
{
	public class CircleEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			try
			{
				var view = Container ?? Control;
				view.ClipToOutline = true;
				view.OutlineProvider = new RoundedOutlineProvider();
			}
			catch
			{
			}
		}

		protected override void OnDetached()
		{
		}

		/// <summary>
		/// View outline provider to do circular layouts.
		/// </summary>
		public class RoundedOutlineProvider : ViewOutlineProvider
		{
			public override void GetOutline(View view, Outline outline)
			{
				// Min of two ints divided by 2f gives a float radius. A 200×120 view gets x = 60,
				// so a square becomes a circle and a rectangle gets fully rounded ends.
				float x = System.Math.Min(view.Width, view.Height) / 2f;
				outline?.SetRoundRect(0, 0, view.Width, view.Height, x);
			}
		}
	}
}
