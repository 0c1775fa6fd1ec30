/*
 * Edits the numeric value from which a series is collected, saves it through the web API, and asks
 * before leaving with unsaved edits. Setting PreloadData copies its StartAt into the CollectFrom
 * text that the view edits. SaveCollectFromCommand parses that text and sends a MySerie that keeps
 * Collecting and Hidden from PreloadData. On success it pops the page; on failure it shows a
 * message chosen from the API error. CanGoBack compares the parsed text with PreloadData.StartAt
 * to decide whether to ask for confirmation.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
	public class CollectFromViewModel : ViewModelBase
	{
		private readonly IDialogService dialogService;

		/// <summary>
		/// Identifies the series in the update call and must be set before saving.
		/// </summary>
		public int SerieId;

		private MySerie preloadData;
		public MySerie PreloadData
		{
			get => preloadData;
			set
			{
				preloadData = value;
				// Requires a non-null value; a null StartAt becomes null text, which counts as no
				// start value.
				CollectFrom = preloadData.StartAt != null ? preloadData.StartAt.Value.ToString() : null;
				RaisePropertyChanged(nameof(PreloadData));
			}
		}

		private string collectFrom;
		public string CollectFrom
		{
			get => collectFrom;
			set
			{
				collectFrom = value;
				RaisePropertyChanged(nameof(CollectFrom));
			}
		}

		private Command saveCollectFromCommand;
		public Command SaveCollectFromCommand => saveCollectFromCommand;

		public CollectFromViewModel()
		{
			dialogService = DependencyService.Get<IDialogService>();
			InitializeCommands();
		}

		private void InitializeCommands()
		{
			saveCollectFromCommand = new Command(async () => await SaveCollectFromCommandExecute());
		}

		public override async Task<bool> CanGoBack()
		{
			CommonEnums.MessageBoxResult MsgResult = CommonEnums.MessageBoxResult.None;
			if (HasUnsavedChanges())
			{
				MsgResult = await dialogService.ShowExtendedDialogAsync(string.Empty, Strings.Strings.LoseChangesWarning, CommonEnums.MessageBoxButton.OKCancel, Strings.Strings.LoseChangesOk, "Yes", "No", Strings.Strings.LoseChangesCancel);
			}
			// Leaving is allowed when no dialog was needed (None) or the user chose OK; any other
			// result keeps the page open.
			return MsgResult == CommonEnums.MessageBoxResult.None || MsgResult == CommonEnums.MessageBoxResult.OK;
		}

		private async Task SaveCollectFromCommandExecute()
		{
			if (!IsSilentlyBusy)
			{
				IsSilentlyBusy = true;

				// Empty text is valid and saves a null StartAt. Only non-empty text that fails to
				// parse shows the format error and skips the save.
				double collectingFromDoubleValue = double.MinValue;
				if (!string.IsNullOrEmpty(collectFrom) && !double.TryParse(collectFrom, out collectingFromDoubleValue))
				{
					await dialogService.ShowDialogAsync(string.Empty, Strings.Strings.CollectingFromFormatError, Strings.Strings.Understood);
				}
				else
				{
					double? collectingFrom = null;
					if (!string.IsNullOrEmpty(collectFrom))
					{
						collectingFrom = collectingFromDoubleValue;
					}
					var newMySerie = new MySerie
					{
						Collecting = preloadData.Collecting,
						Hidden = preloadData.Hidden,
						StartAt = collectingFrom
					};

					ApiResult<MySerie> apiResult = new ApiResult<MySerie>();
					await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
					{
						apiResult = await WebApiProvider.UpdateMySerie(SerieId, newMySerie);
					});

					if (apiResult.Success)
					{
						await NavigationService.PopAsync();
					}
					else
					{
						string apiResultErrorMessage = Strings.Strings.ApiResultErrorDefault;
						switch (apiResult.Error)
						{
							case "comic_not_in_edition":
								// This error message includes the parsed value; errors not matched
								// here fall back to the default message.
								apiResultErrorMessage = string.Format(Strings.Strings.CollectingFromError, collectingFromDoubleValue);
								break;
							case "user_edition_not_owned":
								apiResultErrorMessage = Strings.Strings.UserDoesntOwnEditionError;
								break;
							default:
								break;
						}
						await dialogService.ShowDialogAsync(string.Empty, apiResultErrorMessage, Strings.Strings.Understood);
					}
				}

				IsSilentlyBusy = false;
			}
		}

		private bool HasUnsavedChanges()
		{
			// -1 marks empty or unparsable text, and both count as no value. Any value not above
			// -1 counts the same way, so "-3" gives null. That null is then compared with StartAt,
			// so "abc" against a null StartAt reports no change.
			double collectFromValue = -1;
			if (!string.IsNullOrEmpty(collectFrom))
			{
				double.TryParse(collectFrom, out collectFromValue);
			}

			double? collectingFrom = null;
			if (collectFromValue > -1)
			{
				collectingFrom = collectFromValue;
			}

			double? currentValue = preloadData.StartAt;

			return collectingFrom != currentValue;
		}
	}
}
