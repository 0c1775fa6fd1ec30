/*
 * Holds one flag read from the JSON key canUndoClosedBox.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class BoxSettings
    {
        [JsonProperty(PropertyName = "canUndoClosedBox")]
        public bool CanUndoClosedBox { get; set; }
    }
}
