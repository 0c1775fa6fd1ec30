/*
 * Decorates an EditText with optional left and right drawables, a background and padding, all read
 * from SideImageEffect attached properties on the element. On attach, everything is applied once.
 * Later, only changes to the left or right image property are re-applied. The two image fields
 * cache the resolved drawables, so either side can be swapped while the other is kept.
 */
using Android.App;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidX.Core.Content.Resources;
using System;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

namespace Selritro.Droid.Effects
{
	public class EntryWithImageEffect : PlatformEffect
    {
		/// <summary>
		/// The fields are cached between calls because SetCompoundDrawablesWithIntrinsicBounds
		/// always takes both sides at once.
		/// </summary>
		private Drawable leftImage;
		private Drawable rightImage;

        protected override void OnAttached()
        {
			var nativeView = Control as EditText;
			if (nativeView == null)
			{
				return;
			}

			try
			{
				// Nothing is changed unless AllowImages is set. The image updates in
				// OnElementPropertyChanged do not consult this flag.
				if (SideImageEffect.GetAllowImages(Element))
				{
					UpdateLeftImage();
					UpdateRightImage();

					int cornerRadius = SideImageEffect.GetCornerRadius(Element);
					if (cornerRadius > 0)
					{
						var gradientDrawable = new GradientDrawable();
						gradientDrawable.SetColor(SideImageEffect.GetBackgroundColor(Element).ToAndroid().ToArgb());
						// A positive radius is given in density-independent units and scaled. For
						// example, 8 × 2.625 = 21 pixels, drawn over the attached background
						// colour.
						gradientDrawable.SetCornerRadius(cornerRadius * CommonSettings.DpiToPixelFactor);
						nativeView.Background = gradientDrawable;
					}
					else
					{
						// With no corner radius, Color.Default leaves the native background
						// untouched; any other colour is painted flat.
						var backgroundColor = SideImageEffect.GetBackgroundColor(Element);
						if (backgroundColor != Color.Default)
						{
							nativeView.SetBackgroundColor(backgroundColor.ToAndroid());
						}
					}

					// Padding is always applied, with each side scaled by DpiToPixelFactor and
					// truncated. For example, 12 × 2.75 = 33 pixels.
					var padding = SideImageEffect.GetPadding(Element);
					nativeView.SetPadding((int)(padding.Left * CommonSettings.DpiToPixelFactor),
										  (int)(padding.Top * CommonSettings.DpiToPixelFactor),
										  (int)(padding.Right * CommonSettings.DpiToPixelFactor),
										  (int)(padding.Bottom * CommonSettings.DpiToPixelFactor));

					// Top and bottom slots get null, so only the left and right images show, each
					// at its own intrinsic size.
					nativeView.SetCompoundDrawablesWithIntrinsicBounds(leftImage, null, rightImage, null);
					// One spacing value sets the gap between the text and both drawables.
					nativeView.CompoundDrawablePadding = (int)CommonFunctions.ToPixels(SideImageEffect.GetLeftImageTextSpacing(Element));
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

		/// <summary>
		/// Only the LeftImage and RightImage properties are handled here. Changes to colour, radius
		/// or padding after attach are not re-applied.
		/// </summary>
		protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
			var nativeView = Control as EditText;
			if (nativeView == null)
			{
				return;
			}

			if (args.PropertyName == SideImageEffect.LeftImageProperty.PropertyName)
            {
				UpdateLeftImage();
				// Both cached drawables are passed so the side that did not change stays in place.
				nativeView.SetCompoundDrawablesWithIntrinsicBounds(leftImage, null, rightImage, null);
			}
            else if (args.PropertyName == SideImageEffect.RightImageProperty.PropertyName)
            {
				UpdateRightImage();
				nativeView.SetCompoundDrawablesWithIntrinsicBounds(leftImage, null, rightImage, null);
			}
        }

		/// <summary>
		/// Resolves the named drawable through ResourceManager and the current activity's
		/// resources. A null or empty name clears the left image. UpdateRightImage below mirrors
		/// this for the right side.
		/// </summary>
		private void UpdateLeftImage()
		{
			string image = SideImageEffect.GetLeftImage(Element);
			if (!string.IsNullOrEmpty(image))
			{
				leftImage = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, ResourceManager.GetDrawableId(Android.App.Application.Context, image), null);
			}
			else
			{
				leftImage = null;
			}
		}

		private void UpdateRightImage()
		{
			string image = SideImageEffect.GetRightImage(Element);
			if (!string.IsNullOrEmpty(image))
			{
				rightImage = ResourcesCompat.GetDrawable(Xamarin.Essentials.Platform.CurrentActivity.Resources, ResourceManager.GetDrawableId(Android.App.Application.Context, image), null);
			}
			else
			{
				rightImage = null;
			}
		}
	}
}
