/*
 * Binds the login page's entered credentials and buttons to the sign-in routines inherited from
 * LoginViewModelBase. Each sign-in command runs only while neither IsBusy nor
 * IsLoggingInWithFacebook is set. CanGoBack allows leaving the page under that same condition, so
 * the page cannot be left while either flag is set.
 */
using System.Threading.Tasks;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Sign-in with e-mail or nickname and password, Facebook or Apple, and the way to restore a
    /// forgotten password.
    /// </summary>
    public class LoginViewModel : LoginViewModelBase
    {
        #region Fields

        private string userName;
        private string password;

        #endregion

        #region Public Properties

        /// <summary>
        /// The setters raise PropertyChanged, so the null assignments in ClearBindingContext also
        /// reach the bound view.
        /// </summary>
        public string UserName { get => userName; set { userName = value; RaisePropertyChanged("UserName"); } }
        public string Password { get => password; set { password = value; RaisePropertyChanged("Password"); } }
        public Command SignInWithUsernameCommand { get; private set; }
        public Command SignInWithFacebookCommand { get; private set; }
        public Command SignInWithAppleCommand { get; private set; }
        public Command RestorePasswordCommand { get; private set; }

        #endregion

        #region Constructor

        public LoginViewModel()
        {
            InitializeCommands();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The entered credentials are dropped with the busy flags, so the page opens empty next
        /// time.
        /// </summary>
        public override void ClearBindingContext()
        {
            base.ClearBindingContext();

            UserName = null;
            Password = null;
        }

        public override Task<bool> CanGoBack()
        {
            // Returns a completed task because the answer depends only on the two flags and needs
            // no await.
            return Task.FromResult(!IsBusy && !IsLoggingInWithFacebook);
        }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            SignInWithUsernameCommand = new Command(async () => await SignInWithUsernameCommandExecute());
            SignInWithFacebookCommand = new Command(async () => await SignInWithFacebookCommandExecute());
            SignInWithAppleCommand = new Command(async () => await SignInWithAppleCommandExecute());
            RestorePasswordCommand = new Command(async () => await RestorePasswordCommandExecute());
        }

        private async Task SignInWithUsernameCommandExecute()
        {
            if (!IsBusy && !IsLoggingInWithFacebook)
            {
                // Passes the backing fields, which hold the last values bound from the page; they
                // are null if ClearBindingContext ran and nothing was typed since.
                await SignInWithUsername(userName, password);
            }
        }

        private async Task SignInWithFacebookCommandExecute()
        {
            if (!IsBusy && !IsLoggingInWithFacebook)
            {
                await SignInWithFacebook();
            }
        }

        private async Task SignInWithAppleCommandExecute()
        {
            if (!IsBusy && !IsLoggingInWithFacebook)
            {
                await SignInWithApple();
            }
        }

        private async Task RestorePasswordCommandExecute()
        {
            // IsSilentlyBusy guards this instead of IsBusy, so a double tap pushes the restore
            // page only once, and a running sign-in does not block it; the flag is reset once
            // PushAsync returns.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<RestorePasswordViewModel>();
                IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
