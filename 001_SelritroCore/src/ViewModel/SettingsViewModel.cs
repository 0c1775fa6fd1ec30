using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Services.InAppBillingService;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class SettingsViewModel : ViewModelBase
    {
        #region Attributes
        private readonly ISettingsService settingsService;
        private readonly ISystemService systemService;
        private readonly IInAppBillingService billingService;
        private readonly IDialogService dialogService;

        private UserLogged userState;
        private SettingsSection currentSection;
        #endregion Attributes

        #region Constructors
        public SettingsViewModel()
        {
            settingsService = DependencyService.Get<ISettingsService>();
            systemService = DependencyService.Get<ISystemService>();
            billingService = DependencyService.Get<IInAppBillingService>();
            dialogService = DependencyService.Get<IDialogService>();

            // Edits go to a clone, so toggles in the UI do not touch the stored user until the
            // section is left and the differences are copied back.
            userState = CurrentUserLogged.Clone();
            // The master menu is disabled while settings are open.
            EnableMasterMenu(false);

            InitializeCommands();
        }
        #endregion Constructors

        #region Properties
        public UserLogged UserState { get => userState; }

        public SettingsSection CurrentSection
        {
            get => currentSection;
            set
            {
                currentSection = value;
                RaisePropertyChanged(nameof(CurrentSection));
            }
        }

        /// <summary>
        /// Reads the live settings, not the clone held in userState.
        /// </summary>
        public UserSettings UserSettings { get => CommonSettings.CurrentUserLogged.Settings; }

        public string NavBarTitle
        {
            get
            {
                var title = Strings.Strings.Settings;
                if (currentSection == SettingsSection.Account)
                    title = Strings.Strings.Settings_EditMyAccount;
                else if (currentSection == SettingsSection.Privacy)
                    title = Strings.Strings.Settings_Privacy;
                return title;
            }
        }

        public string AppVersion
        {
            get
            {
                // On iOS the second version field is the marketing version; elsewhere it is the
                // build number.
                if (Device.RuntimePlatform == Device.iOS)
                    return string.Format(Strings.Strings.Settings_AppVersion, systemService.GetVersion(),
                        VersionTracking.CurrentVersion);
                else
                    return string.Format(Strings.Strings.Settings_AppVersion, systemService.GetVersion(),
                        VersionTracking.CurrentBuild);
            }
        }

        public Command RestoreSubscriptionCommand { get; private set; }

        public Command SingOutCommand { get; private set; }

        public Command DeleteAccountCommand { get; private set; }

        public Command NavigateToAppVersionCommand { get; private set; }

        public Command ManageBlockedUsersCommand { get; private set; }

        public Command<int> NavigationCommand { get; private set; }

        public Command<string> OpenUrlCommand { get; private set; }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Leaving a section saves its pending changes first; the account section has nothing to
        /// save, and leaving is never blocked.
        /// </summary>
        public override async Task<bool> CanGoBack()
        {
            switch (currentSection)
            {
                case SettingsSection.Main:
                    await UpdateMainSettings();
                    break;
                case SettingsSection.Privacy:
                    await UpdatePrivacySettings();
                    break;
            }

            return true;
        }
        #endregion Public methods

        #region Private methods
        private void InitializeCommands()
        {
            RestoreSubscriptionCommand = new Command(async () => await RestoreSubscriptionCommandExecute());
            SingOutCommand = new Command(async () => await SingOutCommandExecute());
            DeleteAccountCommand = new Command(async () => await DeleteAccountCommandExecute());
            NavigateToAppVersionCommand = new Command(() => NavigateToAppVersionCommandExecute());
            ManageBlockedUsersCommand = new Command(async () => await ManageBlockedUsersCommandExecute());
            NavigationCommand = new Command<int>(async (section) => await NavigationCommandExecute(section));
            OpenUrlCommand = new Command<string>(async (url) => await OpenUrlCommandExecute(url));
        }
        #endregion Private methods

        #region Command actions
        /// <summary>
        /// A restored or already-Pro result both turn the subscription on; only the
        /// dialog text differs.
        /// </summary>
        private async Task RestoreSubscriptionCommandExecute()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                var result = await billingService.RestoreSubscription();

                if (result.Error == ESubscriptionRestoredError.None)
                {
                    if (result.Status == (int)ESubscriptionRestoredStatus.Restored || result.Status == (int)ESubscriptionRestoredStatus.AlreadyPro)
                    {
                        ActivateSubscription(true);
                        if (result.Status == (int)ESubscriptionRestoredStatus.Restored)
                            await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionRestoredAlertTitle,
                                string.Format(Strings.Strings.SubscriptionRestoredAlert, result.ExpirationDate.ToString("dd/MM/yyyy")),
                                Strings.Strings.Ok);
                        else
                            await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionActiveAlertTitle,
                                string.Format(Strings.Strings.SubscriptionActiveAlert, result.ExpirationDate.ToString("dd/MM/yyyy")),
                                Strings.Strings.Ok);
                    }
                    else
                        await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionNotRestoredAlertTitle,
                            Strings.Strings.SubscriptionNotRestoredAlert,
                            Strings.Strings.Ok);
                }
                else
                {
                    // An error value not listed below shows the error title with an empty message.
                    string message = string.Empty;

                    switch (result.Error)
                    {
                        case ESubscriptionRestoredError.StoreRestoreFailed:
                            message = Strings.Strings.SubscriptionNotRestoredErrorStoreRestoreFailed;
                            break;
                        case ESubscriptionRestoredError.ApiError:
                            message = Strings.Strings.SubscriptionNotRestoredErrorStoreApiError;
                            break;
                        case ESubscriptionRestoredError.NoPruchasesFound:
                            message = Strings.Strings.SubscriptionNotRestoredErrorStoreNoPruchasesFound;
                            break;
                    }

                    await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionNotRestoredErrorTitle,
                        message,
                        Strings.Strings.Ok);
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Uses the silent busy flag so sign-out shows no spinner but still ignores repeated taps.
        /// </summary>
        private async Task SingOutCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await SignOutAndRequestLoginToUser();

                IsSilentlyBusy = false;
            }
        }

        private async Task DeleteAccountCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<DeleteAccountViewModel>() ;

                IsSilentlyBusy = false;
            }
        }

        private async Task ManageBlockedUsersCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<BlockedUsersViewModel>();

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Copies only the push flags that differ from the stored user into it, saves locally, then
        /// sends them to the server only when at least one changed.
        /// </summary>
        public async Task UpdateMainSettings()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                bool isDataChanged = false;

                if (userState.Settings.PushMyNews != CurrentUserLogged.Settings.PushMyNews)
                {
                    CommonSettings.CurrentUserLogged.Settings.PushMyNews = userState.Settings.PushMyNews;
                    isDataChanged = true;

                }

                if (userState.Settings.PushNewComment != CurrentUserLogged.Settings.PushNewComment)
                {
                    CommonSettings.CurrentUserLogged.Settings.PushNewComment = userState.Settings.PushNewComment;
                    isDataChanged = true;

                }

                if (userState.Settings.PushNewFollower != CurrentUserLogged.Settings.PushNewFollower)
                {
                    CommonSettings.CurrentUserLogged.Settings.PushNewFollower = userState.Settings.PushNewFollower;
                    isDataChanged = true;
                }

                if (isDataChanged)
                {
                    // The local save happens before the network call, so the change survives even
                    // if the upload fails or there is no connection.
                    settingsService.SecureStoreSave(CommonSettings.SETTING_USER_DATA, CommonSettings.CurrentUserLogged);

                    await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
                        await WebApiProvider.UpdatePushSetting(userState.Settings);
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Same pattern as the main settings, for the private-profile flag alone.
        /// </summary>
        public async Task UpdatePrivacySettings()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (userState.Settings.PrivacyPrivateProfile != CurrentUserLogged.Settings.PrivacyPrivateProfile)
                {
                    CommonSettings.CurrentUserLogged.Settings.PrivacyPrivateProfile = userState.Settings.PrivacyPrivateProfile;

                    settingsService.SecureStoreSave(CommonSettings.SETTING_USER_DATA, CommonSettings.CurrentUserLogged);

                    await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
                        await WebApiProvider.UpdatePrivacySettingAsync(userState.Settings.PrivacyPrivateProfile);
                    });
                }

                IsSilentlyBusy = false;
            }
        }


        /// <summary>
        /// Each section opens a new settings page on top of the stack; the section is set through
        /// the initializer so the title and CanGoBack match it.
        /// </summary>
        private async Task NavigationCommandExecute(int section)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                switch ((SettingsSection)section)
                {
                    case SettingsSection.Main:
                        await NavigationService.PushAsync<SettingsViewModel>();
                        break;
                    case SettingsSection.Account:
                        await NavigationService.PushAsync<SettingsViewModel>(vm => vm.CurrentSection = SettingsSection.Account);
                        break;
                    case SettingsSection.Privacy:
                        await NavigationService.PushAsync<SettingsViewModel>(vm => vm.CurrentSection = SettingsSection.Privacy);
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        private void NavigateToAppVersionCommandExecute()
        {

        }

        private async Task OpenUrlCommandExecute(string url)
        {
            // The link is passed through the auto-login helper with the stored login data before
            // opening.
            var urlToOpen = CommonFunctions.AutoLoginToSelritro(url, CommonSettings.LoginData);
            await OpenUrl(urlToOpen);
        }
        #endregion Command actions
    }
}
