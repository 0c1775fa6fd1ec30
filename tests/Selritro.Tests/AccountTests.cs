/*
 * Drives the app through AppTest's shared host as a user would, covering settings, profile
 * editing, account deletion, the Pro purchase, raffles, consent and push renewal. Each test signs
 * in, taps view-model commands through Tap, which waits for Settle, and then checks the page on
 * top, the values kept in Host.Settings, and the dialogs, browser addresses and push tags that
 * were recorded. AppTest's constructor runs first, so every test starts with a freshly seeded API
 * and cleared settings, dialogs and toasts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Plugin.Media;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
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
    /// Settings and account, Pro, raffles, ads and consent, and push registration.
    /// </summary>
    public class AccountTests : AppTest
    {
        public AccountTests()
        {
            // InAppBillingStandIn is static, and the tests here write its Prices and NextPurchase,
            // so Reset runs before every test of this class.
            InAppBillingStandIn.Reset();
        }

        /// <summary>
        /// Returns the binding context of the page on top, typed as T. Unlike Get, it does not ask
        /// DependencyService, and the test fails when that page's view model is not a T.
        /// </summary>
        private T Current<T>() where T : class
        {
            return Assert.IsAssignableFrom<T>(Host.CurrentPage.BindingContext);
        }

        /// <summary>
        /// Read again from the secure store on each access, so an assert sees what the last command
        /// persisted rather than a cached object.
        /// </summary>
        private UserLogged KeptUser => Host.Settings.SecureStoreRead<UserLogged>(CommonSettings.SETTING_USER_DATA);

        /// <summary>
        /// Null until a push registration has stamped its date.
        /// </summary>
        private string RefreshedOn => Host.Settings.GetValueOrDefaultForGroup(CommonSettings.SETTING_LASTDATE_NOTIFICATION_REFRESHED, null);

        [Fact]
        public void SettingsAreSavedAndSignOutForgetsTheLogin() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            // Sign-in registers exactly one push tag for the user and stamps the refresh date.
            Assert.Equal(new[] { "USERID_1" }, Host.Notifications.Tags);
            Assert.NotNull(RefreshedOn);

            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            var main = Current<SettingsViewModel>();
            Assert.IsType<SettingsView>(Host.CurrentPage);
            // This only edits the bound state; the asserts after leaving the settings pages show
            // that it is kept from that point.
            main.UserState.Settings.PushNewComment = false;
            await Tap(main.OpenUrlCommand, CommonSettings.SELRITRO_WEB_HELP);
            // The browser receives a wrapping address whose end is ReturnUrl= followed by the
            // URL-encoded help link.
            Assert.EndsWith("ReturnUrl=" + System.Net.WebUtility.UrlEncode(CommonSettings.SELRITRO_WEB_HELP), Xamarin.Essentials.Browser.OpenedUrls.Last());

            // The parameters 1 and 2 pick settings subpages; the second tap is made from the
            // subpage's own view model.
            await Tap(main.NavigationCommand, 1);
            await Tap(Current<SettingsViewModel>().NavigationCommand, 2);
            var privacy = Current<SettingsViewModel>();
            privacy.UserState.Settings.PrivacyPrivateProfile = true;
            await Tap(privacy.GoBackCommand);
            await Tap(Current<SettingsViewModel>().GoBackCommand);
            // Going back twice returns to the very same view-model instance, not a new one.
            Assert.Same(main, Current<SettingsViewModel>());
            await Tap(main.GoBackCommand);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.False(KeptUser.Settings.PushNewComment);
            Assert.True(KeptUser.Settings.PrivacyPrivateProfile);

            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            await Tap(Current<SettingsViewModel>().SingOutCommand);
            Assert.IsType<StartupView>(Host.CurrentPage);
            // Signing out erases the kept login and removes every push tag.
            Assert.Null(Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA));
            Assert.Empty(Host.Notifications.Tags);

            // The server kept both settings: the next sign-in reads them back.
            await SignIn("ana", "ana12345");
            Assert.False(KeptUser.Settings.PushNewComment);
            // PushMyNews was never changed, so it is expected to remain true.
            Assert.True(KeptUser.Settings.PushMyNews);
            Assert.True(KeptUser.Settings.PrivacyPrivateProfile);
        });
        [Fact]
        public void AvatarIsPickedCroppedAndSaved() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToUserProfileCommand);
            await Tap(Current<UserProfileViewModel>().UserButtonCommand);
            var edit = Current<EditProfileViewModel>();
            ((MediaStandIn)CrossMedia.Current).NextFile = NewPicture(600, 900);
            await Tap(edit.OptionSelectedCommand, EditProfileViewModel.CHOOSE_PHOTO_MENU_OPTION);
            Assert.True(edit.ShowAvatarResizeView);

            ((IButtonController)Host.CurrentPage.FindByName<ImageButton>("saveCroppedAvatar")).SendClicked();
            await Settle();
            Assert.False(edit.ShowAvatarResizeView);
            await Tap(edit.UpdateProfileCommand);
            Assert.IsType<UserProfileView>(Host.CurrentPage);
            // The kept avatar takes a new path under the user's prefix after the crop.
            Assert.StartsWith("/users/1-", KeptUser.Avatar);
        });

        [Fact]
        public void ProfileIsEditedAndTheAccountDeletedWithItsPassword() => Run(async () =>
        {
            await SignIn("ana", "ana12345");

            // As the own profile's main button hands its loaded user over (SocialTests covers the profile page).
            await Get<Selritro.Core.Services.INavigationService>().PushModalAsync<EditProfileViewModel>(vm =>
                vm.PreloadData = new UserDetail { Id = 1, Name = "Ana García", Bio = "Space operas and quiet gardens.", Avatar = "/users/1.jpg" });
            // PushModalAsync does not go through Tap, so the test waits for the page load here.
            await Settle();
            var edit = Current<EditProfileViewModel>();
            // An empty name is refused with a dialog, and the name reverts to the preloaded "Ana
            // García".
            edit.User.Name = "";
            await Tap(edit.UpdateProfileCommand);
            Assert.Contains(Host.Dialogs.Shown, d => d.EndsWith(AppStrings.UserNameEmptyError));
            Assert.Equal("Ana García", edit.User.Name);

            edit.User.Name = "Ana G. Ruiz";
            // An empty bio, unlike an empty name, is accepted.
            edit.User.Bio = "";
            await Tap(edit.UpdateProfileCommand);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.Equal("Ana G. Ruiz", KeptUser.Name);

            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            await Tap(Current<SettingsViewModel>().NavigationCommand, 1);
            await Tap(Current<SettingsViewModel>().DeleteAccountCommand);
            var delete = Current<DeleteAccountViewModel>();
            // The password is one character short, so the deletion is refused and the page stays.
            delete.Password = "ana1234";
            await Tap(delete.DeleteAccountCommand);
            Assert.Contains(Host.Dialogs.Shown, d => d.EndsWith(AppStrings.DeleteAccountPasswordError));
            Assert.IsType<DeleteAccountView>(Host.CurrentPage);

            delete.Password = "ana12345";
            await Tap(delete.DeleteAccountCommand);
            Assert.IsType<StartupView>(Host.CurrentPage);
            await SignIn("ana", "ana12345");
            // A deleted account can no longer sign in.
            Assert.Contains(Host.Dialogs.Shown, d => d.Contains(AppStrings.LoginError));
        });
        /// <summary>
        /// An ad counts only when its AdZoneView is visible and actually holds an AdView. The
        /// page's logical tree is walked through AppTest.Descendants.
        /// </summary>
        private bool AdShown(Page page) => Descendants(page).OfType<AdZoneView>().Any(ad => ad.IsVisible && ad.Content is AdView);

        [Fact]
        public void ProIsBoughtOnlyWhenTheStorePays() => Run(async () =>
        {
            // The store's price text reaches YearPrice unchanged, comma included.
            InAppBillingStandIn.Prices[CommonSettings.PRODUCT_PRO_YEARLY] = "24,99 €";
            await SignIn("bencomics", "benpass1");
            // bencomics is not Pro yet, so the Discover page shows an ad.
            Assert.True(AdShown(Host.CurrentPage));
            await Tap(Get<MasterViewModel>().NavigateToSubscriptionCommand);
            var pro = Get<SubscriptionViewModel>();
            Assert.IsType<SubscriptionView>(Host.CurrentPage);
            Assert.Equal("24,99 €", pro.YearPrice);

            // The store answers unpaid: nothing is bought, the plans stay, the user is not Pro.
            await Tap(pro.SubscribeCommand);
            Assert.False(pro.ShowSuccessScreen);
            Assert.False(KeptUser.IsUnlimited);
            await Tap(pro.NavigateToDiscoverCommand);
            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            await Tap(Current<SettingsViewModel>().RestoreSubscriptionCommand);
            // Restoring with nothing bought shows the no-purchases error.
            Assert.Contains(Host.Dialogs.Shown, d => d.EndsWith(AppStrings.SubscriptionNotRestoredErrorStoreNoPruchasesFound));
            await Tap(Current<SettingsViewModel>().GoBackCommand);

            // A purchase the store does pay: the server checks it against the preorder and makes the user Pro.
            InAppBillingStandIn.NextPurchase = new InAppBillingPurchase
            {
                Id = "GPA.1", ProductId = CommonSettings.PRODUCT_PRO_YEARLY, PurchaseToken = "store-token-1",
                TransactionIdentifier = "GPA.1", IsAcknowledged = false, State = PurchaseState.Purchased
            };
            await Tap(Get<MasterViewModel>().NavigateToSubscriptionCommand);
            // The same SubscriptionViewModel instance is reused, so pro still points at the live
            // page state.
            await Tap(pro.SubscribeCommand);
            Assert.True(pro.ShowSuccessScreen);
            Assert.True(KeptUser.IsUnlimited);
            // The unacknowledged purchase is acknowledged once the server accepts it.
            Assert.True(InAppBillingStandIn.OwnedPurchases.Single().IsAcknowledged);
            await Tap(pro.NavigateToDiscoverCommand);
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.False(AdShown(Host.CurrentPage));

            await Tap(Get<MasterViewModel>().NavigateToSettingsCommand);
            await Tap(Current<SettingsViewModel>().RestoreSubscriptionCommand);
            // Restoring now reports the subscription as active.
            Assert.Contains(Host.Dialogs.Shown, d => d.StartsWith(AppStrings.SubscriptionActiveAlertTitle));
            await Tap(Current<SettingsViewModel>().GoBackCommand);

            // Pro users may enter a raffle.
            await Tap(Get<MasterViewModel>().NavigateToRafflesCommand);
            // Raffle 1 is entered by a Pro user; leaving and reopening the page shows that the
            // participation was kept.
            await Tap(Get<RafflesViewModel>().ChangeParticipationCommand, Get<RafflesViewModel>().Raffles.ActiveRaffles.Single(r => r.ID == 1));
            await Tap(Get<RafflesViewModel>().GoBackCommand);
            await Tap(Get<MasterViewModel>().NavigateToRafflesCommand);
            Assert.True(Get<RafflesViewModel>().Raffles.ActiveRaffles.Single(r => r.ID == 1).IsParticipating);
        });

        [Fact]
        public void RafflesAreListedAndOnlyProUsersEnter() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            await Tap(Get<MasterViewModel>().NavigateToRafflesCommand);
            var raffles = Get<RafflesViewModel>();
            Assert.IsType<RafflesView>(Host.CurrentPage);
            // Active raffles keep the listed order, 2 before 1, and ana already holds raffle 2.
            Assert.Equal(new[] { 2, 1 }, raffles.Raffles.ActiveRaffles.Select(r => r.ID));
            Assert.True(raffles.Raffles.ActiveRaffles[0].AlreadyHasIt);
            Assert.Equal("bencomics", raffles.Raffles.LastMonthRaffles.Single().Winner.NickName);

            // Tap asserts CanExecute, so the command stays enabled for a non-Pro user; the entry
            // is simply not kept, as the later check shows.
            await Tap(raffles.ChangeParticipationCommand, raffles.Raffles.ActiveRaffles[1]);
            await Tap(raffles.GoBackCommand);
            await Tap(Get<MasterViewModel>().NavigateToRafflesCommand);
            Assert.False(raffles.Raffles.ActiveRaffles[1].IsParticipating);
            await Tap(raffles.NavigateToSubscriptionCommand);
            Assert.IsType<SubscriptionView>(Host.CurrentPage);
        });
        private static async Task WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 50 ms, about 10 seconds in all. Task.Delay yields, so the
            // app's background work can run meanwhile.
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            // The condition is checked one final time so that a timeout fails the test.
            Assert.True(condition());
        }

        [Fact]
        public void StartAsksConsentAndRenewsPushAfterADay() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var today = RefreshedOn;
            // Cleared so that only the calls made by the restart are counted.
            Host.Consent.Calls.Clear();

            // A registration older than a day is renewed at start, with the kept login; the consent is asked.
            Host.Settings.AddOrUpdateValueForGroup(CommonSettings.SETTING_LASTDATE_NOTIFICATION_REFRESHED,
                CommonFunctions.GetEpochDateSeconds(DateTimeOffset.Now.Date.AddDays(-3)));
            Host.Notifications.Tags.Clear();
            await Restart();
            Assert.IsType<DiscoverView>(Host.CurrentPage);
            Assert.Equal(new[] { "AskUserForPermissions" }, Host.Consent.Calls);
            // Renewal runs after the start has settled, so the test waits until the stamp returns
            // to today's value.
            await WaitFor(() => RefreshedOn == today);
            Assert.Equal(new[] { "USERID_1" }, Host.Notifications.Tags);

            // Renewed today: the next start leaves it.
            Host.Notifications.Tags.Clear();
            await Restart();
            // The pause gives a renewal that should not happen time to appear; the tags stay
            // empty.
            await Task.Delay(500);
            Assert.Empty(Host.Notifications.Tags);
        });
        [Fact]
        public void ARefusedTokenRenewalSignsOut() => Run(async () =>
        {
            await SignIn("ana", "ana12345");
            var login = Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA);

            // The account is deleted on another device, which ends its tokens; this phone's token is due for renewal.
            using (var other = new System.Net.Http.HttpClient())
            {
                // A separate client uses the app's own access token, so the app learns nothing of
                // the deletion.
                other.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", login.Access_token);
                var reply = await other.PostAsync(Api.Url + CommonSettings.WEB_API_POST_ME_DELETEACCOUNT,
                    new System.Net.Http.StringContent("\"ana12345\"", System.Text.Encoding.UTF8, "application/json"));
                Assert.Equal("true", await reply.Content.ReadAsStringAsync());
            }

            // With AppTest's default token life of 3600 seconds, a token made two hours ago is due
            // for renewal at the next start.
            login.CreatedAt = DateTime.Now.AddHours(-2);
            Host.Settings.SecureStoreSave(CommonSettings.SETTING_LOGIN_DATA, login);
            await Restart();
            // The refused renewal signs the user out: the Startup page shows and the kept login is
            // erased.
            Assert.IsType<StartupView>(Host.CurrentPage);
            Assert.Null(Host.Settings.SecureStoreRead<LoginData>(CommonSettings.SETTING_LOGIN_DATA));
        });
    }
}
