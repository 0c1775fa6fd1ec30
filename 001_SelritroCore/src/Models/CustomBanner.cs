/*
 * Holds a banner from JSON: title, action text, image, background colour, and a target type and
 * id. The image uses the capitalized key "Image". Equals treats two banners as equal only when all
 * six values match.
 */
using System;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class CustomBanner
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "action")]
        public string Action { get; set; }

        [JsonProperty(PropertyName = "Image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonProperty(PropertyName = "targetType")]
        public int TargetType { get; set; }

        [JsonProperty(PropertyName = "targetId")]
        public string TargetId { get; set; }

        /// <summary>
        /// Compares every property; a null argument gives false. This is an overload taking
        /// CustomBanner, not an override of object.Equals.
        /// </summary>
        public bool Equals(CustomBanner banner)
        {
            return banner != null && this.TargetId == banner.TargetId
                && this.TargetType == banner.TargetType && this.Title == banner.Title
                && this.Action == banner.Action && this.Image == banner.Image
                && this.BackgroundColor == banner.BackgroundColor;
        }

    }
}
