/*
 * Holds a user's box settings from JSON: status, payment, address, shipping mode and edition
 * counts. It derives an active-edition count and a localized shipping label.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserBoxProperties : BindableObject
    {
        [JsonProperty(PropertyName = "status")]
        public CommonEnums.GlobalBoxStatus Status { get; set; }

        [JsonProperty(PropertyName = "payment")]
        public UserPayment Payment { get; set; }

        [JsonProperty(PropertyName = "address")]
        public UserAddress Address { get; set; }

        [JsonProperty(PropertyName = "idShippingMode")]
        public CommonEnums.ShippingMode IdShippingMode { get; set; }

        [JsonProperty(PropertyName = "editionsCount")]
        public int EditionsCount { get; set; }

        [JsonProperty(PropertyName = "pausedEditionsCount")]
        public int PausedEditionsCount { get; set; }

        [JsonProperty(PropertyName = "userHasBoxEditions")]
        public bool UserHasBoxEditions { get; set; }

        /// <summary>
        /// Plain subtraction with no clamp: 5 editions with 2 paused gives 3, and more paused than
        /// total would give a negative count.
        /// </summary>
        [JsonIgnore]
        public int ActiveEditionsCount => EditionsCount - PausedEditionsCount;

        [JsonIgnore]
        public string ShippingMethod
        {
            get
            {
                // Each of the two matched shipping modes returns its localized text from
                // Strings.Strings; any other mode returns null, so callers must allow for a
                // missing label.
                switch (IdShippingMode)
                {
                    case CommonEnums.ShippingMode.ASM:
                        return Strings.Strings.ByCourier;
                    case CommonEnums.ShippingMode.Correos:
                        return Strings.Strings.PostOffice;
                    default:
                        return null;
                }
            }
        }
    }
}
