/*
 * Declares image operations on byte arrays: resize to given or maximum dimensions, read dimensions
 * as a Xamarin.Forms Size, and crop to a RectangleD.
 */
using System.Diagnostics.CodeAnalysis;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Services.ImageResizerService
{
    public interface IImageResizerService
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);

        ResizedImage MaxResizeImage(byte[] imageData, float maxWidth, float maxHeight);

        Size Size(byte[] imageData);
        byte[] Crop(byte[] imageData, RectangleD crop);
    }
}
