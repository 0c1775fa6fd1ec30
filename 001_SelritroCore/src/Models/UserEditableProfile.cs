/*
 * Holds the avatar, name and bio of a profile, mapped from JSON. Only Name calls
 * RaisePropertyChanged when set, so only its changes are announced.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class UserEditableProfile : BindableObject
    {
        private string name;

        #region Properties

        [JsonProperty(PropertyName = "avatar")]
        public string Avatar { get; set; }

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

        [JsonProperty(PropertyName = "bio")]
        public string Bio { get; set; }

        #endregion
    }
}
