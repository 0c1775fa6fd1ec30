/*
 * Describes a collection section from JSON: its identity, display flags, summary items, paging
 * flag, empty message and highlight content. Equals and SummaryItemsEqual decide whether two
 * headers match. Only SummaryItems raises change notifications.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class CollectionHeader : BindableObject
    {
        #region Properties

        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "showRate")]
        public bool ShowRate { get; set; }

        [JsonProperty(PropertyName = "showTitle")]
        public bool ShowTitle { get; set; }

        [JsonProperty(PropertyName = "showAddButton")]
        public bool ShowAddButton { get; set; }

        [JsonProperty(PropertyName = "showExtendedHeader")]
        public bool ShowExtendedHeader { get; set; }

        /// <summary>
        /// Mapped to the JSON key items; Equals compares this list through the backing field.
        /// </summary>
        private List<CollectionItem> summaryItems;
        [JsonProperty(PropertyName = "items")]
        public List<CollectionItem> SummaryItems
        {
            get { return summaryItems; }
            set { summaryItems = value; RaisePropertyChanged(nameof(SummaryItems)); }
        }

        [JsonProperty(PropertyName = "morePages")]
        public bool MorePages { get; set; }

        [JsonProperty(PropertyName = "emptyMessage")]
        public string EmptyMessage { get; set; }

        [JsonProperty(PropertyName = "highlightContent")]
        public HighlightContent HighLightContent { get; set; }

        #endregion
        /// <summary>
        /// Compares Id, Name, Description, MorePages, EmptyMessage and the summary items. The Show*
        /// flags and HighLightContent are ignored, so headers that differ only there count as
        /// equal. It overloads rather than overrides object.Equals, and null gives false.
        /// </summary>
        public bool Equals(CollectionHeader header)
        {
            return header != null && this.Id == header.Id && this.Name == header.Name && this.Description == header.Description &&
                   this.MorePages == header.MorePages && this.EmptyMessage == header.EmptyMessage && SummaryItemsEqual(header.SummaryItems);
        }

        /// <summary>
        /// Two null lists match, and exactly one null list does not. Otherwise the counts must
        /// agree, and items are compared pairwise in order with CollectionItem's Equals, stopping
        /// at the first mismatch. Example: [A, B] against [B, A] is false even though the same
        /// items appear.
        /// </summary>
        private bool SummaryItemsEqual(List<CollectionItem> items)
        {
            if (this.summaryItems == null && items == null)
            {
                return true;
            }
            else if ((this.summaryItems != null && items == null) ||
                (this.summaryItems == null && items != null))
            {
                return false;
            }

            if (this.summaryItems.Count != items.Count)
            {
                return false;
            }

            bool ret = true;
            for (int i = 0; i < this.summaryItems.Count; i++)
            {
                if (this.summaryItems[i].Equals(items[i]) == false)
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }
    }
}
