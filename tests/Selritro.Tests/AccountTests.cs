using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Controls;
using Selritro.Core.Views.Modals;
using Xamarin.Forms;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// J21 settings and account, J24 Pro, J25 raffles, J26 ads and consent, and push registration (§4).
    /// </summary>
    public class AccountTests : AppTest
    {
        public AccountTests()
        {
            InAppBillingStandIn.Reset();
        }

        private async Task SignIn(string user, string password)
        {
            await Tap(Get<StartupViewModel>().NavigateToLoginCommand);
            var login = Get<LoginViewModel>();
            login.UserName = user;
            login.Password = password;
            await Tap(login.SignInWithUsernameCommand);
        }

        private T Current<T>() where T : class
        {
            return Assert.IsAssignableFrom<T>(Host.CurrentPage.BindingContext);
        }

        private UserLogged KeptUser => Host.Settings.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA);

        private string RefreshedOn => Host.Settings.GetValueOrDefaultForGroup(CommonSettings.SETTING_LASTDATE_NOTIFICATION_REFRESHED, null);

        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var below in Descendants(child))
                {
                    yield return below;
                }
            }
        }

        [Fact]
        public void SettingsAreSavedAndSignOutUnregisters() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            Assert.Equal(new[] { "USERID_1" }, Host.Notifications.Tags);
            Assert.NotNull(RefreshedOn);

            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            var main = Current<SettingsViewModel>();
            Assert.IsType<SettingsView>(Host.CurrentPage);
            main.UserState.Settings.PushNewComment = false;
            await Tap(main.OpenUrlCommand, CommonSettings.SELRITRO_WEB_HELP);
            Assert.EndsWith("ReturnUrl=" + System.Net.WebUtility.UrlEncode(CommonSettings.SELRITRO_WEB_HELP), Xamarin.Essentials.Browser.OpenedUrls.Last());

            await Tap(main.NavigationCommand, 1);
            await Tap(Current<SettingsViewModel>().NavigationCommand, 2);
            var privacy = Current<SettingsViewModel>();
            privacy.UserState.Settings.PrivacyPrivateProfile = true;
            await Tap(privacy.GoBackCommand);
            await Tap(Current<SettingsViewModel>().GoBackCommand);
            Assert.Same(main, Current<SettingsViewModel>());
            await Tap(main.GoBackCommand);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.False(KeptUser.Settings.PushNewComment);
            Assert.True(KeptUser.Settings.PrivacyPrivateProfile);

            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            await Tap(Current<SettingsViewModel>().SingOutCommand);
            Assert.IsType<StartupView>(Host.CurrentPage);
            Assert.Null(Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA));
            Assert.Empty(Host.Notifications.Tags);

            // The server kept both settings: the next sign-in reads them back.
            await SignIn("ana", "ana12345");
            Assert.False(KeptUser.Settings.PushNewComment);
            Assert.True(KeptUser.Settings.PushMyNews);
            Assert.True(KeptUser.Settings.PrivacyPrivateProfile);
        });
    }
}
