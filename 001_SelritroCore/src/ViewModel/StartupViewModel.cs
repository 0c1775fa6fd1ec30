/*
 * Drives the screen shown before login: a fixed list of three intro slides plus two commands, one
 * opening the login page and one opening the mail sign-up page. The constructor builds the slides
 * with indexes 0 to 2 in list order, each pairing a localized title with an asset file name.
 */
using System;
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class StartupViewModel : LoginViewModelBase
    {
        #region Constructors
        public StartupViewModel()
        {
            SlideItems = new List<Slide> {
                new Slide { Index = 0, Title = Strings.Strings.StartupSlideOrganize, Image = "signup_organize_collection.json" },
                new Slide { Index = 1, Title = Strings.Strings.StartupSlideYourComics, Image = "signup_list_your_comics.json" },
                new Slide { Index = 2, Title = Strings.Strings.StartupSlideNotify, Image = "signup_get_notified.json" }
            };

            InitializeCommands();
        }
        #endregion Constructors

        #region Properties
        public List<Slide> SlideItems { get; }

        public Command NavigateToLoginCommand { get; private set; }

        public Command SignUpWithMailCommand { get; private set; }
        #endregion Properties

        #region Private methods
        private void InitializeCommands()
        {
            NavigateToLoginCommand = new Command(async () => await NavigateToLoginCommandExecute());
            SignUpWithMailCommand = new Command(async () => await SignUpWithMailCommandExecute());
        }
        #endregion Private methods

        #region Command actions
        private async System.Threading.Tasks.Task NavigateToLoginCommandExecute()
        {
            // IsSilentlyBusy stays set until PushAsync completes, so a second tap during the
            // navigation pushes nothing; the sign-up command below follows the same pattern.
            if (!IsSilentlyBusy) {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<LoginViewModel>();
                IsSilentlyBusy = false;
            }
        }

        private async System.Threading.Tasks.Task SignUpWithMailCommandExecute()
        {
            if (!IsSilentlyBusy) {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<RegisterViewModel>();
                IsSilentlyBusy = false;
            }
        }
        #endregion Command actions
    }
}
