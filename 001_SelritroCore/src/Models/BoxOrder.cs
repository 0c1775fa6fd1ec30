/*
 * Holds an order's id, shop order status, box date and URL from JSON, and derives the full name of
 * the box month.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxOrder : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public CommonEnums.ShopOrderStatus Status { get; set; }

        [JsonProperty(PropertyName = "boxDate")]
        public double BoxDate { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Splits the Months resource on commas and picks entry Month - 1 of the decoded BoxDate,
        /// so the resource needs twelve names in calendar order.
        /// </summary>
        [JsonIgnore]
        public string Month
        {
            get
            {
                return Strings.Strings.Months.Split(',')[CommonFunctions.FromUnixDate(BoxDate).Month - 1];
            }
        }

        #endregion
    }
}
