/*
 * Holds one shop offer for a comic: shop avatar and name, a numeric Price, a ready-made
 * DisplayPrice text, and a purchase URL. Nothing here derives DisplayPrice from Price.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class ComicOnSale
    {
        [JsonProperty(PropertyName = "shopAvatar")]
        public string ShopAvatar { get; set; }

        [JsonProperty(PropertyName = "shopName")]
        public string ShopName { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "buyUrl")]
        public string BuyUrl { get; set; }

        [JsonProperty(PropertyName = "displayPrice")]
        public string DisplayPrice { get; set; }

        public ComicOnSale()
        {
        }
    }
}
