/*
 * Holds the user's filter choices for the editions collection, namely title, status, hidden-only,
 * publisher and sort order, behind the same IMyCollectionFilter operations as the comics filter.
 * Its neutral values differ from the comics filter, since status 0 and order 1 mean off here.
 * SetValueFromSuggestSearch reads back what GetValueAsString writes, and Clone copies the
 * publisher so a copy can change on its own.
 */
using Selritro.Core.Models.Enums;
using Selritro.Core.Strings;

namespace Selritro.Core.Models
{
    /// <summary>
    ///     My comics collection filter to search on edition's collection.
    /// </summary>
    public class MyCollectionEditionsFilter : IMyCollectionFilter
    {
        /// <summary>
        /// Status 0 means no edition-status filter; GetValueLabel has no label for it.
        /// </summary>
        public static readonly int STATUS_DEFAULT = 0;
        /// <summary>
        /// Order 1 is the default here, and GetValueLabel shows it with the title A to Z label;
        /// MyCollectionSearchEditionsFilter maps it to 0.
        /// </summary>
        private static readonly int ORDER_DEFAULT = 1;

        #region Model Properties

        public bool IsComicsFilter => false;

        public string Title { get; set; }

        public int Status { get; set; } = STATUS_DEFAULT;

        public bool OnlyHidden { get; set; }

        public SuggestSearch Publisher { get; set; }

        public int Order { get; set; } = ORDER_DEFAULT;

        #endregion

        #region IMyCollectionFilter

        public bool HasFiltersActive()
        {
            // True as soon as any field leaves its neutral value, which is exactly the state Clear
            // restores.
            return !string.IsNullOrEmpty(Title) || Status != STATUS_DEFAULT || Publisher != null || OnlyHidden || Order != ORDER_DEFAULT;
        }

        public bool HasFilterActive(MyCollectionFilterType filterType)
        {
            // Comic-only filter types such as Review or Grade fall through to false.
            switch (filterType)
            {
                case MyCollectionFilterType.Title:
                    return !string.IsNullOrEmpty(Title);
                case MyCollectionFilterType.EditionStatus:
                    return Status != STATUS_DEFAULT;
                case MyCollectionFilterType.EditionVisibility:
                    return OnlyHidden;
                case MyCollectionFilterType.Publisher:
                    return Publisher != null;
                case MyCollectionFilterType.OrderBy:
                    return Order != ORDER_DEFAULT;
            }

            return false;
        }

        public object Clone()
        {
            // Publisher is the only nested object; the other fields are values or strings, which
            // MemberwiseClone already covers.
            var clone = (MyCollectionEditionsFilter)MemberwiseClone();

            // Nested values
            if (Publisher != null)
            {
                clone.Publisher = Publisher.Clone();
            }

            return clone;
        }

        public void Clear()
        {
            Title = null;
            Status = STATUS_DEFAULT;
            OnlyHidden = false;
            Publisher = null;
            Order = ORDER_DEFAULT;
        }

        public object GetValue(MyCollectionFilterType filterType)
        {
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    return Order;
                case MyCollectionFilterType.Title:
                    return Title;
                case MyCollectionFilterType.EditionStatus:
                    return Status;
                case MyCollectionFilterType.EditionVisibility:
                    return OnlyHidden;
                case MyCollectionFilterType.Publisher:
                    return Publisher;
            }

            return null;
        }

        public string GetValueAsString(MyCollectionFilterType filterType)
        {
            string label = null;

            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    label = Order.ToString();
                    break;
                case MyCollectionFilterType.Title:
                    label = Title;
                    break;
                case MyCollectionFilterType.EditionStatus:
                    label = Status.ToString();
                    break;
                case MyCollectionFilterType.EditionVisibility:
                    // Hidden-only becomes "1" and otherwise "-1"; SetValueFromSuggestSearch treats
                    // only "1" as true, so "-1" reads back as false. Publisher has no case and
                    // gives null.
                    label = OnlyHidden ? "1" : "-1";
                    break;
            }

            return label;
        }

        public string GetValueLabel(MyCollectionFilterType filterType)
        {
            switch (filterType)
            {
                case MyCollectionFilterType.OrderBy:
                    // Same order labels as the comics filter: 0 and anything outside 1 to 5 show
                    // the last-added label.
                    var orderLabel = Strings.Strings.OrderByLastAdded;
                    switch (Order)
                    {
                        case 1:
                            orderLabel = Strings.Strings.OrderByTitleAZ;
                            break;
                        case 2:
                            orderLabel = Strings.Strings.OrderByTitleZA;
                            break;
                        case 3:
                            orderLabel = Strings.Strings.OrderByLastPublished;
                            break;
                        case 4:
                            orderLabel = Strings.Strings.OrderByLastPublishedDesc;
                            break;
                        case 5:
                            orderLabel = Strings.Strings.OrderByTopRate;
                            break;
                    }

                    return orderLabel;
                case MyCollectionFilterType.EditionStatus:
                    string label = null;

                    // Statuses 1 to 5 have labels; the neutral 0 and unknown values give null.
                    switch (Status)
                    {
                        case 1:
                            label = Strings.Strings.CollectionsCompleted;
                            break;
                        case 2:
                            label = Strings.Strings.CollectionIncompleted;
                            break;
                        case 3:
                            label = Strings.Strings.CollectionInProgress;
                            break;
                        case 4:
                            label = Strings.Strings.CollectionsStopped;
                            break;
                        case 5:
                            label = Strings.Strings.CollectionsToBuy;
                            break;
                    }

                    return label;
                case MyCollectionFilterType.EditionVisibility:
                    string visibilityLabel = null;

                    // Only the active state has a label; false gives null.
                    if (OnlyHidden)
                    {
                        visibilityLabel = Strings.Strings.HiddenOnly;
                    }

                    return visibilityLabel;
                case MyCollectionFilterType.Publisher:
                    return Publisher != null ? Publisher.Label : null;
            }

            return null;
        }

        public bool SetValueFromSuggestSearch(MyCollectionFilterType filterType, SuggestSearch value)
        {
            // Returns whether a field changed; Publisher always reports true, while filter types
            // without a case, and Author with its empty case, leave the filter as it is and return
            // false.
            var changed = false;

            switch (filterType)
            {
                case MyCollectionFilterType.Title:
                    // Title alone accepts a null value, which clears it; the later cases, apart
                    // from Publisher, read value.Value and need a non-null value.
                    if (value != null)
                    {
                        if (Title != value.Value)
                        {
                            Title = value.Value;
                            changed = true;
                        }
                    }
                    else if (Title != null)
                    {
                        Title = null;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.Publisher:
                    Publisher = value;
                    changed = true;
                    break;
                case MyCollectionFilterType.OrderBy:
                    int labelSortOption;
                    // int.TryParse writes 0 on failure, so non-numeric text sets Order 0, which
                    // differs from the default 1 and shows the last-added label.
                    int.TryParse(value.Value, out labelSortOption);
                    if (Order != labelSortOption)
                    {
                        Order = labelSortOption;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.EditionStatus:
                    int labelStatus;
                    // Unparsable text likewise gives Status 0, the neutral value, which clears the
                    // status filter.
                    int.TryParse(value.Value, out labelStatus);
                    if (Status != labelStatus)
                    {
                        Status = labelStatus;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.EditionVisibility:
                    // Only the exact text "1" turns hidden-only on; "-1", "0" or any other text
                    // turns it off.
                    bool hiddenValue = value.Value == "1";
                    if (OnlyHidden != hiddenValue)
                    {
                        OnlyHidden = hiddenValue;
                        changed = true;
                    }

                    break;
                case MyCollectionFilterType.Author:
                    // Not needed filter on edition's collection.
                    break;
            }

            return changed;
        }

        #endregion
    }
}
