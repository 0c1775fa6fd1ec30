/*
 * Holds one edition of a series from JSON: title, type, summary, format, language, issue count,
 * closed flag, image, publisher and Pegi. Unlike CollectionItem and ComicDetail, Publisher here is
 * plain text. Language is typed as object, so Newtonsoft fills it with whatever JSON shape arrives
 * instead of a ComicLanguage.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class Edition
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "typeId")]
        public int TypeId { get; set; }

        /// <summary>
        /// The property name differs from its JSON key "seriesSummary"; the key is what must match
        /// the payload.
        /// </summary>
        [JsonProperty(PropertyName = "seriesSummary")]
        public string SerieSummary { get; set; }

        [JsonProperty(PropertyName = "publishingFormat")]
        public string PublishingFormat { get; set; }

        [JsonProperty(PropertyName = "language")]
        public object Language { get; set; }

        /// <summary>
        /// Not nullable, so a missing count reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "issuesCount")]
        public int IssuesCount { get; set; }

        [JsonProperty(PropertyName = "closed")]
        public bool Closed { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "publisher")]
        public string Publisher { get; set; }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }

        public Edition()
        {
        }
    }
}
