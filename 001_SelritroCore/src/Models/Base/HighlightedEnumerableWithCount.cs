/*
 * Paged result that also carries a highlight object read from the "highlight" JSON field.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models.Base
{
    public class HighlightedEnumerableWithCount<T> : IEnumerableWithCount<T>
    {
        [JsonProperty(PropertyName = "highlight")]
        public HighlightContent Highlight { get; set; }
    }
}
