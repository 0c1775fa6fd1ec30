/*
 * Places interstitial ads between barcode scans for users who are not unlimited. Each scan raises
 * a counter kept in secure storage. Once the count reaches seven and an interstitial is loaded,
 * the ad is shown instead of the scanner. When that ad closes, the event handler resets the
 * counter, requests the next ad and only then opens the scanner, so the scan the user asked for
 * still happens. RestoreService must run first to load the stored count and request the first ad.
 * Opening the scanner always goes through a camera permission check.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Services.FirebaseAdsService;
using Selritro.Core.Services.FirebaseAdsService.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Selritro.Core.Services.BarCodeScanWithAdsService))]

namespace Selritro.Core.Services
{
    public class BarCodeScanWithAdsService : IBarCodeScanWithAdsService
    {
        private readonly IBarCodeScanService barCodeScanService;
        private readonly ISettingsService settingsService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IFirebaseAdService firebaseAdService;

        private const string SCAN_COUNT_KEY = "scan_count";
        private int scanCount = 0;
        private const int SCANS_TO_SHOW_AD = 7;

        private const FirebaseAdTypeEnum AD_TYPE = FirebaseAdTypeEnum.InterstitialAd;

        public BarCodeScanWithAdsService()
        {
            barCodeScanService = DependencyService.Get<IBarCodeScanService>();
            settingsService = DependencyService.Get<ISettingsService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            firebaseAdService = DependencyService.Get<IFirebaseAdService>();
            // The AdClosed branch of this handler finishes a scan that Scan interrupted with an
            // ad, so the subscription must exist before any ad is shown.
            firebaseAdService.AdEvents += FirebaseAdService_AdEvents;
        }

        public void RestoreService()
        {
            scanCount = settingsService.SecureStoreRead<int>(SCAN_COUNT_KEY);
            firebaseAdService.InitilizeAd(FirebaseAdTypeEnum.InterstitialAd);
        }

        public async Task Scan()
        {
            // Unlimited users skip both counting and ads, and their count is neither read nor
            // written here.
            if(CommonSettings.CurrentUserLogged.IsUnlimited)
            {
                await NavigateToBarCodeReader();
                return;
            }

            // The count rises before the ad check, so the seventh scan is the first that can be
            // replaced by an ad.
            scanCount++;

            var adLoaded = firebaseAdService.AdIsLoaded(FirebaseAdTypeEnum.InterstitialAd) == true;
            // Both conditions are needed. For example, if the count is 7 and no ad has loaded yet,
            // the scanner opens and 7 is saved; later scans keep raising the count until an ad is
            // ready.
            if (adLoaded && scanCount >= SCANS_TO_SHOW_AD)
            {
                firebaseAdService.ShowAd(FirebaseAdTypeEnum.InterstitialAd);
                // The raised count is not saved on this path; the AdClosed handler writes zero
                // once the user dismisses the ad.
                return;
            }

            // Saved before navigating, so the count survives even if the permission prompt or
            // scanner is abandoned.
            settingsService.SecureStoreSave(SCAN_COUNT_KEY, scanCount);

            await NavigateToBarCodeReader();
        }

        private async Task NavigateToBarCodeReader()
        {
            var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            // Requests permission only when it is not already granted, and re-checks the result
            // because the user may refuse.
            if (cameraStatus != PermissionStatus.Granted)
                cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

            if (cameraStatus == PermissionStatus.Granted)
            {
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Scan);

                barCodeScanService.Scan();
            }
        }

        /// <summary>
        /// Only AdClosed does work; the other event types are received and ignored.
        /// </summary>
        private async void FirebaseAdService_AdEvents(object sender, FirebaseAdEventArgs e)
        {
            switch (e.EvenType)
            {
                case FirebaseEventTypeEnum.AdClosed:
                    scanCount = 0;
                    settingsService.SecureStoreSave(SCAN_COUNT_KEY, scanCount);
                    // Requests the next interstitial right away so one can be loaded by the time
                    // the count reaches seven again.
                    firebaseAdService.InitilizeAd(FirebaseAdTypeEnum.InterstitialAd);

                    await NavigateToBarCodeReader();
                    break;
                case FirebaseEventTypeEnum.AdLoaded:
                    break;
                case FirebaseEventTypeEnum.AdOpened:
                    break;
                case FirebaseEventTypeEnum.WillLeftApp:
                    break;
            }
        }

        /// <summary>
        /// Writes zero to storage only; the in-memory count keeps its value until RestoreService
        /// reads storage again.
        /// </summary>
        public void ResetScanCount() => settingsService.SecureStoreSave(SCAN_COUNT_KEY, 0);
    }

}
