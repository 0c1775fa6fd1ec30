/*
 * Holds an author's detail sections on top of the id and name from AuthorBase. Each section is a
 * HighlightedEnumerableWithCount. New releases, owned comics, publishers and all editions carry
 * CollectionItem entries, and the gallery carries DedicationDetail entries. None of these
 * properties raise change notifications.
 */
using Newtonsoft.Json;
using Selritro.Core.Models.Base;

namespace Selritro.Core.Models
{
    public class AuthorDetail : AuthorBase
    {
        #region Properties

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "newReleases")]
        public HighlightedEnumerableWithCount<CollectionItem> NewReleases { get; set; }

        [JsonProperty(PropertyName = "ownedComics")]
        public HighlightedEnumerableWithCount<CollectionItem> OwnedComics { get; set; }

        [JsonProperty(PropertyName = "publishers")]
        public HighlightedEnumerableWithCount<CollectionItem> Publishers { get; set; }

        [JsonProperty(PropertyName = "allEditions")]
        public HighlightedEnumerableWithCount<CollectionItem> AllEditions { get; set; }

        [JsonProperty(PropertyName = "gallery")]
        public HighlightedEnumerableWithCount<DedicationDetail> Gallery { get; set; }

        #endregion
    }
}
