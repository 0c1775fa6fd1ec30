using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.Views;
using Selritro.Core.Views.Modals;
using Xunit;
using AppStrings = Selritro.Core.Strings.Strings;

namespace Selritro.Tests
{
    /// <summary>
    /// J22: the subscription box, from the menu: the create wizard, then the box in its states.
    /// </summary>
    public class BoxTests : AppTest
    {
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
            using var client = new HttpClient();
            (await client.PostAsync(Api.Url + pathAndQuery, null)).EnsureSuccessStatusCode();
        }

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
            await Tap(popup.AddSerieToBoxCommand);
            Assert.Equal(2, popup.NewItems.Count);
            await Tap(popup.CloseCommand);
            Assert.True(add.Editions[0].AddedToBox);

            add.SearchText = "night";
            await Tap(add.SelectedTabCommand, "All");
            Assert.Equal(new[] { "Night Market" }, add.Editions.Select(e => e.Title));
            await Tap(add.AddEditionCommand, add.Editions[0]);
            await Tap(popup.AddSerieToBoxCommand);
            await Tap(popup.CloseCommand);
            await Tap(add.GoBackCommand);
            Assert.Equal(2, create.EditionsCount);

            await Tap(create.RemoveEditionCommand, create.Editions.First(e => e.Title == "Night Market"));
            Assert.Equal(1, create.EditionsCount);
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
            Assert.Equal(AppStrings.AddressZipCodeIncomplete, create.ZipCodeError);
            Assert.Equal(BoxCreationStep.Address, create.CurrentStep);
            create.ZipCode = "28013";
            await Tap(create.NextStepCommand);

            // Shipping: none chosen, then courier.
            Assert.Equal(BoxCreationStep.Shipping, create.CurrentStep);
            await Tap(create.NextStepCommand);
            Assert.True(create.ShowShippingError);
            await Tap(create.SelectCourierShippingCommand);
            await Tap(create.NextStepCommand);
            Assert.Equal(BoxCreationStep.Payment, create.CurrentStep);

            // Card mistakes: each shows its message and nothing is tokenized or charged.
            Host.Dialogs.Shown.Clear();
            create.CardName = "Ana";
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
            Assert.Contains($"{AppStrings.ChangePaymentMethod}: {AppStrings.PaymentMethodHasErrors}", Host.Dialogs.Shown);
            Assert.Equal(MyBoxContentStatus.Create, myBox.Status);

            // The bank asks for authentication (a test's own call); once it succeeds the box is made.
            await ApiCall("/testing/billing?outcome=sca");
            await Tap(create.NextStepCommand);
            var sca = Get<ScaAuthenticationViewModel>();
            Assert.IsType<ScaAuthenticationView>(Host.CurrentPage);
            var paymentId = sca.Url.Split('/').Last();
            await Tap(sca.ScaResponseCommand, $"{{\"Success\":true,\"PaymentId\":\"{paymentId}\"}}");
            await Task.Delay(300);
            await Settle();

            Assert.Equal(MyBoxContentStatus.Active, myBox.Status);
            var active = Assert.IsType<ActiveBoxViewModel>(myBox.ContentViewModel);
            Assert.Equal(2, active.BoxItemsCount);
            Assert.Equal("Card Visa 4242", active.PaymentMethod.FormattedDescription);
            Assert.Equal(ShippingMode.ASM, active.IdShippingMethod);
        });
    }
}
