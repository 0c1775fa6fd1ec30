/*
 * Runs the subscription purchase page: it loads store prices, asks the billing service about an
 * incomplete subscribe, starts monthly or yearly purchases, and logs analytics at landing,
 * checkout and completion. Preload does the async work and sets alreadySubscribed; Load or Refresh
 * then calls OnSubscribed, which activates the subscription and switches to the success screen.
 * IsBusy blocks overlapping purchases, and subscriptionInProgress limits checkout events to one
 * per visit; the ShowSuccessScreen setter and ClearBindingContext clear the latter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Services;
using Selritro.Core.Services.InAppBillingService;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class SubscriptionViewModel : ViewModelBase
    {
        #region Attributes
        private readonly IDialogService dialogService;
        private readonly ISettingsService settingsService;
        private readonly IInAppBillingService billingService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Becomes true once checkout analytics have been sent; Subscribe checks it so that
        /// retrying a purchase does not log checkout again.
        /// </summary>
        private bool subscriptionInProgress;
        private bool showSuccessScreen;
        private string monthPrice;
        private string yearPrice;

        /// <summary>
        /// Preload sets this when the billing service reports an incomplete subscribe; Load and
        /// Refresh read it to jump to the success screen.
        /// </summary>
        private bool alreadySubscribed;
        #endregion Attributes

        #region Constructors
        public SubscriptionViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            settingsService = DependencyService.Get<ISettingsService>();
            billingService = DependencyService.Get<IInAppBillingService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
            // Yearly is preselected. The price strings are initial values, shown until Preload
            // replaces them with the store prices for the product ids it finds.
            IsYearSelected = true;
            monthPrice = "1,99 €";
            yearPrice = "19,99 €";
        }

        #endregion Constructors

        #region Properties
        public bool IsYearSelected { get; set; }

        /// <summary>
        /// Whatever value is assigned, the setter clears IsBusy and subscriptionInProgress, so
        /// setting it to true ends a purchase's busy state and lets checkout events be logged
        /// again.
        /// </summary>
        public bool ShowSuccessScreen
        {
            get => showSuccessScreen;
            set
            {
                IsBusy = false;
                subscriptionInProgress = false;
                showSuccessScreen = value;
                RaisePropertyChanged(nameof(ShowSuccessScreen));
            }
        }

        public bool ShowSubscribeB => false;

        public string MonthPrice
        {
            get => monthPrice;
            set
            {
                monthPrice = value;
                RaisePropertyChanged(nameof(MonthPrice));
            }
        }

        public string YearPrice
        {
            get => yearPrice;
            set
            {
                yearPrice = value;
                RaisePropertyChanged(nameof(YearPrice));
            }
        }

        public Command SubscribeMonthlyCommand { get; private set; }

        public Command SubscribeYearlyCommand { get; private set; }

        public Command SubscribeCommand { get; private set; }

        public Command NavigateToDiscoverCommand { get; private set; }

        public Command<int> ChangeSubscrModeCommand { get; private set; }

        public Command<string> NavigateToUrlCommand { get; private set; }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Resets the page for reuse: the success-screen and in-progress fields are cleared without
        /// change notifications, and IsBusy is set so the page stays busy until Load or Refresh
        /// clears it.
        /// </summary>
        public override void ClearBindingContext()
        {
            IsBusy = true;
            showSuccessScreen = false;
            subscriptionInProgress = false;
        }

        /// <summary>
        /// Once the success screen is shown, no refresh is requested, so the confirmation stays up.
        /// </summary>
        public override bool NeedRefresh()
        {
            return !ShowSuccessScreen;
        }

        /// <summary>
        /// Skipped entirely while the success screen shows, though it still returns true. Prices
        /// are fetched only when refresh is false, and a product id missing from the returned
        /// dictionary keeps its current price. Example: if only the yearly id comes back,
        /// MonthPrice keeps its constructor value and YearPrice takes the store string.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);

            if (!ShowSuccessScreen)
            {
                IsBusy = true;

                if (!refresh)
                {
                    var prices = await billingService.SubscriptionPrices();
                    if (prices.ContainsKey(CommonSettings.PRODUCT_PRO_MONTHLY))
                        MonthPrice = prices[CommonSettings.PRODUCT_PRO_MONTHLY];
                    if (prices.ContainsKey(CommonSettings.PRODUCT_PRO_YEARLY))
                        YearPrice = prices[CommonSettings.PRODUCT_PRO_YEARLY];
                }
                
                // Runs on both first load and refresh; a true result is not acted on here but by
                // Load or Refresh.
                if (await billingService.CheckForIncompleteSubscribe())
                {
                    alreadySubscribed = true;
                }

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionLanding);
                if (ShowSubscribeB)
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionLandingB);
                else
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionLandingA);
            }
            return true;
        }

        /// <summary>
        /// Clears the IsBusy that Preload set, after the success check and before base.Load runs.
        /// </summary>
        public override void Load()
        {
            if (alreadySubscribed)
            {
                OnSubscribed();
            }
            IsBusy = false;
            base.Load();
        }
        
        public override void Refresh()
        {
            if (alreadySubscribed)
            {
                OnSubscribed();
            }
            IsBusy = false;
            base.Refresh();
        }
        #endregion Public methods

        #region Private methods
        private void InitializeCommands()
        {
            SubscribeMonthlyCommand = new Command(async () => await SubscribeMonthlyCommandExecute());
            SubscribeYearlyCommand = new Command(async () => await SubscribeYearlyCommandExecute());
            SubscribeCommand = new Command(async () => await SubscribeCommandExecute());
            NavigateToDiscoverCommand = new Command(async () => await NavigateToDiscoverCommandExecute());
            ChangeSubscrModeCommand = new Command<int>((m) => ChangeSubscrModeCommandExecute(m));
            NavigateToUrlCommand = new Command<string>(async (m) => await NavigateToUrlCommandExecute(m));
        }
        #endregion Private methods

        #region Command actions
        private async Task SubscribeMonthlyCommandExecute()
        {
            var firebaseParams = new Dictionary<string, string> {
                { FirebaseAnalyticsParams.SubscriptionPeriodicity, FirebaseAnalyticsSubscriptionPeriodicity.Monthly }
            };
            await Subscribe(CommonSettings.PRODUCT_PRO_MONTHLY, firebaseParams);
        }

        private async Task SubscribeYearlyCommandExecute()
        {
            var firebaseParams = new Dictionary<string, string> {
                { FirebaseAnalyticsParams.SubscriptionPeriodicity, FirebaseAnalyticsSubscriptionPeriodicity.Yearly }
            };
            await Subscribe(CommonSettings.PRODUCT_PRO_YEARLY, firebaseParams);
        }

        private async Task SubscribeCommandExecute()
        {
            if (IsYearSelected)
                await SubscribeYearlyCommandExecute();
            else
                await SubscribeMonthlyCommandExecute();
        }

        /// <summary>
        /// An account that is already IsUnlimited goes straight to OnSubscribed without params, so
        /// the store is not contacted and no completion analytics are logged. Otherwise, checkout
        /// events are logged at most once until subscriptionInProgress is reset. The IsBusy guard
        /// lets only one store purchase run at a time, so a tap while busy does nothing further.
        /// </summary>
        private async Task Subscribe(string productId, Dictionary<string, string> firebaseParams)
        {
            if (CommonSettings.CurrentUserLogged.IsUnlimited)
                OnSubscribed();
            else
            {
                // Only send one time
                if (!subscriptionInProgress)
                {
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionCheckout, firebaseParams);
                    if (ShowSubscribeB)
                        firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionCheckoutB, firebaseParams);
                    else
                        firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionCheckoutA, firebaseParams);

                    subscriptionInProgress = true;
                }

                if (!IsBusy)
                {
                    IsBusy = true;

                    // Every branch clears IsBusy. The error cases clear it before the dialog, so
                    // the page is no longer busy while the message shows; the success paths clear
                    // it after OnSubscribed, whose ShowSuccessScreen setter has already done so.
                    switch (await billingService.Subscribe(productId))
                    {
                        case InAppPurchaseResult.Success:
                            OnSubscribed(firebaseParams);
                            IsBusy = false;
                            break;
                        // The product is reported as already owned, so a restore is attempted;
                        // only a restored result counts as subscribed, and otherwise the page
                        // returns to idle without a message.
                        case InAppPurchaseResult.AlreadyOwned:
                            var result = await billingService.RestoreSubscription();
                            if (result.Restored)
                                OnSubscribed(firebaseParams);

                            IsBusy = false;
                            break;
                        // Declined and cancelled purchases end without a message.
                        case InAppPurchaseResult.NotPurchased:
                        case InAppPurchaseResult.UserCancelled:
                            IsBusy = false;
                            break;
                        case InAppPurchaseResult.NotConnected:
                            IsBusy = false;
                            await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionAlertTitle,
                                Strings.Strings.SubscriptionAlertNotConnected, Strings.Strings.Ok);
                            break;
                        case InAppPurchaseResult.Error:
                            IsBusy = false;
                            await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionAlertTitle,
                                Strings.Strings.SubscriptionAlertError, Strings.Strings.Ok);
                            break;
                        default:
                            IsBusy = false;
                            await dialogService.ShowDialogAsync(Strings.Strings.SubscriptionAlertTitle,
                                Strings.Strings.SubscriptionAlertDefault, Strings.Strings.Ok);
                            break;
                    }
                }
            }
        }

        private async Task NavigateToDiscoverCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PopAsync();

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Mode 1 selects yearly; any other value, such as 0, selects monthly. IsYearSelected
        /// raises no notification of its own, and OnModelLoaded is called after the change.
        /// </summary>
        private void ChangeSubscrModeCommandExecute(int mode)
        {
            IsYearSelected = mode == 1;
            OnModelLoaded(this);
        }

        private async Task NavigateToUrlCommandExecute(string url)
        {
            await OpenUrl(CommonFunctions.AutoLoginToSelritro(url, CommonSettings.LoginData));
        }

        /// <summary>
        /// Completion analytics are logged only when params are passed, as they are for purchases
        /// and restores started from Subscribe. The IsUnlimited shortcut and the alreadySubscribed
        /// path call this without params.
        /// </summary>
        private void OnSubscribed(Dictionary<string, string> firebaseParams = null)
        {
            if (firebaseParams != null)
            {
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionComplete, firebaseParams);
                if (ShowSubscribeB)
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionCompleteB, firebaseParams);
                else
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SubscriptionCompleteA, firebaseParams);
            }
            ActivateSubscription(true);
            ShowSuccessScreen = true;
        }
        #endregion Command actions
    }
}
