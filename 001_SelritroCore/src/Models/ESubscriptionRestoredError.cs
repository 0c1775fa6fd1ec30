/*
 * Subscription restore errors, with None (0) meaning no error.
 */
namespace Selritro.Core.Models
{
    public enum ESubscriptionRestoredError
    {
        None,
        StoreRestoreFailed,
        NoPruchasesFound,
        ApiError
    }
}
