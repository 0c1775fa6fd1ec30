// Part of the phone's stand-in (stubs/Selritro.Host): the platform services that the Android head
// registers on a phone. Those with real work do it (settings kept in a JSON file); the device,
// sign-in, ad and push ones are plain stand-ins that record what they were asked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CommonEnums = Selritro.Core.Common.CommonEnums;
using Selritro.Core.Services;
using Selritro.Core.Services.FirebaseAdsService;
using Selritro.Core.Services.FirebaseAdsService.Enums;
using Selritro.Core.Services.InAppBillingService;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Host
{
    /// <summary>
    /// Dialogs are answered as a user would: accepted, or with the answer a caller queued.
    /// </summary>
    public sealed class HostDialogService : IDialogService
    {
        private readonly Queue<CommonEnums.MessageBoxResult> answers = new Queue<CommonEnums.MessageBoxResult>();

        /// <summary>
        /// Dialogs shown, as "title: message".
        /// </summary>
        public List<string> Shown { get; } = new List<string>();

        public void QueueAnswer(CommonEnums.MessageBoxResult answer)
        {
            answers.Enqueue(answer);
        }

        public Task ShowDialogAsync(string title, string message, string cancel)
        {
            Shown.Add($"{title}: {message}");
            return Task.CompletedTask;
        }

        public Task<CommonEnums.MessageBoxResult> ShowExtendedDialogAsync(string title, string message, CommonEnums.MessageBoxButton button, string OkString = "OK", string YesString = "Yes", string NoString = "No", string CancelString = "Cancel")
        {
            Shown.Add($"{title}: {message}");
            return Task.FromResult(Answer(button));
        }

        public Task<CommonEnums.MessageBoxResult> ShowCancelableDialogAsync(string title, string message, CommonEnums.MessageBoxButton button, string OkString = "OK", string YesString = "Yes", string NoString = "No", string CancelString = "Cancel", string CancelDialogString = "Cancel")
        {
            Shown.Add($"{title}: {message}");
            return Task.FromResult(Answer(button));
        }

        private CommonEnums.MessageBoxResult Answer(CommonEnums.MessageBoxButton button)
        {
            if (answers.Count > 0)
            {
                return answers.Dequeue();
            }

            switch (button)
            {
                case CommonEnums.MessageBoxButton.Cancel:
                    return CommonEnums.MessageBoxResult.Cancel;
                case CommonEnums.MessageBoxButton.Yes:
                case CommonEnums.MessageBoxButton.YesNo:
                    return CommonEnums.MessageBoxResult.Yes;
                case CommonEnums.MessageBoxButton.No:
                    return CommonEnums.MessageBoxResult.No;
                default:
                    return CommonEnums.MessageBoxResult.OK;
            }
        }
    }

    /// <summary>
    /// Settings and the secure store, kept as JSON in one file.
    /// </summary>
    public sealed class HostSettingsService : ISettingsService
    {
        private readonly string path;
        private readonly Dictionary<string, string> values;

        public HostSettingsService(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }

        public string GetValueOrDefaultForGroup(string key, string defaultValue)
        {
            return Read(key) ?? defaultValue;
        }

        public T GetValueOrDefaultForGroup<T>(string key)
        {
            var value = Read(key);
            return value != null ? JsonConvert.DeserializeObject<T>(value) : default;
        }

        public void AddOrUpdateValueForGroup(string key, string value)
        {
            Set(key, value);
        }

        public void AddOrUpdateValueForGroup<T>(string key, T value)
        {
            Set(key, JsonConvert.SerializeObject(value));
        }

        public bool SecureStoreSave(string key, string data)
        {
            Set("secure:" + key, data);
            return true;
        }

        public string SecureStoreRead(string key)
        {
            return Read("secure:" + key);
        }

        public bool SecureStoreSave<T>(string key, T value)
        {
            return SecureStoreSave(key, JsonConvert.SerializeObject(value));
        }

        public T SecureStoreRead<T>(string key)
        {
            var value = SecureStoreRead(key);
            return value == null ? default : JsonConvert.DeserializeObject<T>(value);
        }

        /// <summary>
        /// Forgets everything, as a new install does.
        /// </summary>
        public void Clear()
        {
            lock (values)
            {
                values.Clear();
                Save();
            }
        }

        public void SecureStoreDelete(string key)
        {
            lock (values)
            {
                values.Remove("secure:" + key);
                Save();
            }
        }

        /// <summary>
        /// Push registration writes from a background thread while the app reads, as a phone's settings allow.
        /// </summary>
        private string Read(string key)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var value) ? value : null;
            }
        }

        private void Set(string key, string value)
        {
            lock (values)
            {
                values[key] = value;
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }

    public sealed class HostToastService : IToastService
    {
        public List<string> Shown { get; } = new List<string>();

        public void ShowToast(string message, bool longDuration = false)
        {
            Shown.Add(message);
        }
    }

    public sealed class HostSystemService : ISystemService
    {
        public string GetVersion() => "1.0";

        public string GetUniqueDeviceId() => "host-" + Environment.MachineName;

        public string GetPhoneModel() => "Host";

        public string GetOSVersion() => Environment.OSVersion.VersionString;

        public int GetOSVersionInt() => Environment.OSVersion.Version.Major;

        public string GetDeviceManufacturer() => "Selritro.Host";

        public CommonEnums.DeviceOrientations GetDeviceOrientation() => CommonEnums.DeviceOrientations.Portrait;
    }

    /// <summary>
    /// The date picker is a device: it returns the date a caller queued, or the date it was opened on.
    /// </summary>
    public sealed class HostDatePickerService : IDatePickerService
    {
        private readonly Queue<DateTime?> answers = new Queue<DateTime?>();

        public void QueueAnswer(DateTime? date)
        {
            answers.Enqueue(date);
        }

        public Task<DateTime?> Show(string title, DateTime date, string okString = "Ok", string cancelString = "Cancel", DateTime? minDate = null, DateTime? maxDate = null)
        {
            return Task.FromResult(answers.Count > 0 ? answers.Dequeue() : date);
        }
    }

    /// <summary>
    /// The scanner is a device: it "decodes" the code a caller queued, then does what the Android
    /// head does with a decoded code; with none queued the scan is cancelled.
    /// </summary>
    public sealed class HostBarCodeScanService : IBarCodeScanService
    {
        private readonly Queue<KeyValuePair<string, string>> codes = new Queue<KeyValuePair<string, string>>();

        public void QueueCode(string code, string symbology = "EAN 13")
        {
            codes.Enqueue(new KeyValuePair<string, string>(code, symbology));
        }

        public async void Scan()
        {
            if (codes.Count == 0)
            {
                return;
            }

            var barcode = codes.Dequeue();
            var searchVM = DependencyService.Get<SearchViewModel>();
            searchVM.BarCode = barcode;
            if (await searchVM.SearchByBarCodeAsync() != (int)CommonEnums.SearchResults.OWN)
            {
                await DependencyService.Get<INavigationService>().PushAsync<SearchResultViewModel>(vm => vm.Initialize(barcode));
            }
        }
    }

    /// <summary>
    /// Facebook sign-in is a sign-in service: nobody is signed in.
    /// </summary>
    public sealed class HostFacebookService : IFacebookService
    {
        public Task<string> DoFacebookLoginAsync() => Task.FromResult<string>(null);
    }

    public sealed class HostFirebaseAnalyticService : IFirebaseAnalyticService
    {
        public List<string> Events { get; } = new List<string>();

        public void LogEvent(string eventName, IDictionary<string, string> parameters = null)
        {
            Events.Add(eventName);
        }
    }

    /// <summary>
    /// Ads are an ad service: an ad asked for counts as loaded, and showing it raises what a user's closing of it
    /// brings (opened, then closed); it is then no longer loaded until it is asked for again.
    /// </summary>
    public sealed class HostFirebaseAdService : IFirebaseAdService
    {
        private readonly HashSet<FirebaseAdTypeEnum> loaded = new HashSet<FirebaseAdTypeEnum>();

        public event EventHandler<FirebaseAdEventArgs> AdEvents;

        public int ShowCount { get; private set; }

        public bool? AdIsLoaded(FirebaseAdTypeEnum adType) => loaded.Contains(adType);

        public void InitilizeAd(FirebaseAdTypeEnum adType)
        {
            loaded.Add(adType);
        }

        public void ShowAd(FirebaseAdTypeEnum adType)
        {
            ShowCount++;
            loaded.Remove(adType);
            AdEvents?.Invoke(this, new FirebaseAdEventArgs { AdType = adType, EvenType = FirebaseEventTypeEnum.AdOpened });
            AdEvents?.Invoke(this, new FirebaseAdEventArgs { AdType = adType, EvenType = FirebaseEventTypeEnum.AdClosed });
        }
    }

    public sealed class HostConsentService : IConsentService
    {
        public List<string> Calls { get; } = new List<string>();

        public void AskUserForPermissions()
        {
            Calls.Add(nameof(AskUserForPermissions));
        }

        public void RequestTracking()
        {
            Calls.Add(nameof(RequestTracking));
        }
    }

    /// <summary>
    /// Push is a push service: the hub's tags are recorded, no hub is reached. As the Android head's push service
    /// does once the hub has registered the device, subscribing registers the device's id with the back end and
    /// unsubscribing unregisters it, through the app's NotificationRegistration. Both are called off the UI thread
    /// and finish before they return.
    /// </summary>
    public sealed class HostNotificationService : INotificationService
    {
        /// <summary>
        /// The platform id NotificationRegistration sends (hid), numbered as the app's store ids: Android 1.
        /// </summary>
        private const int AndroidHid = 1;

        public object RegistrationID { get; set; } = "host-registration";

        public List<string> Tags { get; } = new List<string>();

        public void Subscribe(List<string> tags)
        {
            Tags.Clear();
            Tags.AddRange(tags);
            Registration().RegisterAsync(RegistrationID as string).GetAwaiter().GetResult();
        }

        public void Unsubscribe()
        {
            Tags.Clear();
            var settings = DependencyService.Get<ISettingsService>();
            var loginData = settings.SecureStoreRead<Selritro.Core.Models.LoginData>(Selritro.Core.Common.CommonSettings.SETTING_LOGIN_DATA);
            if (loginData != null)
            {
                Registration().UnregisterAsync(loginData, RegistrationID as string).GetAwaiter().GetResult();
            }
        }

        private static NotificationRegistration Registration()
        {
            return new NotificationRegistration(DependencyService.Get<ISettingsService>(), AndroidHid);
        }
    }

    public sealed class HostStatusBarService : IStatusBarService
    {
        public CommonEnums.StatusBarForegroundMode PreviousForegroundMode { get; private set; }

        public Color PreviousBackgroundColor { get; private set; }

        public void SetColor(Color background, CommonEnums.StatusBarForegroundMode foreground)
        {
            PreviousBackgroundColor = background;
            PreviousForegroundMode = foreground;
        }

        public void Reset(NavigationPage page, Color background, CommonEnums.StatusBarForegroundMode foreground)
        {
            SetColor(background, foreground);
        }
    }

    public sealed class HostLocalizeService : ILocalizeService
    {
        private CultureInfo culture = new CultureInfo("en-US");

        public CultureInfo GetCurrentCultureInfo() => culture;

        public void SetLocale(CultureInfo ci)
        {
            culture = ci;
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    /// <summary>
    /// Every permission is granted, as on a phone where the user allowed them.
    /// </summary>
    public sealed class HostPermissionService : IPermissionService
    {
        public Task<Xamarin.Essentials.PermissionStatus> CheckStatusAsync(CommonPermission permission) => Task.FromResult(Xamarin.Essentials.PermissionStatus.Granted);

        public Task<Xamarin.Essentials.PermissionStatus> RequestAsync(CommonPermission permission) => Task.FromResult(Xamarin.Essentials.PermissionStatus.Granted);

        public Task CheckAndRequestNotifications() => Task.CompletedTask;
    }

    /// <summary>
    /// Store receipts exist on iOS only; an Android phone has none to give.
    /// </summary>
    public sealed class HostInAppReceiptService : IInAppReceiptService
    {
        public string PurchasesToken() => null;
    }

    public sealed class HostImageCacheService : IImageCacheService
    {
        public int ClearCount { get; private set; }

        public void Clear()
        {
            ClearCount++;
        }
    }
}
