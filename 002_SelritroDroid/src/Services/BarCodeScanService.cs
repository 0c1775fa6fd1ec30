/*
 * Starts a barcode scanner on the current activity and, when an EAN/UPC code is decoded, hands it
 * to the search view model and opens the results page unless the search reports an own result.
 * Scan builds a new Scanner, installs the custom overlay, applies the decoder settings from
 * CustomDecoderInit, then registers this object as the callback, so barcodeDetected runs on this
 * same instance and reuses its scanner field. The navigation service is fetched once, in the
 * constructor, from the global dependency container.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Android.Content;
using MWBarcodeScanner;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Droid.Services
{
    public class BarCodeScanService : IBarCodeScanService, IScanSuccessCallback
    {
        private Scanner scanner;

        private readonly INavigationService navigationService;
        private readonly ISettingsService settingsService;

        public BarCodeScanService()
        {
            navigationService = DependencyService.Get<INavigationService>(DependencyFetchTarget.GlobalInstance);
            settingsService = DependencyService.Get<ISettingsService>(DependencyFetchTarget.GlobalInstance);
        }

        public void Scan()
        {
            // A fresh scanner replaces the field on every call, and barcodeDetected closes
            // whichever scanner was stored last.
            scanner = new Scanner(Platform.CurrentActivity);
            scanner.setInterfaceOrientation("Portrait");
            scanner.overlayMode = ScannerActivity.OverlayMode.OM_BOTH;
            scanner.useZoom = false;
            scanner.enableShowLocation = false;

            MWOverlay.overlayView = new Views.CustomOverlayView(Platform.CurrentActivity)
            {
                HelpText = Strings.EnterCodeInBox,
            };

            scanner.closeScannerOnDecode = true;
            // Decoder settings are applied before ScanWithCallback so the scan starts with them
            // already in place.
            CustomDecoderInit();
            scanner.ScanWithCallback(this);
        }

        async void IScanSuccessCallback.barcodeDetected(MWResult result)
        {
            if (result != null)
            {
                // Close the scanner to avoid analysing the same frame multiple times
                scanner.closeScanner();

                // The key holds the decoded text and the value the symbology name; both go to the
                // search and to the results page.
                var barcode = new KeyValuePair<string, string>((string)(Java.Lang.Object)result.text, result.typeText);

                await Task.Delay(500);
                var searchVM = DependencyService.Get<SearchViewModel>();
                searchVM.BarCode = barcode;

                // Only a result other than OWN leads to the results page; with OWN no navigation
                // happens here.
                if (await searchVM.SearchByBarCodeAsync() != (int)CommonEnums.SearchResults.OWN)
                {
                    await navigationService.PushAsync<SearchResultViewModel>(vm => vm.Initialize(barcode));
                }
            }
        }

        public static void CustomDecoderInit()
        {
            //input barcode types
            BarcodeConfig.MWB_setActiveCodes(BarcodeConfig.MWB_CODE_MASK_EANUPC);

            // scanning direction
            BarcodeConfig.MWB_setDirection(BarcodeConfig.MWB_SCANDIRECTION_VERTICAL);

            //scanning rectangle
            BarcodeConfig.MWBsetScanningRect(BarcodeConfig.MWB_CODE_MASK_EANUPC, RECT_PORTRAIT_1D);

            ScannerActivity.setParserMask(268435455);

            //decoding effort level (1-5)
            BarcodeConfig.MWB_setLevel(3);
        }

        private static RectangleF RECT_PORTRAIT_1D = new RectangleF(35f, 6f, 30f, 88f);
    }
}
