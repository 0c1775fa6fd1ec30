/*
 * Shows a list of languages for an author and lets the user pick one, announcing the choice
 * through MessagingCenter under SELECT_LANGUAGE_MESSAGE. Initialize must be given the list before
 * a selection command runs, and it also logs a navigation event. Choosing a different language
 * marks it, broadcasts it and navigates back. Leaving without a new choice broadcasts null
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Xamarin.Forms;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;

namespace Selritro.Core.ViewModel
{
    public class AuthorLanguagesViewModel : ViewModelBase
    {
        public const string SELECT_LANGUAGE_MESSAGE = "selectLanguage";

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Set once a different language is chosen. CanGoBack reads it to decide whether to
        /// broadcast null, and ClearBindingContext resets it.
        /// </summary>
        private bool selectedNewLanguage;

        #region Properties
        public List<LanguageListItem> Languages { get; private set; }

        public Command<LanguageListItem> SelectedItemCommand { get; private set; }
        #endregion

        #region Constructor
        public AuthorLanguagesViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
        }
        #endregion

        #region Public methods
        public void Initialize(List<LanguageListItem> langs)
        {
            Languages = langs;

            Dictionary<string, string> dicPars = new Dictionary<string, string>() {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorLanguages }
            };
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, dicPars);
        }

        public override void ClearBindingContext()
        {
            Languages = null;
            selectedNewLanguage = false;
        }

        public override Task<bool> CanGoBack()
        {
            if (!selectedNewLanguage)
            {
                // The null payload tells subscribers that no new language was chosen during this
                // visit.
                MessagingCenter.Send(this, SELECT_LANGUAGE_MESSAGE, (LanguageListItem)null);
            }
            return Task.FromResult(true);
        }
        #endregion

        #region Private methods
        private void InitializeCommands()
        {
            SelectedItemCommand = new Command<LanguageListItem>(async selectedLanguage => await SelectedLanguageCommandExecute(selectedLanguage));
        }

        private async Task SelectedLanguageCommandExecute(LanguageListItem newSelectedLang)
        {
            // Ignores taps while an earlier selection is still being handled.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Tapping the language that is already selected changes nothing and only navigates
                // back.
                if (!newSelectedLang.IsSelected)
                {
                    // Clears the current selection before marking the new item, so the list keeps
                    // a single selected language.
                    Languages.Find(l => l.IsSelected).IsSelected = false;
                    newSelectedLang.IsSelected = true;
                    selectedNewLanguage = true;
                    MessagingCenter.Send(this, SELECT_LANGUAGE_MESSAGE, newSelectedLang);
                }

                IsSilentlyBusy = false;

                await GoBack();
            }
        }
        #endregion
    }
}
