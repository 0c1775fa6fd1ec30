/*
 * Holds styling for a highlighted block: image, under the capitalized key "Image", a background
 * colour, and an optional first-element spacing that stays null when absent.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class HighlightContent
    {
        [JsonProperty(PropertyName = "Image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonProperty(PropertyName = "firstElementSpacing")]
        public int? FirstElementSpacing { get; set; }

        public HighlightContent()
        {
        }
    }
}
