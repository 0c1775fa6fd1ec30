/*
 * Holds a comic's title, story text and features. Features is a list of string lists, one inner
 * list per row of values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class ComicInfo
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "story")]
        public string Story { get; set; }

        [JsonProperty(PropertyName = "features")]
        public List<List<string>> Features { get; set; }
    }
}
