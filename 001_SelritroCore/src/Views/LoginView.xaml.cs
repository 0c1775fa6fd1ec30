/*
 * Login page code-behind: Return in the username field moves focus to the password field, Return
 * there runs the view model's username sign-in command, and the form is swapped for a loader while
 * the view model is busy or logging in with Facebook.
 */
using System;
using System.ComponentModel;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPageBase<LoginViewModel>
    {
        public LoginView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            SetHideableShadowNavBar(navBar, contentScroll);

            // No keyboard flags means no auto-capitalisation, spellcheck or suggestions altering
            // the credentials.
            username.Keyboard = Keyboard.Create(KeyboardFlags.None);
            password.Keyboard = Keyboard.Create(KeyboardFlags.None);

            username.Completed += UsernameEntry_Completed;
            password.Completed += PasswordEntry_Completed;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both flags set the same two views, so whichever changed last wins: IsBusy turning
            // false shows the form even while a Facebook login is still running.
            if (e.PropertyName == "IsBusy")
            {
                loaderStack.IsVisible = ViewModel.IsBusy;
                contentScroll.IsVisible = !ViewModel.IsBusy;
            }
            else if (e.PropertyName == "IsLoggingInWithFacebook")
            {
                loaderStack.IsVisible = ViewModel.IsLoggingInWithFacebook;
                contentScroll.IsVisible = !ViewModel.IsLoggingInWithFacebook;
            }
        }

        ~LoginView()
        {
            username.Completed -= UsernameEntry_Completed;
            password.Completed -= PasswordEntry_Completed;
        }

        private void UsernameEntry_Completed(object sender, EventArgs e)
        {
            password.Focus();
        }

        private void PasswordEntry_Completed(object sender, EventArgs e)
        {
            // With no command set, pressing Return does nothing.
            ViewModel.SignInWithUsernameCommand?.Execute(null);
        }
    }
}
