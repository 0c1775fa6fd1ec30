/*
 * Deletes the user's account with the entered password after a confirmation dialog, then signs the
 * user out. The constructor turns off the master menu while this page is shown. IsSilentlyBusy
 * blocks repeat taps, and IsBusy is set by hand around the request.
 */
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    using Strings = Selritro.Core.Strings.Strings;

    public class DeleteAccountViewModel : ViewModelBase
    {
        readonly IDialogService dialogService;
        string password;

        public DeleteAccountViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();

            EnableMasterMenu(false);
            InitializeCommands();
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public Command DeleteAccountCommand { get; private set; }

        void InitializeCommands()
        {
            DeleteAccountCommand = new Command(async () => await DeleteAccountCommandExecute());
        }

        #region COMMANDS EXECUTION

        async Task DeleteAccountCommandExecute()
        {
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;

            // Only a Yes answer continues; any other answer falls through to clearing
            // IsSilentlyBusy.
            if (await dialogService.ShowExtendedDialogAsync(Strings.DeleteAccountConfirmTitle, Strings.DeleteAccountConfirm, MessageBoxButton.YesNo, "OK", Strings.DeleteAccountAction, Strings.NotNow, "Cancel") == MessageBoxResult.Yes)
            {
                // Stays null when the request gives no answer; false means the server refused,
                // which is shown as a password error.
                bool? isDeleted = null;
                // Set here because the request wrapper used below leaves IsBusy alone; after a
                // deletion it stays true while sign-out runs.
                IsBusy = true;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    var canDelete = await WebApiProvider.DeleteAccountAsync(password);
                    isDeleted = canDelete;
                });

                // The same as isDeleted == true.
                if (isDeleted != null && isDeleted == true)
                    await SignOutAndRequestLoginToUser();
                else
                {
                    IsSilentlyBusy = false;
                    IsBusy = false;
                    // The password error is shown only when the server answered false; a null
                    // result shows nothing here.
                    if (isDeleted != null)
                        await dialogService.ShowDialogAsync(Strings.DeleteAccountPasswordErrorTitle, Strings.DeleteAccountPasswordError, Strings.Understood);
                }
            }

            IsSilentlyBusy = false;
        }

        #endregion
    }
}
