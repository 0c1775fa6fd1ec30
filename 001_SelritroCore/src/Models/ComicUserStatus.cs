/*
 * Holds the current user's state for one comic, read from JSON: owned, wanted and read flags, an
 * overall rate, three separate sub-rates, a review, a rating time, a read time and the
 * reading-list flag. Only Rate and Review notify on change, so a binding to any other field will
 * not refresh when that field is set. Nothing here computes Rate from RateScript, RateDrawing and
 * RatePublishing. RatedAt is kept as a number, while ReadedAt is a DateTime, so the two times use
 * different formats.
 */
using System;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class ComicUserStatus : BindableObject
    {
        [JsonProperty(PropertyName = "owned")]
        public bool Owned { get; set; }

        [JsonProperty(PropertyName = "wanted")]
        public bool Wanted { get; set; }

        /// <summary>
        /// Backing field for Rate, which notifies on every assignment.
        /// </summary>
        private int rate;
        [JsonProperty(PropertyName = "rate")]
        public int Rate
        {
            get { return rate; }
            set
            {
                rate = value;
                RaisePropertyChanged("Rate");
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

        /// <summary>
        /// Backing field for Review, which notifies on every assignment.
        /// </summary>
        private string review;
        [JsonProperty(PropertyName = "review")]
        public string Review
        {
            get { return review; }
            set
            {
                review = value;
                RaisePropertyChanged("Review");
            }
        }

        [JsonProperty(PropertyName = "myComic")]
        public MyComic MyComic { get; set; }

        [JsonProperty(PropertyName = "readed")]
        public bool Readed { get; set; }

        [JsonProperty(PropertyName = "readedAt")]
        public DateTime? ReadedAt { get; set; }

        [JsonProperty(PropertyName = "inReadingList")]
        public bool InReadingList { get; set; }

        public ComicUserStatus()
        {
        }
    }
}
