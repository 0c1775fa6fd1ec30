/*
 * Tests the start flow end to end through the app host. Each test runs inside Run, drives view
 * models by tapping their commands, and checks the current page, the shown dialogs and the values
 * kept in secure settings. OpenLogin is the shared first step from the startup page to login. The
 * base class is given three token seconds so that one test can let a token expire.
 */
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Popups;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// The start flow, sign in, register and restore a password.
    /// </summary>
    public class StartTests : AppTest
    {
        /// <summary>
        /// The renewal test waits 4000 ms. That wait has to outlast this value, or the stored token
        /// never changes and the NotEqual check fails.
        /// </summary>
        public StartTests() : base(tokenSeconds: 3)
        {
        }

        /// <summary>
        /// This requires the app to still be on the startup page. The page asserts on both sides of
        /// the tap make a failed navigation show up here rather than in the caller.
        /// </summary>
        private async Task<LoginViewModel> OpenLogin()
        {
            Assert.IsType<StartupView>(Host.CurrentPage);
            await Tap(Get<StartupViewModel>().NavigateToLoginCommand);
            Assert.IsType<LoginView>(Host.CurrentPage);
            return Get<LoginViewModel>();
        }

        [Fact]
        public void SignInOpensDiscoverAndIsKept() => Run(async () =>
        {
            var login = await OpenLogin();
            login.UserName = "ana";
            login.Password = "wrong";
            await Tap(login.SignInWithUsernameCommand);
            // A bad password shows the login error dialog and leaves the user on the login page.
            Assert.Contains(Host.Dialogs.Shown, d => d.Contains(AppStrings.LoginError));
            Assert.IsType<LoginView>(Host.CurrentPage);

            // The same view model is reused after the failure. Signing in with the email stores
            // the nickname "ana", so either name reaches this account.
            login.UserName = "ana@example.com";
            login.Password = "ana12345";
            await Tap(login.SignInWithUsernameCommand);
            Assert.IsType<MasterDetailRootPage>(Host.App.MainPage);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.NotEmpty(Get<DiscoverViewModel>().Groups);
            Assert.Equal("ana", Host.Settings.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA).NickName);

            // After a restart the app opens Discover directly instead of the startup page, which
            // shows the session was kept.
            await Restart();
            Assert.IsType<DiscoverView>(Host.CurrentPage);
        });

        [Fact]
        public void ExpiredTokenIsRenewedBeforeTheNextCall() => Run(async () =>
        {
            var login = await OpenLogin();
            login.UserName = "ana";
            login.Password = "ana12345";
            await Tap(login.SignInWithUsernameCommand);
            var first = Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA).Access_token;

            // Four seconds is longer than the three-second token life, so the refresh below starts
            // with an expired token.
            await Task.Delay(4000);
            await Tap(Get<DiscoverViewModel>().RefreshDiscoverCommand);
            Assert.NotEqual(first, Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA).Access_token);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            // No dialogs were shown, so the token was renewed without the user seeing it.
            Assert.Empty(Host.Dialogs.Shown);
        });

        [Fact]
        public void RegisterCreatesTheAccountAndSignsIn() => Run(async () =>
        {
            await Tap(Get<StartupViewModel>().SignUpWithMailCommand);
            var register = Get<RegisterViewModel>();
            Assert.IsType<RegisterView>(Host.CurrentPage);

            await Tap(register.NextStepCommand);
            Assert.Equal(AppStrings.NameErrorEmpty, register.ErrorLine);
            register.CurrentFieldValue = "Dana Reyes";
            // A second tap while the name is checked is dropped.
            register.NextStepCommand.Execute(null);
            await Tap(register.NextStepCommand);
            // The fields are filled one per step, in the order name, email, nickname and password.
            register.CurrentFieldValue = "dana@example.com";
            await Tap(register.NextStepCommand);
            // "ana" is already in use, so this step fails and the form stays on the nickname.
            register.CurrentFieldValue = "ana";
            await Tap(register.NextStepCommand);
            Assert.Equal(AppStrings.NicknameErrorInUse, register.ErrorLine);
            register.CurrentFieldValue = "dana_r";
            await Tap(register.NextStepCommand);
            register.CurrentFieldValue = "dana1234";
            // The policies have to be accepted before the final step signs the user in.
            register.AcceptPolicies = true;
            await Tap(register.NextStepCommand);

            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.Equal("dana_r", Host.Settings.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA).NickName);
        });

        [Fact]
        public void RestorePasswordChecksTheEmailFirst() => Run(async () =>
        {
            await Tap((await OpenLogin()).RestorePasswordCommand);
            var restore = Get<RestorePasswordViewModel>();
            Assert.IsType<RestorePasswordView>(Host.CurrentPage);

            // An address without a dot after the @ fails the format check, and the page stays
            // open.
            restore.Email = "ana@example";
            await Tap(restore.RestorePasswordCommand);
            Assert.Equal(AppStrings.EmailErrorWrongFormat, restore.ErrorLine);
            Assert.IsType<RestorePasswordView>(Host.CurrentPage);

            // The spaces around the address do not block it. A valid address opens the popup.
            restore.Email = " ana@example.com ";
            await Tap(restore.RestorePasswordCommand);
            Assert.IsType<GenericPopupView>(Host.CurrentPage);
        });
    }
}
