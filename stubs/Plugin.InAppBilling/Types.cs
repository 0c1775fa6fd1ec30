// Stand-in for the Plugin.InAppBilling package, which no registry here serves: the store's data types.
using System;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Kind of store product.
    /// </summary>
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    /// <summary>
    /// State of a purchase. The order matches the app's own InAppPurchaseState, since the app stores the number.
    /// </summary>
    public enum PurchaseState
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

    /// <summary>
    /// Why the store refused an operation.
    /// </summary>
    public enum PurchaseError
    {
        GeneralError,
        UserCancelled,
        AlreadyOwned,
        ItemUnavailable,
        ServiceUnavailable
    }

    /// <summary>
    /// A product as the store lists it.
    /// </summary>
    public class InAppBillingProduct
    {
        public string ProductId { get; set; }

        /// <summary>
        /// Price text in the store's currency and format, e.g. "2,99 €".
        /// </summary>
        public string LocalizedPrice { get; set; }
    }

    /// <summary>
    /// A purchase the store made or remembers.
    /// </summary>
    public class InAppBillingPurchase
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public string PurchaseToken { get; set; }

        public string Payload { get; set; }

        /// <summary>
        /// False until finalized; null where the store has no such notion.
        /// </summary>
        public bool? IsAcknowledged { get; set; }

        public string TransactionIdentifier { get; set; }

        public bool AutoRenewing { get; set; }

        public PurchaseState State { get; set; }

        public DateTime TransactionDateUtc { get; set; }
    }

    /// <summary>
    /// Thrown when the store refuses an operation.
    /// </summary>
    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message = null, Exception innerException = null)
            : base(message ?? $"In-app billing error: {error}", innerException)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    /// <summary>
    /// Server-side check of a purchase's signed data.
    /// </summary>
    public interface IInAppBillingVerifyPurchase
    {
        Task<bool> VerifyPurchase(string signedData, string signature, string productId, string transactionId);
    }
}
