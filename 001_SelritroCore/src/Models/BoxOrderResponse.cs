/*
 * Adds an ignored-item count to the box lists and totals of BoxResponseBase.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class BoxOrderResponse : BoxResponseBase
    {
        [JsonProperty(PropertyName = "ignoredItemsCount")]
        public int IgnoredItemsCount { get; set; }
    }
}
