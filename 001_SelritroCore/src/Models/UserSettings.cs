/*
 * User notification and privacy preferences bound to the UI and mapped to JSON names. Each setter
 * raises its own property's change notification. PushNewComment starts true, and the other
 * switches start false.
 */
using Newtonsoft.Json;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserSettings : BindableObject
    {
        #region Push Notifications

        private bool pushMyNews;
        [JsonProperty(PropertyName = "pushMyNews")]
        public bool PushMyNews
        {
            get => pushMyNews;
            set
            {
                pushMyNews = value;
                RaisePropertyChanged(nameof(PushMyNews));
            }
        }

        private bool pushNewFollower;
        [JsonProperty(PropertyName = "pushNewFollower")]
        public bool PushNewFollower
        {
            get => pushNewFollower;
            set
            {
                pushNewFollower = value;
                RaisePropertyChanged(nameof(PushNewFollower));
            }
        }

        /// <summary>
        /// The only switch that defaults to true, so a freshly created instance has comment
        /// notifications on.
        /// </summary>
        private bool pushNewComment = true;
        [JsonProperty(PropertyName = "pushNewComment")]
        public bool PushNewComment { 
            get => pushNewComment;
            set
            {
                pushNewComment = value;
                RaisePropertyChanged(nameof(PushNewComment));
            }
        }
        #endregion

        #region Privacy

        private bool privacyPrivateProfile;
        [JsonProperty(PropertyName = "privacyPrivateProfile")]
        public bool PrivacyPrivateProfile
        {
            get => privacyPrivateProfile;
            set
            {
                privacyPrivateProfile = value;
                RaisePropertyChanged(nameof(PrivacyPrivateProfile));
            }
        }
        #endregion

        /// <summary>
        /// MemberwiseClone returns a shallow copy. Because the backing fields here are booleans,
        /// changing a switch on the copy leaves the original untouched.
        /// </summary>
        public UserSettings Clone()
        {
            return (UserSettings)this.MemberwiseClone();
        }
    }
}
