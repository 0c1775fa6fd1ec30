/*
 * Pairs the bytes of a resized image with its Xamarin.Forms size.
 */
using Xamarin.Forms;

namespace Selritro.Core.Services.ImageResizerService
{
    public class ResizedImage
    {
        public byte[] ImageBytes { get; set; }
        public Size Size { get; set; }
    }
}
