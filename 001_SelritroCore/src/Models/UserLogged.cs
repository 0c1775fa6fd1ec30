/*
 * Holds a user's profile, reading objective, settings, wishlist order and three feature flags from
 * JSON, and offers display names and a copy method. Name's setter also announces PublicName, which
 * is derived from it. Clone copies every member and then gives the copy its own Settings from
 * Settings.Clone().
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserLogged : BindableObject
    {
        private string avatar;
        private string name;
        private int readingObjective;
        private bool isUnlimited;

        #region Properties
        /// <summary>
        /// The three feature flags default to true, and Json.NET leaves properties with absent keys
        /// untouched, so a payload missing any of these keys keeps that flag true.
        /// </summary>
        [JsonProperty(PropertyName = "isRafflesEnabled")]
        public bool IsRafflesEnabled { get; set; } = true;

        [JsonProperty(PropertyName = "isBagShopEnabled")]
        public bool IsBagShopEnabled { get; set; } = true;

        [JsonProperty(PropertyName = "isLastExternalReviewsEnabled")]
        public bool IsLastExternalReviewsEnabled { get; set; } = true;

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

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
                RaisePropertyChanged(nameof(PublicName));
            }
        }

        [JsonProperty(PropertyName = "nickname")]
        public string NickName { get; set; }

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

        [JsonProperty(PropertyName = "readingObjective")]
        public int ReadingObjective
        {
            get
            {
                return readingObjective;
            }

            set
            {
                readingObjective = value;
                RaisePropertyChanged(nameof(ReadingObjective));
            }
        }

        [JsonProperty(PropertyName = "isUnlimited")]
        public bool IsUnlimited
        {
            get
            {
                return isUnlimited;
            }

            set
            {
                isUnlimited = value;
                RaisePropertyChanged(nameof(IsUnlimited));
            }
        }

        [JsonProperty(PropertyName = "settings")]
        public UserSettings Settings { get; set; }

        [JsonProperty(PropertyName = "wishlistOrder")]
        public CommonEnums.WishlistOrder WishlistOrder { get; set; }

        [JsonIgnore]
        public string PublicName
        {
            get
            {
                // Checks the backing field: a null or empty name falls back to NickName, so Name
                // "" with NickName "reader1" yields "reader1".
                if (string.IsNullOrEmpty(name))
                {
                    return NickName;
                }
                else
                {
                    return name;
                }
            }
        }

        [JsonIgnore]
        public string FormattedNickname => $"@{NickName}";
        #endregion

        public UserLogged Clone()
        {
            // MemberwiseClone copies fields shallowly, so at this point the copy shares the
            // original's Settings object.
            UserLogged user = (UserLogged)MemberwiseClone();

            // A null Settings stays null in the copy; otherwise the copy gets the result of
            // Settings.Clone() in place of the shared reference.
            if (Settings != null)
            {
                user.Settings = Settings.Clone();
            }

            return user;
        }
    }
}
