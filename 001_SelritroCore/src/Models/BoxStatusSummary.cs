/*
 * Summarizes a box's status, comic count, two dates and an info flag from JSON. It derives the box
 * month name and a formatted shipping date in the same way as BoxOrder and BoxDetail, and Equals
 * compares it field by field.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxStatusSummary : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "status")]
        public CommonEnums.BoxSummaryStatus Status { get; set; }

        [JsonProperty(PropertyName = "comicCount")]
        public int ComicCount { get; set; }

        [JsonProperty(PropertyName = "boxDate")]
        public double BoxDate { get; set; }

        [JsonProperty(PropertyName = "shippingDate")]
        public double ShippingDate { get; set; }

        [JsonIgnore]
        public string Month
        {
            get
            {
                return Strings.Strings.Months.Split(',')[CommonFunctions.FromUnixDate(BoxDate).Month - 1];
            }
        }

        [JsonProperty(PropertyName = "showCoronavirusInfo")]
        public bool ShowCoronavirusInfo { get; set; }

        /// <summary>
        /// Same steps as BoxDetail.FormattedShippingDate: the short form gives "day abbr.", the
        /// long form goes through the FormattedDate resource.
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
        /// An overload rather than an override of object.Equals, so it runs only when the
        /// argument's static type is BoxStatusSummary, and GetHashCode is unaffected. Null gives
        /// false. The five JSON fields are compared, the dates by exact double equality; the
        /// derived Month is not compared.
        /// </summary>
        public bool Equals(BoxStatusSummary summary)
        {
            return summary != null && this.Status == summary.Status && this.ComicCount == summary.ComicCount &&
                   this.BoxDate == summary.BoxDate && this.ShippingDate == summary.ShippingDate &&
                   this.ShowCoronavirusInfo == summary.ShowCoronavirusInfo;
        }

        #endregion
    }
}
