/*
 * Handles Pro subscription purchases through the in-app billing plugin and the app's web API. It
 * keeps a small status record in the secure settings store so that an interrupted purchase can be
 * recovered later. Subscribe records Started before opening the store purchase and commits the
 * purchase to the server. It then records Purchased while it finalizes the purchase with the
 * store, and clears the record once that succeeds. CheckForIncompleteSubscribe and
 * RestoreSubscription read that record later to restore a purchase with the server or to finish a
 * pending finalization. Each store operation connects to the plugin, disconnects in a finally
 * block and then disposes the plugin's shared instance.
 */
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.Exceptions;
using Selritro.Core.Models;
using Selritro.Core.Providers;
using Selritro.Core.Strings;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.InAppBillingService.InAppBillingService))]

namespace Selritro.Core.Services.InAppBillingService
{
    /// <summary>
    /// Registered with the Xamarin.Forms DependencyService by the assembly attribute above. It
    /// resolves the receipt, web API and settings services from that same container in its
    /// constructor, so those services must be registered before an instance is created.
    /// </summary>
    public class InAppBillingService: IInAppBillingService
    {
        /// <summary>
        /// Secure-store key for the InAppBillingSubscribe record; the record exists only while the
        /// status is Started or Purchased, because saving None or Finished deletes it.
        /// </summary>
        private static readonly string SETTING_SUBSCRIPTION_STATUS_DATA = "subscription_status_data";
        /// <summary>
        /// Secure-store key for the cached map from product id to localized price string.
        /// </summary>
        private static readonly string SETTING_SUBSCRIPTION_PRICES = "subscription_prices";

        private readonly IInAppReceiptService receiptService;
        private readonly IWebApiProvider webApiProvider;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Set to true while SubscriptionPrices, RestoreSubscription or Subscribe is running and
        /// reset to false before each of them returns normally, including Subscribe's early return
        /// after a successful restore.
        /// </summary>
        public bool IsBusy { get; private set; }

        /// <summary>
        /// Set by the store's purchase verification while the server checks it.
        /// </summary>
        public VerifiedPurchase VerifiedData { get; set; }

        public InAppBillingService()
        {
            IsBusy = false;

            receiptService = DependencyService.Get<IInAppReceiptService>();
            webApiProvider = DependencyService.Get<IWebApiProvider>();
            settingsService = DependencyService.Get<ISettingsService>();
        }

        /// <summary>
        /// Returns the cached prices when present; otherwise it asks the store for the monthly and
        /// yearly Pro products and maps each product id to its localized price. Any exception while
        /// connecting or querying is swallowed, leaving the map empty or holding the entries added
        /// so far. Only a non-empty map is cached, so an empty result is fetched again on the next
        /// call.
        /// </summary>
        public async Task<Dictionary<string, string>> SubscriptionPrices()
        {
            IsBusy = true;

            var prices = ReadSubscriptionPrices();

            if (prices == null)
            {
                prices = new Dictionary<string, string>();

                var billing = CrossInAppBilling.Current;

                try
                {
                    if (await billing.ConnectAsync(true))
                    {
                        var productIds = new string[] { CommonSettings.PRODUCT_PRO_MONTHLY, CommonSettings.PRODUCT_PRO_YEARLY };
                        var products = await billing.GetProductInfoAsync(ItemType.Subscription, productIds);

                        foreach (var product in products)
                        {
                            prices.Add(product.ProductId, product.LocalizedPrice);
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    await billing.DisconnectAsync();
                }

                // Releases the plugin's shared instance after disconnecting, the same sequence
                // every store operation in this class ends with.
                CrossInAppBilling.Dispose();

                if (prices.Count > 0)
                    SaveSubscriptionPrices(prices);
            }

            IsBusy = false;
            return prices;
        }

        /// <summary>
        /// Recovers a purchase left unfinished by an earlier session, and acts only for a logged-in
        /// user who is not already unlimited. With a Started record it asks the server to restore
        /// and returns true only if that restore succeeds; the record is cleared either way. With a
        /// Purchased record that has a token, it retries store finalization and always returns
        /// false.
        /// </summary>
        public async Task<bool> CheckForIncompleteSubscribe()
        {
            var isRestored = false;

            if (CommonSettings.CurrentUserLogged != null && !CommonSettings.CurrentUserLogged.IsUnlimited)
            {
                var status = ReadSubscribeStatus();
                if (status != null)
                {

                    if (status.Status == InAppBillingSubscribeStatus.Started)
                    {
                        //Usuario que inicia el proceso de compra pero lo cancela
                        var restoreResult = await RestoreSubscription();
                        if (restoreResult.Restored)
                        {
                            SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);
                            isRestored = true;
                        }
                        else
                            SaveSubscribeStatus(InAppBillingSubscribeStatus.None);
                    }
                    else if (status.Status == InAppBillingSubscribeStatus.Purchased)
                    {
                        if (status.Token != null)
                        {
                            //Usuario que compra pero no cierra el proceso de confirmación con el servidor
                            var billing = CrossInAppBilling.Current;

                            try
                            {
                                if (await billing.ConnectAsync(true))
                                {
                                    // Finalizes by transaction identifier when one was stored,
                                    // otherwise by token. Only a tuple whose Item2 is true clears
                                    // the record, so a failed finalization leaves Purchased in
                                    // place for the next check.
                                    foreach (var purchase in await billing.FinalizePurchaseAsync(new string[] { status.TransactionIdentifier ?? status.Token }))
                                    {
                                        if (purchase.Item2)
                                            SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                await billing.DisconnectAsync();
                            }

                            CrossInAppBilling.Dispose();

                        }
                    }
                }
            }

            return isRestored;
        }

        /// <summary>
        /// Asks the server to restore the user's subscription and returns its answer, starting from
        /// Status None. A non-empty receipt token takes the iOS path and sends that single token;
        /// otherwise the store's subscription purchases are sent one at a time. Store purchase
        /// exceptions are reported as StoreRestoreFailed, and any other exception is reported as
        /// ApiError with its message. Other exceptions include a server failure rethrown by
        /// ExecuteInternetBoundAsync in silent mode.
        /// </summary>
        public async Task<SubscriptionRestoreResult> RestoreSubscription()
        {
            IsBusy = true;

            var restoreInfo = new SubscriptionRestoreResult() { Status = (int)ESubscriptionRestoredStatus.None };
            var billing = CrossInAppBilling.Current;

            try
            {
                if (await billing.ConnectAsync(true))
                {
                    var token = receiptService.PurchasesToken();

                    if (!String.IsNullOrEmpty(token)) // iOS
                    {
                        // StoreId is 1 on Android, 2 on iOS and 0 on any other platform; every
                        // request in this class uses the same mapping.
                        var purchaseData = new RestoreSubscription()
                        {
                            ProductId = null,
                            Token = token,
                            TransactionId = null,
                            Payload = null,
                            StoreId = Device.RuntimePlatform == "Android" ? 1 : (Device.RuntimePlatform == "iOS" ? 2 : 0)
                        };

                        await ExecuteInternetBoundAsync(async () =>
                        {
                            restoreInfo = await webApiProvider.ProRestoreSubscriptionAsync(purchaseData);
                        }, silentMode: true);

                        // Any status other than None counts as a successful restore and clears the
                        // pending record.
                        if (restoreInfo.Status != (int)ESubscriptionRestoredStatus.None)
                        {
                            SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);
                        }
                    }
                    else // Android
                    {

                        var purchases = await billing.GetPurchasesAsync(ItemType.Subscription);
                        var lastProductId = String.Empty;
                        var transactionId = String.Empty;
                        int purchasesCount = 0;

                        // Only consecutive entries with the same product id and purchase id are
                        // collapsed: A/1, A/1, B/2 produces two server calls. The loop stops at
                        // the first purchase the server restores, so later purchases are not sent.
                        foreach (var purchase in purchases)
                        {
                            if (lastProductId != purchase.ProductId || transactionId != purchase.Id)
                            {
                                purchasesCount++;

                                lastProductId = purchase.ProductId;
                                transactionId = purchase.Id;

                                var purchaseData = new RestoreSubscription()
                                {
                                    ProductId = purchase.ProductId,
                                    Token = purchase.PurchaseToken,
                                    TransactionId = purchase.Id,
                                    Payload = purchase.Payload,
                                    StoreId = Device.RuntimePlatform == "Android" ? 1 : (Device.RuntimePlatform == "iOS" ? 2 : 0)
                                };

                                await ExecuteInternetBoundAsync(async () =>
                                {
                                    restoreInfo = await webApiProvider.ProRestoreSubscriptionAsync(purchaseData);
                                }, silentMode: true);

                                if (restoreInfo.Status != (int)ESubscriptionRestoredStatus.None)
                                {
                                    // A restored purchase that the store reports as not yet
                                    // acknowledged is first saved as Purchased with its token and
                                    // transaction id, so an interruption during finalization is
                                    // picked up by CheckForIncompleteSubscribe. A successful
                                    // finalization, or an already acknowledged purchase, clears
                                    // the record.
                                    if (purchase.IsAcknowledged != null && !purchase.IsAcknowledged.Value)
                                    {
                                        SaveSubscribeStatus(InAppBillingSubscribeStatus.Purchased, purchase.PurchaseToken, purchase.TransactionIdentifier);

                                        foreach (var purchaseFinalized in await billing.FinalizePurchaseAsync(new string[] { purchase.TransactionIdentifier ?? purchase.PurchaseToken }))
                                        {
                                            if (purchaseFinalized.Item2)
                                                SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);
                                        }
                                    }
                                    else
                                        SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);

                                    break;
                                }
                            }
                        }

                        // purchasesCount counts the purchases actually sent to the server, so zero
                        // means the store returned none. When purchases exist but none is
                        // restored, restoreInfo keeps the last server answer.
                        if (purchasesCount == 0)
                        {
                            restoreInfo.Status = (int)ESubscriptionRestoredStatus.None;
                            restoreInfo.Error = ESubscriptionRestoredError.NoPruchasesFound;
                        }
                    }
                }
            }
            catch (InAppBillingPurchaseException ex1)
            {
                restoreInfo.Error = ESubscriptionRestoredError.StoreRestoreFailed;
                restoreInfo.ErrorMessage = ex1.Message;
            }
            catch (Exception ex)
            {
                restoreInfo.Error = ESubscriptionRestoredError.ApiError;
                restoreInfo.ErrorMessage = ex.Message;
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            CrossInAppBilling.Dispose();

            IsBusy = false;

            return restoreInfo;
        }

        /// <summary>
        /// Buys a Pro subscription for productId. If an earlier attempt left a Started record and a
        /// restore now succeeds, it returns Success without opening the store. Otherwise it gets a
        /// preorder id from the server, records Started and runs the store purchase. It then
        /// commits that purchase to the server with the preorder id as payload, and finalizes it
        /// once the server reports the user as unlimited.
        /// </summary>
        public async Task<InAppPurchaseResult> Subscribe(string productId)
        {
            var status = ReadSubscribeStatus();
            if (status != null)
            {
                if (status.Status == InAppBillingSubscribeStatus.Started)
                {
                    //Usuario que inicia el  proceso de compra pero lo cancela
                    var restoreResult = await RestoreSubscription();
                    if (restoreResult.Restored)
                    {
                        IsBusy = false;
                        return InAppPurchaseResult.Success;
                    }
                }
            }

            IsBusy = true;

            // Stays NotConnected when the store connection fails.
            InAppPurchaseResult result = InAppPurchaseResult.NotConnected;
            var billing = CrossInAppBilling.Current;

            try
            {
                if (!await billing.ConnectAsync(true))
                    result = InAppPurchaseResult.NotConnected;
                else
                {
                    // Remains -1 when there is no internet connection, because
                    // ExecuteInternetBoundAsync then returns without running the call, which leads
                    // to the Error result below.
                    int preorderId = -1;

                    await ExecuteInternetBoundAsync(async () =>
                    {
                        preorderId = await webApiProvider.ProPreorderAsync(productId, Device.RuntimePlatform == "Android" ? 1 : (Device.RuntimePlatform == "iOS" ? 2 : 0));
                    }, silentMode: true);

                    if (preorderId > 0)
                    {
                        // Saved before the store dialog opens, so a purchase interrupted from this
                        // point on is noticed by the Started checks here and in
                        // CheckForIncompleteSubscribe.
                        SaveSubscribeStatus(InAppBillingSubscribeStatus.Started);

                        var purchase = await billing.PurchaseAsync(productId, ItemType.Subscription);

                        if (purchase == null)
                            result = InAppPurchaseResult.NotPurchased;
                        else
                        {
                            var purchaseData = new InAppPurchase()
                            {
                                IsActive = purchase.AutoRenewing,
                                OrderId = purchase.Id,
                                ProductId = purchase.ProductId,
                                Payload = preorderId.ToString(),
                                PurchaseState = (int)purchase.State,
                                Token = purchase.PurchaseToken,
                                TransactionDate = purchase.TransactionDateUtc,
                                StoreId = Device.RuntimePlatform == "Android" ? 1 : (Device.RuntimePlatform == "iOS" ? 2 : 0),
                                TransactionIdentifier = purchase.TransactionIdentifier
                            };

                            // On iOS the server receives the plugin's receipt data in place of the
                            // purchase token.
                            if (Device.RuntimePlatform == "iOS")
                                purchaseData.Token = CrossInAppBilling.Current.ReceiptData;

                            UserData data = null;

                            await ExecuteInternetBoundAsync(async () =>
                            {
                                data = await webApiProvider.ProCommitSubscriptionAsync(purchaseData);
                            }, silentMode: true);

                            // Only a server answer marking the user as unlimited counts as
                            // success; a null answer or a user who is not unlimited gives Error
                            // and leaves the Started record in place.
                            if (data != null && data.IsUnlimited)
                            {
                                if (purchase.IsAcknowledged != null && !purchase.IsAcknowledged.Value)
                                {
                                    SaveSubscribeStatus(InAppBillingSubscribeStatus.Purchased, purchase.PurchaseToken, purchase.TransactionIdentifier);

                                    foreach (var purchaseFinalized in await billing.FinalizePurchaseAsync(new string[] { purchaseData.TransactionIdentifier }))
                                    {
                                        if (purchaseFinalized.Item2)
                                            SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);
                                    }
                                }
                                else
                                    SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);
                                result = InAppPurchaseResult.Success;
                            }
                            else
                                result = InAppPurchaseResult.Error;
                        }
                    }
                    else
                        result = InAppPurchaseResult.Error;
                }
            }
            catch (InAppBillingPurchaseException purchasingException)
            {
                // Only a user cancellation clears the Started record. GeneralError, AlreadyOwned
                // and other store errors leave any saved record, so the next Subscribe or
                // CheckForIncompleteSubscribe tries a restore first.
                switch (purchasingException.PurchaseError)
                {
                    case PurchaseError.UserCancelled:

                        SaveSubscribeStatus(InAppBillingSubscribeStatus.Finished);

                        result = InAppPurchaseResult.UserCancelled;
                        break;
                    case PurchaseError.GeneralError:

                        result = InAppPurchaseResult.NotPurchased;
                        break;
                    case PurchaseError.AlreadyOwned:

                        result = InAppPurchaseResult.AlreadyOwned;
                        break;
                    default:

                        result = InAppPurchaseResult.Error;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Compares the exception's full type name, so only an exact HttpRequestException
                // maps to NotConnected; any other exception, including a subclass, gives Error.
                if (ex.GetType().ToString() == "System.Net.Http.HttpRequestException")
                    result = InAppPurchaseResult.NotConnected;
                else
                    result = InAppPurchaseResult.Error;
            }
            finally
            {
                await billing.DisconnectAsync();
            }

            CrossInAppBilling.Dispose();

            IsBusy = false;

            return result;
        }


        #region Private methods

        /// <summary>
        /// Runs operation up to three times, waiting 300 ms after each failure. Without internet
        /// access it logs a localized error and returns without running the operation, so the
        /// caller keeps whatever values its captured variables already held. After three failures,
        /// the last exception is logged when silentMode is false and rethrown when it is true.
        /// Every call in this class passes true, so failures reach the callers' catch blocks.
        /// </summary>
        private async Task ExecuteInternetBoundAsync(Func<Task> operation, bool silentMode)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                ErrorLog.RegisterError("There's no internet connection.", silentMode: silentMode, message: Strings.Strings.NotInternetConnection);
                return;
            }

            var operationAttempts = 0;
            Exception ex = null;

            while (operationAttempts < 3)
            {
                try
                {
                    await operation();

                    ex = null;

                    break;
                }
                catch (Exception e)
                {
                    operationAttempts++;
                    ex = e;

                    await Task.Delay(300);
                }
            }
            if (ex != null)
            {
                if (!silentMode)
                    ErrorLog.RegisterException(ex, silentMode: false, message: Strings.Strings.SHIELDISUnderActtack);
                else
                    throw ex;

            }
        }

        /// <summary>
        /// Callers treat a null result as meaning no purchase is pending.
        /// </summary>
        private InAppBillingSubscribe ReadSubscribeStatus() =>
            settingsService.SecureStoreRead<InAppBillingSubscribe>(SETTING_SUBSCRIPTION_STATUS_DATA);

        /// <summary>
        /// None and Finished delete the record, so a later read finds nothing. Started and
        /// Purchased store a new record stamped with the logged-in user's id, which requires
        /// CurrentUserLogged to be set. Token and transaction identifier are kept only when the
        /// caller passes them, as the Purchased calls do.
        /// </summary>
        private void SaveSubscribeStatus(InAppBillingSubscribeStatus status, string token = null, string transactionIdentifier = null)
        {
            if (status == InAppBillingSubscribeStatus.None || status == InAppBillingSubscribeStatus.Finished)
                settingsService.SecureStoreDelete(SETTING_SUBSCRIPTION_STATUS_DATA);
            else
            {
                var subscribe = new InAppBillingSubscribe()
                {
                    Status = status,
                    UserId = CommonSettings.CurrentUserLogged.Id,
                    Token = token,
                    TransactionIdentifier = transactionIdentifier
                };

                settingsService.SecureStoreSave(SETTING_SUBSCRIPTION_STATUS_DATA, subscribe);
            }
        }

        private Dictionary<string, string> ReadSubscriptionPrices() =>
            settingsService.SecureStoreRead<Dictionary<string, string>>(SETTING_SUBSCRIPTION_PRICES);

        private void SaveSubscriptionPrices(Dictionary<string, string> prices) =>
            settingsService.SecureStoreSave(SETTING_SUBSCRIPTION_PRICES, prices);

        #endregion
    }

    /// <summary>
    /// Record persisted under the subscription-status key. Token and TransactionIdentifier are
    /// filled for the Purchased state, where CheckForIncompleteSubscribe uses them to retry
    /// finalization.
    /// </summary>
    public class InAppBillingSubscribe
    {
        public InAppBillingSubscribeStatus Status { get; set; }

        public int UserId { get; set; }

        public string Token { get; set; }

        public string TransactionIdentifier { get; set; }
    }
}
