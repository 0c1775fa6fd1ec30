/*
 * Deserialized answer about one edition and the box: whether it was added, the edition itself and
 * the box items now in the box.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class MyBoxEditionStatus
    {
        #region Model Properties

        [JsonProperty(PropertyName = "addedToBox")]
        public bool AddedToBox { get; set; }

        [JsonProperty(PropertyName = "edition")]
        public BoxEdition Edition { get; set; }

        [JsonProperty(PropertyName = "issuesInBox")]
        public IList<BoxItem> IssuesInBox { get; set; }

        #endregion
    }
}
