/*
 * Carries a title, a story text and a list of string lists read from the "title", "story" and
 * "features" JSON keys, with no behaviour of its own.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class SerieInfo
    {
        #region Properties

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "story")]
        public string Story { get; set; }

        [JsonProperty(PropertyName = "features")]
        public List<List<string>> Features { get; set; }

        #endregion
    }
}
