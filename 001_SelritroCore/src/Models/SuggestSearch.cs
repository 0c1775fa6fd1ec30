/*
 * Represents one search suggestion, either mapped from the JSON label, value, type and description
 * or built locally from a search string.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Models
{
    public class SuggestSearch : BindableObject
    {
        [JsonProperty(PropertyName = "label")]
        public string Label { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }

        [JsonProperty(PropertyName = "type")]
        public SuggestionType Type { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Leaves Type at the enum's default value; JSON fills it from the "type" key.
        /// </summary>
        public SuggestSearch() { }

        /// <summary>
        /// Every constructor that takes text sets Type to History. This one-argument form uses the
        /// search text as both label and value.
        /// </summary>
        public SuggestSearch(string search)
        {
            Label = search;
            Value = search;
            Type = SuggestionType.History;
        }

        public SuggestSearch(string search, string value)
        {
            Label = search;
            Value = value;
            Type = SuggestionType.History;
        }

        public SuggestSearch(string search, string value, string description)
        {
            Label = search;
            Value = value;
            Description = description;
            Type = SuggestionType.History;
        }

        public SuggestSearch Clone()
        {
            // MemberwiseClone makes a shallow copy; because these members are strings and an enum,
            // assigning to the copy leaves the original unchanged.
            return (SuggestSearch)MemberwiseClone();
        }
    }
}
