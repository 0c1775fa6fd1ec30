/*
 * Holds a user profile read from JSON, with item and follow counts, identity fields, a privacy
 * flag and a numeric code for the relation to the current user. That code drives four computed
 * flags, and its setter announces the code along with IsVisible and IsHidden. Bio, Following, Name
 * and Avatar also announce changes when set. The counts, Nickname, Url and IsPrivate are plain
 * auto-properties.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserDetail : BindableObject
    {
        private string avatar;

        private string name;

        private string bio;

        private bool following;

        private int currentUserRelation;

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the bio!! Not description
        /// </summary>
        [JsonProperty(PropertyName = "bio")]
        public string Bio
        {
            get
            {
                return bio;
            }
            set
            {
                bio = value;
                RaisePropertyChanged(nameof(Bio));
            }
        }

        [JsonProperty(PropertyName = "comicsCount")]
        public int ComicsCount { get; set; }

        [JsonProperty(PropertyName = "collectionsCount")]
        public int CollectionsCount { get; set; }

        [JsonProperty(PropertyName = "wantedCount")]
        public int WantedCount { get; set; }

        [JsonProperty(PropertyName = "followingCount")]
        public int FollowingCount { get; set; }

        [JsonProperty(PropertyName = "following")]
        public bool Following
        {
            get
            {
                return following;
            }
            set
            {
                following = value;
                RaisePropertyChanged(nameof(Following));
            }
        }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        [JsonProperty(PropertyName = "nickname")]
        public string Nickname { get; set; }

        [JsonProperty(PropertyName = "isUnlimited")]
        public bool IsUnlimited { get; set; }

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar
        {
            get
            {
                return avatar;
            }
            set
            {
                avatar = value;
                RaisePropertyChanged(nameof(Avatar));
            }
        }

        [JsonProperty(PropertyName = "isPrivate")]
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Mapped from the "userRelation" key, so the C# name differs from the JSON name.
        /// </summary>
        [JsonProperty(PropertyName = "userRelation")]
        public int CurrentUserRelation
        {
            get
            {
                return currentUserRelation;
            }
            set
            {
                currentUserRelation = value;
                RaisePropertyChanged(nameof(CurrentUserRelation));
                RaisePropertyChanged(nameof(IsVisible));
                RaisePropertyChanged(nameof(IsHidden));
            }
        }

        [JsonIgnore]
        public string CleanNickname => Nickname.StartsWith("@") ? Nickname.Substring(1) : Nickname;

        /// <summary>
        /// Relation 0 sets IsVisible, 1 or 2 sets IsHidden, 3 sets IsBlocked and 4 sets AmBlocked.
        /// Any other value leaves all four false, and no two can be true at once.
        /// </summary>
        [JsonIgnore]
        public bool IsVisible => CurrentUserRelation == 0;

        [JsonIgnore]
        public bool IsHidden => CurrentUserRelation == 1 || CurrentUserRelation == 2;

        [JsonIgnore]
        public bool IsBlocked => CurrentUserRelation == 3;

        [JsonIgnore]
        public bool AmBlocked => CurrentUserRelation == 4;
    }
}
