/*
 * Adds detail fields to a list from ListBase: description, counts of owned and wanted comics,
 * comments, ranking flag, creation date, related lists and URL. Derived values are the display
 * description, the two fractions of ComicCount, and a formatted date. The count setters also
 * notify their fraction properties, so a bound progress value refreshes when a count changes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.Helpers;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class ListDetail : ListBase
    {
        private string description;
        [JsonProperty(PropertyName = "description")]
        public string Description {
            // Every read doubles Windows line breaks, so "a\r\nb" comes back as "a\r\n\r\nb". Lone
            // "\n" breaks are left as they are. Newtonsoft serializes through this getter, and
            // writing the result back through the setter doubles the breaks again each time.
            get {
                if (description != null)
                    return description.Replace("\r\n", "\r\n\r\n");
                else
                    return null;
            }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        private int comicsIHave;
        [JsonProperty(PropertyName = "comicsIHave")]
        public int ComicsIHave {
            get { return comicsIHave; }
            set {
                comicsIHave = value;
                RaisePropertyChanged("ComicsIHave");
                // The fraction is computed from this count, so it is notified here too.
                RaisePropertyChanged("ComicsIHavePercent");
            }
        }

        private int comicsIWant;

        [JsonProperty(PropertyName = "comicsIWant")]
        public int ComicsIWant {
            get { return comicsIWant; }
            set {
                comicsIWant = value;
                RaisePropertyChanged("ComicsIWant");
                RaisePropertyChanged("ComicsIWantPercent");
            }
        }

        private List<Comment> comments;
        
        [JsonProperty(PropertyName = "comments")]
        public List<Comment> Comments {
            get { return comments; }
            set {
                comments = value;
                RaisePropertyChanged("Comments");
            }
        }

        [JsonProperty(PropertyName = "moreComments")]
        public bool MoreComments { get; set; }

        [JsonProperty(PropertyName = "isRanked")]
        public bool IsRanked { get; set; }

        [JsonProperty(PropertyName = "creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty(PropertyName = "alsoLikeThisList")]
        public IEnumerableWithCount<UserData> AlsoLikeThisList { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Returns a fraction, not a percentage: 5 owned out of a ComicCount of 20 gives 0.25.
        /// Because this is floating-point division, a ComicCount of 0 gives NaN for 0 owned and
        /// positive infinity otherwise, with no exception.
        /// </summary>
        public double ComicsIHavePercent {
            get => (double)this.ComicsIHave / (double)this.ComicCount;
        }

        public double ComicsIWantPercent
        {
            // Computed the same way as ComicsIHavePercent, with the same result for a ComicCount
            // of 0.
            get => (double)this.ComicsIWant / (double)this.ComicCount;
        }

        /// <summary>
        /// Formatting is left to DateHelper.ToLocalDateLong, and it runs again on every read.
        /// </summary>
        public string CreationDateFormatted {
            get => DateHelper.ToLocalDateLong(this.CreationDate);
        }
    }
}
