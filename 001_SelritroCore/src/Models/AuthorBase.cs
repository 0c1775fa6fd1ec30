/*
 * Holds the id and name shared by Author and AuthorDetail, read from the JSON keys id and name.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class AuthorBase : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        #endregion
    }
}
