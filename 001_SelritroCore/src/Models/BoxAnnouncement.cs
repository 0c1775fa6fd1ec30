/*
 * Holds the banner, background color, icon, title, body and note strings of an announcement, each
 * read from JSON. It derives from BindableObject, but none of these properties raise change
 * notifications.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxAnnouncement : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "banner")]
        public string Banner { get; set; }

        [JsonProperty(PropertyName = "backgroundColor")]
        public string BackgroundColor { get; set; }

        [JsonProperty(PropertyName = "icon")]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        [JsonProperty(PropertyName = "note")]
        public string Note { get; set; }

        #endregion
    }
}
