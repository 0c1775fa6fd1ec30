/*
 * Extends the basic user with a name plus unlimited and following flags.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    /// <summary>
    /// Base class with more user information
    /// </summary>
    public class UserData : UserBase
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "isUnlimited")]
        public bool IsUnlimited { get; set; }

        [JsonProperty(PropertyName = "following")]
        public bool Following { get; set; }

        /// <summary>
        /// Uses Name whenever it is non-null, even if empty, and otherwise NickName.
        /// </summary>
        [JsonIgnore]
        public string PublicName => Name == null ? NickName : Name;
    }
}
