/*
 * Lets the user switch the box between two shipping modes. The pending choice is SelectedShipping
 * and the saved one is ActualShipping; a difference between them marks an unsaved change. Saving
 * sends the selected mode to the web API and, on success, adopts it as actual, broadcasts it on
 * "updateShipping" and goes back. Leaving with a difference asks for confirmation, and leaving
 * through CanGoBack or a save with no change broadcasts the actual mode.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Localizations = Selritro.Core.Strings;
namespace Selritro.Core.ViewModel
{
	public class UpdateBoxShippingViewModel : ViewModelBase
	{
		IDialogService dialogService;

		public UpdateBoxShippingViewModel()
		{
			this.dialogService = DependencyService.Get<IDialogService>();

			InitializeCommands();
		}

		ShippingMode actualShipping;
		public ShippingMode ActualShipping
		{
			get { return actualShipping; }
			set
			{
				actualShipping = value;
				// Assigning the saved mode also resets the pending choice, so the screen opens
				// with no difference.
				this.SelectedShipping = actualShipping;
				RaisePropertyChanged(nameof(ActualShipping));
			}
		}

		ShippingMode selectedShipping;
		public ShippingMode SelectedShipping
		{
			get { return selectedShipping; }
			set
			{
				selectedShipping = value;
				RaisePropertyChanged(nameof(SelectedShipping));
			}
		}

		public Command SelectCourierShippingCommand { get; private set; }

		public Command SelectPostOfficeShippingCommand { get; private set; }

		public Command SaveShippingCommand { get; private set; }

		void InitializeCommands()
		{
			this.SelectCourierShippingCommand = new Command(() =>
			{
				SelectShippingMode(ShippingMode.ASM);
			});

			this.SelectPostOfficeShippingCommand = new Command(() =>
			{
				SelectShippingMode(ShippingMode.Correos);
			});

			this.SaveShippingCommand = new Command(async () => { await SaveShippingCommandExecute(); });
		}

		public override async Task<bool> CanGoBack()
		{
			// Cancel returns false and keeps the page open. OK discards the choice and broadcasts
			// the unchanged actual mode.
			if (this.selectedShipping != actualShipping)
			{
				var dialogResult = await this.dialogService.ShowExtendedDialogAsync(
				   Localizations.Strings.ShippingMethod,
				   Localizations.Strings.ConfirmLosingChanges,
				   MessageBoxButton.OKCancel,
				   Localizations.Strings.LoseChangesOk,
				   "Yes",
				   "No",
				   Localizations.Strings.LoseChangesCancel);

				if (dialogResult == MessageBoxResult.OK)
				{
					Xamarin.Forms.MessagingCenter.Send<UpdateBoxShippingViewModel, ShippingMode>(this, "updateShipping", this.actualShipping);
					return true;
				}
				else
				{
					return false;
				}
			}

			Xamarin.Forms.MessagingCenter.Send<UpdateBoxShippingViewModel, ShippingMode>(this, "updateShipping", this.actualShipping);
			return true;
		}

		async Task SaveShippingCommandExecute()
		{
			// With no change, nothing is sent to the server: the current mode is broadcast and the
			// page goes back.
			if (this.selectedShipping != actualShipping)
			{
				// IsBusy blocks a second save while one is in progress.
				if (!this.IsBusy)
				{
					this.IsBusy = true;

					var success = false;

					await ExecuteInternetBoundAsync(async () =>
					{
						success = await this.WebApiProvider.UpdateBoxShippingAsync(this.selectedShipping);
					});

					if (success)
					{
						// Adopting the saved mode makes the selection equal actualShipping, so the
						// comparison in CanGoBack sees no pending change.
						this.actualShipping = this.selectedShipping;

						Xamarin.Forms.MessagingCenter.Send<UpdateBoxShippingViewModel, ShippingMode>(this, "updateShipping", this.selectedShipping);

						await this.GoBack();

						IsBusy = false;
					}
					else
					{
						// On failure actualShipping is unchanged, so the selection still differs
						// and leaving will still prompt.
						IsBusy = false;

						await this.dialogService.ShowDialogAsync(Localizations.Strings.ChangeShippingMethod, Localizations.Strings.ChangeShippingMethodError, Localizations.Strings.Understood);
					}
				}
			}
			else
			{
				Xamarin.Forms.MessagingCenter.Send<UpdateBoxShippingViewModel, ShippingMode>(this, "updateShipping", this.actualShipping);

				await this.GoBack();
			}
		}

		void SelectShippingMode(ShippingMode mode)
		{
			// Goes through the property so the view is notified of the new selection.
			this.SelectedShipping = mode;
		}
	}
}
