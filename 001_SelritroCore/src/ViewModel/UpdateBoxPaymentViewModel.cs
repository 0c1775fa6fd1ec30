/*
 * Edits the payment method of a box. The user either chooses PayPal, which opens an auto-login web
 * page, or Stripe, which moves to a card-entry step whose four fields are checked by ICardService.
 * PayCommand tokenizes the card and sends it to the web API. When the server asks for
 * authentication, the view model listens for "scaresponse", opens a modal at the server's action
 * URL and captures the payment once a successful reply arrives. Results go out over
 * MessagingCenter: "updatePayment" carries the new UserPayment, or null when leaving, and "payBox"
 * carries the refreshed box after a pay-now.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Localizations = Selritro.Core.Strings;
namespace Selritro.Core.ViewModel
{
	public class UpdateBoxPaymentViewModel : BoxViewModelBase
	{
		readonly ICardService cardService;
		readonly IDialogService dialogService;

		public UpdateBoxPaymentViewModel()
		{
			this.cardService = DependencyService.Get<ICardService>();
			this.dialogService = DependencyService.Get<IDialogService>();

			InitializeCommands();
		}

		PaymentMode actualMethod;
		public PaymentMode ActualMethod
		{
			get { return actualMethod; }
			set
			{
				// Assigning the current method also resets the user's pending choice to it, so the
				// screen opens with the existing method selected.
				actualMethod = value;
				this.SelectedMethod = actualMethod;
				RaisePropertyChanged(nameof(ActualMethod));
			}
		}

		PaymentMode selectedMethod;
		public PaymentMode SelectedMethod
		{
			get { return selectedMethod; }
			set
			{
				selectedMethod = value;
				RaisePropertyChanged(nameof(SelectedMethod));
			}
		}

		UpdatePaymentStep currentStep;
		public UpdatePaymentStep CurrentStep
		{
			get { return currentStep; }
			set
			{
				currentStep = value;
				RaisePropertyChanged(nameof(CurrentStep));
			}
		}

		/// <summary>
		/// When true, the tokenized payment is sent with Pay set, the button reads PayNow, and
		/// OnPaymentResponse takes the pay-now branches (success view or error popup) instead of
		/// going back or showing a dialog.
		/// </summary>
		bool tryPayment;
		public bool TryPayment
		{
			get { return tryPayment; }
			set
			{
				tryPayment = value;
				RaisePropertyChanged(nameof(TryPayment));
				// SaveButtonText is computed from tryPayment, so it has to be re-announced here.
				RaisePropertyChanged(nameof(SaveButtonText));
			}
		}

		string name;
		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				RaisePropertyChanged(nameof(Name));
			}
		}

		string cardNumber;
		public string CardNumber
		{
			get { return cardNumber; }
			set
			{
				cardNumber = value;
				RaisePropertyChanged(nameof(CardNumber));
			}
		}

		string expirationDate;
		public string ExpirationDate
		{
			get { return expirationDate; }
			set
			{
				expirationDate = value;
				RaisePropertyChanged(nameof(ExpirationDate));
			}
		}

		string cvc;
		public string Cvc
		{
			get { return cvc; }
			set
			{
				cvc = value;
				RaisePropertyChanged(nameof(Cvc));
			}
		}

		string nameError;
		public string NameError
		{
			get { return nameError; }
			set
			{
				nameError = value;
				RaisePropertyChanged(nameof(NameError));
			}
		}

		string cardNumberError;
		public string CardNumberError
		{
			get { return cardNumberError; }
			set
			{
				cardNumberError = value;
				RaisePropertyChanged(nameof(CardNumberError));
			}
		}

		string expiryError;
		public string ExpiryError
		{
			get { return expiryError; }
			set
			{
				expiryError = value;
				RaisePropertyChanged(nameof(ExpiryError));
			}
		}

		string cvcError;
		public string CvcError
		{
			get { return cvcError; }
			set
			{
				cvcError = value;
				RaisePropertyChanged(nameof(CvcError));
			}
		}

		bool showPaymentSuccessView;
		public bool ShowPaymentSuccessView
		{
			get { return showPaymentSuccessView; }
			set
			{
				showPaymentSuccessView = value;
				RaisePropertyChanged(nameof(ShowPaymentSuccessView));
			}
		}

		/// <summary>
		/// Resets the backing fields directly, so no PropertyChanged is raised. The screen returns
		/// to the SelectMethod step with Stripe selected and nothing saved. actualMethod is left as
		/// it was.
		/// </summary>
		public override void ClearBindingContext()
		{
			this.currentStep = UpdatePaymentStep.SelectMethod;

			this.name = null;
			this.cardNumber = null;
			this.expirationDate = null;
			this.cvc = null;

			this.selectedMethod = PaymentMode.Stripe;
			this.tryPayment = false;
			this.changesSaved = false;

			this.nameError = null;
			this.cardNumberError = null;
			this.expiryError = null;
			this.cvcError = null;
			this.showPaymentSuccessView = false;
		}

		public string SaveButtonText
		{
			get
			{
				return this.tryPayment ? Localizations.Strings.PayNow : Localizations.Strings.Accept;
			}
		}

		public Command SelectStripeCommand { get; private set; }

		public Command SelectPaypalCommand { get; private set; }

		public Command PayCommand { get; private set; }

		public void InitializeCommands()
		{
			this.SelectStripeCommand = new Command(() => { this.SelectStripeCommandExecute(); });
			// PayPal is not edited in the app. The web page address is built by
			// AutoLoginToSelritro from the box page setting and the stored login data.
			this.SelectPaypalCommand = new Command(async () => { await this.OpenUrl(CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_MY_BOX, CommonSettings.LoginData)); });
			this.PayCommand = new Command(async () => { await this.PayCommandExecute(); });
		}

		/// <summary>
		/// Leaving asks for confirmation only when HasUnsavedChanges is true. Choosing OK, or
		/// having nothing to lose, sends "updatePayment" with a null payment and allows navigation.
		/// Cancel returns false to keep the page open.
		/// </summary>
		public override async Task<bool> CanGoBack()
		{
			if (this.HasUnsavedChanges())
			{
				var dialogResult = await this.dialogService.ShowExtendedDialogAsync(
				  Localizations.Strings.ChangePaymentMethod,
				  Localizations.Strings.ConfirmLosingChanges,
				  MessageBoxButton.OKCancel,
				  Localizations.Strings.LoseChangesOk,
				  "Yes",
				  "No",
				  Localizations.Strings.LoseChangesCancel);

				if (dialogResult == MessageBoxResult.OK)
				{
					Xamarin.Forms.MessagingCenter.Send<UpdateBoxPaymentViewModel, UserPayment>(this, "updatePayment", null);
					return true;
				}
				else
				{
					return false;
				}
			}

			Xamarin.Forms.MessagingCenter.Send<UpdateBoxPaymentViewModel, UserPayment>(this, "updatePayment", null);
			return true;
		}

		/// <summary>
		/// Every validator follows the same pattern. It asks the card service for a result, shows
		/// the error text on failure, and clears an earlier error only if one is set, so a valid
		/// field raises no extra notification. showEmptyError is passed through to the service. The
		/// name is trimmed first.
		/// </summary>
		public bool ValidateCardName(bool showEmptyError = true)
		{
			var nameValidation = this.cardService.ValidateName(this.name?.Trim(), showEmptyError);

			if (!nameValidation.Success)
			{
				this.NameError = nameValidation.Error;
			}
			else if (!string.IsNullOrEmpty(this.nameError))
			{
				this.NameError = null;
			}

			return nameValidation.Success;
		}

		public bool ValidateCardNumber(bool showEmptyError = true)
		{
			// Spaces are removed before validating, so "4242 4242" is checked as "42424242". A
			// null number stays null.
			var numberValidation = this.cardService.ValidateNumber(this.cardNumber?.Replace(" ", ""), showEmptyError);

			if (!numberValidation.Success)
			{
				this.CardNumberError = numberValidation.Error;
			}
			else if (!string.IsNullOrEmpty(this.cardNumberError))
			{
				this.CardNumberError = null;
			}

			return numberValidation.Success;
		}

		public bool ValidateCardExpiry(bool showEmptyError = true)
		{
			var numberValidation = this.cardService.ValidateExpiry(this.expirationDate, showEmptyError);

			if (!numberValidation.Success)
			{
				this.ExpiryError = numberValidation.Error;
			}
			else if (!string.IsNullOrEmpty(this.expiryError))
			{
				this.ExpiryError = null;
			}

			return numberValidation.Success;
		}

		public bool ValidateCardCvc(bool showEmptyError = true)
		{
			var numberValidation = this.cardService.ValidateCvc(this.cvc, showEmptyError);

			if (!numberValidation.Success)
			{
				this.CvcError = numberValidation.Error;
			}
			else if (!string.IsNullOrEmpty(this.cvcError))
			{
				this.CvcError = null;
			}

			return numberValidation.Success;
		}

		bool changesSaved;
		bool HasUnsavedChanges()
		{
			var result = false;

			// Changes count as unsaved only if nothing has been saved, Stripe is selected and at
			// least one card field has text. For example, typing only "1" into Cvc gives true, but
			// after a successful save changesSaved makes the result false.
			if (!this.changesSaved && this.selectedMethod == PaymentMode.Stripe)
			{
				if (!string.IsNullOrEmpty(this.name) ||
					!string.IsNullOrEmpty(this.cardNumber) ||
					!string.IsNullOrEmpty(this.expirationDate) ||
					!string.IsNullOrEmpty(this.cvc))
				{
					result = true;
				}
			}

			return result;
		}

		private void SelectStripeCommandExecute()
		{
			// Writes the field without notification and moves the user to the card-entry step.
			this.selectedMethod = PaymentMode.Stripe;
			this.CurrentStep = UpdatePaymentStep.InsertCard;
		}

		async Task PayCommandExecute()
		{
			// IsBusy blocks a second run while a payment is in progress.
			if (!this.IsBusy)
			{
				// All four validators run separately before the results are combined, so every
				// invalid field shows its error at once instead of stopping at the first one.
				var nameValidation = this.ValidateCardName();
				var numberValidation = this.ValidateCardNumber();
				var expiryValidation = this.ValidateCardExpiry();
				var cvcValidation = this.ValidateCardCvc();

				if (nameValidation && numberValidation && expiryValidation && cvcValidation)
				{
					this.IsBusy = true;

					var newPayment = await cardService.TokenizeCard(this.name, this.cardNumber, this.expirationDate, this.cvc);

					// A null token from tokenization shows the generic PaymentMethodHasErrors
					// dialog.
					if (newPayment != null)
					{
						newPayment.Pay = this.tryPayment;

						PaymentResult<UserPayment> response = null;

						await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
						{
							response = await this.WebApiProvider.UpdateBoxPaymentAsync(newPayment);
						});

						// response stays null unless the wrapped call assigns it, and a null
						// response gets the same error dialog as a failed tokenization.
						if(response != null)
						{
							// The subscription is made before the modal is pushed, so the reply
							// cannot arrive unheard. The handler unsubscribes first so that it
							// runs once. IsBusy stays true until the reply arrives.
							if (response.Status == PaymentStatus.AuthenticationRequested)
							{
								// Subscribe to SCA

								Xamarin.Forms.MessagingCenter.Subscribe<ScaAuthenticationViewModel, Models.ScaAuthenticationResult>(this, "scaresponse",
									async (sender, scaResponse) =>
								{
									// UnSubscribe to SCA
									MessagingCenter.Unsubscribe<ScaAuthenticationViewModel, Models.ScaAuthenticationResult>(this, "scaresponse");

									// A null reply skips result handling and only clears IsBusy.
									if (scaResponse != null)
									{
										if (scaResponse.Success)
										{
											// On success the SCA payment id replaces the token and
											// the payment is captured. On failure the original
											// AuthenticationRequested response goes to
											// OnPaymentResponse, which treats any non-Success
											// status as an error.
											newPayment.Token = scaResponse.PaymentId;

											await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
											{
												response = await this.WebApiProvider.UpdateBoxPaymentCaptureAsync(newPayment);
											});

											await OnPaymentResponse(response);
										}
										else
										{
											await OnPaymentResponse(response);
										}
									}

									this.IsBusy = false;
								});


								await NavigationService.PushModalAsync<ScaAuthenticationViewModel>((vm) =>
								{
									// The modal loads the action URL returned by the server.
									vm.Url = response.ActionUrl;
								});
							}
							else
							{
								await OnPaymentResponse(response);

								IsBusy = false;
							}
						}
						else
						{
							IsBusy = false;

							await this.dialogService.ShowDialogAsync(Localizations.Strings.ChangePaymentMethod, Localizations.Strings.PaymentMethodHasErrors, Localizations.Strings.Understood);
						}
					}
					else
					{
						IsBusy = false;

						await this.dialogService.ShowDialogAsync(Localizations.Strings.ChangePaymentMethod, Localizations.Strings.PaymentMethodHasErrors, Localizations.Strings.Understood);
					}
				}
			}
		}

		/// <summary>
		/// Success marks the changes as saved, so CanGoBack stops prompting, and broadcasts the new
		/// payment. A pay-now then refetches the box, shows the success view, waits 150 ms and
		/// sends "payBox"; a plain update goes back. Any other status shows the error popup for a
		/// pay-now or a dialog otherwise.
		/// </summary>
		async Task OnPaymentResponse(PaymentResult<UserPayment> response)
		{
			if (response.Status == PaymentStatus.Success)
			{
				this.changesSaved = true;

				MessagingCenter.Send<UpdateBoxPaymentViewModel, UserPayment>(this, "updatePayment", response.Data);

				if (this.tryPayment)
				{
					MyBox updatedBox = null;
					await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
					{
						updatedBox = await this.WebApiProvider.GetMyBoxAsync();
					});

					this.ShowPaymentSuccessView = true;
					await Task.Delay(150);

					Xamarin.Forms.MessagingCenter.Send<UpdateBoxPaymentViewModel, MyBox>(this, "payBox", updatedBox);

					IsBusy = false;
				}
				else
				{
					await this.GoBack();

					IsBusy = false;
				}
			}
			else
			{
				if (this.tryPayment)
				{
					await NavigationService.PushPopupAsync<BoxPaymentErrorPopupViewModel>();
				}
				else
				{
					await this.dialogService.ShowDialogAsync(Localizations.Strings.ChangePaymentMethod, Localizations.Strings.ChangePaymentMethodError, Localizations.Strings.Understood);
				}
			}
		}
	}
}
