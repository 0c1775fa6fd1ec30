/*
 * Plain image, title, subtitle and color values, with the color held as a string rather than a
 * Color.
 */
namespace Selritro.Core.Models
{
	public class SubscribeInfo
    {
        public string Image { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Color { get; set; }
    }
}
