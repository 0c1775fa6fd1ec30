/*
 * Models one box as read from JSON: five dates held as doubles, the box items, money amounts,
 * status and counts. The Formatted* properties append a euro sign to each decimal amount. The four
 * Formatted*Date methods turn a stored date into the day plus a lowercased month abbreviation,
 * using the same steps for each. Items, the four amounts and IgnoredItemsCount raise change
 * notifications; the dates, Status and ComicCount do not.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxDetail : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Dates are stored as doubles and decoded with CommonFunctions.FromUnixDate by the
        /// formatting methods below; none of them reads StartDate.
        /// </summary>
        [JsonProperty(PropertyName = "startDate")]
        public double StartDate { get; set; }

        [JsonProperty(PropertyName = "closingDate")]
        public double ClosingDate { get; set; }

        [JsonProperty(PropertyName = "shippingDate")]
        public double ShippingDate { get; set; }

        [JsonProperty(PropertyName = "paymentDate")]
        public double PaymentDate { get; set; }

        [JsonProperty(PropertyName = "deadlineDate")]
        public double DeadlineDate { get; set; }

        private IEnumerable<BoxItem> items;
        [JsonProperty(PropertyName = "items")]
        public IEnumerable<BoxItem> Items
        {
            get { return items; }
            set { items = value; RaisePropertyChanged(nameof(Items)); }
        }

        /// <summary>
        /// The amounts come from JSON as decimals; nothing in this class recomputes Total from
        /// Subtotal, Discount and ShippingCost.
        /// </summary>
        private decimal subtotal;
        [JsonProperty(PropertyName = "subtotal")]
        public decimal Subtotal
        {
            get { return subtotal; }
            set { subtotal = value; RaisePropertyChanged(nameof(Subtotal)); }
        }

        private decimal discount;
        [JsonProperty(PropertyName = "discount")]
        public decimal Discount
        {
            get { return discount; }
            set { discount = value; RaisePropertyChanged(nameof(Discount)); }
        }

        private decimal shippingCost;
        [JsonProperty(PropertyName = "shippingCost")]
        public decimal ShippingCost
        {
            get { return shippingCost; }
            set { shippingCost = value; RaisePropertyChanged(nameof(ShippingCost)); }
        }

        private decimal total;
        [JsonProperty(PropertyName = "total")]
        public decimal Total
        {
            get { return total; }
            set { total = value; RaisePropertyChanged(nameof(Total)); }
        }

        [JsonProperty(PropertyName = "status")]
        public CommonEnums.BoxStatus Status { get; set; }

        [JsonProperty(PropertyName = "comicCount")]
        public int ComicCount { get; set; }

        private int ignoredItemsCount;
        [JsonProperty(PropertyName = "ignoredItemsCount")]
        public int IgnoredItemsCount
        {
            get { return ignoredItemsCount; }
            set { ignoredItemsCount = value; RaisePropertyChanged(nameof(IgnoredItemsCount)); }
        }

        /// <summary>
        /// decimal.ToString() uses the current culture, so the decimal separator follows the device
        /// settings; a subtotal of 12.5 gives "12.5 €" or "12,5 €".
        /// </summary>
        [JsonIgnore]
        public string FormattedSubtotal
        {
            get
            {
                return $"{Subtotal.ToString()} €";
            }
        }

        [JsonIgnore]
        public string FormattedDiscount
        {
            get
            {
                return $"{Discount.ToString()} €";
            }
        }

        [JsonIgnore]
        public string FormattedShippingCost
        {
            get
            {
                return $"{ShippingCost.ToString()} €";
            }
        }

        [JsonIgnore]
        public string FormattedTotal
        {
            get
            {
                return $"{Total.ToString()} €";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Splits the MonthAbbreviations resource on commas and indexes it with Month - 1, so the
        /// resource needs twelve entries in calendar order. The short form yields "day abbr."
        /// directly. The long form passes the day as {0}, and the abbreviation with its trailing
        /// period as {1}, into the FormattedDate resource. Example: day 7 of month 3 gives "7 "
        /// plus the third entry lowercased plus ".".
        /// </summary>
        public string FormattedClosingDate(bool shortForm = false)
        {
            var months = Strings.Strings.MonthAbbreviations.Split(',');
            var date = CommonFunctions.FromUnixDate(ClosingDate);

            return shortForm ?
                $"{date.Day} {months[date.Month - 1].ToLowerInvariant()}." :
                string.Format(Strings.Strings.FormattedDate, date.Day, $"{months[date.Month - 1].ToLowerInvariant()}.");
        }

        /// <summary>
        /// Same steps as FormattedClosingDate, applied to DeadlineDate.
        /// </summary>
        public string FormattedDeadlineDate(bool shortForm = false)
        {
            var months = Strings.Strings.MonthAbbreviations.Split(',');
            var date = CommonFunctions.FromUnixDate(DeadlineDate);
            return shortForm ?
                $"{date.Day} {months[date.Month - 1].ToLowerInvariant()}." :
                string.Format(Strings.Strings.FormattedDate, date.Day, $"{months[date.Month - 1].ToLowerInvariant()}.");
        }

        /// <summary>
        /// Same steps, applied to ShippingDate.
        /// </summary>
        public string FormattedShippingDate(bool shortForm = false)
        {
            var months = Strings.Strings.MonthAbbreviations.Split(',');
            var date = CommonFunctions.FromUnixDate(ShippingDate);
            return shortForm ?
                $"{date.Day} {months[date.Month - 1].ToLowerInvariant()}." :
                string.Format(Strings.Strings.FormattedDate, date.Day, $"{months[date.Month - 1].ToLowerInvariant()}.");
        }

        /// <summary>
        /// Same steps, applied to PaymentDate.
        /// </summary>
        public string FormattedPaymentDate(bool shortForm = false)
        {
            var months = Strings.Strings.MonthAbbreviations.Split(',');
            var date = CommonFunctions.FromUnixDate(PaymentDate);
            return shortForm ?
                $"{date.Day} {months[date.Month - 1].ToLowerInvariant()}." :
                string.Format(Strings.Strings.FormattedDate, date.Day, $"{months[date.Month - 1].ToLowerInvariant()}.");
        }

        #endregion
    }
}
