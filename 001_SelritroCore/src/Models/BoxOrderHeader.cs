/*
 * Groups box items with totals, an ignored-item count and an undo flag. It has no JSON mappings
 * and is not a BindableObject, so only the Items collection signals changes, through
 * ObservableCollection.
 */
using Newtonsoft.Json;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Models
{
    public class BoxOrderHeader
    {
        #region Properties

        public System.Collections.ObjectModel.ObservableCollection<BoxItem> Items { get; set; }

        public decimal Total { get; set; }

        public decimal Subtotal { get; set; }

        public decimal ShippingCost { get; set; }

        public int IgnoredItemsCount { get; set; }

        public bool CanUndoRemovedComics { get; set; }

        #endregion
    }
}
