/*
 * Deserialized state of the user's box: its settings, the current box, upcoming items, suggested
 * editions, the previous order and an announcement. MyBoxInProgress extends it with the user's own
 * editions. No property raises a change notification, so replacing one after binding leaves views
 * unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     Base identity box model
    /// </summary>
    public class MyBox : BindableObject
    {
        #region Model Properties

        [JsonProperty(PropertyName = "properties")]
        public UserBoxProperties Properties { get; set; }

        [JsonProperty(PropertyName = "currentBox")]
        public BoxDetail CurrentBox { get; set; }

        /// <summary>
        /// Typed as IEnumerable, so callers can only enumerate these items, not index or add to
        /// them.
        /// </summary>
        [JsonProperty(PropertyName = "nextBoxItems")]
        public IEnumerable<BoxItem> NextBoxItems { get; set; }

        [JsonProperty(PropertyName = "suggestions")]
        public IEnumerable<BoxEdition> Suggestions { get; set; }

        [JsonProperty(PropertyName = "previousBoxOrder")]
        public BoxOrder PreviousBoxOrder { get; set; }

        [JsonProperty(PropertyName = "announcement")]
        public BoxAnnouncement Announcement { get; set; }

        [JsonProperty(PropertyName = "showCoronavirusInfo")]
        public bool ShowCoronavirusInfo { get; set; }

        #endregion
    }
}
