/*
 * Holds the full detail of one comic as deserialized from JSON: series data, publisher, user
 * status, reviews, editions, gallery, rating statistics, authors and barcodes. Only IssueOwners
 * and UserStatus notify on set. The rest are plain properties for a single load. FullTitle,
 * BuyExternally, IsOneShot and IsPublished are computed from the stored fields on each read. None
 * of them has a setter, so JSON cannot fill them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class ComicDetail : BindableObject
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Two separate ids are read from different JSON keys, "idSeries" and "idSerie"; nothing
        /// here links one to the other.
        /// </summary>
        [JsonProperty(PropertyName = "idSeries")]
        public int SeriesId { get; set; }

        [JsonProperty(PropertyName = "idSerie")]
        public int SerieId { get; set; }

        [JsonProperty(PropertyName = "seriesName")]
        public string SeriesName { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "summary")]
        public string Summary { get; set; }

        [JsonProperty(PropertyName = "seriesSummary")]
        public string SeriesSummary { get; set; }

        [JsonProperty(PropertyName = "seriesImage")]
        public string SeriesImage { get; set; }

        [JsonProperty(PropertyName = "publisher")]
        public Publisher Publisher { get; set; }

        [JsonProperty(PropertyName = "language")]
        public ComicLanguage Language { get; set; }

        [JsonProperty(PropertyName = "listCount")]
        public int ListCount { get; set; }

        /// <summary>
        /// Backing field for IssueOwners, which notifies when the whole value is replaced.
        /// </summary>
        private IEnumerableWithCount<UserData> issueOwners;
        [JsonProperty(PropertyName = "issueOwners")]
        public IEnumerableWithCount<UserData> IssueOwners
        {
            get { return issueOwners; }
            set
            {
                issueOwners = value;
                RaisePropertyChanged("IssueOwners");
            }
        }

        /// <summary>
        /// Backing field for UserStatus, which notifies when the whole status object is replaced.
        /// </summary>
        private ComicUserStatus userStatus;
        [JsonProperty(PropertyName = "userStatus")]
        public ComicUserStatus UserStatus
        {
            get { return userStatus; }
            set
            {
                userStatus = value;
                RaisePropertyChanged("UserStatus");
            }
        }

        [JsonProperty(PropertyName = "reviews")]
        public IEnumerable<Review> Reviews { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }

        [JsonProperty(PropertyName = "issueNumber")]
        public string IssueNumber { get; set; }

        [JsonProperty(PropertyName = "myComic")]
        public MyComic MyComic { get; set; }

        [JsonProperty(PropertyName = "comingSoonInfo")]
        public string ComingSoonInfo { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "externalReviews")]
        public IList<ExternalReview> ExternalReviews { get; set; }

        [JsonProperty(PropertyName = "moreEditions")]
        public List<Edition> MoreEditions { get; set; }

        [JsonProperty(PropertyName = "otherEditionsCommentCount")]
        public int OtherEditionsCommentCount { get; set; }

        /// <summary>
        /// MinPrice defaults to 0 when JSON leaves it out, and BuyExternally below depends on that.
        /// </summary>
        [JsonProperty(PropertyName = "minPrice")]
        public decimal MinPrice { get; set; }

        [JsonProperty(PropertyName = "gallery")]
        public IEnumerable<Dedication> Gallery { get; set; }

        [JsonProperty(PropertyName = "rateStatistics")]
        public RateStatistics RateStatistics { get; set; }

        [JsonProperty(PropertyName = "serieRateStatistics")]
        public SerieRateStatistics SerieRateStatistics { get; set; }

        [JsonProperty(PropertyName = "authors")]
        public IEnumerable<Author> Authors { get; set; }

        [JsonProperty(PropertyName = "barcodes")]
        public List<string> Barcodes { get; set; }

        [JsonProperty(PropertyName = "pubDate")]
        public int? PubDate { get; set; }

        [JsonProperty(PropertyName = "aboutEdition")]
        public string AboutEdition { get; set; }

        [JsonProperty(PropertyName = "publishingFormat")]
        public string PublishingFormat { get; set; }

        /// <summary>
        /// With no issue number this is just SeriesName. Otherwise " #" and the number are
        /// appended, so series "Saga" with issue "3" gives "Saga #3". These computed properties
        /// have no JsonIgnore, so Newtonsoft still writes them out when serializing.
        /// </summary>
        public string FullTitle { 
            get
            {
                if (string.IsNullOrEmpty(IssueNumber))
                {
                    return SeriesName;
                }
                else
                {
                    return SeriesName + " #" + IssueNumber;
                }
            }
        }

        /// <summary>
        /// True for any MinPrice of zero or more, including the default 0. Only a negative price
        /// makes it false.
        /// </summary>
        public bool BuyExternally { get => MinPrice >= 0; }

        /// <summary>
        /// Only a null IssueNumber counts as a one-shot here; an empty string does not.
        /// </summary>
        public bool IsOneShot { get => IssueNumber == null; }

        /// <summary>
        /// True when PubDate is missing or on or before the current UTC time. This is the same rule
        /// as CollectionItem.IsPublished, with the comparison written as "&lt;= 0".
        /// </summary>
        public bool IsPublished
        {
            get
            {
                if (PubDate.HasValue)
                {
                    var pd = new PartialDate(PubDate.Value);
                    return pd.CompareTo(System.DateTime.UtcNow) <= 0;
                }
                return true;
            }
        }

        public ComicDetail()
        {
        }
    }
}
