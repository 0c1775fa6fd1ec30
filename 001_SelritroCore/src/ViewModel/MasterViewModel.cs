/*
 * Backs the side menu of a master-detail shell. Each command closes the menu and then pushes a
 * page, opens a modal, starts a bar-code scan or opens a web address built with the stored login
 * data. Pages that should fetch fresh data are pushed with ForceLoad set. The profile and
 * subscription entries use IsSilentlyBusy so repeated taps are ignored while their navigation is
 * in progress.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Selritro.Core;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Strings;
using Selritro.Core.Models;
using Selritro.Core.Services;

namespace Selritro.Core.ViewModel
{
    public class MasterViewModel : Base.ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// Scanning service for the bar-code menu entry, resolved through the Xamarin.Forms
        /// DependencyService.
        /// </summary>
        private readonly IBarCodeScanWithAdsService barCodeScanWithAdsService;

        #endregion

        public MasterViewModel()
        {
            barCodeScanWithAdsService = DependencyService.Get<IBarCodeScanWithAdsService>();
            InitializeCommands();
        }

        #region Public

        #region Commands

        public Command NavigateToMyBoxCommand { get; private set; }

        public Command NavigateToListsCommand { get; private set; }

        public Command NavigateToExternalReviewsCommand { get; private set; }

        public Command NavigateToHelpCommand { get; private set; }

        public Command NavigateToBarCodeReaderCommand { get; private set; }

        public Command NavigateToUserProfileCommand { get; private set; }

        public Command NavigateToSettingsCommand { get; private set; }

        public Command NavigateToRafflesCommand { get; private set; }

        public Command NavigateToBuyBagsCommand { get; private set; }

        public Command NavigateToSubscriptionCommand { get; private set; }

        /// <summary>
        /// MyBox and Help bind to async void methods directly; the other commands wrap
        /// Task-returning methods in async lambdas.
        /// </summary>
        private void InitializeCommands()
        {
            NavigateToMyBoxCommand = new Command(NavigateToMyBoxCommandExecute);
            NavigateToListsCommand = new Command(async () => await NavigateToListsCommandExecute());
            NavigateToExternalReviewsCommand = new Command(async () => await NavigateToExternalReviewsCommandExecute());
            NavigateToHelpCommand = new Command(NavigateToHelpCommandExecute);
            NavigateToBarCodeReaderCommand = new Command(async () => await NavigateToBarCodeReaderCommandExecute());
            NavigateToUserProfileCommand = new Command(async () => await NavigateToUserProfileCommandExecute());
            NavigateToSettingsCommand = new Command(async () => await NavigateToSettingsCommandExecute());
            NavigateToRafflesCommand = new Command(async () => await NavigateToRafflesCommandExecute());
            NavigateToBuyBagsCommand = new Command(async () => await NavigateToBuyBagsCommandExecute());
            NavigateToSubscriptionCommand = new Command(async () => await NavigateToSubscriptionCommandExecute());
        }

        #endregion

        #endregion

        #region Private

        private async Task NavigateToBarCodeReaderCommandExecute()
        {
            // The menu is closed first so it does not stay open over the scanner or the new page.
            DismissMasterPage();

            await barCodeScanWithAdsService.Scan();
        }

        private async Task NavigateToListsCommandExecute()
        {
            DismissMasterPage();

            await NavigationService.PushAsync<ListsViewModel>(vm => vm.ForceLoad = true);
        }

        private async Task NavigateToExternalReviewsCommandExecute()
        {
            DismissMasterPage();

            await NavigationService.PushAsync<ReviewsViewModel>(vm => vm.ForceLoad = true);
        }

        private async Task NavigateToSettingsCommandExecute()
        {
            DismissMasterPage();

            await NavigationService.PushAsync<SettingsViewModel>();
        }

        private async void NavigateToMyBoxCommandExecute()
        {
            DismissMasterPage();

            await NavigationService.PushAsync<MyBoxViewModel>(vm => vm.ForceLoad = true);
        }

        private async void NavigateToHelpCommandExecute()
        {
            DismissMasterPage();

            // Combines the help address with the stored login data before opening it.
            string url = CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_HELP, CommonSettings.LoginData);
            await OpenUrl(url);
        }

        private async Task NavigateToUserProfileCommandExecute()
        {
            DismissMasterPage();

            // The guard is checked after the menu closes, so a second tap still closes the menu
            // but does not push a second profile page.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    // Opens the profile of the currently logged-in user.
                    vm.UserId = CurrentUserLogged.Id;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToRafflesCommandExecute()
        {
            DismissMasterPage();

            await NavigationService.PushAsync<RafflesViewModel>(vm => vm.ForceLoad = true);
        }

        private async Task NavigateToBuyBagsCommandExecute()
        {
            // Unlike the other entries, this one does not close the menu before opening the
            // address.
            string url = CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_BAGS_SHOP, CommonSettings.LoginData);
            await OpenUrl(url);
        }

        private async Task NavigateToSubscriptionCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushModalAsync<SubscriptionViewModel>();

                IsSilentlyBusy = false;
            }
            // The menu closes only after the modal push returns, and also on taps that the busy
            // guard ignores.
            DismissMasterPage();
        }

        private void DismissMasterPage()
        {
            // Has an effect only when the app root is a MasterDetailPage; otherwise the call does
            // nothing.
            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
            {
                masterDetailPage.IsPresented = false;
            }
        }

        #endregion
    }
}
