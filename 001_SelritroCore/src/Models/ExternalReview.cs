/*
 * Holds one review from an outside site: title, related title, issue number, description, link, a
 * video flag, image URL, Pegi, site name and creation date. IdRelated and IdItemType identify the
 * reviewed item. CDate is a non-nullable DateTime, so a missing value leaves DateTime's default.
 * Nothing here checks IdRelated against IdItemType.
 */
using System;
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class ExternalReview
    {
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "titleRelated")]
        public string TitleRelated { get; set; }

        [JsonProperty(PropertyName = "issueNumber")]
        public string IssueNumber { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "isVideo")]
        public bool IsVideo { get; set; }

        [JsonProperty(PropertyName = "imgUrl")]
        public string ImgUrl { get; set; }

        [JsonProperty(PropertyName = "pegi")]
        public int Pegi { get; set; }

        [JsonProperty(PropertyName = "siteName")]
        public string SiteName { get; set; }

        [JsonProperty(PropertyName = "cDate")]
        public DateTime CDate { get; set; }

        [JsonProperty(PropertyName = "idRelated")]
        public int IdRelated { get; set; }

        [JsonProperty(PropertyName = "idItemType")]
        public int IdItemType { get; set; }

        public ExternalReview()
        {
        }
    }
}
