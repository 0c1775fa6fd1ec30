/*
 * Boots the Xamarin.Forms application: the constructor resolves platform services, registers view
 * models, reads the stored login and user records from secure storage, records whether the
 * installed version changed, and then chooses the first page. Shared state lives in the static
 * CommonSettings, which the constructor fills with login data, the current user and version flags,
 * and which the lifecycle overrides update with the current state name. A signed-in user with a
 * stored user record goes to the requested startup page, followed by a background notification-hub
 * check and a permissions prompt. Anyone else is reset to the startup flow. Search history is
 * saved when the app goes to sleep.
 */
namespace Selritro.Core
{
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Crashes;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Selritro.Core.Common;
    using Selritro.Core.Common.CommonFunctions;
    using Selritro.Core.Helpers;
    using Selritro.Core.Models;
    using Selritro.Core.Services;
    using Selritro.Core.ViewModel;
    using Xamarin.Forms;

    public partial class App : Application
    {
        #region Services

        /// <summary>
        /// Resolved once in the constructor and kept for the lifetime of the app; OnSleep and the
        /// version and notification checks depend on them being set.
        /// </summary>
        private readonly INavigationService navigationService;
        private readonly ISettingsService settingsService;
        private readonly ISearchHistoryService searchHistoryService;

        #endregion

        /// <summary>
        /// Chains to the main constructor with page 1 and no target ID.
        /// </summary>
        public App() : this(1, null)
        {
        }

        /// <summary>
        /// targetPage and targetID are passed straight to the navigation service for signed-in
        /// users; page 10 also posts the ID to the mailbox under OPEN_URL first.
        /// </summary>
        public App(int targetPage, string targetID)
        {
            InitializeComponent();

            // Set before any service call, so code that reads the app state during startup sees
            // "Init" until a lifecycle override replaces it.
            CommonSettings.AppStateString = "Init";

            // Get services
            navigationService = DependencyService.Get<INavigationService>();
            // Resolved before anything reads settings, because the version check and the
            // notification check below both need the settings service.
            settingsService = DependencyService.Get<ISettingsService>();
            searchHistoryService = DependencyService.Get<ISearchHistoryService>();

            LocalizeHelper.SetCurrentLocale();

            //Only when DependencyService is use
            RegisterViewModels();

            // Get user settings: login data
            var loginData = settingsService.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA);

            // Needs only the raw login record, so it can run before CommonSettings.LoginData is
            // assigned.
            CheckIfANewVersionsWasInstaled(loginData);

            CommonSettings.LoginData = loginData;

            // A session counts only when a login record exists with a non-blank access token and a
            // stored user record is also found; if either is missing, startup falls back to
            // ResetToStartup.
            if (loginData != null && !string.IsNullOrWhiteSpace(loginData.Access_token))
            {
                var userData = settingsService.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA);

                if (userData != null)
                {
                    CommonSettings.CurrentUserLogged = userData;

                    if (targetPage == 10)
                    {
                        // Posted before StartupPage, so the target ID is already in the mailbox
                        // when navigation starts.
                        Xamarin.Forms.DependencyService.Get<IMailboxService>().Add("OPEN_URL", targetID);
                    }

                    // Redirect to the page state
                    navigationService.StartupPage(targetPage, targetID);

                    // Runs on the thread pool, so the constructor does not wait for the settings
                    // read and the subscribe call.
                    Task.Run(() =>
                    {
                        CheckAndRegisterToNotficationHubIfNeeded();
                    });

                    Xamarin.Forms.DependencyService.Get<IConsentService>().AskUserForPermissions();
                }
                else
                {
                    navigationService.ResetToStartup();
                }
            }
            else
            {
                // Redirect to the start page
                navigationService.ResetToStartup();
            }


            // Crash reporting is started only on Android.
            if ((Device.RuntimePlatform == Device.Android))
            {
                AppCenter.Start("android=APPCENTER_APP_SECRET_PLACEHOLDER", typeof(Crashes));
            }
        }

        /// <summary>
        /// Registers each view model type with DependencyService so it can later be resolved by
        /// type; any new view model resolved this way must be added here.
        /// </summary>
        private static void RegisterViewModels()
        {
            DependencyService.Register<ActivityViewModel>();
            DependencyService.Register<AddBoxEditionViewModel>();
            DependencyService.Register<AddBoxSeriePopupViewModel>();
            DependencyService.Register<AddComicToListViewModel>();
            DependencyService.Register<ActiveBoxViewModel>();
            DependencyService.Register<AuthorLanguagesViewModel>();
            DependencyService.Register<BoxAnnouncementPopupViewModel>();
            DependencyService.Register<BoxCreatedPopupViewModel>();
            DependencyService.Register<BoxOrderDetailViewModel>();
            DependencyService.Register<BoxPaymentMethodViewModel>();
            DependencyService.Register<BoxPaymentErrorPopupViewModel>();
            DependencyService.Register<BuyComicViewModel>();
            DependencyService.Register<ClosedBoxViewModel>();
            DependencyService.Register<CollectFromViewModel>();
            DependencyService.Register<MyCollectionViewModel>();
            DependencyService.Register<ComicMyCollectionViewModel>();
            DependencyService.Register<ComicNewsViewModel>();
            DependencyService.Register<CoverFullScreenViewModel>();
            DependencyService.Register<CreateBoxViewModel>();
            DependencyService.Register<CreateNewListViewModel>();
            DependencyService.Register<DiscoverViewModel>();
            DependencyService.Register<EditLargeTextViewModel>();
            DependencyService.Register<EditListViewModel>();
            DependencyService.Register<EditMyComicViewModel>();
            DependencyService.Register<EditProfileViewModel>();
            DependencyService.Register<EditReadingObjectiveViewModel>();
            DependencyService.Register<EmptyBoxViewModel>();
            DependencyService.Register<GenericPopupViewModel>();
            DependencyService.Register<ListDetailViewModel>();
            DependencyService.Register<ListsViewModel>();
            DependencyService.Register<LoginViewModel>();
            DependencyService.Register<MarkReadViewModel>();
            DependencyService.Register<MasterViewModel>();
            DependencyService.Register<MyBoxSettingsViewModel>();
            DependencyService.Register<MyBoxViewModel>();
            DependencyService.Register<MyCollectionsViewModel>();
            DependencyService.Register<MyDedicationsViewModel>();
            DependencyService.Register<ProPopupViewModel>();
            DependencyService.Register<AdsConsentPopupViewModel>();
            DependencyService.Register<RafflesViewModel>();
            DependencyService.Register<ReadingListPendingViewModel>();
            DependencyService.Register<ReadingListViewModel>();
            DependencyService.Register<RegisterViewModel>();
            DependencyService.Register<RestorePasswordViewModel>();
            DependencyService.Register<SearchResultViewModel>();
            DependencyService.Register<SearchViewModel>();
            DependencyService.Register<StartupViewModel>();
            DependencyService.Register<SubscriptionViewModel>();
            DependencyService.Register<UpdateBoxAddressViewModel>();
            DependencyService.Register<UpdateBoxPaymentViewModel>();
            DependencyService.Register<UpdateBoxShippingViewModel>();
            DependencyService.Register<UploadPhotoViewModel>();
            DependencyService.Register<ScaAuthenticationViewModel>();
        }

        protected override void OnSleep()
        {
            CommonSettings.AppStateString = nameof(OnSleep);
            // Saves search history when the app is backgrounded, since the process may be ended
            // without any further callback.
            searchHistoryService.Save();
        }

        protected override void OnResume()
        {
            CommonSettings.AppStateString = nameof(OnResume);
        }

        protected override void OnStart()
        {
            CommonSettings.AppStateString = nameof(OnStart);
        }

        /// <summary>
        /// Worked cases, with stored value S and current value C: S empty with a login record sets
        /// IsNewVersion to true. S empty without a login record reaches the second check, where a
        /// non-empty C differs, so IsNewVersion becomes false and C is stored. S "2.0" with C "2.1"
        /// sets it to true. S equal to C changes nothing and leaves IsNewVersion as it was. Every
        /// path that writes stores C, so the next launch compares against it.
        /// </summary>
        private void CheckIfANewVersionsWasInstaled(LoginData loginData)
        {
            CommonSettings.CurrentVersionNumber = Xamarin.Forms.DependencyService.Get<ISystemService>().GetVersion();
            CommonSettings.LastLoadVersionNumber = settingsService.GetValueOrDefaultForGroup(CommonSettings.SETTING_LASTLOAD_NUMBER_VERSION, string.Empty);

            if (string.IsNullOrEmpty(CommonSettings.LastLoadVersionNumber) && loginData != null)
            {
                CommonSettings.IsNewVersion = true;
                settingsService.AddOrUpdateValueForGroup(CommonSettings.SETTING_LASTLOAD_NUMBER_VERSION, CommonSettings.CurrentVersionNumber);
                return;
            }

            if (CommonSettings.CurrentVersionNumber != CommonSettings.LastLoadVersionNumber)
            {
                CommonSettings.IsNewVersion = !string.IsNullOrEmpty(CommonSettings.LastLoadVersionNumber);
                settingsService.AddOrUpdateValueForGroup(CommonSettings.SETTING_LASTLOAD_NUMBER_VERSION, CommonSettings.CurrentVersionNumber);
            }
        }

        /// <summary>
        /// Subscribes the current user to a per-user tag when the last recorded refresh is more
        /// than DAYS_FOR_REFREHS_NOTIFICATION_REGISTER days old.
        /// </summary>
        private void CheckAndRegisterToNotficationHubIfNeeded()
        {
            if (CommonSettings.CurrentUserLogged != null)
            {
                var lastDateNotificationHubRefresh = settingsService.GetValueOrDefaultForGroup(CommonSettings.SETTING_LASTDATE_NOTIFICATION_REFRESHED, string.Empty);
                // A missing or unparsable stored value leaves epochSeconds at 0, which is then
                // converted like any other value.
                long.TryParse(lastDateNotificationHubRefresh, out long epochSeconds);

                DateTimeOffset lastDateNotificationHubRefreshDate = CommonFunctions.FromEpochSeconds(epochSeconds);

                // Today's date at midnight, converted to DateTimeOffset, minus the stored time;
                // for example, with a threshold of 7 and a stored time 8 days earlier, TotalDays
                // is about 8, so the subscribe runs.
                if ((DateTimeOffset.Now.Date - lastDateNotificationHubRefreshDate).TotalDays > CommonSettings.DAYS_FOR_REFREHS_NOTIFICATION_REGISTER)
                {
                    var notificationService = Xamarin.Forms.DependencyService.Get<INotificationService>();
                    // The tag is built from the user's Id, for example USERID_42 for Id 42.
                    var tags = new List<string> { $"USERID_{CommonSettings.CurrentUserLogged.Id}" };
                    notificationService.Subscribe(tags);
                }
            }
        }
    }
}
