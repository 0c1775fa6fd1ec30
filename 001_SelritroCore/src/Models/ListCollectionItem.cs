/*
 * Adds an optional rank to CollectionItem, read from the JSON key rank, and raises a change
 * notification whenever it is set.
 */
using Newtonsoft.Json;

namespace Selritro.Core.Models
{
    public class ListCollectionItem : CollectionItem
    {
        #region Properties

        private int? rank;
        [JsonProperty(PropertyName = "rank")]
        public int? Rank
        {
            get { return rank; }
            set { rank = value; RaisePropertyChanged(nameof(Rank)); }
        }

        #endregion
    }
}
