/*
 * Holds a single title string read from the JSON key title.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class ButtonAction
    {
        #region Properties

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        #endregion
    }
}
