/*
 * Replaces an EditText's background with a solid rounded rectangle in the shared effect's colour
 * and optionally overrides its padding. Each padding side is set separately. Non-EditText controls
 * return early, and any exception, including a colour string ParseColor rejects, is swallowed.
 */
using System.Linq;
using Android.Content;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Extensions;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using XPlatformEffect = Selritro.Core.Effects.EditorBorderlessEffect;

namespace Selritro.Droid.Effects
{
	public class EditorBorderlessEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			try
			{
				var nativeControl = Control as Android.Widget.EditText;
				if (nativeControl == null)
				{
					return;
				}

				var effect = (XPlatformEffect)Element.Effects.FirstOrDefault(item => item is XPlatformEffect);
				if (effect != null)
				{
					var gradientDrawable = new Android.Graphics.Drawables.GradientDrawable();
					gradientDrawable.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
					// The radius of 5 is used as raw pixels here; EntryBorderlessEffect passes its
					// 5 through ToPixels first.
					gradientDrawable.SetCornerRadius(5);
					gradientDrawable.SetColor(Color.ParseColor(effect.BackgroundColor.GetHexValue()));
					((View)nativeControl).SetBackground(gradientDrawable);

					// Sides the effect reports as empty keep their current native padding. The
					// rest go through ToPixels and are truncated to int; for example, 26.9 becomes
					// 26.
					if (!effect.Padding.IsEmpty())
					{
						nativeControl.SetPadding(effect.Padding.EmptyLeft() ? nativeControl.PaddingLeft : (int)CommonFunctions.ToPixels(effect.Padding.Left),
												 effect.Padding.EmptyTop() ? nativeControl.PaddingTop : (int)CommonFunctions.ToPixels(effect.Padding.Top),
												 effect.Padding.EmptyRight() ? nativeControl.PaddingRight : (int)CommonFunctions.ToPixels(effect.Padding.Right),
												 effect.Padding.EmptyBottom() ? nativeControl.PaddingBottom : (int)CommonFunctions.ToPixels(effect.Padding.Bottom));
					}
				}
			}
			catch
			{
			}
		}

		protected override void OnDetached()
		{
		}
	}
}
