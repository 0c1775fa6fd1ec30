using System;

namespace Selritro.Core.Models
{
    /// <summary>
    /// Holds a store purchase as plain fields with no JsonProperty attributes. PurchaseState and
    /// StoreId keep the numeric codes listed on them rather than enums. Code reading them must use
    /// those numbers. TransactionIdentifier differs per platform, so it cannot match the same
    /// purchase across iOS and Android.
    /// </summary>
    public class InAppPurchase
    {
        /// <summary>
        /// A string that uniquely identifies a successful payment transaction.
        /// </summary>
        public string OrderId { set; get; }

        /// <summary>
        /// The time the product was purchased in UTC.
        /// </summary>
        public DateTime TransactionDate { set; get; }

        /// <summary>
        /// The ticker symbol of the product.
        /// </summary>
        public string ProductId { set; get; }

        /// <summary>
        /// A boolean indicating if the user still has this purchased item or if it had been refunded.
        /// </summary>
        public bool IsActive { set; get; }

        /// <summary>
        /// Return a token that uniquely represents the user and their purchase of a product.
        /// </summary>
        public string Token { set; get; }

        /// <summary>
        /// Return the payload that was submitted when the purchase for the item was made.
        /// </summary>
        public string Payload { set; get; }

        /// <summary>
        /// Return a purchase state of the purchase which can be Purchased = 0,Canceled = 1,Refunded = 2,
        /// </summary>
        public int PurchaseState { set; get; }

        /// <summary>
        /// Return where the purchase was made: 0 = Google Play, 1=App Store, 2=Amazon Store, 3=Windows Store, 4=Google Play NATIVE, 5=Amazon Store NATIVE
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// (iOS only) A string that uniquely identifies a successful payment transaction for one specific platform (this means that the value will be different for iOS and Android).
        /// </summary>
        public string TransactionIdentifier { set; get; }
    }
}
