/*
 * Checks a store purchase with the backend. The receipt is stored on the billing service as
 * VerifiedData, posted through the web API provider with up to three attempts, and cleared again
 * unless the server confirms it. Any failure, including having no internet, yields false rather
 * than an exception.
 */
using System;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Selritro.Core.Common.Exceptions;
using Selritro.Core.Models;
using Selritro.Core.Providers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.Services.InAppBillingService
{
    public class InAppBillingVerifyPurchase : IInAppBillingVerifyPurchase
    {
        async Task<bool> IInAppBillingVerifyPurchase.VerifyPurchase(string signedData, string signature, string productId, string transactionId)
        {
            //Validar en el server y si no es valido retornar false.
            IInAppBillingService billingService = DependencyService.Get<IInAppBillingService>();
            // VerifiedData must be set before the request because the request sends it, and it
            // stays set only if verification succeeds.
            billingService.VerifiedData = new VerifiedPurchase() { ProductId = productId, SignedData = signedData, Signature = signature, TransactionId = transactionId, StoreId = Device.RuntimePlatform == Device.Android ? 1 : (Device.RuntimePlatform == Device.iOS ? 2 : 0) };
            IWebApiProvider webApiProvider = DependencyService.Get<IWebApiProvider>();
            bool verifyed = false;
            try
            {
                // The exception rethrown after the last retry is swallowed here, so the caller
                // only ever sees false.
                await ExecuteInternetBoundAsync(async () => { verifyed = await webApiProvider.ProVerifyPurchase(billingService.VerifiedData); });
            }
            catch
            {

            }

            if (!verifyed)
            {
                billingService.VerifiedData = null;
            }

            return verifyed;
        }
        protected async Task ExecuteInternetBoundAsync(Func<Task> operation)
        {
            // Without internet the operation never runs, so the caller's flag stays false.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return;
            }

            int operationAttempts = 0;
            Exception lastException = null;

            // There are three tries with 300 ms pauses: fail, fail, succeed returns normally,
            // while three failures log and rethrow the last exception.
            while (operationAttempts < 3)
            {
                try
                {
                    await operation();
                    lastException = null;
                    break;
                }
                catch (Exception e)
                {
                    operationAttempts++;
                    lastException = e;
                    await Task.Delay(300);
                }
            }

            if (lastException != null)
            {
                ErrorLog.RegisterException(lastException, registerAppCenter: false);
                throw lastException;
            }
        }
    }
}
