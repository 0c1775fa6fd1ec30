/*
 * Holds the discovery screen's data from one JSON payload: groups of collection headers, a top
 * banner, a box status summary, and two flags for new activities and new releases. All five
 * properties notify on every assignment, so a view bound to them refreshes whenever any part is
 * replaced. The same instance can therefore be updated in place after a new fetch instead of being
 * rebuilt.
 */
using Newtonsoft.Json;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class Discovery : BindableObject
    {
        /// <summary>
        /// Setting Groups notifies only when the collection reference is replaced. Adding items to
        /// the existing collection is left to the collection type's own change events.
        /// </summary>
        private RangeEnabledObservableCollection<CollectionHeader> groups;
        [JsonProperty(PropertyName = "groups")]
        public RangeEnabledObservableCollection<CollectionHeader> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                RaisePropertyChanged("Groups");
            }
        }

        private CustomBanner bannerTop;
        [JsonProperty(PropertyName = "bannerTop")]
        public CustomBanner BannerTop
        {
            get { return bannerTop; }
            set
            {
                bannerTop = value;
                RaisePropertyChanged("BannerTop");
            }
        }

        private BoxStatusSummary boxStatus;
        [JsonProperty(PropertyName = "boxStatus")]
        public BoxStatusSummary BoxStatus
        {
            get { return boxStatus; }
            set
            {
                boxStatus = value;
                RaisePropertyChanged("BoxStatus");
            }
        }

        /// <summary>
        /// Backing field for NewActivities; the setter notifies even when the value is unchanged.
        /// </summary>
        private bool newActivities;
        [JsonProperty(PropertyName = "newActivities")]
        public bool NewActivities
        {
            get { return newActivities; }
            set
            {
                newActivities = value;
                RaisePropertyChanged("NewActivities");
            }
        }

        /// <summary>
        /// Backing field for NewReleases; the setter notifies even when the value is unchanged.
        /// </summary>
        private bool newReleases;
        [JsonProperty(PropertyName = "newReleases")]
        public bool NewReleases
        {
            get { return newReleases; }
            set
            {
                newReleases = value;
                RaisePropertyChanged("NewReleases");
            }
        }

        public Discovery()
        {
        }
    }
}
