/*
 * Shows the editions in the user's box and lets the user change or remove each one, or cancel the
 * whole box. Preload fetches the editions into preloadData and Load turns them into Editions, with
 * an empty-state panel when none are left. Tapping a row stores it in selectedEdition and opens
 * the status panel, whose activate, pause and remove commands close the panel and then act on that
 * stored edition. The options menu runs either the box cancellation or opens the terms of use, and
 * IsBusy keeps the menu, the status panel and these actions from overlapping.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Box settings screen: lists the editions in the box, pauses, activates or removes them
    /// through the status panel, and cancels the box from the options menu. Changes leave a
    /// REFRESH_MY_BOX note so the box screen reloads when shown again.
    /// </summary>
    public class MyBoxSettingsViewModel : BoxViewModelBase
    {
        #region Constants
        /// <summary>
        /// Option names sent by the view's options menu.
        /// </summary>
        public const string CANCEL_BOX_MENU_OPTION = "CancelBox";
        #endregion

        #region Members
        private readonly IDialogService dialogService;
        private readonly IToastService toastService;
        private readonly IMailboxService mailboxService;

        /// <summary>
        /// Set by Preload and read once by Load; null means nothing was fetched yet or the request
        /// failed.
        /// </summary>
        private IEnumerable<BoxEdition> preloadData;

        private ObservableCollection<BoxEdition> editions;
        private EmptyInfo emptyInfoToShow;
        private bool isLoading;
        private bool showDialogMenu;
        private bool showStatusMenu;

        /// <summary>
        /// The edition whose status panel is open; the panel's commands act on it.
        /// </summary>
        private BoxEdition selectedEdition;
        #endregion

        #region Constructor
        public MyBoxSettingsViewModel()
        {
            #region Dependency injection
            dialogService = DependencyService.Get<IDialogService>();
            toastService = DependencyService.Get<IToastService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            #endregion

            InitializeCommands();
        }
        #endregion

        #region Public properties
        public ObservableCollection<BoxEdition> Editions
        {
            get { return editions; }
            set { editions = value; RaisePropertyChanged(nameof(Editions)); }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get { return emptyInfoToShow; }
            set { emptyInfoToShow = value; RaisePropertyChanged(nameof(EmptyInfoToShow)); }
        }

        /// <summary>
        /// True while the editions are fetched; the busy overlay (IsBusy) is kept for the actions.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; RaisePropertyChanged(nameof(IsLoading)); }
        }

        public bool ShowDialogMenu
        {
            get { return showDialogMenu; }
            set { showDialogMenu = value; RaisePropertyChanged(nameof(ShowDialogMenu)); }
        }

        public bool ShowStatusMenu
        {
            get { return showStatusMenu; }
            set { showStatusMenu = value; RaisePropertyChanged(nameof(ShowStatusMenu)); }
        }
        #endregion

        #region Commands
        public Command<BoxEdition> NavigateToEditionCommand { get; private set; }
        public Command<BoxEdition> ShowStatusMenuCommand { get; private set; }
        public Command ActivateEditionCommand { get; private set; }
        public Command PauseEditionCommand { get; private set; }
        public Command RemoveEditionCommand { get; private set; }
        public Command CloseStatusMenuCommand { get; private set; }
        #endregion

        #region BindingContext
        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged is raised here; setting
        /// ForceLoad marks the screen to be loaded again when it is next shown.
        /// </summary>
        public override void ClearBindingContext()
        {
            preloadData = null;
            editions = null;
            emptyInfoToShow = null;
            isLoading = false;
            showDialogMenu = false;
            showStatusMenu = false;
            selectedEdition = null;
            ForceLoad = true;
        }

        public override async Task<bool> CanGoBack()
        {
            // An open menu or status panel absorbs the back press and only closes itself.
            if (showStatusMenu)
            {
                ShowStatusMenu = false;
                return false;
            }

            if (showDialogMenu)
            {
                ShowDialogMenu = false;
                return false;
            }

            // With neither panel open, the base class decides whether the page may close.
            return await base.CanGoBack();
        }
        #endregion

        #region Load functions
        public override async Task<bool> Preload(bool refresh)
        {
            preloadData = null;
            // IsLoading stays true after a successful fetch until Load clears it, so the loading
            // state also covers the gap between fetch and display.
            IsLoading = true;

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetMyBoxEditionsAsync();
            });

            // A failed request leaves ForceLoad set, so the next appearance tries again.
            if (preloadData == null)
            {
                IsLoading = false;
            }

            return preloadData != null;
        }

        /// <summary>
        /// Runs only after Preload returned true, so preloadData is not null here.
        /// </summary>
        public override void Load()
        {
            Editions = new ObservableCollection<BoxEdition>(preloadData);
            // For example, zero editions build the empty-state panel, while three editions leave
            // EmptyInfoToShow null and show the list.
            EmptyInfoToShow = Editions.Any() ? null : BuildEmptyInfo();
            IsLoading = false;

            // Released so a later Load cannot show the same list again without a new fetch.
            preloadData = null;
        }
        #endregion

        #region Command methods
        private void InitializeCommands()
        {
            NavigateToEditionCommand = new Command<BoxEdition>(async (BoxEdition edition) => await NavigateToEditionCommandExecute(edition));
            ShowStatusMenuCommand = new Command<BoxEdition>((BoxEdition edition) => ShowStatusMenuCommandExecute(edition));
            ActivateEditionCommand = new Command(async () => await ChangeEditionStatus(BoxItemStatus.Active));
            PauseEditionCommand = new Command(async () => await ChangeEditionStatus(BoxItemStatus.Paused));
            RemoveEditionCommand = new Command(async () => await RemoveEditionCommandExecute());
            // Closing leaves selectedEdition as it was; it is only replaced when another row opens
            // the panel.
            CloseStatusMenuCommand = new Command(() => ShowStatusMenu = false);
            // Taps are ignored while an action holds IsBusy, so the menu can't open during a
            // removal or cancellation.
            ShowDialogMenuCommand = new Command(() => { if (!IsBusy) ShowDialogMenu = true; });
            OptionSelectedCommand = new Command<string>(async (string option) => await OptionSelectedCommandExecute(option));
        }

        private async Task NavigateToEditionCommandExecute(BoxEdition edition)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                {
                    // The header is built from the edition's own id, cover and title.
                    vm.SerieHeader = new CollectionItem
                    {
                        Id = edition.Id,
                        Image = edition.Cover,
                        Title = edition.Title,
                        TypeId = 0
                    };
                    // Only the header is passed, so the detail page fetches the full series.
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private void ShowStatusMenuCommandExecute(BoxEdition edition)
        {
            // An edition whose change is still being sent can't be changed again.
            if (IsBusy || edition == null || edition.IsStatusChanging)
                return;

            selectedEdition = edition;
            ShowStatusMenu = true;
        }

        /// <summary>
        /// The panel closes at once; the row shows its spinner until the server answers, and the
        /// new status is kept only when the server accepts it.
        /// </summary>
        private async Task ChangeEditionStatus(BoxItemStatus newStatus)
        {
            ShowStatusMenu = false;

            // Kept in a local so the request and the follow-up steps all work on this edition even
            // if selectedEdition changes during the await. Choosing the status the edition already
            // has, such as Activate on an Active edition, returns without any request.
            var edition = selectedEdition;
            if (edition == null || edition.Status == newStatus)
                return;

            // While this is true, ShowStatusMenuCommandExecute refuses to reopen the panel for
            // this row.
            edition.IsStatusChanging = true;

            // Stays false if the request throws or never completes, so the old status is kept.
            bool success = false;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                success = await WebApiProvider.UpdateBoxEditionStatusAsync(edition.Id, newStatus);
            });

            if (success)
            {
                edition.Status = newStatus;
                mailboxService.Add("REFRESH_MY_BOX", true);
            }

            // Cleared on success and on failure alike, so the row can be changed again afterwards.
            edition.IsStatusChanging = false;
        }

        private async Task RemoveEditionCommandExecute()
        {
            ShowStatusMenu = false;

            // Taken before the dialog, because the user's answer may come after another row has
            // been selected.
            var edition = selectedEdition;
            if (edition == null || IsBusy)
                return;

            var result = await dialogService.ShowExtendedDialogAsync(
                Strings.Strings.RemoveCollection,
                Strings.Strings.RemoveBoxEditionAlertMessage,
                MessageBoxButton.YesNo,
                "OK",
                Strings.Strings.RemoveBoxOkButton,
                Strings.Strings.BetterNot,
                "Cancel");

            // Any answer other than Yes leaves the edition in the box and sends nothing.
            if (result == MessageBoxResult.Yes)
            {
                bool success = false;
                // Unlike a status change, the removal runs under the busy state, so the menu and
                // the other actions are blocked until it ends.
                await ExecuteInternetBoundAsync(async () =>
                {
                    success = await WebApiProvider.RemoveBoxEditionAsync(edition.Id);
                });

                if (success)
                {
                    // The row is only removed locally after the server confirmed the removal;
                    // removing the last row brings back the same empty-state panel that Load
                    // shows.
                    Editions.Remove(edition);
                    if (!Editions.Any())
                    {
                        EmptyInfoToShow = BuildEmptyInfo();
                    }

                    // Posted before the delay and the toast, so the box screen reloads even if
                    // this screen closes meanwhile.
                    mailboxService.Add("REFRESH_MY_BOX", true);

                    // Wait a little bit and notify!
                    await Task.Delay(500);

                    toastService.ShowToast(Strings.Strings.RemovedCollectionFromBox, false);
                }
            }
        }

        /// <summary>
        /// Unknown option keys only close the menu.
        /// </summary>
        private async Task OptionSelectedCommandExecute(string option)
        {
            // Hide dialog
            ShowDialogMenu = false;

            // Each case awaits its action after the menu is already hidden.
            switch (option)
            {
                case CANCEL_BOX_MENU_OPTION:
                    await CancelBox();
                    break;
                case TOS_MENU_OPTION:
                    // The terms-of-use address is passed through the auto-login helper together
                    // with the stored login data before it is opened.
                    await OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_BOX_TERMSOFUSE, CommonSettings.LoginData));
                    break;
            }
        }

        /// <summary>
        /// After confirmation the box is cancelled on the server; the box screen gets the updated
        /// box through the "cancelBox" message and this screen closes.
        /// </summary>
        private async Task CancelBox()
        {
            // A removal or other request still running makes the cancel option do nothing.
            if (IsBusy)
                return;

            var answer = await dialogService.ShowExtendedDialogAsync(
                Strings.Strings.CancelBox,
                Strings.Strings.CancelBoxAlertMessage,
                MessageBoxButton.YesNo,
                "OK",
                Strings.Strings.CancelBox,
                Strings.Strings.BetterNot,
                "Cancel");

            if (answer != MessageBoxResult.Yes)
                return;

            ApiResult<MyBox> result = null;
            // result stays null if the request did not complete, which the next check relies on.
            await ExecuteInternetBoundAsync(async () => result = await WebApiProvider.CancelBoxAsync());

            // Null means the request did not complete; its error was already shown.
            if (result == null)
                return;

            // Success false means the server answered but refused; a generic error dialog is shown
            // and the screen stays open.
            if (result.Success)
            {
                // Sent before GoBack, so listeners get the updated box while this view model is
                // still on the stack.
                MessagingCenter.Send(this, "cancelBox", result.Data);
                await GoBack();
            }
            else
            {
                await dialogService.ShowDialogAsync(Strings.Strings.CancelBox, Strings.Strings.ApiResultErrorDefault, Strings.Strings.Ok);
            }
        }

        /// <summary>
        /// Shared by Load and by the removal of the last edition, so both show the same empty
        /// state.
        /// </summary>
        private EmptyInfo BuildEmptyInfo()
        {
            return new EmptyInfo
            {
                Title = Strings.Strings.BoxNoCollectionsTitle,
                Message = Strings.Strings.BoxNoCollectionsDescription,
                Image = "box_no_series_available.png"
            };
        }
        #endregion
    }
}
