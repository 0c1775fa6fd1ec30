/*
 * Holds a user edition status value and the list of BoxItem issues read with it from the JSON keys
 * status and issues.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxEditionStatus : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "status")]
        public CommonEnums.BoxUserEditionStatus Status { get; set; }

        [JsonProperty(PropertyName = "issues")]
        public IList<BoxItem> Issues { get; set; }

        #endregion
    }
}
