/*
 * Collection filter contract whose criteria are keyed by MyCollectionFilterType: callers test,
 * read, format or label one criterion, set it from a SuggestSearch with a bool result, or clear
 * the filter; Clone returns object, so callers cast it.
 */
using Selritro.Core.Models.Enums;

namespace Selritro.Core.Models
{
    public interface IMyCollectionFilter
    {
        bool IsComicsFilter { get; }
        bool HasFiltersActive();
        bool HasFilterActive(MyCollectionFilterType filterType);
        object Clone();
        void Clear();
        object GetValue(MyCollectionFilterType filterType);
        string GetValueAsString(MyCollectionFilterType filterType);
        string GetValueLabel(MyCollectionFilterType filterType);
        bool SetValueFromSuggestSearch(MyCollectionFilterType filterType, SuggestSearch value);
    }
}
