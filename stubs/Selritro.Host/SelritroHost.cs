// Part of the phone's stand-in (stubs/Selritro.Host): does what MainActivity and Forms.Init do on a
// phone, then creates and starts the real App, pointed at the web API on this machine.
using System;
using System.IO;
using Rg.Plugins.Popup.Services;
using Selritro.Core;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Selritro.Core.Services.FirebaseAdsService;
using Selritro.Core.Services.InAppBillingService;
using Selritro.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Selritro.Host
{
    public sealed class SelritroHost
    {
        public const string DefaultApiUrl = "http://127.0.0.1:5080";

        public SelritroHost(string apiUrl, string settingsPath)
        {
            Loop = new UiLoop();
            Platform = new HostPlatformServices(Loop);
            Settings = new HostSettingsService(settingsPath);

            Device.PlatformServices = Platform;
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new HostDeviceInfo();
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
            DependencyService.RegisterSingleton<IDeserializer>(new HostDeserializer());

            DependencyService.RegisterSingleton<IDialogService>(Dialogs);
            DependencyService.RegisterSingleton<ISettingsService>(Settings);
            DependencyService.RegisterSingleton<IToastService>(Toasts);
            DependencyService.RegisterSingleton<ISystemService>(new HostSystemService());
            DependencyService.RegisterSingleton<ICryptoService>(new CryptoService());
            DependencyService.RegisterSingleton<IDatePickerService>(DatePicker);
            DependencyService.RegisterSingleton<IBarCodeScanService>(Scanner);
            DependencyService.RegisterSingleton<IFacebookService>(new HostFacebookService());
            DependencyService.RegisterSingleton<IAppleSignInService>(new AppleSignInService());
            DependencyService.RegisterSingleton<IFirebaseAnalyticService>(new HostFirebaseAnalyticService());
            DependencyService.RegisterSingleton<IFirebaseAdService>(Ads);
            DependencyService.RegisterSingleton<IConsentService>(Consent);
            DependencyService.RegisterSingleton<INotificationService>(Notifications);
            DependencyService.RegisterSingleton<IStatusBarService>(new HostStatusBarService());
            DependencyService.RegisterSingleton<ILocalizeService>(new HostLocalizeService());
            DependencyService.RegisterSingleton<IPermissionService>(new HostPermissionService());
            DependencyService.RegisterSingleton<IImageCacheService>(new HostImageCacheService());
            DependencyService.RegisterSingleton<Selritro.Core.Services.ImageResizerService.IImageResizerService>(new HostImageResizerService());
            DependencyService.RegisterSingleton<IInAppReceiptService>(new HostInAppReceiptService());

            CommonSettings.WEB_API_URI = apiUrl;
            // Stripe's payment-method route is a stand-in on the same server.
            CommonSettings.STRIPE_API_BASE = apiUrl;
        }

        public UiLoop Loop { get; }

        public HostPlatformServices Platform { get; }

        public HostSettingsService Settings { get; }

        public HostDialogService Dialogs { get; } = new HostDialogService();

        public HostToastService Toasts { get; } = new HostToastService();

        public HostDatePickerService DatePicker { get; } = new HostDatePickerService();

        public HostBarCodeScanService Scanner { get; } = new HostBarCodeScanService();

        public HostFirebaseAdService Ads { get; } = new HostFirebaseAdService();

        public HostConsentService Consent { get; } = new HostConsentService();

        public HostNotificationService Notifications { get; } = new HostNotificationService();

        public RendererStandIn Renderer { get; private set; }

        public App App { get; private set; }

        /// <summary>
        /// Creates and starts the App as MainActivity does, with the notification extras it was
        /// handed. Call it on the UI loop.
        /// </summary>
        public App StartApp(int targetPage = 1, string targetId = null, Action<Page> pageShown = null)
        {
            Renderer?.Detach();

            // A new start has no popups on screen.
            PopupNavigation.SetInstance(new PopupNavigationStack());
            App = new App(targetPage, targetId);
            Renderer = new RendererStandIn(App);
            if (pageShown != null)
            {
                Renderer.PageShown += (s, page) => pageShown(page);
            }

            Renderer.Show(App.MainPage);
            App.SendStart();

            // The head restores the scan counter and preloads the interstitial; nothing in the app does.
            DependencyService.Get<IBarCodeScanWithAdsService>().RestoreService();
            return App;
        }

        /// <summary>
        /// The page a user sees now: the top popup, else the top modal or the main page's inner page.
        /// </summary>
        public Page CurrentPage => Renderer.CurrentPage();

        public static string DefaultSettingsPath()
        {
            return Environment.GetEnvironmentVariable("SELRITRO_HOST_SETTINGS") ?? Path.Combine(Path.GetTempPath(), "selritro-host", "settings.json");
        }
    }
}
