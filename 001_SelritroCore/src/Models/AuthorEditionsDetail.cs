/*
 * Pairs an author's editions, held as an IEnumerableWithCount of CollectionItem, with a list of
 * LanguageListItem entries, read from the JSON keys editions and languages.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Selritro.Core.Models.Base;

namespace Selritro.Core.Models
{
    public class AuthorEditionsDetail
    {
        #region Properties

        [JsonProperty(PropertyName = "editions")]
        public IEnumerableWithCount<CollectionItem> Editions { get; set; }

        [JsonProperty(PropertyName = "languages")]
        public IEnumerable<LanguageListItem> Languages { get; set; }

        #endregion
    }
}
