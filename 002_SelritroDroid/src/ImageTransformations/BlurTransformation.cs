/*
 * Hooks into a Glide image request so an image can optionally be blurred and darkened before it is
 * shown. Build reads the blur settings attached to the Forms image source and adds the
 * transformation to the request. It then starts loading into the ImageView. The transformation
 * crops a centred band of the requested height, blurs it with RenderScript, and overlays a
 * translucent black layer.
 */
using System.Threading;
using Android.Widget;
using Selritro.Core.Views.Controls;
using Bumptech.Glide;
using ImageView = Android.Widget.ImageView;
using Bumptech.Glide.Load;
using Android.Renderscripts;
using Android.App;
using System.Threading.Tasks;
using Android.Graphics;
using System.Text;
using Android.Glide;
using Java.Security;
using Android.Content;
using Bumptech.Glide.Load.Resource.Bitmap;
using Bumptech.Glide.Load.Engine.BitmapRecycle;
using System;

namespace Selritro.Droid.ImageTransformations
{
    public class BlurTransformation : IGlideHandler
    {		 
        /// <summary>
        /// Returns true when it has configured and started the request, and false when no builder
        /// was given, in which case nothing is loaded.
        /// </summary>
        public bool Build(ImageView imageView, Xamarin.Forms.ImageSource source, RequestBuilder builder, CancellationToken token)
        {
            if (builder != null)
			{
				// The request's target size is overridden with int.MinValue before any
				// transformation is added.
				builder.Override(int.MinValue);

                // Images without the blur flag are still loaded, just without the transformation.
                if (BlurImageSourceHelper.GetHasBlur(source))
                {
                    builder.Transform(new BlurBitmapTransformation(BlurImageSourceHelper.GetBlurRadius(source), BlurImageSourceHelper.GetBlurDark(source)));
                }
                builder.Into(imageView);

				return true;
            }
            return false;
        }

        /// <summary>
        /// Equals, GetHashCode and UpdateDiskCacheKey all use the same two values, radius and
        /// darkness, so matching settings reuse cached results.
        /// </summary>
        class BlurBitmapTransformation : BitmapTransformation
        {
			int blurRadius;
            double blurDark;
            public BlurBitmapTransformation(int radius, double dark)
			{
                blurRadius = radius;
                blurDark = dark;
            }

            /// <summary>
            /// The ID string is both hashed into GetHashCode and written first into the disk cache
            /// key.
            /// </summary>
            readonly static string ID = "com.bumptech.glide.transformations.FillSpace";
            readonly static byte[] ID_BYTES = Encoding.UTF8.GetBytes(ID);

            /// <summary>
            /// The blur runs on a thread-pool task while this thread blocks on Wait until the
            /// continuation has stored the result. If the blur throws, task.Result rethrows inside
            /// the continuation and Wait surfaces it as an AggregateException.
            /// </summary>
            protected override Bitmap Transform(IBitmapPool pool, Bitmap toTransform, int width, int height)
			{
				Bitmap finalBitmap = null;

				Task.Run(() =>
				{
					Bitmap blurBitmap = CreateBlurredImage(toTransform, blurRadius, height);
					if (blurDark > 0)
					{
						Color blurDarkColor = Color.Black;
						// Darkness maps to overlay alpha, truncated to a byte. For example, 0.5
						// gives 127.5, which becomes 127, so black covers the blur at about half
						// opacity.
						blurDarkColor.A = (byte)(255 * blurDark);
						Paint paint = new Paint { Color = blurDarkColor };

						using (Canvas canvas = new Canvas(blurBitmap))
						{
							canvas.DrawRect(new Rect(0, 0, blurBitmap.Width, blurBitmap.Height), paint);
						}
					}

					return blurBitmap;
				}).ContinueWith(task =>
				{
					finalBitmap = (Bitmap)task.Result;
				}).Wait();

				return finalBitmap;
			}

			/// <summary>
			/// Instances compare equal and share one cache key when their radius and darkness
			/// match.
			/// </summary>
			public override bool Equals(object obj)
			{
				var other = obj as BlurBitmapTransformation;
				// Radius must match exactly, and darkness is compared as an exact double.
				return other != null && other.blurRadius == blurRadius && other.blurDark == blurDark;
			}

			public override int GetHashCode()
			{
				// Multiplying by 31 and 17 before XOR keeps swapped values from producing the same
				// hash.
				return ID.GetHashCode() ^ (blurRadius.GetHashCode() * 31) ^ (blurDark.GetHashCode() * 17);
			}

			/// <summary>
			/// The key bytes are the ID, then 4 bytes for the int radius, then 8 bytes for the
			/// double darkness.
			/// </summary>
			public override void UpdateDiskCacheKey(MessageDigest messageDigest)
			{
				messageDigest.Update(ID_BYTES);
				messageDigest.Update(BitConverter.GetBytes(blurRadius));
				messageDigest.Update(BitConverter.GetBytes(blurDark));
			}

			Bitmap CreateBlurredImage(Bitmap originalBitmap, int radius, int height)
			{
				// Only the width is kept in full; the band is centred vertically. For example,
				// with an original height of 1000 and a requested height of 400, y = 500 − 200 =
				// 300, so rows 300 to 699 are kept.
				Bitmap croppedBitmap = Bitmap.CreateBitmap(originalBitmap, 0, (originalBitmap.Height / 2) - (height / 2), originalBitmap.Width, height);
				RenderScript renderScript = RenderScript.Create(Application.Context);
				Allocation inAlloc = Allocation.CreateFromBitmap(renderScript, croppedBitmap, Allocation.MipmapControl.MipmapFull, AllocationUsage.Script);
				Allocation outAlloc = Allocation.CreateTyped(renderScript, inAlloc.Type);

				// U8_4 is four 8-bit channels per pixel, the RGBA layout the intrinsic expects.
				ScriptIntrinsicBlur theIntrinsic = ScriptIntrinsicBlur.Create(renderScript, Element.U8_4(renderScript));
				theIntrinsic.SetInput(inAlloc);
				// ScriptIntrinsicBlur accepts radii greater than 0 and up to 25.
				theIntrinsic.SetRadius(radius);
				theIntrinsic.ForEach(outAlloc);
				outAlloc.CopyTo(croppedBitmap);
				theIntrinsic.Destroy();
				inAlloc.Destroy();
				outAlloc.Destroy();
				renderScript.Destroy();
				return croppedBitmap;
			}
		}
	}
}
