/*
 * Holds a user's id, nickname and avatar from JSON, plus a display form of the nickname.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    /// <summary>
    /// Base item for simple user presentation
    /// </summary>
    public class UserBase : BindableObject
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "nickname")]
        public string NickName { get; set; }

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// Adds "@" only when NickName is non-null: an empty nickname yields "@" alone, and a null
        /// one yields null.
        /// </summary>
        [JsonIgnore]
        public string PublicNickname => NickName != null ? $"@{NickName}" : null;
    }
}
