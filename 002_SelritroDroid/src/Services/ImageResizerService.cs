/*
 * Decodes image bytes into Android bitmaps to scale them, fit them within a bound, crop or measure
 * them, and re-encodes results as JPEG at quality 100. Each method works on its own decoded bitmap
 * and recycles the bitmaps it creates once the bytes are written, so none are kept between calls.
 */
using System;
using System.IO;
using Android.Graphics;
using Selritro.Core.Models;
using Selritro.Core.Services.ImageResizerService;
using Xamarin.Forms;

namespace Selritro.Droid.Services
{
    public class ImageResizerService : IImageResizerService
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            // Load the bitmap
            var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Width and height are truncated to whole pixels, e.g. 99.8 becomes 99.
            var resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);
            // CreateScaledBitmap can return the source itself when the size already matches;
            // recycling it then would destroy the image still to be compressed.
            if (!resizedImage.Equals(originalImage))
            {
                originalImage.Recycle();
                originalImage.Dispose();
            }

            using (var ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                // Clean up
                resizedImage.Recycle();
                resizedImage.Dispose();

                return ms.ToArray();
            }
        }

        public ResizedImage MaxResizeImage(byte[] imageData, float maxWidth, float maxHeight)
        {
            var rImage = new ResizedImage();
            using (var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            {
                // The smaller ratio keeps the aspect ratio, e.g. 4000x3000 into 1000x1000 gives
                // min(0.25, 0.333) = 0.25 and a 1000x750 result.
                float sss = Math.Min(maxWidth / originalImage.Width, maxHeight / originalImage.Height);

                // Images already smaller than the bounds return the original bytes and size
                // untouched; a ratio of exactly 1 still goes through re-encoding.
                if (sss > 1)
                {
                    rImage.Size = new Size(originalImage.Width, originalImage.Height);
                    rImage.ImageBytes = imageData;
                    return rImage;
                }
                var width = sss * originalImage.Width;
                var height = sss * originalImage.Height;

                // The reported size keeps the unrounded float dimensions, while the bitmap uses
                // the truncated ones.
                rImage.Size = new Size(width, height);

                using (var resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false))
                {
                    using (var ms = new MemoryStream())
                    {
                        resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        // Clean up
                        resizedImage.Recycle();
                        originalImage.Recycle();

                        rImage.ImageBytes = ms.ToArray();
                        return rImage;
                    }
                }
            }
        }

        public Size Size(byte[] imageData)
        {
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            // With InJustDecodeBounds only the dimensions are read into options and no pixel
            // bitmap is allocated.
            BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length, options);
            return new Size(options.OutWidth, options.OutHeight);
        }

        public byte[] Crop(byte[] imageData, RectangleD crop)
        {
            using (var originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length))
            {
                // Crop values are truncated to integers, and the rectangle must lie inside the
                // decoded image or Android throws.
                using (var croppedImage = Bitmap.CreateBitmap(originalImage, (int)crop.X, (int)crop.Y,
                          (int)crop.Width, (int)crop.Height))
                {
                    using (var ms = new MemoryStream())
                    {
                        croppedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                        // Clean up
                        croppedImage.Recycle();
                        originalImage.Recycle();

                        return ms.ToArray();
                    }

                }
            }

        }
    }
}
