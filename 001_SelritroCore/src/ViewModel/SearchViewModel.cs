using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
	/// <summary>
	/// View model for the search screen: shows history, fetches suggestions after a typing pause,
	/// pushes result pages and routes a single barcode match to its detail page.
	/// </summary>
	public class SearchViewModel : ViewModelBase
	{
		private readonly IBarCodeScanWithAdsService barCodeScanWithAdsService;
		private readonly ISearchHistoryService searchHistoryService;

		#region Private variables

		private List<SuggestSearch> myHistory;
		private IEnumerable<SuggestSearch> mySuggestions;
		private CancellationTokenSource cancellationTokenSource;
		private CancellationTokenSource cancellationTokenSourceForAwait;
		private KeyValuePair<string, string> barCode;
		private string textToSearch;
		private long lastPress;

		#endregion Private variables


		#region Constructors

		public SearchViewModel()
		{
			barCodeScanWithAdsService = DependencyService.Get<IBarCodeScanWithAdsService>();
			searchHistoryService = DependencyService.Get<ISearchHistoryService>();

			InitializeCommands();
		}
		#endregion Constructors

		#region Public Properties

		public List<SuggestSearch> MyHistory
		{
			get => myHistory;
			set
			{
				myHistory = value;
				RaisePropertyChanged(nameof(MyHistory));
			}
		}

		public IEnumerable<SuggestSearch> MySuggestions
		{
			get => mySuggestions;
			set
			{
				mySuggestions = value;
				RaisePropertyChanged(nameof(MySuggestions));
			}
		}

		public Command<SuggestSearch> SuggestSelectedCommand { get; private set; }
		public Command SearchCommand { get; private set; }
		public Command SearchBarCodeCommand { get; private set; }
		public Command DeleteHistoryCommand { get; private set; }

		public string TextToSearch
		{
			get => textToSearch;
			set
			{
				textToSearch = value;
				try
				{
					AutoCompleteCall();
				}
				catch (TaskCanceledException)
				{ }
				catch (OperationCanceledException)
				{ }
				catch (Exception)
				{

				}
				RaisePropertyChanged(nameof(TextToSearch));
			}
		}

		public KeyValuePair<string, string> BarCode
		{
			get => barCode;
			set
			{
				barCode = value;
				RaisePropertyChanged(nameof(BarCode));
			}
		}

		#endregion Public Properties

		#region Public Methods

		public override void ClearBindingContext()
		{
			textToSearch = null;
			myHistory = null;
			mySuggestions = null;
			ForceLoad = true;
		}

		public override bool NeedRefresh()
		{
			return true;
		}

		public override Task<bool> Preload(bool refresh)
		{
			if (refresh)
			{
				var updatedHistory = searchHistoryService.Get();
				// When suggestions are visible, the backing field is updated without raising
				// PropertyChanged, so the history list is not redrawn under the suggestions.
				if (HistoryHasChanged(updatedHistory))
				{
					if (mySuggestions != null && mySuggestions.Any())
					{
						myHistory = new List<SuggestSearch>(updatedHistory);
					}
					else
					{
						MyHistory = new List<SuggestSearch>(updatedHistory);
					}
				}
			}
			else
			{
				// A first load (refresh false) resets the barcode and reloads history
				// unconditionally.
				BarCode = new KeyValuePair<string, string>();
				MyHistory = new List<SuggestSearch>(searchHistoryService.Get());
				EnableMasterMenu(false);
			}
			return System.Threading.Tasks.Task.FromResult(true);
		}

		#endregion Public Methods

		#region Private Methods

		private void InitializeCommands()
		{
			SearchCommand = new Command(async () => await SearchCommandExecute());
			SearchBarCodeCommand = new Command(async () => await SearchBarCodeCommandExecute());
			SuggestSelectedCommand = new Command<SuggestSearch>(async (i) => await SuggestSelectedCommandExecute(i));
			DeleteHistoryCommand = new Command(() => DeleteHistoryCommandExecute());
		}

		private async Task SearchCommandExecute()
		{
			// IsSilentlyBusy stops double taps from pushing two result pages.
			if (!IsSilentlyBusy)
			{
				// Blank text neither searches nor goes into history.
				if (!string.IsNullOrWhiteSpace(textToSearch))
				{
					IsSilentlyBusy = true;
					searchHistoryService.Add(textToSearch);
					await NavigationService.PushAsync<SearchResultViewModel>(vm =>
					{
						vm.Initialize(textToSearch);
					});
					IsSilentlyBusy = false;
				}
			}
		}

		private async Task SearchBarCodeCommandExecute()
		{
			if (!IsSilentlyBusy)
			{
				IsSilentlyBusy = true;
				await barCodeScanWithAdsService.Scan();
				IsSilentlyBusy = false;
			}
		}

		private async Task SuggestSelectedCommandExecute(SuggestSearch suggest)
		{
			if (!IsSilentlyBusy)
			{
				IsSilentlyBusy = true;
				// The local variable shadows the textToSearch field, so a selected suggestion does
				// not change the text typed in the box.
				var textToSearch = suggest.Value;
				searchHistoryService.Add(textToSearch);
				await NavigationService.PushAsync<SearchResultViewModel>(vm =>
				{
					vm.Initialize(textToSearch);
				});
				IsSilentlyBusy = false;
			}
		}

		private void DeleteHistoryCommandExecute()
		{
			searchHistoryService.Clear(SearchHistoryType.Search);
			MyHistory = new List<SuggestSearch>();
		}

		public async Task<int> SearchByBarCodeAsync()
		{
			IEnumerableWithCount<CollectionItem> collectionWithCount = new IEnumerableWithCount<CollectionItem>();
			await ExecuteInternetBoundAsync(async () =>
			{
				collectionWithCount = await WebApiProvider.SearchbyBarCode(barCode.Key, 1);
			});
			if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
			{
				CollectionItem selectedItem;
				// The key is copied before the field is reset, so the comic page still gets the
				// scanned code while a repeat scan starts from an empty barcode.
				var barcodeKey = barCode.Key;
				barCode = new KeyValuePair<string, string>();
				// Navigation happens only for exactly one match; with several, the caller gets the
				// count and decides.
				if (collectionWithCount.Count == 1)
				{
					selectedItem = collectionWithCount.Items.FirstOrDefault();
					if (Device.RuntimePlatform == "Android")
					{
						// On Android the push waits 500 ms, presumably to let the scanner view
						// close first.
						await Task.Delay(500);
					}
					switch ((Models.Enums.CollectionItemType)selectedItem.TypeId)
					{
						case Models.Enums.CollectionItemType.Collection:
							// A clone is passed so the detail page can change its header without
							// touching the search result item.
							var serieClone = selectedItem.Clone();
							await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
							{
								vm.SerieHeader = serieClone;
								vm.ForceLoad = true;
							});
							break;
						case Models.Enums.CollectionItemType.Comic:
							var selectedItemClone = selectedItem.Clone();
							// The title is cleared on the copy only, presumably so the comic page
							// loads its own.
							selectedItemClone.Title = null;
							await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
							{
								vm.ComicHeader = selectedItemClone;
								vm.ForceLoad = true;
								vm.FromBarcodeSearch = barcodeKey;
							});
							break;
						case Models.Enums.CollectionItemType.Publisher:
							var publisher = new Publisher()
							{
								Id = selectedItem.Id,
								Name = selectedItem.Title
							};
							await NavigationService.PushAsync<PublisherViewModel>(vm =>
							{
								vm.PublisherHeader = publisher;
							});
							break;
						case Models.Enums.CollectionItemType.Author:
							var author = new Author()
							{
								Id = selectedItem.Id,
								Name = selectedItem.Title
							};
							await NavigationService.PushAsync<AuthorDetailViewModel>(vm =>
							{
								vm.Initialize(author);
							});
							break;
						case Models.Enums.CollectionItemType.Gallery:
						// Gallery and User items both open the user profile keyed by the item Id.
						case Models.Enums.CollectionItemType.User:
							await NavigationService.PushAsync<UserProfileViewModel>(vm =>
							{
								vm.UserId = selectedItem.Id;
								vm.ForceLoad = true;
							});
							break;
						case Models.Enums.CollectionItemType.List:
							await NavigationService.PushAsync<ListDetailViewModel>(vm =>
							{
								vm.ListHeader = new ListBase()
								{
									Id = selectedItem.Id,
									Title = selectedItem.Title,
									ComicCount = selectedItem.RateCount
								};
								vm.ForceLoad = true;
								vm.Filter = CommonEnums.ListFilter.All;
							});
							break;
					}
				}
			}
			// Returns 0 when the request fails or finds nothing, because collectionWithCount keeps
			// its initial empty instance.
			return collectionWithCount.Count;
		}

		/// <summary>
		/// Debounce: the first keystroke (lastPress still 0) searches at once; later ones restart
		/// the wait in AutoCompleteWaitingToken. Being async void, exceptions never reach the
		/// TextToSearch setter, so its catch blocks only see synchronous throws.
		/// </summary>
		private async void AutoCompleteCall()
		{
			// In the else branch ct stays the default token, which can never be cancelled; the
			// waiting method replaces it with a fresh token.
			CancellationToken ct = new CancellationToken();
			CancellationToken ctForAwait;
			try
			{
				//esta es la primera llamada la usamos para lanzar la primera busqueda y ver si esta seleccionado el ultimo filtro, asi ya lo tenemos en cache
				if (lastPress == 0)
				{
					cancellationTokenSource = new CancellationTokenSource();
					ct = cancellationTokenSource.Token;
					lastPress = CommonFunctions.GetEpochDateMiliSeconds(DateTime.Now);

					await Task.Run(() => AutoCompleteCallToken(ct), ct);
				}
				else
				{
					lastPress = CommonFunctions.GetEpochDateMiliSeconds(DateTime.Now);

					// Cancelling the previous wait token stops its pending delay, so only the
					// newest keystroke survives the wait and triggers a request.
					if (cancellationTokenSourceForAwait != null)
					{
						cancellationTokenSourceForAwait.Cancel();
					}

					cancellationTokenSourceForAwait = new CancellationTokenSource();
					ctForAwait = cancellationTokenSourceForAwait.Token;
					await Task.Run(() => AutoCompleteWaitingToken(ctForAwait, ct), ctForAwait);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Metodo privado (y va en cascada porque son las llamadas a los distintos procesos de buscar)
		/// Este es usado por un token interno para para el proceso de la busqueda, pero no para la espera, es decir el timer que espera antes de buscar
		/// Este token es global, y su objetivo es no lanzar el evento muy seguits, dejar un tiempo de espera sabiendo que no se ha terminado de escribir,
		/// y acabado este tiempo de espera, comprueba si ha habido alguna busqueda transcurrido este tiempo
		/// si no ha habido ninguna y es el ultimo registro de busqueda realizado, entonces lanza la primera busqueda.
		/// </summary>
		/// <param name="ctForAwait"></param>
		private async void AutoCompleteWaitingToken(CancellationToken ctForAwait, CancellationToken ctForCall)
		{
			try
			{//Metodo privado en cascada
				ctForAwait.ThrowIfCancellationRequested();
				if (!ctForAwait.IsCancellationRequested)
				{
					await Task.Delay(CommonSettings.MILISECONDS_TO_WAIT_SEARCH, ctForAwait);
				}
				//Si ha pasado el tiempo sin haberse cerrado la primera busqueda además 
				//tampoco ha habido otro busqueda subsecuente o no hay otro timer lanzado, entonces lanzamos la busqueda

				// cancelamos la búsqueda mientras la cadena no haya acabado.
				if (cancellationTokenSource != null)
				{
					cancellationTokenSource.Cancel();
				}
				cancellationTokenSource = new CancellationTokenSource();
				ctForCall = cancellationTokenSource.Token;
				// Re-checks the wait token after the delay, so a keystroke that arrived in the
				// meantime suppresses this search.
				if (!cancellationTokenSourceForAwait.IsCancellationRequested
					&& !cancellationTokenSource.IsCancellationRequested)
				{
					await Task.Run(() => AutoCompleteCallToken(ctForCall), ctForCall);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Metodo que busca, está en cascada junto con el metodo ".
		/// Este usa un token interno que cancela la búsqueda inmediatamente, a diferencia del token del punto anterior que 
		/// es para la espera
		/// </summary>
		/// <param name="ct"></param>
		private async void AutoCompleteCallToken(CancellationToken ct)
		{
			IEnumerable<SuggestSearch> collection = null;
			try
			{
				collection = new List<SuggestSearch>();
				// Blank text skips the request and publishes an empty list, which clears the
				// suggestions.
				if (!string.IsNullOrWhiteSpace(textToSearch))
				{
					await ExecuteInternetBoundAsync(async () =>
					{
						collection = await WebApiProvider.SuggestSearch(textToSearch);
					});
				}
				
				// Thrown after the request returns, so a search that was superseded while in
				// flight never updates MySuggestions.
				ct.ThrowIfCancellationRequested();

				// MySuggestions is bound to the UI, so it is set on the main thread; this method
				// runs inside Task.Run.
				Device.BeginInvokeOnMainThread(() =>
				{
					MySuggestions = new ObservableCollection<SuggestSearch>(collection);
				});
			}
			catch (Exception)
			{
			}
		}
		#endregion Private Methods

		#region private methods

		/// <summary>
		/// Compares by count, then by Value in order; a reordered list counts as changed. Expects
		/// myHistory to be non-null, which ClearBindingContext breaks until the next non-refresh
		/// Preload.
		/// </summary>
		private bool HistoryHasChanged(List<SuggestSearch> updatedHistory)
		{
			bool listChanged = false;
			if (updatedHistory.Count != myHistory.Count)
			{
				listChanged = true;
			}
			else
			{
				for (var i = 0; i < updatedHistory.Count; i++)
				{
					if (myHistory[i].Value != updatedHistory[i].Value)
					{
						listChanged = true;
						break;
					}
				}
			}
			return listChanged;
		}

		#endregion
	}
}
