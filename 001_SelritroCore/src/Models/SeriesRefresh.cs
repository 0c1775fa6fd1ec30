/*
 * Carries only a series' user status and comics, under the same "userStatus" and "comics" keys
 * SerieHeader uses, so one payload shape maps onto both.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Selritro.Core.Models
{
    public class SeriesRefresh : BindableObject
    {
        [JsonProperty(PropertyName = "userStatus")]
        public SerieUserStatus UserStatus { get; set; }

        [JsonProperty(PropertyName = "comics")]
        public IEnumerable<CollectionItem> Comics { get; set; }
    }
}
