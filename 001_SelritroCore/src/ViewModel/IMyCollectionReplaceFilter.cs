/*
 * Declares a single method that swaps in a whole new collection filter.
 */
using Selritro.Core.Models;

namespace Selritro.Core.ViewModel
{
    public interface IMyCollectionReplaceFilter
    {
        void ReplaceFilter(IMyCollectionFilter newFilter);
    }
}
