/*
 * Stores a registration id with its UTC creation time, serialized to JSON under lowercase keys.
 */
using System;
using Newtonsoft.Json;
namespace Selritro.Core.Services
{
    public class NotificationRegisterCache
    {
        [JsonProperty(PropertyName = "registerid")]
        public string RegisterId { get; set; }

        [JsonProperty(PropertyName = "createdat")]
        public DateTime CreatedAt { get; set; }

        [JsonIgnore]
        public bool Expired => DateTime.UtcNow.Subtract(CreatedAt).TotalDays >= 15;

        public NotificationRegisterCache() => CreatedAt = DateTime.UtcNow;
    }
}
