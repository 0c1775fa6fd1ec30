/*
 * Handles a password-reset request for an email address. The address is trimmed and checked
 * locally against pattern rules, and only an address that passes is sent to the server. Success
 * opens a popup naming the address, a server failure shows a dialog, and a local failure sets an
 * error line and a failure icon.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class RestorePasswordViewModel : ViewModelBase
    {
        #region Fields

        private readonly IDialogService dialogService;
        private string email;
        private string errorLine;
        private string validationResultIcon;

        #endregion

        #region Public Properties

        public string Email { get => email; set { email = value; RaisePropertyChanged("Email"); } }
        public string ErrorLine { get => errorLine; private set { errorLine = value; RaisePropertyChanged("ErrorLine"); } }
        public string ValidationResultIcon { get => validationResultIcon; private set { validationResultIcon = value; RaisePropertyChanged("ValidationResultIcon"); } }
        public Command RestorePasswordCommand { get; private set; }

        #endregion

        #region Constructor

        public RestorePasswordViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();

            InitializeCommands();
        }

        #endregion

        #region Public Methods

        public override void ClearBindingContext()
        {
            // Resets the backing fields directly, so no property change is raised for them.
            email = null;
            errorLine = null;
            validationResultIcon = null;
        }

        public override Task<bool> CanGoBack()
        {
            // Back navigation is allowed only while no request is running.
            return Task.FromResult(!IsBusy);
        }
        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            RestorePasswordCommand = new Command(async () => await RestorePasswordCommandExecute());
        }

        private async Task RestorePasswordCommandExecute()
        {
            if (!IsBusy)
            {
                // A null or empty value is reported here; a whitespace-only value passes this test
                // but trims to empty, so ValidateEmail returns Empty and the same message appears.
                if (!string.IsNullOrEmpty(email))
                {
                    string cleanEmail = email.Trim();
                    EmailValidation emailValidation = ValidateEmail(cleanEmail);
                    // Available here means only that the address passed the local checks; no
                    // availability check is made before the reset request.
                    if (emailValidation == EmailValidation.Available)
                    {
                        ErrorLine = null;
                        ValidationResultIcon = "form_ok.png";

                        bool success = false;
                        await ExecuteInternetBoundAsync(
                            async () =>
                            {
                                success = await WebApiProvider.RestorePasswordAsync(cleanEmail);
                            });

                        if (success)
                        {
                            await NavigationService.PushPopupAsync<GenericPopupViewModel>(
                               (vm) =>
                               {
                                   vm.Initialize(Strings.Strings.RestorePasswordPopupTitle, string.Format(Strings.Strings.RestorePasswordPopupSubtitle, cleanEmail), "success_l.png");
                               });
                        }
                        else
                        {
                            await dialogService.ShowDialogAsync(Strings.Strings.RestorePassword, Strings.Strings.RestorePasswordServerError, Strings.Strings.Ok);
                        }
                    }
                    else
                    {
                        // Besides Available, ValidateEmail can return only Empty or WrongFormat,
                        // and each gets its own message.
                        switch (emailValidation)
                        {
                            case EmailValidation.Empty:
                                ErrorLine = Strings.Strings.RestorePasswordEmptyError;
                                break;
                            case EmailValidation.WrongFormat:
                                ErrorLine = Strings.Strings.EmailErrorWrongFormat;
                                break;
                        }
                        ValidationResultIcon = "form_ko.png";
                    }
                }
                else
                {
                    ErrorLine = Strings.Strings.RestorePasswordEmptyError;
                    ValidationResultIcon = "form_ko.png";
                }
            }
        }

        private EmailValidation ValidateEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return EmailValidation.Empty;

            // An address fails if the shape checks reject it or if it contains a comma, an
            // accented letter, ñ or Ñ, or whitespace anywhere.
            if (!IsValidEmailAddress(email) || Regex.IsMatch(email, @"[,ñÑáàâäéèêëíìîïóòôöúùûüÁÀÂÄÉÈÊËÍÌÎÏÓÒÔÖÚÙÛÜ\s]"))
                return EmailValidation.WrongFormat;

            return EmailValidation.Available;
        }

        private bool IsValidEmailAddress(string email)
        {
            // Checks the overall shape: a local part starting with a letter or digit, an @, one or
            // more domain labels each followed by a dot, and a final label of 2 to 9 letters, so a
            // one-letter final label fails.
            Regex rg = new Regex(@"^([0-9a-zA-Z]([\+-\.\w]*[0-9a-zA-Z_])?@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
            if (rg.IsMatch(email))
            {
                // Rejects addresses that have the right shape but contain common typing slips:
                // gmial, gemail, gamil or hotmial right after the @, an ending of .con, or .es
                // directly after gmail.
                Regex dotes = new Regex(@"((?<=@)(gmial|gemail|gamil|hotmial))|(\.con)$|((?<=gmail)\.es)");
                if (dotes.IsMatch(email))
                {
                    return false;

                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
