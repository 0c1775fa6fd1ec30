/*
 * Applies the shared effect's padding to a native ListView or, failing that, a
 * CollectionViewRenderer, the RecyclerView-based view behind a Forms CollectionView. Both branches
 * turn off clipping to padding and keep native padding on sides the effect reports as empty.
 * Unlike most effects here, there is no try/catch, so errors propagate out of OnAttached.
 */
using Xamarin.Forms.Platform.Android;
using XPlatformEffect = Selritro.Core.Effects.ListViewPaddingEffect;
using ListView = Android.Widget.ListView;
using System.Linq;
using Selritro.Core.Extensions;
using Selritro.Core.Common.CommonFunctions;

namespace Selritro.Droid.Effects
{
	public class ListViewPaddingEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			ListView nativeControl = Control as ListView;
			if (nativeControl != null)
			{
				var effect = (XPlatformEffect)Element.Effects.FirstOrDefault(item => item is XPlatformEffect);
				if (effect != null)
				{
					// With clip-to-padding off, rows can scroll into the padded area instead of
					// being cut off at its edge.
					nativeControl.SetClipToPadding(false);
					// Non-empty sides are converted with ToPixels and truncated to int.
					nativeControl.SetPadding(effect.Padding.EmptyLeft() ? nativeControl.PaddingLeft : (int)CommonFunctions.ToPixels(effect.Padding.Left),
											 effect.Padding.EmptyTop() ? nativeControl.PaddingTop : (int)CommonFunctions.ToPixels(effect.Padding.Top),
											 effect.Padding.EmptyRight() ? nativeControl.PaddingRight : (int)CommonFunctions.ToPixels(effect.Padding.Right),
											 effect.Padding.EmptyBottom() ? nativeControl.PaddingBottom : (int)CommonFunctions.ToPixels(effect.Padding.Bottom));
				}
			}
			else
			{
				// This branch runs only when the control is not a ListView. Any other control type
				// gets nothing.
				CollectionViewRenderer collectionViewRenderer = Control as CollectionViewRenderer;
				if (collectionViewRenderer != null)
				{
					var effect = (XPlatformEffect)Element.Effects.FirstOrDefault(item => item is XPlatformEffect);
					if (effect != null)
					{
						collectionViewRenderer.SetClipToPadding(false);
						collectionViewRenderer.SetPadding(effect.Padding.EmptyLeft() ? collectionViewRenderer.PaddingLeft : (int)CommonFunctions.ToPixels(effect.Padding.Left),
														 effect.Padding.EmptyTop() ? collectionViewRenderer.PaddingTop : (int)CommonFunctions.ToPixels(effect.Padding.Top),
														 effect.Padding.EmptyRight() ? collectionViewRenderer.PaddingRight : (int)CommonFunctions.ToPixels(effect.Padding.Right),
														 effect.Padding.EmptyBottom() ? collectionViewRenderer.PaddingBottom : (int)CommonFunctions.ToPixels(effect.Padding.Bottom));
					}
				}
			}
		}

		protected override void OnDetached()
		{
		}
	}
}
