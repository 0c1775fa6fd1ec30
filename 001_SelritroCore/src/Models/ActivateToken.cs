/*
 * Holds an id and a device id read from the JSON keys id and deviceId.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class ActivateToken
    {
        #region Properties

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        
        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }

        #endregion
    }
}
