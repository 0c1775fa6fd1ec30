using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Models;

namespace Selritro.Core.Services.InAppBillingService
{
    /// <summary>
    /// Subscription purchase contract; IsBusy reports an operation in progress.
    /// </summary>
    public interface IInAppBillingService
    {
        bool IsBusy { get; }

        /// <summary>
        /// The purchase being verified with the server; null when the last verification failed.
        /// </summary>
        VerifiedPurchase VerifiedData { get; set; }

        Task<InAppPurchaseResult> Subscribe(string productId);

        Task<SubscriptionRestoreResult> RestoreSubscription();

        /// <summary>
        /// Checks whether an earlier subscribe was left unfinished.
        /// </summary>
        Task<bool> CheckForIncompleteSubscribe();

        /// <summary>
        /// Maps product identifiers to price strings.
        /// </summary>
        Task<Dictionary<string, string>> SubscriptionPrices();
    }

    public interface IInAppReceiptService
    {
        string PurchasesToken();
    }
}
