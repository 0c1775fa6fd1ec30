/*
 * Describes one box item from JSON and derives display and state values from its prices and
 * release date. None of its properties raise change notifications.
 */
using Newtonsoft.Json;
using System;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxItem : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "basePrice")]
        public decimal BasePrice { get; set; }

        [JsonProperty(PropertyName = "releaseDate")]
        public double ReleaseDate { get; set; }

        /// <summary>
        /// As in BoxDetail, appends a euro sign to the culture-formatted decimal.
        /// </summary>
        [JsonIgnore]
        public string FormattedPrice
        {
            get
            {
                return $"{Price.ToString()} €";
            }
        }

        [JsonIgnore]
        public string FormattedBasePrice
        {
            get
            {
                return $"{BasePrice.ToString()} €";
            }
        }

        /// <summary>
        /// A positive ReleaseDate counts as published when it is at or before the current UTC time,
        /// as converted by CommonFunctions.ToUnixDate. Zero or a negative value means no date and
        /// also counts as published.
        /// </summary>
        [JsonIgnore]
        public bool IsPublished
        {
            get
            {
                return (ReleaseDate > 0) ? ReleaseDate.CompareTo(CommonFunctions.ToUnixDate(DateTime.UtcNow)) <= 0 : true;
            }
        }

        /// <summary>
        /// Returns null when no release date is set. The whole MonthAbbreviations resource is
        /// lowercased before splitting, and unlike BoxDetail no trailing period is added: day 7 of
        /// month 3 gives "7 " plus the third entry.
        /// </summary>
        [JsonIgnore]
        public string FormattedReleaseDate
        {
            get
            {
                if (ReleaseDate > 0)
                {
                    var date = CommonFunctions.FromUnixDate(ReleaseDate);
                    string[] months = Strings.Strings.MonthAbbreviations.ToLowerInvariant().Split(',');
                    return $"{date.Day} {months[date.Month - 1]}";
                }

                return null;
            }
        }

        /// <summary>
        /// The test is strictly greater, so equal prices, or a base price below the price, report
        /// no discount.
        /// </summary>
        [JsonIgnore]
        public bool HasDiscount
        {
            get
            {
                return BasePrice > Price;
            }
        }

        #endregion
    }
}
