/*
 * Holds one series as read from JSON by Newtonsoft.Json, with each property filled from the key
 * named in its JsonProperty attribute. The nested data covers user status, comics, editions,
 * owners, reviews, authors, publisher and rating statistics. Only UserStatus, Comics and Image
 * call RaisePropertyChanged when set, so only their replacement after binding is announced. Every
 * other property is a plain auto-property. The constructor gives Box a default instance before any
 * JSON is applied.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class SerieHeader : BindableObject
    {
        /// <summary>
        /// Backing fields for the three properties whose setters raise change notifications.
        /// </summary>
        private string image;
        private IEnumerable<CollectionItem> comics;
        private SerieUserStatus userStatus;

        #region Properties

        /// <summary>
        /// Id and SerieID come from two separate keys, "id" and "serieId". Nothing here links them
        /// or checks one against the other.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "serieId")]
        public int SerieID { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "summary")]
        public string Summary { get; set; }

        [JsonProperty(PropertyName = "seriesSummary")]
        public string SerieSummary { get; set; }

        [JsonProperty(PropertyName = "userStatus")]
        public SerieUserStatus UserStatus
        {
            get
            {
                return userStatus;
            }
            set
            {
                userStatus = value;
                // The field is assigned before the notification, so a handler that reads
                // UserStatus sees the new value.
                RaisePropertyChanged(nameof(UserStatus));
            }
        }

        [JsonProperty(PropertyName = "moreEditions")]
        public List<Edition> Editions { get; set; }

        [JsonProperty(PropertyName = "seriesOwners")]
        public IEnumerableWithCount<UserData> SeriesOwners { get; set; }

        [JsonProperty(PropertyName = "globalOwners")]
        public IEnumerableWithCount<UserData> GlobalOwners { get; set; }

        [JsonProperty(PropertyName = "comics")]
        public IEnumerable<CollectionItem> Comics
        {
            get
            {
                return comics;
            }
            set
            {
                comics = value;
                // Only replacing the Comics reference is announced. Changes inside the existing
                // sequence pass through no setter and raise nothing here.
                RaisePropertyChanged(nameof(Comics));
            }
        }

        [JsonProperty(PropertyName = "reviews")]
        public IEnumerable<Review> Reviews { get; set; }

        [JsonProperty(PropertyName = "otherEditionsCommentCount")]
        public int OtherEditionsCommentCount { get; set; }

        [JsonProperty(PropertyName = "publishingFormat")]
        public string PublishingFormat { get; set; }

        [JsonProperty(PropertyName = "language")]
        public ComicLanguage Language { get; set; }

        [JsonProperty(PropertyName = "issuesCount")]
        public int IssuesCount { get; set; }

        [JsonProperty(PropertyName = "closed")]
        public bool Closed { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }

        [JsonProperty(PropertyName = "publisher")]
        public Publisher Publisher { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "externalReviews")]
        public IList<ExternalReview> ExternalReviews { get; set; }

        [JsonProperty(PropertyName = "rateStatistics")]
        public SerieRateStatistics RateStatistics { get; set; }

        [JsonProperty(PropertyName = "box")]
        public BoxEditionStatus Box { get; set; }

        [JsonProperty(PropertyName = "mainAuthors")]
        public IEnumerable<Author> MainAuthors { get; set; }

        [JsonProperty(PropertyName = "otherAuthors")]
        public IEnumerable<Author> OtherAuthors { get; set; }

        [JsonProperty(PropertyName = "about")]
        public string About { get; set; }

        #endregion

        public SerieHeader()
        {
            // Box starts as an empty BoxEditionStatus so it is non-null before JSON is applied. A
            // payload without a "box" key leaves this instance in place.
            Box = new BoxEditionStatus();
        }
    }
}
