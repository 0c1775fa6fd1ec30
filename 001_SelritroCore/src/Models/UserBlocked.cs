/*
 * Extends the basic user with a name and a blocked flag that JSON ignores and that starts as true.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    /// <summary>
    /// User information for blocked user
    /// </summary>
    public class UserBlocked : UserBase
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonIgnore]
        public bool IsBlocked { get { return isBlocked; } set { isBlocked = value; RaisePropertyChanged(nameof(IsBlocked)); } }

        private bool isBlocked = true;

        [JsonIgnore]
        public string PublicName => Name == null ? NickName : Name;
    }
}
