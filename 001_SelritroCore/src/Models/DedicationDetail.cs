/*
 * Extends Dedication with the posting user, read from the "user" key.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class DedicationDetail : Dedication
    {
        [JsonProperty(PropertyName = "user")]
        public UserBase User { get; set; }

        public DedicationDetail()
        {
        }
    }
}
