/*
 * Shows a user's pending follow requests as a paged list, lets each be accepted, rejected or
 * opened as a profile, and reports how many were answered when leaving. Preload fetches the first
 * page into preloadData, and Load must run afterwards to copy it into Requests and clear IsBusy.
 * Later pages are appended by the load-more command while morePages is true. The select, accept
 * and reject commands share the IsSilentlyBusy flag, so only one of them runs at a time.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Services;
namespace Selritro.Core.ViewModel {
	public class FollowRequestsViewModel : ViewModelBase {
		private readonly IMailboxService mailboxService;

		/// <summary>
		/// Holds the first page only between Preload and Load; Load reads it without a null check
		/// and then clears it.
		/// </summary>
		private IEnumerableWithCount<UserData> preloadData;

		private RangeEnabledObservableCollection<UserData> requests;
		/// <summary>
		/// Incremented once per accept or reject tap that passes the busy check, before the request
		/// is sent.
		/// </summary>
		private int answeredRequests;

		private int pageNumber = 1;
		private bool morePages;

		private EmptyInfo emptyInfoToShow;
		public RangeEnabledObservableCollection<UserData> Requests {
			get => requests;
			set {
				requests = value;
				RaisePropertyChanged(nameof(Requests));
			}
		}

		public EmptyInfo EmptyInfoToShow {
			get => emptyInfoToShow;
			set {
				emptyInfoToShow = value;
				RaisePropertyChanged(nameof(EmptyInfoToShow));
			}
		}

		private Command loadMoreItemCommand;
		public Command LoadMoreItemCommand { get => loadMoreItemCommand; }

		private Command<UserData> itemSelectedCommand;
		public Command ItemSelectedCommand { get => itemSelectedCommand; }

		private Command<UserData> acceptRequestCommand;
		public Command AcceptRequestCommand { get => acceptRequestCommand; }

		private Command<UserData> rejectRequestCommand;
		public Command RejectRequestCommand { get => rejectRequestCommand; }

		public FollowRequestsViewModel() {
			mailboxService = DependencyService.Get<IMailboxService>();
			InitializeCommands();
		}

		private void InitializeCommands() {
			loadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
			itemSelectedCommand = new Command<UserData>(async selectedItem => await ItemSelectedCommandExecute(selectedItem));
			acceptRequestCommand = new Command<UserData>(async user => await AcceptRequestCommandExecute(user));
			rejectRequestCommand = new Command<UserData>(async user => await RejectRequestCommandExecute(user));
		}

		public override async Task<bool> CanGoBack() {
			// The answered count is handed to the mailbox service under a fixed key, and
			// navigation back is always allowed.
			mailboxService.Add("ANSWERED_FOLLOW_REQUESTS", answeredRequests);
			return await Task.FromResult(true);
		}

		public override async Task<bool> Preload(bool refresh) {
			IsBusy = true;
			EnableMasterMenu(false);
			await ExecuteAndWaitForLoad(async () => {
				preloadData = await WebApiProvider.GetFollowRequestsAsync(pageNumber);
			});
			return preloadData != null;
		}

		public override void Load() {
			// An empty first page leaves Requests null; the load-more command then creates the
			// collection instead of appending to it.
			if (preloadData.Items != null && preloadData.Items.Any()) {
				Requests = new RangeEnabledObservableCollection<UserData>(preloadData.Items);
			}
			morePages = preloadData.MorePages;
			IsBusy = false;
			preloadData = null;
		}

		private async Task LoadMoreItemCommandExecute() {
			// IsBusy stays true from Preload until Load, so no further page is fetched before the
			// first one is shown.
			if (morePages && !IsBusy) {
                // The page number moves forward before the fetch and steps back if the fetch
                // fails, so that page is tried again.
                pageNumber++;
				IEnumerableWithCount<UserData> collectionWithCount = null;
                await ExecuteInternetBoundAsync(async () => {
					collectionWithCount = await WebApiProvider.GetFollowRequestsAsync(pageNumber);
				});
				// For example, after Load pageNumber is 1, this call requests page 2, and a null
				// result sets it back to 1.
				if (collectionWithCount == null) {
					pageNumber--;
				}
				if (collectionWithCount != null) {
					morePages = collectionWithCount.MorePages;
					if (collectionWithCount.Items != null) {
						if (requests != null) {
							// Collection changes are posted to the main thread; the else branch
							// goes through the Requests setter so that replacing the collection
							// raises a change notification.
							Device.BeginInvokeOnMainThread(() => { requests.AddRange(collectionWithCount.Items); });
						}
						else {
							Device.BeginInvokeOnMainThread(() => { Requests = new RangeEnabledObservableCollection<UserData>(collectionWithCount.Items); });
						}
					}
				}
			}
		}

		private async Task ItemSelectedCommandExecute(UserData selectedItem) {
			// Taps that arrive while another select, accept or reject is running are ignored
			// rather than queued.
			if (!IsSilentlyBusy) {
				IsSilentlyBusy = true;
				await NavigationService.PushAsync<UserProfileViewModel>(vm => {
					vm.UserId = selectedItem.Id;
					vm.ForceLoad = true;
				});
				IsSilentlyBusy = false;
			}
		}

		private async Task AcceptRequestCommandExecute(UserData user) {
			if (!IsSilentlyBusy) {
				IsSilentlyBusy = true;
				answeredRequests++;
				await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
					await WebApiProvider.AcceptFollowRequestAsync(user.Id);
				});
				IsSilentlyBusy = false;
			}
		}

		private async Task RejectRequestCommandExecute(UserData user) {
			if (!IsSilentlyBusy) {
				IsSilentlyBusy = true;
				answeredRequests++;
				await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
					await WebApiProvider.RejectFollowRequestAsync(user.Id);
				});
				IsSilentlyBusy = false;
			}
		}
	}
}
