/*
 * Holds an optional read date, kept as a number, and an optional rate from JSON. Both are null
 * when absent.
 */
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class ComicRead : BindableObject
    {
        [JsonProperty(PropertyName = "ReadDate")]
        public double? ReadDate { get; set; }

        [JsonProperty(PropertyName = "Rate")]
        public int? Rate { get; set; }

        public ComicRead()
        {
        }
    }
}
