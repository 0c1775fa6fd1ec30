/*
 * Holds a language's id and name from JSON, and is the base of LanguageListItem. Only Name
 * notifies on change; Id is a plain property.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class ComicLanguage : BindableObject
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        private string name;
        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public ComicLanguage()
        {
        }
    }
}
