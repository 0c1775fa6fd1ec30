/*
 * Holds one catalogue entry as read from and written to JSON, and exposes values a view can bind
 * to. Title, IssueNumber, Image, Owned and Pegi notify on change; the other properties do not.
 * SafeImage and IsPublished are computed on each read and are not serialized. Image and Pegi both
 * notify SafeImage, because it is computed from them. A second constructor builds an entry from a
 * reading-list comic. Clone, CloneComic and Equals copy an entry or compare one field by field.
 */
using System;
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class CollectionItem : BindableObject
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Backing field for Title; the setter notifies on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        private string title;
        [JsonProperty(PropertyName = "title")]
        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        [JsonProperty(PropertyName = "subtitle")]
        public string Subtitle { get; set; }

        [JsonProperty(PropertyName = "publisher")]
        public string Publisher { get; set; }

        [JsonProperty(PropertyName = "typeId")]
        public int TypeId { get; set; }

        private string issueNumber;
        [JsonProperty(PropertyName = "issueNumber")]
        public string IssueNumber {
            get { return issueNumber; }
            set {
                issueNumber = value;
                RaisePropertyChanged("IssueNumber");
            }
        }

        /// <summary>
        /// Backing field for Image. Its setter also notifies SafeImage, so a bound cover refreshes
        /// when the image changes.
        /// </summary>
        private string image;
        [JsonProperty(PropertyName = "image")]
        public string Image
        {
            get { return image; }
            set
            {
                image = value;
                RaisePropertyChanged("Image");
                RaisePropertyChanged("SafeImage");
            }
        }

        [JsonProperty(PropertyName = "language")]
        public ComicLanguage Language { get; set; }

        private bool owned;
        [JsonProperty(PropertyName = "owned")]
        public bool Owned
        {
            get { return owned; }
            set
            {
                // Unlike the other setters, this one notifies only when the value really changes,
                // so assigning the same value twice raises nothing.
                if (owned != value)
                {
                    owned = value;
                    RaisePropertyChanged("Owned");
                }
            }
        }

        [JsonProperty(PropertyName = "wanted")]
        public bool Wanted { get; set; }

        [JsonProperty(PropertyName = "readed")]
        public bool Readed { get; set; }

        [JsonProperty(PropertyName = "rateAvg")]
        public double RateAverage { get; set; }

        [JsonProperty(PropertyName = "rateCount")]
        public int RateCount { get; set; }

        [JsonProperty(PropertyName = "ownedCount")]
        public int? OwnedCount { get; set; }

        [JsonProperty(PropertyName = "issuesCount")]
        public int? IssuesCount { get; set; }

        [JsonProperty(PropertyName = "pubDate")]
        public int? PubDate { get; set; }

        [JsonProperty(PropertyName = "index")]
        public double? Index { get; set; }

        /// <summary>
        /// Pegi notifies only SafeImage and not "Pegi" itself, because SafeImage is the value that
        /// depends on it.
        /// </summary>
        private int pegi;
        [JsonProperty(PropertyName = "pegi")]
        public int Pegi
        {
            get => pegi;
            set
            {
                pegi = value;
                RaisePropertyChanged("SafeImage");
            }
        }

        /// <summary>
        /// Not serialized; it is rebuilt from Image and Pegi on every read.
        /// </summary>
        [JsonIgnore]
        public String SafeImage
        {
            get
            {
                // A null or empty Image is returned as it is, so the Pegi check below applies only
                // when there is a real image.
                if (!string.IsNullOrEmpty(Image))
                {
                    // Pegi strictly below the threshold shows the real image. At or above it, the
                    // fixed sensitive cover is used. For example, one below the threshold returns
                    // Image and exactly at the threshold returns SensitiveCover.
                    if (Pegi < (int)CommonSettings.SensitivePegi)
                    {
                        return Image;
                    }
                    else
                    {
                        return CommonSettings.SensitiveCover;
                    }
                }
                else
                {
                    return Image;
                }
            }
        }

        /// <summary>
        /// With no PubDate, the entry counts as published.
        /// </summary>
        [JsonIgnore]
        public bool IsPublished
        {
            get
            {
                var isPublished = true;
                if (PubDate.HasValue)
                {
                    var pd = new PartialDate(PubDate.Value);
                    // PubDate is turned into a PartialDate and compared with the current UTC time.
                    // Only a date later than now makes the entry unpublished.
                    if (pd.CompareTo(DateTime.UtcNow) > 0)
                    {
                        isPublished = false;
                    }
                }
                return isPublished;
            }
        }

        public CollectionItem()
        {
        }

        /// <summary>
        /// Copies only the id, title, issue number, image and Pegi; every other property keeps its
        /// default. TypeId is fixed at 1 for entries built this way. The issue number goes through
        /// ComicHelper.FormatIssueNumber, and assignments go through the setters, so they notify.
        /// </summary>
        public CollectionItem(ReadingListComic comic)
        {
            this.TypeId = 1;
            this.Id = comic.IdComic;
            this.Title = comic.Title;
            this.IssueNumber = ComicHelper.FormatIssueNumber(comic.IssueNumber);
            this.Image = comic.Image;
            this.Pegi = comic.Pegi;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: reference members such as Language are shared with
        /// the original.
        /// </summary>
        public CollectionItem Clone()
        {
            return (CollectionItem)MemberwiseClone();
        }

        public CollectionItem CloneComic()
        {
            var comic = Clone();
            // On the clone only, an issue number equal to "tomo único" in any letter case is
            // cleared to null. The original keeps its value.
            if (comic.IssueNumber != null && comic.IssueNumber.ToLower() == "tomo único")
            {
                comic.IssueNumber = null;
            }
            return comic;
        }

        /// <summary>
        /// Compares only Id, TypeId, Title, Image, IssueNumber and Pegi; Owned, Wanted, ratings and
        /// counts are ignored. This is an overload taking CollectionItem rather than an override of
        /// object.Equals, so it runs only where the argument's static type is CollectionItem.
        /// </summary>
        public bool Equals(CollectionItem item)
        {
            return item != null && Id == item.Id && TypeId == item.TypeId && Title == item.Title && Image == item.Image && IssueNumber == item.IssueNumber && Pegi == item.Pegi;
        }
    }
}
