/*
 * Shows the public raffle list and handles everything the user can do from it. Preload fetches the
 * list into preloadData and Load moves it to Raffles, disables the master menu and logs the screen
 * view. Commands toggle a small dialog menu whose Help and Terms options open web pages, enter or
 * leave a raffle, open a raffle's comic or a winner's profile, open the subscription page modally,
 * or share the raffles page. Most handlers are guarded by IsSilentlyBusy so repeated taps are
 * dropped while one runs. CanGoBack lets the back action close an open dialog menu before it
 * leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class RafflesViewModel : ViewModelBase
    {
        /// <summary>
        /// The string given to OptionSelectedCommand must equal one of these to open a page; any
        /// other value just closes the menu.
        /// </summary>
        public const string HELP_MENU_OPTION = "Help";
        public const string TERMS_MENU_OPTION = "Terms";

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the fetched list between Preload and Load.
        /// </summary>
        private RaffleList preloadData;
        private RaffleList raffles;
        private bool showDialogMenu;

        #region Bindable Properties

        public RaffleList Raffles 
        { 
            get { return raffles; } 
            set 
            { 
                raffles = value; 
                RaisePropertyChanged("Raffles"); 
            } 
        }
        public bool ShowDialogMenu 
        { 
            get { return showDialogMenu; } 
            set 
            { 
                showDialogMenu = value; 
                RaisePropertyChanged("ShowDialogMenu");
            } 
        }
        public Command ShowDialogMenuCommand { get; private set; }
        public Command<string> OptionSelectedCommand { get; private set; }
        public Command<Raffle> ChangeParticipationCommand { get; private set; }
        public Command<Raffle> NavigateToComicInfoCommand { get; private set; }
        public Command<int> NavigateToWinnerProfileCommand { get; private set; }
        public Command NavigateToSubscriptionCommand { get; private set; }
        public Command ShareRafflesCommand { get; private set; }

        #endregion

        #region Constructor and bindable methods
        public RafflesViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            ShowDialogMenuCommand = new Command(() => { ShowDialogMenuCommandExecute(); });
            ChangeParticipationCommand = new Command<Raffle>(async (Raffle i) => { await ChangeParticipationCommandExecute(i); });
            NavigateToComicInfoCommand = new Command<Raffle>(async (Raffle i) => { await NavigateToComicInfoCommandExecute(i); });
            NavigateToWinnerProfileCommand = new Command<int>( async (int i) => { await NavigateToWinnerProfileCommandExecute(i); });
            NavigateToSubscriptionCommand = new Command(async () => { await NavigateToSubscriptionCommandExecute(); });
            ShareRafflesCommand = new Command(async () => { await ShareRafflesCommandExecute(); });
            OptionSelectedCommand = new Command<string>(async (string o) => { await OptionSelectedCommandExecute(o); });
        }

        /// <summary>
        /// When the dialog menu is open, the first back action only hides it and blocks navigation;
        /// the next one returns true and leaves the page.
        /// </summary>
        public override async Task<bool> CanGoBack()
        {
            if (showDialogMenu)
            {
                // The hide is queued on the main thread because ShowDialogMenu drives the view.
                Device.BeginInvokeOnMainThread(() => { ShowDialogMenu = false; });
                return await Task.FromResult(false);
            }

			return await Task.FromResult(true);
		}

        /// <summary>
        /// Dropping the list lets the bound view release its items when the page is cleared.
        /// </summary>
        public override void ClearBindingContext()
        {
            Raffles = null;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetPublicRafflesAsync();
            });

            // Success means only that the fetch stored a list.
            return preloadData != null;
        }

        public override void Load()
        {
            Raffles = preloadData;
            // Cleared after use so a stale list cannot make a later Preload report success.
            preloadData = null;
            IsBusy = false;
            // Unlike the publisher page, this page turns off the master menu in Load, after the
            // data is shown.
            EnableMasterMenu(false);

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.Raffles }
            });
        }
        #endregion

        #region Bindable Commands methods
        /// <summary>
        /// The toggle is queued to the main thread, and IsSilentlyBusy is cleared as soon as it is
        /// queued rather than after it runs.
        /// </summary>
        private void ShowDialogMenuCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                Device.BeginInvokeOnMainThread(() => { ShowDialogMenu = !ShowDialogMenu; });
                IsSilentlyBusy = false;
            }
        }

        private async Task OptionSelectedCommandExecute(string option)
        {
            // The menu is closed before the option is handled, even when the option matches
            // neither key.
            ShowDialogMenu = false;
            switch (option)
            {
                case HELP_MENU_OPTION:
                    await ShowHelp();
                    break;
                case TERMS_MENU_OPTION:
                    await ShowRaffleTerms();
                    break;
            }
        }

        /// <summary>
        /// Asks the server to switch the user's participation in the raffle and records the
        /// returned state.
        /// </summary>
        private async Task ChangeParticipationCommandExecute(Raffle selectedRaffle) 
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Stays null when the request lambda does not finish, so a failed call logs
                // nothing.
                bool? isParticipating = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    var result = await WebApiProvider.ChangeParticipationAsync(selectedRaffle.ID);
                    isParticipating = result;
                });

                // Only a true result, meaning the user is now participating, logs the enter-raffle
                // event; false or null logs nothing.
                if (isParticipating.HasValue && isParticipating.Value)
                {
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.EnterRaffle);
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task ShowHelp()
        {
            // The help page address is passed with the stored login data through
            // CommonFunctions.AutoLoginToSelritro, and the result is opened with OpenUrl;
            // ShowRaffleTerms does the same for the terms page.
            await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_RAFFLES_HELP, CommonSettings.LoginData));
        }

        private async Task ShowRaffleTerms()
        {
            await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_RAFFLES_TERMS, CommonSettings.LoginData));
        }

        private async Task NavigateToComicInfoCommandExecute(Raffle selectedRaffle) 
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Builds a minimal header from the raffle's comic so the detail page can show
                // something while it loads the rest.
                CollectionItem header = new CollectionItem
                {
                    Id = selectedRaffle.Comic.Id,
                    Image = selectedRaffle.Comic.Image,
                    Title = selectedRaffle.Comic.Title,
                };

                // Issue number "12" becomes "#12"; an empty or null number leaves IssueNumber
                // unset.
                if (!string.IsNullOrEmpty(selectedRaffle.Comic.IssueNumber)) { header.IssueNumber = "#" + selectedRaffle.Comic.IssueNumber; }

                await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                {
                    vm.ComicHeader = header;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToWinnerProfileCommandExecute(int userId)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The winner is identified only by user id, and the profile page is told to load
                // by itself.
                await NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    vm.UserId = userId;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToSubscriptionCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // Subscription opens as a modal page, not pushed onto the navigation stack.
                await NavigationService.PushModalAsync<SubscriptionViewModel>();
                IsSilentlyBusy = false;
            }
        }

        private async Task ShareRafflesCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The site root and the raffles path are concatenated directly, with no separator
                // added here.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = CommonSettings.SELRITRO_WEB + CommonSettings.SELRITRO_WEB_RAFFLES,
                    Title = Strings.Strings.RaffleShareMsgTitle
                });

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, new Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Raffles }
                });

                IsSilentlyBusy = false;
            }
        }
        #endregion
    }
}
