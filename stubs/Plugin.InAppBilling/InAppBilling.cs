// Stand-in for the Plugin.InAppBilling package, which no registry here serves: a store that answers unpaid.
// It connects, lists prices a test has set, and sells nothing unless a test has queued a purchase.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Store connection used for product lists, purchases and their finalization.
    /// </summary>
    public interface IInAppBilling : IDisposable
    {
        /// <summary>
        /// App receipt (iOS); null when there is none.
        /// </summary>
        string ReceiptData { get; }

        Task<bool> ConnectAsync(bool enablePendingPurchases = true);

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        /// <summary>
        /// Buys a product; null when no purchase was made.
        /// </summary>
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);

        /// <summary>
        /// Acknowledges purchases by transaction identifier or token; one (id, success) per id.
        /// </summary>
        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
    }

    /// <summary>
    /// Entry point to the store.
    /// </summary>
    public static class CrossInAppBilling
    {
        private static IInAppBilling current;

        public static IInAppBilling Current => current ?? (current = new InAppBillingStandIn());

        /// <summary>
        /// Drops the current connection object; the next <see cref="Current"/> makes a new one.
        /// </summary>
        public static void Dispose()
        {
            current?.Dispose();
            current = null;
        }
    }

    /// <summary>
    /// The unpaid store. Its settings are static, so they outlive <see cref="CrossInAppBilling.Dispose"/>; only tests set them.
    /// </summary>
    public class InAppBillingStandIn : IInAppBilling
    {
        private static readonly object Gate = new object();
        private static readonly List<InAppBillingPurchase> Owned = new List<InAppBillingPurchase>();

        private bool connected;

        /// <summary>
        /// Localized price per product id; empty unless a test fills it.
        /// </summary>
        public static IDictionary<string, string> Prices { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Test only: the purchase the next PurchaseAsync returns (then it is cleared and the store owns it).
        /// </summary>
        public static InAppBillingPurchase NextPurchase { get; set; }

        /// <summary>
        /// Test only: the error the next PurchaseAsync throws (then it is cleared).
        /// </summary>
        public static PurchaseError? NextPurchaseError { get; set; }

        /// <summary>
        /// Purchases the store holds, i.e. those handed out from <see cref="NextPurchase"/>.
        /// </summary>
        public static IReadOnlyList<InAppBillingPurchase> OwnedPurchases
        {
            get
            {
                lock (Gate)
                {
                    return Owned.ToList();
                }
            }
        }

        /// <summary>
        /// Test only: forgets prices, queued answers and owned purchases.
        /// </summary>
        public static void Reset()
        {
            lock (Gate)
            {
                Prices.Clear();
                NextPurchase = null;
                NextPurchaseError = null;
                Owned.Clear();
            }
        }

        public string ReceiptData => null;

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            connected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            connected = false;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            EnsureConnected();
            var products = (productIds ?? new string[0])
                .Select(id => new InAppBillingProduct
                {
                    ProductId = id,
                    LocalizedPrice = id != null && Prices.TryGetValue(id, out var price) ? price : string.Empty
                })
                .ToList();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(products);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(OwnedPurchases);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            EnsureConnected();
            InAppBillingPurchase purchase;
            PurchaseError? error;
            lock (Gate)
            {
                purchase = NextPurchase;
                error = NextPurchaseError;
                NextPurchase = null;
                NextPurchaseError = null;
                if (error == null && purchase != null)
                {
                    Owned.Add(purchase);
                }
            }

            if (error != null)
            {
                throw new InAppBillingPurchaseException(error.Value);
            }
            return Task.FromResult(purchase);
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
        {
            EnsureConnected();
            var results = new List<(string Id, bool Success)>();
            lock (Gate)
            {
                foreach (var id in transactionIdentifier ?? new string[0])
                {
                    var purchase = Owned.FirstOrDefault(p => id != null && (p.TransactionIdentifier == id || p.PurchaseToken == id || p.Id == id));
                    if (purchase != null)
                    {
                        purchase.IsAcknowledged = true;
                    }
                    results.Add((id, purchase != null));
                }
            }
            return Task.FromResult<IEnumerable<(string Id, bool Success)>>(results);
        }

        public void Dispose()
        {
            connected = false;
        }

        private void EnsureConnected()
        {
            if (!connected)
            {
                throw new InAppBillingPurchaseException(PurchaseError.ServiceUnavailable, "Not connected to the store; call ConnectAsync first.");
            }
        }
    }
}
