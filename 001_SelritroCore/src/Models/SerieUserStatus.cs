/*
 * Holds a user's status for one series as read from JSON: owned, total, rated, read and unread
 * issue counts, overall and per-aspect rates, a review, reading-list and wanted flags, and a
 * MySerie entry. Properties with backing fields call RaisePropertyChanged when set. Rate and
 * Review also announce IsRated, the one computed property, because it is derived from them.
 * OwnedIssues, Wanted, the three per-aspect rates and RatedAt are plain auto-properties that
 * announce nothing.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class SerieUserStatus : BindableObject
    {
        private int? totalIssues;

        private bool inReadingList;

        private int rate;

        private string review;

        private int ratedIssues;

        private int readIssues;

        private int unreadIssues;

        private MySerie mySerie;

        #region Properties

        [JsonProperty(PropertyName = "ownedIssues")]
        public int OwnedIssues { get; set; }

        /// <summary>
        /// Nullable, so a missing or null "totalIssues" value stays null instead of becoming 0.
        /// </summary>
        [JsonProperty(PropertyName = "totalIssues")]
        public int? TotalIssues
        {
            get
            {
                return totalIssues;
            }
            set
            {
                totalIssues = value;
                RaisePropertyChanged(nameof(TotalIssues));
            }
        }

        [JsonProperty(PropertyName = "wanted")]
        public bool Wanted { get; set; }

        [JsonProperty(PropertyName = "rate")]
        public int Rate
        {
            get
            {
                return rate;
            }
            set
            {
                rate = value;
                RaisePropertyChanged(nameof(Rate));
                // IsRated depends on Rate, so it is announced here too; otherwise a bound IsRated
                // would keep its old value.
                RaisePropertyChanged(nameof(IsRated));
            }
        }

        [JsonProperty(PropertyName = "rateScript")]
        public int RateScript { get; set; }

        [JsonProperty(PropertyName = "rateDrawing")]
        public int RateDrawing { get; set; }

        [JsonProperty(PropertyName = "ratePublishing")]
        public int RatePublishing { get; set; }

        [JsonProperty(PropertyName = "ratedAt")]
        public double? RatedAt { get; set; }


        [JsonProperty(PropertyName = "review")]
        public string Review
        {
            get
            {
                return review;
            }
            set
            {
                review = value;
                RaisePropertyChanged(nameof(Review));
                // Review is the other input to IsRated, hence the second notification.
                RaisePropertyChanged(nameof(IsRated));
            }
        }

        /// <summary>
        /// The plural JSON key "mySeries" maps to a single MySerie object.
        /// </summary>
        [JsonProperty(PropertyName = "mySeries")]
        public MySerie MySerie
        {
            get
            {
                return mySerie;
            }
            set
            {
                mySerie = value;
                RaisePropertyChanged(nameof(MySerie));
            }
        }

        [JsonProperty(PropertyName = "ratedIssues")]
        public int RatedIssues
        {
            get
            {
                return ratedIssues;
            }
            set
            {
                ratedIssues = value;
                RaisePropertyChanged(nameof(RatedIssues));
            }
        }

        [JsonProperty(PropertyName = "readIssues")]
        public int ReadIssues
        {
            get
            {
                return readIssues;
            }
            set
            {
                readIssues = value;
                RaisePropertyChanged(nameof(ReadIssues));
            }
        }

        [JsonProperty(PropertyName = "unreadIssues")]
        public int UnreadIssues
        {
            get
            {
                return unreadIssues;
            }
            set
            {
                unreadIssues = value;
                RaisePropertyChanged(nameof(UnreadIssues));
            }
        }

        [JsonProperty(PropertyName = "inReadingList")]
        public bool InReadingList
        {
            get
            {
                return inReadingList;
            }
            set
            {
                inReadingList = value;
                RaisePropertyChanged(nameof(InReadingList));
            }
        }


        /// <summary>
        /// True when Review holds any non-whitespace text or Rate is above 0. For example, Rate 0
        /// with Review "  " gives false, Rate 0 with Review "Good" gives true, and Rate 3 with a
        /// null Review gives true. JsonIgnore keeps it out of serialized output.
        /// </summary>
        [JsonIgnore]
        public bool IsRated => !string.IsNullOrWhiteSpace(Review) || Rate > 0;

        #endregion
    }
}
