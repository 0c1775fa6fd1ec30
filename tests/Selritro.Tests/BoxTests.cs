/*
 * The tests sign in through the login page and open the box from the menu. They then follow
 * MyBoxViewModel, whose Status and ContentViewModel switch between the create wizard and the
 * active, empty and closed views. Billing outcomes and the month's closing are set beforehand with
 * POST calls to the test API, so the next payment meets a decline, an authentication request or an
 * acceptance. Work the app finishes after a delay is awaited with WaitFor. The dialog texts
 * gathered in Host.Dialogs separate refusals made in the app from answers sent back by billing.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Selritro.Core.Views.Popups;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// The subscription box, from the menu: the create wizard, then the box in its states.
    /// </summary>
    public class BoxTests : AppTest
    {
        /// <summary>
        /// Signs in by user name and password through the startup and login pages rather than
        /// SignIn, because the tests need different users. It then asserts that MyBoxView is
        /// showing before returning its view model.
        /// </summary>
        private async Task<MyBoxViewModel> OpenMyBox(string user, string password)
        {
            await Tap(Get<StartupViewModel>().NavigateToLoginCommand);
            var login = Get<LoginViewModel>();
            login.UserName = user;
            login.Password = password;
            await Tap(login.SignInWithUsernameCommand);
            await Tap(Get<MasterViewModel>().NavigateToMyBoxCommand);
            Assert.IsType<MyBoxView>(Host.CurrentPage);
            return Get<MyBoxViewModel>();
        }

        /// <summary>A test's own call to the API stand-in (billing outcome, the month's end).</summary>
        private async Task ApiCall(string pathAndQuery)
        {
            // EnsureSuccessStatusCode throws on a status outside 2xx, so a failed setup call stops
            // the test before the app meets the wrong billing state.
            using var client = new HttpClient();
            (await client.PostAsync(Api.Url + pathAndQuery, null)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// For what the app finishes on its own a moment later: the editions search after a pause in typing, the
        /// bank page's answer after it closes.
        /// </summary>
        private async Task WaitFor(Func<bool> condition)
        {
            // The condition is checked before each wait, so it returns at once if already true.
            // Otherwise it polls up to 50 times, 100 ms apart with a Settle each time, about five
            // seconds in all. It returns silently when time runs out, leaving the caller's next
            // assertion to fail.
            for (var i = 0; i < 50 && !condition(); i++)
            {
                await Task.Delay(100);
                await Settle();
            }
        }

        /// <summary>
        /// A user without a box goes through every wizard step: landing, collections, address,
        /// shipping and payment. Each step rejects its mistakes before the box is paid after bank
        /// authentication.
        /// </summary>
        [Fact]
        public void CreateBoxWizardChecksEachStepAndPaysAfterTheBank() => Run(async () =>
        {
            var myBox = await OpenMyBox("ana", "ana12345");
            Assert.Equal(MyBoxContentStatus.Create, myBox.Status);
            var create = Get<CreateBoxViewModel>();

            // Landing → Collections; no edition chosen yet: it stays.
            await Tap(create.NextStepCommand);
            Assert.Equal(BoxCreationStep.Collections, create.CurrentStep);
            await Tap(create.NextStepCommand);
            Assert.Equal(BoxCreationStep.Collections, create.CurrentStep);
            Assert.Equal(AppStrings.ChooseAtLeastOneCollection, create.SelectedEditions);

            // Browse the editions ana collects, then all of them filtered, and add two through the popup.
            await Tap(create.NavigateToBoxEditionsCommand);
            var add = Get<AddBoxEditionViewModel>();
            Assert.Equal(BoxEditions.Owned, add.Mode);
            Assert.Equal(new[] { "Starfall Rangers" }, add.Editions.Select(e => e.Title));
            await Tap(add.AddEditionCommand, add.Editions[0]);
            var popup = Get<AddBoxSeriePopupViewModel>();
            // Adding the edition through the popup brings two new items.
            await Tap(popup.AddSerieToBoxCommand);
            Assert.Equal(2, popup.NewItems.Count);
            await Tap(popup.CloseCommand);
            Assert.True(add.Editions[0].AddedToBox);

            // The All tab lists four editions; typing then filters them.
            await Tap(add.SelectedTabCommand, "All");
            Assert.Equal(4, add.Editions.Count);
            add.SearchText = "night & day";
            // The search runs after a pause in typing, hence WaitFor. A text with no match leaves
            // Editions null and sets EmptyInfoToShow.
            await WaitFor(() => add.EmptyInfoToShow != null);
            Assert.Null(add.Editions);
            add.SearchText = "night";
            await WaitFor(() => add.Editions?.Count == 1);
            Assert.Equal("Night Market", add.Editions[0].Title);
            await Tap(add.AddEditionCommand, add.Editions[0]);
            // The popup reference from the first addition is reused, so this relies on Get having
            // returned the same popup view model both times.
            await Tap(popup.AddSerieToBoxCommand);
            await Tap(popup.CloseCommand);
            await Tap(add.GoBackCommand);
            Assert.Equal(2, create.EditionsCount);

            await Tap(create.RemoveEditionCommand, create.Editions.First(e => e.Title == "Night Market"));
            Assert.Equal(1, create.EditionsCount);
            // Dialogs are cleared here so that the Assert.Empty at the payment step only sees
            // dialogs raised from then on.
            Host.Dialogs.Shown.Clear();
            await Tap(create.NextStepCommand);
            Assert.Equal(BoxCreationStep.Address, create.CurrentStep);

            // Address: a 4-character zip is refused before anything is sent.
            create.Name = "Ana";
            create.LastName = "Ruiz";
            create.Street1 = "Calle Mayor 1";
            create.City = "Madrid";
            create.Phone = "600123456";
            create.ZipCode = "2801";
            create.SelectedProvince = create.Provinces.First(p => p.Name == "Madrid");
            await Tap(create.NextStepCommand);
            // The four-digit zip sets ZipCodeError and the step does not advance; a five-digit zip
            // passes.
            Assert.Equal(AppStrings.AddressZipCodeIncomplete, create.ZipCodeError);
            Assert.Equal(BoxCreationStep.Address, create.CurrentStep);
            create.ZipCode = "28013";
            await Tap(create.NextStepCommand);

            // Shipping: none chosen, then courier.
            Assert.Equal(BoxCreationStep.Shipping, create.CurrentStep);
            await Tap(create.NextStepCommand);
            // Next with no shipping mode chosen sets ShowShippingError and stays on Shipping.
            Assert.True(create.ShowShippingError);
            await Tap(create.SelectCourierShippingCommand);
            await Tap(create.NextStepCommand);
            Assert.Equal(BoxCreationStep.Payment, create.CurrentStep);

            // Card mistakes: each shows its message; none of the mistakes so far was sent (a refusal or decline
            // would show a dialog).
            create.CardName = "Ana";
            // Four mistakes at once: one-word holder, a number whose last digit breaks the
            // checksum, a past expiry and a two-character CVC. Each gets its own error property.
            create.CardNumber = "4242 4242 4242 4241";
            create.CardExpiry = "01/20";
            create.CardCvc = "12";
            await Tap(create.NextStepCommand);
            Assert.Equal(AppStrings.CardNameIncorrect, create.CardNameError);
            Assert.Equal(AppStrings.CardNumberInvalid, create.CardNumberError);
            Assert.Equal(AppStrings.CardExpiryPast, create.CardExpiryError);
            Assert.Equal(AppStrings.CcvIncomplete, create.CardCvcError);
            Assert.Empty(Host.Dialogs.Shown);

            // A good card: billing declines it, and the box is not made.
            create.CardName = "Ana Ruiz";
            create.CardNumber = "4242 4242 4242 4242";
            create.CardExpiry = "12/30";
            create.CardCvc = "123";
            await Tap(create.NextStepCommand);
            // The decline dialog text is the two strings joined by a colon and a space.
            Assert.Contains($"{AppStrings.ChangePaymentMethod}: {AppStrings.PaymentMethodHasErrors}", Host.Dialogs.Shown);
            // After the decline the box still shows the create wizard.
            Assert.Equal(MyBoxContentStatus.Create, myBox.Status);

            // The bank asks for authentication (a test's own call); once it succeeds the box is made.
            await ApiCall("/testing/billing?outcome=sca");
            await Tap(create.NextStepCommand);
            var sca = Get<ScaAuthenticationViewModel>();
            Assert.IsType<ScaAuthenticationView>(Host.CurrentPage);
            // The payment id is the last path segment of the authentication URL. It is sent back
            // in the JSON answer, just as the bank page would send it.
            var paymentId = sca.Url.Split('/').Last();
            await Tap(sca.ScaResponseCommand, $"{{\"Success\":true,\"PaymentId\":\"{paymentId}\"}}");
            // Activation finishes after the answer is handled, so the status is polled.
            await WaitFor(() => myBox.Status == MyBoxContentStatus.Active);

            // After activation the box-created popup is showing, with the active view behind it.
            Assert.IsType<BoxCreatedPopupView>(Host.CurrentPage);
            Assert.Equal(MyBoxContentStatus.Active, myBox.Status);
            var active = Assert.IsType<ActiveBoxViewModel>(myBox.ContentViewModel);
            Assert.Equal(2, active.BoxItemsCount);
            Assert.Equal("Card Visa 4242", active.PaymentMethod.FormattedDescription);
            // Courier shipping chosen in the wizard shows as ShippingMode.ASM.
            Assert.Equal(ShippingMode.ASM, active.IdShippingMethod);
        });

        /// <summary>
        /// A user with an active box, four items and two active collections changes items, address,
        /// shipping, card and edition settings, then cancels the box.
        /// </summary>
        [Fact]
        public void ActiveBoxChangesItemsAddressShippingCardAndSettings() => Run(async () =>
        {
            var myBox = await OpenMyBox("bencomics", "benpass1");
            var active = Assert.IsType<ActiveBoxViewModel>(myBox.ContentViewModel);
            Assert.Equal(4, active.BoxItemsCount);
            Assert.Equal(2, active.ActiveCollectionsCount);

            // Take a comic out, then undo.
            await Tap(active.ShowBoxItemMenuCommand, active.BoxItems[0]);
            await Tap(active.OptionSelectedCommand, BoxViewModelBase.REMOVE_COMIC_MENU_OPTION);
            Assert.Equal(3, active.BoxItemsCount);
            // Removing a comic moves it to the ignored count; undo brings every removed comic
            // back.
            Assert.Equal(1, active.IgnoredItemsCount);
            await Tap(active.UndoRemovedComicsCommand);
            Assert.Equal(4, active.BoxItemsCount);
            Assert.Equal(0, active.IgnoredItemsCount);

            // Address, shipping and card.
            await Tap(active.UpdateAddressCommand, active.Address);
            var address = Get<UpdateBoxAddressViewModel>();
            address.City = "Sevilla";
            address.ZipCode = "41001";
            address.SelectedProvince = address.Provinces.First(p => p.Name == "Sevilla");
            await Tap(address.SaveAddressCommand);
            // Saving the address returns to MyBoxView and updates Address on the active view model
            // already shown.
            Assert.IsType<MyBoxView>(Host.CurrentPage);
            Assert.Equal("Sevilla", active.Address.City);

            await Tap(active.UpdateShippingCommand, active.IdShippingMethod);
            var shipping = Get<UpdateBoxShippingViewModel>();
            await Tap(shipping.SelectCourierShippingCommand);
            await Tap(shipping.SaveShippingCommand);
            Assert.Equal(ShippingMode.ASM, active.IdShippingMethod);

            await Tap(active.UpdatePaymentCommand, active.PaymentMethod);
            var method = Get<BoxPaymentMethodViewModel>();
            // The payment screen first shows the stored card's last digits.
            Assert.Equal("4444", method.LastCardDigits);
            await Tap(method.UpdatePaymentMethodCommand);
            var card = Get<UpdateBoxPaymentViewModel>();
            card.Name = "Ben Carter";
            card.CardNumber = "4242 4242 4242 4242";
            card.ExpirationDate = "12/30";
            card.Cvc = "123";
            await Tap(card.PayCommand);
            // Without an accepted billing outcome the card change is refused with this dialog.
            // After the accept call, the same PayCommand goes through and the new last digits
            // show.
            Assert.Contains($"{AppStrings.ChangePaymentMethod}: {AppStrings.ChangePaymentMethodError}", Host.Dialogs.Shown);
            await ApiCall("/testing/billing?outcome=accept");
            await Tap(card.PayCommand);
            Assert.Equal("4242", method.LastCardDigits);
            await Tap(method.GoBackCommand);
            Assert.Equal("Card Visa 4242", active.PaymentMethod.FormattedDescription);

            // Settings: pause one edition, remove another; with none active the box is empty.
            await Tap(active.NavigateToBoxSettingsCommand);
            var settings = Get<MyBoxSettingsViewModel>();
            // Settings list three editions: pausing one and removing another leaves two, and with
            // no active edition left the box turns Empty.
            Assert.Equal(3, settings.Editions.Count);
            await Tap(settings.ShowStatusMenuCommand, settings.Editions.First(e => e.Id == 1));
            await Tap(settings.PauseEditionCommand);
            Assert.Equal(BoxItemStatus.Paused, settings.Editions.First(e => e.Id == 1).Status);
            await Tap(settings.ShowStatusMenuCommand, settings.Editions.First(e => e.Id == 4));
            await Tap(settings.RemoveEditionCommand);
            Assert.Equal(2, settings.Editions.Count);
            await Tap(settings.GoBackCommand);
            Assert.Equal(MyBoxContentStatus.Empty, myBox.Status);
            // Both remaining editions now count as paused.
            Assert.Equal(2, Assert.IsType<EmptyBoxViewModel>(myBox.ContentViewModel).PausedCollectionsCount);

            // Activate one again, then cancel the box: the wizard shows.
            await Tap(myBox.ContentViewModel.NavigateToBoxSettingsCommand);
            await Tap(settings.ShowStatusMenuCommand, settings.Editions.First(e => e.Id == 6));
            await Tap(settings.ActivateEditionCommand);
            Assert.Equal(BoxItemStatus.Active, settings.Editions.First(e => e.Id == 6).Status);
            // Cancelling the box from the settings menu brings back the create wizard.
            await Tap(settings.OptionSelectedCommand, MyBoxSettingsViewModel.CANCEL_BOX_MENU_OPTION);
            Assert.IsType<MyBoxView>(Host.CurrentPage);
            Assert.Equal(MyBoxContentStatus.Create, myBox.Status);
        });

        /// <summary>
        /// The box is closed for the month and its charge declined. The user removes an item from
        /// the order, then pays after a declined attempt and bank authentication.
        /// </summary>
        [Fact]
        public void ClosedBoxIsPaidAfterTheBank() => Run(async () =>
        {
            // The month ends: the box closes and billing declines the charge.
            await ApiCall("/testing/mybox/close?user=bencomics");
            var myBox = await OpenMyBox("bencomics", "benpass1");
            // Discover's box summary reports the failed payment too.
            Assert.Equal(BoxSummaryStatus.ErrorPayment, Get<DiscoverViewModel>().BoxStatus.Status);
            Assert.Equal(MyBoxContentStatus.Closed, myBox.Status);
            var closed = Assert.IsType<ClosedBoxViewModel>(myBox.ContentViewModel);
            Assert.True(closed.ShowPayNowZone);

            // Order detail: take a comic out.
            await Tap(closed.NavigateToOrderDetailCommand);
            var detail = Get<BoxOrderDetailViewModel>();
            Assert.IsType<BoxOrderDetailView>(Host.CurrentPage);
            await Tap(detail.ShowDialogMenuCommand, detail.BoxItems[0]);
            await Tap(detail.OptionSelectedCommand, BoxOrderDetailViewModel.REMOVE_COMIC_MENU_OPTION);
            await Tap(detail.GoBackCommand);
            // The item removed in the order detail leaves the closed box with three.
            Assert.Equal(3, closed.BoxItemCount);

            // Paying is declined: the card screen opens to pay with another card; back out of it.
            await Tap(closed.PayCommand);
            var card = Get<UpdateBoxPaymentViewModel>();
            Assert.IsType<UpdateBoxPaymentView>(Host.CurrentPage);
            // After a decline the card screen opens with the Pay Now label, so paying goes through
            // a new card.
            Assert.Equal(AppStrings.PayNow, card.SaveButtonText);
            await Tap(card.GoBackCommand);

            // The bank asks for authentication, which succeeds: the box is paid.
            await ApiCall("/testing/billing?outcome=sca");
            await Tap(closed.PayCommand);
            var sca = Get<ScaAuthenticationViewModel>();
            await Tap(sca.ScaResponseCommand, $"{{\"Success\":true,\"PaymentId\":\"{sca.Url.Split('/').Last()}\"}}");
            // Payment completes afterwards, hence the polling. Then the success view shows and the
            // previous order is Paid.
            await WaitFor(() => closed.Status == BoxStatus.Closed);
            Assert.True(myBox.ShowPaymentSuccessView);
            Assert.Equal(BoxStatus.Closed, closed.Status);
            Assert.Equal(ShopOrderStatus.Paid, closed.MyBox.PreviousBoxOrder.Status);
        });
    }
}
