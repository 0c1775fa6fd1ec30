/*
 * Drives a step-by-step sign-up wizard in which one bound text field edits whichever value the
 * current step owns: real name, nickname, email or password. The sign-up mode (email, Facebook or
 * Apple) decides the starting step. Each Next validates the current value, sending the name, email
 * and nickname checks to the server, and on success advances, with Apple accounts skipping steps
 * whose data the account already supplies. After the password step passes, the user is registered
 * and then signed in by the method that matches the mode. Going back walks back one step at a time
 * until it reaches the step the flow started on.
 */
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class RegisterViewModel : LoginViewModelBase
    {
        #region Fields

        private readonly ISettingsService settingsService;
        private string publicName;
        private string nickName;
        private string email;
        private string password;
        private bool acceptPolicies;
        private bool receiveOffers;
        private string facebookToken;        
        private string errorLine;        
        private string validationResultIcon;
        private RegisterStep currentStep;
        /// <summary>
        /// The step the flow began on; CanGoBack lets navigation leave the page only from this
        /// step.
        /// </summary>
        private RegisterStep startStep;
        /// <summary>
        /// Set while a Next press is being handled, so further presses are ignored until it
        /// finishes.
        /// </summary>
        private bool isStepping;

        #endregion

        #region Public Properties

        public LoginType SignupMode { get; private set; }
        public AppleAccount AppleAccount { get; private set; }
        /// <summary>
        /// Also raises CurrentFieldValue, so the single bound entry switches to the value of the
        /// new step.
        /// </summary>
        public RegisterStep CurrentStep { get => currentStep; private set { currentStep = value; RaisePropertyChanged("CurrentStep");RaisePropertyChanged("CurrentFieldValue"); } }
        /// <summary>
        /// Routes the one input field to the backing field of the current step; on any other step
        /// the getter returns null and the setter stores nothing but still raises the change.
        /// </summary>
        public string CurrentFieldValue
        {
            get
            {
                switch (CurrentStep)
                {
                    case RegisterStep.RealName:
                        return publicName;

                    case RegisterStep.Nickname:
                        return nickName;

                    case RegisterStep.Email:
                        return email;

                    case RegisterStep.Password:
                        return password;
                    default:
                        return null;
                }
            }
            set
            {
                switch (CurrentStep)
                {
                    case RegisterStep.RealName:
                        publicName = value;
                        break;

                    case RegisterStep.Nickname:
                        nickName = value;
                        break;

                    case RegisterStep.Email:
                        email = value;
                        break;

                    case RegisterStep.Password:
                        password = value;
                        break;
                }

                RaisePropertyChanged("CurrentFieldValue");
            }
        }

        public string ErrorLine { get => errorLine; private set { errorLine = value; RaisePropertyChanged("ErrorLine"); } }

        public string ValidationResultIcon { get => validationResultIcon; private set { validationResultIcon = value; RaisePropertyChanged("ValidationResultIcon"); } }

        public bool AcceptPolicies { get => acceptPolicies; set { acceptPolicies = value; RaisePropertyChanged("AcceptPolicies"); } }
        public bool ReceiveOffers { get => receiveOffers; set { receiveOffers = value; RaisePropertyChanged("ReceiveOffers"); } }

        public Command NextStepCommand { get; private set; }
        public Command NavigateToTermsOfUseCommand { get; private set; }
        public Command NavigateToPrivacyPolicyCommand { get; private set; }
        public Command NavigateToCookiesPolicyCommand { get; private set; }

        #endregion

        #region Constructor

        public RegisterViewModel()
        {
            settingsService = DependencyService.Get<ISettingsService>();
            InitializeCommands();
        }        

        #endregion

        #region Public Methods

        /// <summary>
        /// Facebook sign-up starts at the nickname step, and that step becomes the back-navigation
        /// limit.
        /// </summary>
        public void Initialize(string facebookToken)
        {
            SignupMode = LoginType.Facebook;
            this.facebookToken = facebookToken;
            CurrentStep = RegisterStep.Nickname;
            startStep = CurrentStep;
        }

        public void Initialize(AppleAccount appleAccount)
        {
            SignupMode = LoginType.Apple;
            AppleAccount = appleAccount;

            // The start step depends on what the Apple account lacks: no name starts at RealName,
            // a name but no email starts at Email, and both present start at Nickname.
            if (string.IsNullOrWhiteSpace(AppleAccount.Name))
            {
                CurrentStep = RegisterStep.RealName;
            }
            else if (string.IsNullOrWhiteSpace(AppleAccount.Email))
            {
                CurrentStep = RegisterStep.Email;
            }
            else
            {
                CurrentStep = RegisterStep.Nickname;
            }

            startStep = CurrentStep;

            // The stored name is taken from FullName, while the start step above was chosen by
            // testing Name.
            publicName = appleAccount.FullName;
            email = appleAccount.Email;
        }

        /// <summary>
        /// Resets the wizard to plain email sign-up at RealName, clearing every entered value, both
        /// checkboxes, any Facebook or Apple data and the validation messages.
        /// </summary>
        public override void ClearBindingContext()
        {
            base.ClearBindingContext();
            CurrentStep = RegisterStep.RealName;
            startStep = CurrentStep;
            AcceptPolicies = false;
            ReceiveOffers = false;
            publicName = nickName = email = password = null;
            SignupMode = LoginType.Email;
            AppleAccount = null;
            facebookToken = null;
            
            ClearValidationResults();
        }

        public override Task<bool> CanGoBack()
        {
            // Returns true only when not busy and already on the start step; otherwise, when not
            // busy, it clears the messages, moves CurrentStep back by one enum value and returns
            // false, so back presses walk through the steps first.
            if(!IsBusy)
            {
                if (CurrentStep == startStep)
                    return Task.FromResult(true);
                else
                {
                    ClearValidationResults();
                    CurrentStep--;
                    return Task.FromResult(false);
                }
            }
            else
                return Task.FromResult(false);
            
        }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            // isStepping is reset in finally, so a thrown validation or registration error does
            // not leave Next blocked.
            NextStepCommand = new Command(async () => { if (isStepping) return; isStepping = true; try { await NextStepCommandExecute(); } finally { isStepping = false; } });
            NavigateToTermsOfUseCommand = new Command(async () => { await OpenUrl(CommonFunctions.RedirectToSelritro(CommonSettings.SELRITRO_WEB_TERMSOFUSE)); });
            NavigateToPrivacyPolicyCommand = new Command(async () => { await OpenUrl(CommonFunctions.RedirectToSelritro(CommonSettings.SELRITRO_WEB_PRIVACY)); });
            NavigateToCookiesPolicyCommand = new Command(async () => { await OpenUrl(CommonFunctions.RedirectToSelritro(CommonSettings.SELRITRO_WEB_COOKIES)); });
        }

        /// <summary>
        /// Validates the current step and, only when it passes, clears the messages and advances;
        /// registration runs after the advance, and only when the validated step was Password.
        /// </summary>
        private async Task NextStepCommandExecute()
        {
            bool valid = false;
            bool completeRegistration = false;
            switch (CurrentStep)
            {
                case RegisterStep.RealName:
                    valid = await ValidateName();                    
                    break;

                case RegisterStep.Email:
                    valid = await ValidateEmail();                    
                    break;

                case RegisterStep.Nickname:
                    valid = await ValidateNickname();                    
                    break;

                case RegisterStep.Password:
                    // Marked before validation, but registration happens only if this validation
                    // passes.
                    completeRegistration = true;
                    valid = await ValidatePassword();
                    break;
            }

            if (valid)
            {
                ClearValidationResults();

                // Email and Facebook sign-ups move to the next enum value, with Complete wrapping
                // back to RealName; Apple sign-ups use the explicit mapping below instead.
                if (SignupMode != LoginType.Apple)
                    CurrentStep = (CurrentStep == RegisterStep.Complete) ? RegisterStep.RealName : (CurrentStep + 1);
                else
                {
                    switch (CurrentStep)
                    {
                        case RegisterStep.RealName:
                            // An Apple account that already supplied an email skips the email step
                            // once the name is entered.
                            if (string.IsNullOrWhiteSpace(email))
                                CurrentStep = RegisterStep.Email;
                            else
                                CurrentStep = RegisterStep.Nickname;
                            break;
                        case RegisterStep.Email:
                            CurrentStep = RegisterStep.Nickname;
                            break;
                        case RegisterStep.Nickname:
                            CurrentStep = RegisterStep.Password;
                            break;
                        case RegisterStep.Password:
                            CurrentStep = RegisterStep.Complete;
                            break;
                            
                    }
                }

                // If registration fails, CompleteRegistration moves the wizard back from the step
                // just set to Password and shows an error.
                if(completeRegistration)
                {
                    await CompleteRegistration();
                }
            }
        }

        private async Task<bool> ValidateName()
        {
            NameValidation result = NameValidation.Empty;
            // Only the trimmed copy is checked; publicName keeps what was typed, and that is what
            // CompleteRegistration sends. A blank or whitespace-only value makes no server call,
            // so the result stays Empty.
            string currentValue = publicName == null ? string.Empty : publicName.Trim();
            if (currentValue.Length > 0)
            {                
                await ExecuteInternetBoundWithoutIsBusyAsync(
                    async () =>
                    {
                        result = await WebApiProvider.RegisterNameCheckAsync(currentValue);
                    });
            }

            // Any result not listed falls to the default branch, which shows the empty-name
            // message with the failure icon.
            switch (result)
            {
                case NameValidation.Valid:
                    ErrorLine = "";
                    ValidationResultIcon = "form_ok.png";
                    return true;
                    

                case NameValidation.Empty:
                    ErrorLine = Strings.Strings.NameErrorEmpty;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                case NameValidation.InvalidCharacters:
                    ErrorLine = Strings.Strings.NameErrorWrongFormat;
                    ValidationResultIcon = "form_ko.png";
                    return false;

                case NameValidation.WrongLength:
                    ErrorLine = Strings.Strings.NameErrorWrongLength;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                default:
                    ErrorLine = Strings.Strings.NameErrorEmpty;
                    ValidationResultIcon = "form_ko.png";
                    return false;
            }
        }

        private async Task<bool> ValidateEmail()
        {
            EmailValidation result = EmailValidation.Empty;
            // As with the name, a blank value skips the server check; only Available lets the step
            // pass, so an address already in use is rejected here.
            string currentValue = email == null ? string.Empty : email.Trim();
            if (currentValue.Length > 0)
            {
                
                await ExecuteInternetBoundWithoutIsBusyAsync(
                    async () =>
                    {
                        result = await WebApiProvider.RegisterEmailCheckAsync(currentValue);
                    });
            }

            switch (result)
            {
                case EmailValidation.Available:
                    ErrorLine = "";
                    ValidationResultIcon = "form_ok.png";
                    return true;

                case EmailValidation.Empty:
                    ErrorLine = Strings.Strings.EmailErrorEmpty;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                case EmailValidation.WrongFormat:
                    ErrorLine = Strings.Strings.EmailErrorWrongFormat;
                    ValidationResultIcon = "form_ko.png";
                    return false;

                case EmailValidation.InUse:
                    ErrorLine = Strings.Strings.EmailErrorInUse;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                default:
                    ErrorLine = Strings.Strings.EmailErrorEmpty;
                    ValidationResultIcon = "form_ko.png";
                    return false;
            }
        }

        private async Task<bool> ValidateNickname()
        {
            NicknameValidation result = NicknameValidation.Empty;
            // Same pattern as the name check; the server result separates wrong characters, wrong
            // length and a nickname already taken, each with its own message.
            string currentValue = nickName == null ? string.Empty : nickName.Trim();
            if (currentValue.Length > 0)
            {
                                
                await ExecuteInternetBoundWithoutIsBusyAsync(
                   async () =>
                   {
                       result = await WebApiProvider.RegisterNicknameCheckAsync(currentValue);
                   });
            }

            switch (result)
            {
                case NicknameValidation.Available:
                    ErrorLine = "";
                    ValidationResultIcon = "form_ok.png";
                    return true;

                case NicknameValidation.Empty:
                    ErrorLine = Strings.Strings.NicknameErrorEmpty;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                case NicknameValidation.InvalidCharacters:
                    ErrorLine = Strings.Strings.NicknameErrorWrongFormat;
                    ValidationResultIcon = "form_ko.png";
                    return false;                

                case NicknameValidation.WrongLength:
                    ErrorLine = Strings.Strings.NicknameErrorWrongLength;
                    ValidationResultIcon = "form_ko.png";
                    return false;

                case NicknameValidation.InUse:
                    ErrorLine = Strings.Strings.NicknameErrorInUse;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                default:
                    ErrorLine = Strings.Strings.NicknameErrorEmpty;
                    ValidationResultIcon = "form_ko.png";                    
                    return false;
            }
        }

        private async Task<bool> ValidatePassword()
        {
            // Password rules apply only to email sign-up: the length must be 5 to 15 characters
            // inclusive, so a 4-character password fails with the length error and a 15-character
            // one passes. Facebook and Apple sign-ups go straight to the policy check.
            if(SignupMode == LoginType.Email)
            {
                if(string.IsNullOrEmpty(password))
                {
                    ErrorLine = Strings.Strings.PasswordErrorEmpty;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                }
                else if(password.Length < 5 || password.Length > 15)
                {
                    ErrorLine = Strings.Strings.PasswordErrorWrongLength;
                    ValidationResultIcon = "form_ko.png";
                    return false;
                }
            }

            // The policies must be accepted in every mode; refusal shows a dialog and leaves
            // ErrorLine and the icon as they were.
            if (!acceptPolicies)
            {                
                await DialogService.ShowDialogAsync(Strings.Strings.ApplicationTitle, Strings.Strings.AcceptPoliciesWarning, Strings.Strings.Ok);
                return false;
            }

            ErrorLine = "";
            ValidationResultIcon = "form_ok.png";
            return true;
        }

        /// <summary>
        /// Sends all collected values in one request; AppleId and FacebookToken are null unless
        /// that mode supplied them. A null id, whether from a failed call or from the server,
        /// counts as failure.
        /// </summary>
        private async Task CompleteRegistration()
        {
            int? newUserId = null;
            await ExecuteInternetBoundWithoutIsBusyAsync(
               async () =>
               {
                   newUserId = await WebApiProvider.RegisterNewUserAsync(
                   new UserRegister
                   {
                       AppId = CommonSettings.SELRITRO_APP_ID,
                       Name = publicName,
                       Nickname = nickName,
                       Email = email,
                       Password = password,
                       ReceiveOffers = receiveOffers,
                       AppleId = AppleAccount?.UserId,
                       FacebookToken = facebookToken
                   });
               });

            if (newUserId.HasValue)
            {
                // Signs in the way the account was created; email sign-up logs in with the
                // nickname and password just registered.
                switch(SignupMode)
                {
                    case LoginType.Facebook:
                        await SignInWithFacebook(facebookToken);
                        break;

                    case LoginType.Apple:
                        await SignInWithApple(AppleAccount.UserId);
                        break;

                    default:
                        await SignInWithUsername(nickName, password);
                        break;
                }
                
            }
            else
            {
                // Returns the wizard to the password step so that Next can retry the whole
                // registration.
                CurrentStep = RegisterStep.Password;
                ErrorLine = Strings.Strings.CouldNotRegister;
            }
        }

        private void ClearValidationResults()
        {
            // Called before the forward and backward step changes, so a message from one step is
            // not shown on the next.
            ErrorLine = null;
            ValidationResultIcon = null;
        }

        #endregion
    }
}
