// Part of the phone's stand-in (stubs/Selritro.Host): the image resizer that the Android head registers
// on a phone (IImageResizerService), doing real work with SkiaSharp: decode, plain scaling or cropping,
// and JPEG re-encoding.
using System;
using SkiaSharp;
using Selritro.Core.Models;
using Selritro.Core.Services.ImageResizerService;

namespace Selritro.Host
{
    public sealed class HostImageResizerService : IImageResizerService
    {
        private const int JpegQuality = 90;

        /// <summary>
        /// The image scaled to exactly width × height pixels.
        /// </summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var source = Decode(imageData))
            {
                return Scale(source, Math.Max(1, (int)Math.Round(width)), Math.Max(1, (int)Math.Round(height)));
            }
        }

        /// <summary>
        /// The image scaled down, keeping its proportions, until it fits the bounds; one that already
        /// fits is only re-encoded.
        /// </summary>
        public ResizedImage MaxResizeImage(byte[] imageData, float maxWidth, float maxHeight)
        {
            using (var source = Decode(imageData))
            {
                var ratio = Math.Min(1.0, Math.Min(maxWidth / source.Width, maxHeight / source.Height));
                var width = Math.Max(1, (int)Math.Round(source.Width * ratio));
                var height = Math.Max(1, (int)Math.Round(source.Height * ratio));
                return new ResizedImage { ImageBytes = Scale(source, width, height), Size = new Xamarin.Forms.Size(width, height) };
            }
        }

        public Xamarin.Forms.Size Size(byte[] imageData)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(imageData)) ?? throw new ArgumentException("Not an image the resizer can read.", nameof(imageData)))
            {
                return new Xamarin.Forms.Size(codec.Info.Width, codec.Info.Height);
            }
        }

        /// <summary>
        /// The part of the image inside the rectangle (in the image's pixels), clipped to the image.
        /// </summary>
        public byte[] Crop(byte[] imageData, RectangleD crop)
        {
            using (var source = Decode(imageData))
            {
                var area = SKRectI.Intersect(
                    new SKRectI(0, 0, source.Width, source.Height),
                    SKRectI.Round(SKRect.Create((float)crop.X, (float)crop.Y, (float)crop.Width, (float)crop.Height)));
                if (area.IsEmpty)
                {
                    throw new ArgumentException("The crop area lies outside the image.", nameof(crop));
                }

                using (var cropped = new SKBitmap(area.Width, area.Height))
                {
                    if (!source.ExtractSubset(cropped, area))
                    {
                        throw new ArgumentException("The crop area lies outside the image.", nameof(crop));
                    }

                    return Encode(cropped);
                }
            }
        }

        private static SKBitmap Decode(byte[] imageData)
        {
            return SKBitmap.Decode(imageData) ?? throw new ArgumentException("Not an image the resizer can read.", nameof(imageData));
        }

        private static byte[] Scale(SKBitmap source, int width, int height)
        {
            using (var scaled = source.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None)))
            {
                return Encode(scaled);
            }
        }

        private static byte[] Encode(SKBitmap bitmap)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, JpegQuality))
            {
                return data.ToArray();
            }
        }
    }
}
