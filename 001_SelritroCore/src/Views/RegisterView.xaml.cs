/*
 * Runs a multi-step sign-up form from the view model's CurrentStep, reusing one header, one text
 * entry and one next button and reconfiguring them for each step instead of keeping separate
 * controls per step. The constructor applies the current step once and then listens to
 * PropertyChanged. From then on, each change of CurrentStep re-runs UpdateCurrentStep, and other
 * property changes are ignored.
 */
using System.ComponentModel;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.Models.Enums;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class RegisterView : ContentPageBase<RegisterViewModel>
    {
        public RegisterView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            SetHideableShadowNavBar(navBar, contentScroll);

            // Runs before subscribing so the controls match the step the view model already holds.
            // Without it, the page would show the XAML defaults until the first step change.
            UpdateCurrentStep();

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Fires for every property the view model raises, but only a CurrentStep change triggers
        /// the reconfiguration.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ViewModel.CurrentStep):
                    UpdateCurrentStep();
                    break;
            }
        }

        private void UpdateCurrentStep()
        {
            // Each handled case sets the visibility of all four containers, so the result does not
            // depend on which step came before. A step value not listed here leaves every control
            // as it was.
            switch (ViewModel.CurrentStep)
            {
                case CommonEnums.RegisterStep.RealName:
                    header.Title = Strings.Strings.RegisterTitleName;
                    header.Subtitle = Strings.Strings.RegisterSubtitleName;
                    entry.Placeholder = Strings.Strings.RegisterPlaceholderName;
                    // Set explicitly because the same entry is shared across steps and the
                    // Password step turns masking on.
                    entry.IsPassword = false;
                    entry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord);
                    SideImageEffect.SetLeftImage(entry, "signup_user.png");
                    nextButton.Text = Strings.Strings.Next;
                    nextButton.IsVisible = true;
                    registrationStack.IsVisible = true;
                    policies.IsVisible = false;
                    offers.IsVisible = false;
                    completeStack.IsVisible = false;
                    break;
                case CommonEnums.RegisterStep.Email:
                    header.Title = Strings.Strings.RegisterTitleEmail;
                    header.Subtitle = Strings.Strings.RegisterSubtitleEmail;
                    entry.IsPassword = false;
                    entry.Placeholder = Strings.Strings.RegisterPlaceholderEmail;
                    entry.Keyboard = Keyboard.Email;
                    SideImageEffect.SetLeftImage(entry, "signup_mail.png");
                    nextButton.Text = Strings.Strings.Next;
                    nextButton.IsVisible = true;
                    registrationStack.IsVisible = true;
                    policies.IsVisible = false;
                    offers.IsVisible = false;
                    completeStack.IsVisible = false;
                    break;
                case CommonEnums.RegisterStep.Nickname:
                    // The personalised title needs an Apple signup with both Name and Email
                    // present; if the name were "Ana", the title format is filled with "Ana". This
                    // branch does not set Subtitle, so it keeps whatever the previous step
                    // assigned.
                    if (ViewModel.SignupMode == LoginType.Apple &&
                        ViewModel.AppleAccount.Name != null &&
                        ViewModel.AppleAccount.Email != null)
                    {
                        header.Title = string.Format(Strings.Strings.RegisterTitleNicknameApple,
                                ViewModel.AppleAccount.Name);
                    }
                    else
                    {
                        header.Title = Strings.Strings.RegisterTitleNickname;
                        header.Subtitle = Strings.Strings.RegisterSubtitleNickname;
                    }

                    entry.IsPassword = false;
                    entry.Placeholder = Strings.Strings.RegisterPlaceholderNickname;
                    entry.Keyboard = Keyboard.Create(KeyboardFlags.None);
                    SideImageEffect.SetLeftImage(entry, "signup_user_name.png");
                    nextButton.Text = Strings.Strings.Next;
                    nextButton.IsVisible = true;
                    registrationStack.IsVisible = true;
                    policies.IsVisible = false;
                    offers.IsVisible = false;
                    completeStack.IsVisible = false;
                    break;
                case CommonEnums.RegisterStep.Password:
                    // Apple and Facebook signups get the optional-password wording; every other
                    // signup mode gets the required wording.
                    if (ViewModel.SignupMode == LoginType.Apple ||
                        ViewModel.SignupMode == LoginType.Facebook)
                    {
                        header.Title = Strings.Strings.RegisterTitlePasswordOptional;
                        header.Subtitle = Strings.Strings.RegisterSubtitlePasswordOptional;
                    }
                    else
                    {
                        header.Title = Strings.Strings.RegisterTitlePassword;
                        header.Subtitle = Strings.Strings.RegisterSubtitlePassword;
                    }

                    entry.IsPassword = true;
                    entry.Placeholder = Strings.Strings.RegisterPlaceholderPassword;
                    entry.Keyboard = Keyboard.Create(KeyboardFlags.None);
                    SideImageEffect.SetLeftImage(entry, "signup_password.png");
                    // Password is the last input step, so the button reads CreateAccount and the
                    // policies and offers sections appear only here.
                    nextButton.Text = Strings.Strings.CreateAccount;
                    nextButton.IsVisible = true;
                    registrationStack.IsVisible = true;
                    policies.IsVisible = true;
                    offers.IsVisible = true;
                    completeStack.IsVisible = false;
                    break;
                case CommonEnums.RegisterStep.Complete:
                    // Only visibility changes here; the header, entry text and placeholder keep
                    // the values from the last input step.
                    nextButton.IsVisible = false;
                    registrationStack.IsVisible = false;
                    policies.IsVisible = false;
                    offers.IsVisible = false;
                    completeStack.IsVisible = true;
                    break;
            }
        }
    }
}
