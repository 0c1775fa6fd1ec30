/*
 * Lets the user pick a preset reading objective, type a custom one or clear it, and saves the
 * result to the logged-in user. The chosen number lives in CurrentReadingObjective until
 * SaveReadingObjectiveCommand writes it to the user, secure settings and the web API. A typed
 * value lives in CustomReadingObjective after SetCustomCommand switches the state. Setting
 * CurrentReadingObjective also updates CurrentState, and ClearBindingContext resets both values
 * from the user's stored objective. Leaving the page sends an "editReadingObjective" message that
 * says whether the objective changed, after a confirm dialog if there are unsaved edits.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class EditReadingObjectiveViewModel : ViewModelBase
    {
        private readonly ISettingsService settingsService;
        private readonly IDialogService dialogService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IToastService toastService;

        /// <summary>
        /// Controls which editing state the view shows. Only SetCustomCommandExecute sets it
        /// directly; otherwise it follows CurrentReadingObjective.
        /// </summary>
        private CommonEnums.ReadingObjectiveEditionState currentState;
        public CommonEnums.ReadingObjectiveEditionState CurrentState
        { 
            get => currentState;
            set
            {
                currentState = value;
                RaisePropertyChanged(nameof(CurrentState));
            }
        }

        private int currentReadingObjective;
        public int CurrentReadingObjective
        { 
            get => currentReadingObjective;
            set
            {
                currentReadingObjective = value;
                // Any positive value counts as an objective, and zero or a negative value means
                // none, so the 0 set by RemoveCommandExecute gives NoObjective.
                if (value > 0)
                {
                    CurrentState = CommonEnums.ReadingObjectiveEditionState.ObjectiveSet;
                }
                else
                {
                    CurrentState = CommonEnums.ReadingObjectiveEditionState.NoObjective;
                }
                RaisePropertyChanged(nameof(CurrentReadingObjective));
            }
        }

        /// <summary>
        /// Raw text typed by the user, parsed as an int only when saving and when checking for
        /// unsaved changes.
        /// </summary>
        private string customReadingObjective;
        public string CustomReadingObjective
        { 
            get => customReadingObjective;
            set
            {
                customReadingObjective = value;
                RaisePropertyChanged(nameof(CustomReadingObjective));
            }
        }

        public Command SetCommand { get; private set; }
        public Command SetCustomCommand { get; private set; }
        public Command RemoveCommand { get; private set; }
        public Command SaveReadingObjectiveCommand { get; private set; }

        public EditReadingObjectiveViewModel()
        {
            this.settingsService = DependencyService.Get<ISettingsService>();
            this.dialogService = DependencyService.Get<IDialogService>();
            this.firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            this.toastService = DependencyService.Get<IToastService>();

            this.InitializeCommands();
        }

        private void InitializeCommands()
        {
            this.SetCommand = new Command<int>((objective) => this.SetCommandExecute(objective));
            this.SetCustomCommand = new Command(() => this.SetCustomCommandExecute());
            this.RemoveCommand = new Command(() => this.RemoveCommandExecute());
            this.SaveReadingObjectiveCommand = new Command(async () => await this.SaveReadingObjectiveCommandExecute());
        }

        public override void ClearBindingContext()
        {
            // Starting from the stored objective means HasUnsavedChanges sees no edits yet, and
            // clearing the custom text keeps an earlier entry from being saved again.
            this.CurrentReadingObjective = this.CurrentUserLogged.ReadingObjective;
            this.CustomReadingObjective = null;
        }

        public override async Task<bool> CanGoBack()
        {
            // With no edits the dialog is skipped and navigation goes ahead.
            if (this.HasUnsavedChanges())
            {
                var userResponse = await this.dialogService.ShowExtendedDialogAsync(
                    Strings.Strings.EditObjective,
                    Strings.Strings.LoseChangesWarning,
                    CommonEnums.MessageBoxButton.OKCancel,
                    Strings.Strings.LoseChangesOk,
                    "Yes",
                    "No",
                    Strings.Strings.LoseChangesCancel
                    );

                // Only OK discards the edits; any other answer keeps the user on the page.
                if (userResponse == CommonEnums.MessageBoxResult.OK)
                {
                    // Sends false because leaving this way never saves anything.
                    MessagingCenter.Send(this, "editReadingObjective", false);
                    return true;
                }

                return false;
            }

            MessagingCenter.Send(this, "editReadingObjective", false);
            return await Task.FromResult(true);
        }

        private void SetCommandExecute(int objective)
        {
            this.CurrentReadingObjective = objective;
        }

        private void SetCustomCommandExecute()
        {
            this.CurrentState = CommonEnums.ReadingObjectiveEditionState.SetCustom;
        }

        private void RemoveCommandExecute()
        {
            this.CurrentReadingObjective = 0;
        }

        private async Task SaveReadingObjectiveCommandExecute()
        {
            // Ignores repeat taps while a save runs; IsBusy is cleared only after navigating back.
            if (!this.IsBusy)
            {
                this.IsBusy = true;

                bool objectiveChanged = false;

                // A positive custom value wins over the selected one and always counts as a
                // change, even if it equals the stored objective, so text "30" with a stored 30
                // still saves. Empty, non-numeric, zero or negative text falls through to the
                // selected value.
                if (int.TryParse(this.customReadingObjective, out int customReadingObjectiveInt) && customReadingObjectiveInt > 0)
                {
                    this.CurrentUserLogged.ReadingObjective = customReadingObjectiveInt;
                    objectiveChanged = true;
                }
                else if (this.currentReadingObjective != this.CurrentUserLogged.ReadingObjective)
                {
                    this.CurrentUserLogged.ReadingObjective = this.currentReadingObjective;
                    objectiveChanged = true;
                }

                if (objectiveChanged)
                {
                    // The user data is stored locally before the web call is made.
                    this.settingsService.SecureStoreSave(CommonSettings.SETTING_USER_DATA, this.CurrentUserLogged);

                    // This call leaves IsBusy alone, so the outer flag keeps blocking repeats
                    // during the request.
                    await this.ExecuteInternetBoundWithoutIsBusyAsync(async () => await this.WebApiProvider.UpdateReadingObjectiveAsync(this.CurrentUserLogged.ReadingObjective));

                    this.firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SetReadingObjective, null);
                    // Removing the objective (0) is still logged, but it shows no toast.
                    if (this.CurrentUserLogged.ReadingObjective > 0)
                    {
                        this.toastService.ShowToast(Strings.Strings.ReadingObjectiveSet, false);
                    }
                }

                // Listeners are told whether anything was saved, even when nothing changed.
                MessagingCenter.Send(this, "editReadingObjective", objectiveChanged);
                await this.GoBack();
                this.IsBusy = false;
            }
        }

        private bool HasUnsavedChanges()
        {
            // Unlike the save, parsed custom text counts here even when it is zero or negative, so
            // text "0" with a stored 20 is treated as an unsaved change.
            if (int.TryParse(this.customReadingObjective, out int customReadingObjectiveInt))
            {
                return customReadingObjectiveInt != this.CurrentUserLogged.ReadingObjective;
            }
            return this.currentReadingObjective != this.CurrentUserLogged.ReadingObjective;
        }
    }
}
