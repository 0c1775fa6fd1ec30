/*
 * Declares updating one collection filter field, picked by type, to a SuggestSearch value.
 */
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;

namespace Selritro.Core.ViewModel
{
    public interface IMyCollectionUpdateFilter
    {
        void UpdateFilterValue(MyCollectionFilterType filterType, SuggestSearch value);
    }
}
