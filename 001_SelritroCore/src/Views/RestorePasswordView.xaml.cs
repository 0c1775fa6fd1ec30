/*
 * Code-behind for the password restore page that sets up the email field so completing it runs the
 * view model's restore command.
 */
using System;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class RestorePasswordView : ContentPageBase<RestorePasswordViewModel>
    {
        public RestorePasswordView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // Runs after InitializeComponent because navBar and contentScroll exist only once the
            // markup is loaded.
            SetHideableShadowNavBar(navBar, contentScroll);
            email.Keyboard = Keyboard.Email;
            email.Completed += Email_Completed;
        }

        private void Email_Completed(object sender, EventArgs e)
        {
            // Does nothing if the command is null, and passes no parameter.
            ViewModel.RestorePasswordCommand?.Execute(null);
        }
    }
}
