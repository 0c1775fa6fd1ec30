/*
 * Carries two BoxItem lists, boxItems and nextBoxItems, with the subtotal, discount, shipping cost
 * and total read from JSON. BoxOrderResponse extends it, and unlike BoxDetail it does not notify
 * on change.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Selritro.Core.Models
{
    public class BoxResponseBase
    {
        [JsonProperty(PropertyName = "boxItems")]
        public IEnumerable<BoxItem> BoxItems { get; set; }

        [JsonProperty(PropertyName = "nextBoxItems")]
        public IEnumerable<BoxItem> NextBoxItems { get; set; }

        [JsonProperty(PropertyName = "subtotal")]
        public decimal Subtotal { get; set; }

        [JsonProperty(PropertyName = "discount")]
        public decimal Discount { get; set; }

        [JsonProperty(PropertyName = "shippingCost")]
        public decimal ShippingCost { get; set; }

        [JsonProperty(PropertyName = "total")]
        public decimal Total { get; set; }
    }
}
