/*
 * Paged list result deserialized from JSON (count, morePages, items, emptyInfo); only Count and
 * Items raise change notifications when set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models.Base
{
    public class IEnumerableWithCount<T> : BindableObject
    {
        private int count;
        [JsonProperty(PropertyName = "count")]
        public int Count 
        {
            get => count;
            set
            {
                count = value;
                RaisePropertyChanged(nameof(Count));
            }
        }

        [JsonProperty(PropertyName = "morePages")]
        public bool MorePages { get; set; }

        private IEnumerable<T> items;
        [JsonProperty(PropertyName = "items")]
        public IEnumerable<T> Items 
        {
            get => items;
            set
            {
                // Replaces the whole sequence; changes made inside the sequence itself are not
                // reported through this property.
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        [JsonProperty(PropertyName = "emptyInfo")]
        public EmptyInfo EmptyInfo { get; set; }
    }
}
