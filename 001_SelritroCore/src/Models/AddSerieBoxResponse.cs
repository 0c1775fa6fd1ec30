/*
 * Holds a success flag and a list of BoxItem entries read from the JSON keys success and newItems.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class AddSerieBoxResponse
    {
        #region Properties

        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }

        [JsonProperty(PropertyName = "newItems")]
        public IList<BoxItem> NewItems { get; set; }

        #endregion
    }
}
