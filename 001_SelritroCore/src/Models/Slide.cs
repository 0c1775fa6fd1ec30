/*
 * Plain data for one slide: position index, title, image and the image's background color.
 */
using Xamarin.Forms;

namespace Selritro.Core.Models
{
    public class Slide
    {
        public int Index { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }

        public Color ImageBackgroundColor { get; set; }
    }
}
