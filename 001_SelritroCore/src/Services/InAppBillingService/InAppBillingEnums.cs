/*
 * Defines purchase states, purchase call results and subscribe-flow stages; each starts at 0 and
 * counts up by one in declared order, so inserting or reordering members shifts the numeric values
 * of later ones.
 */
namespace Selritro.Core.Services.InAppBillingService
{
    public enum InAppPurchaseState
    {
        Purchased = 0,
        Canceled,
        Refunded,
        Purchasing,
        Failed,
        Restored,
        Deferred,
        FreeTrial,
        PaymentPending,
        Unknown
    }

    public enum InAppPurchaseResult
    {
        Success = 0,
        NotConnected,
        NotPurchased,
        Error,
        UserCancelled,
        AlreadyOwned,
    }

    public enum InAppBillingSubscribeStatus
    {
        None = 0,
        Started,
        Purchased,
        Finished
    }
}
