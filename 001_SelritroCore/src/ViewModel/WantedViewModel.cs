/*
 * Shows a user's "wanted" list, page by page, from WebApiProvider.GetUserWishlistAsync. Header
 * must be set first. Preload then fetches a page into preloadData, and Load moves it into
 * CollectionItemList or EmptyInfoToShow and clears it. LoadMoreItemCommand appends later pages
 * while morePages is true. ChangeOrderCommand saves a new order and reloads page 1. Owner and
 * visitor are told apart by comparing header.Id with CurrentUserLogged.Id: visitors always get
 * Alphabetical order, no action icons, and no share or reorder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
	public class WantedViewModel : ViewModelBase
	{
		#region Constants

		public const string ShareMenuOption = "Share";

		#endregion

		#region Private Properties

		private readonly ISettingsService settingsService;
		private readonly IFirebaseAnalyticService firebaseAnalyticsService;

		/// <summary>
		/// pageNumber is the 1-based index of the last page requested. morePages is copied from the
		/// latest response.
		/// </summary>
		private int pageNumber = 1;
		private bool morePages = true;

		/// <summary>
		/// Filled by Preload, then read and set back to null by Load. Load needs it to be non-null,
		/// which Preload signals by returning true.
		/// </summary>
		private IEnumerableWithCount<CollectionItem> preloadData;

		#endregion

		#region Public Properties

		private ObservableCollection<CollectionItem> collectionItemList;
		/// <summary>
		/// Always replaced with a new collection rather than changed in place, so every update
		/// raises a change notification through this setter.
		/// </summary>
		public ObservableCollection<CollectionItem> CollectionItemList
		{
			get
			{
				return collectionItemList;
			}
			set
			{
				collectionItemList = value;
				RaisePropertyChanged("CollectionItemList");
			}
		}

		private EmptyInfo emptyInfoToShow;
		public EmptyInfo EmptyInfoToShow
		{
			get
			{
				return emptyInfoToShow;
			}
			set
			{
				emptyInfoToShow = value;
				RaisePropertyChanged("EmptyInfoToShow");
			}
		}

		private WantedHeader header;
		/// <summary>
		/// Title, NavBarAction, ShareAction and IsSelf all read header, so they are notified here.
		/// Header must be set before any of them, or Preload, is read.
		/// </summary>
		public WantedHeader Header
		{
			get
			{
				return header;
			}
			set
			{
				header = value;

				RaisePropertyChanged("Header");
				RaisePropertyChanged("Title");
				RaisePropertyChanged("NavBarAction");
				RaisePropertyChanged("ShareAction");
				RaisePropertyChanged("IsSelf");
			}
		}

		private bool showOrderMenu;
		public bool ShowOrderMenu
		{
			get
			{
				return showOrderMenu;
			}
			set
			{
				showOrderMenu = value;
				RaisePropertyChanged("ShowOrderMenu");
			}
		}

		public string Title
		{
			get
			{
				// A visitor sees UserProfileWanted formatted with the owner's nickname; the owner
				// sees Wanted.
				return (header.Id != CurrentUserLogged.Id) ? string.Format(Strings.Strings.UserProfileWanted, header.NickName) : Strings.Strings.Wanted;
			}
		}

		public string Subtitle
		{
			get
			{
				// Null for visitors.
				return (header.Id != CurrentUserLogged.Id) ? null : Strings.Strings.WantedSubtitle;
			}
		}

		public string NavBarAction
		{
			get
			{
				// The icon name only for the owner, null for visitors.
				return ShowActionIcon("nav_order.png");
			}
		}

		public string ShareAction
		{
			get
			{
				return ShowActionIcon("share_gray.png");
			}
		}

		public bool IsSelf
		{
			get
			{
				return header.Id == CurrentUserLogged.Id;
			}
		}

		#endregion

		#region Commands

		public Command ShowOrderMenuCommand
		{
			get;
			private set;
		}

		public Command<int> ChangeOrderCommand
		{
			get;
			private set;
		}

		public Command LoadMoreItemCommand
		{
			get;
			private set;
		}

		public Command<CollectionItem> ItemTapCommand
		{
			get;
			private set;
		}

		public Command ShareCommand
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		public WantedViewModel()
		{
			settingsService = DependencyService.Get<ISettingsService>();
			firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

			InitializeCommands();
		}

		#endregion

		#region ViewModelBase implementation

		/// <summary>
		/// With refresh the page resets to 1. Without it the current pageNumber is kept, which
		/// after paging is the last page loaded. The owner's saved order is used only on the
		/// owner's own list. Returns true only when data arrived.
		/// </summary>
		public async override Task<bool> Preload(bool refresh)
		{
			EnableMasterMenu(false);
			ForceLoad = false;
			IsBusy = true;

			if (refresh)
			{
				pageNumber = 1;
			}

			await ExecuteAndWaitForLoad(async delegate
			{
				// load data async, so no need to inform
				var preload1 = await WebApiProvider.GetUserWishlistAsync(header.Id, pageNumber, (header.Id == CurrentUserLogged.Id) ? CurrentUserLogged.WishlistOrder : WishlistOrder.Alphabetical);
				preloadData = preload1;
			});

			return (preloadData != null);
		}

		/// <summary>
		/// While the order menu is open, a back press only closes it and returns false. The next
		/// press is allowed through.
		/// </summary>
		public async override Task<bool> CanGoBack()
		{
			if (ShowOrderMenu)
			{
				// dismiss order menu
				ShowOrderMenu = false;
				return await Task.FromResult(false);
			}

			return await Task.FromResult(true);
		}

		#endregion

		#region Public Methods

		public override void Load()
		{
			// precheck to works
			morePages = preloadData.MorePages;

			if (preloadData.Items != null && preloadData.Items.Any())
			{
				// With no items and no EmptyInfo, both properties keep their previous values.
				CollectionItemList = new ObservableCollection<CollectionItem>(preloadData.Items);
			}
			else if (preloadData.EmptyInfo != null)
			{
				EmptyInfoToShow = new EmptyInfo()
				{
					Title = preloadData.EmptyInfo.Title,
					Image = preloadData.EmptyInfo.Image,
					Message = preloadData.EmptyInfo.Message,
					ButtonAction = preloadData.EmptyInfo.ButtonAction
				};
			}
			preloadData = null;

			// IsBusy was set in Preload. Clearing it here is what lets LoadMoreItemCommand page.
			IsBusy = false;

			// firebase event in user profile
			if (header.Id == CurrentUserLogged.Id)
			{
				var eventProps = new Dictionary<string, string>() { { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyWanted } };
				firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventProps);
			}
		}

		#endregion

		#region Initializer

		private void InitializeCommands()
		{
			ShowOrderMenuCommand = new Command(ShowOrderMenuCommandExecute);
			// Each async command runs its task method through an async lambda.
			LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
			ChangeOrderCommand = new Command<int>(async (i) => await ChangeOrderCommandExecute(i));
			ItemTapCommand = new Command<CollectionItem>(async (selectedItem) => await ItemTapCommandExecute(selectedItem));
			ShareCommand = new Command(async () => await ShareCommandExecute());
		}

		#endregion

		#region Command methods

		private void ShowOrderMenuCommandExecute()
		{
			// show action sheet
			ShowOrderMenu = true;
		}

		private async Task LoadMoreItemCommandExecute()
		{
			// Starts as null; a failed request leaves it null, which the checks below cover.
			IEnumerableWithCount<CollectionItem> collectionWithCount = null;

			// The IsBusy check blocks paging while the first load or a reorder is running. The
			// page number advances before the request is made and steps back if it fails.
			if (morePages && !IsBusy)
			{
				pageNumber++;

				// For example, page 2 becomes 3 for this request and falls back to 2 if the
				// request returns nothing.
				await ExecuteInternetBoundAsync(async delegate
				{
					var collectionWithCount1 = await WebApiProvider.GetUserWishlistAsync(header.Id, pageNumber, (header.Id == CurrentUserLogged.Id) ? CurrentUserLogged.WishlistOrder : WishlistOrder.Alphabetical);
					collectionWithCount = collectionWithCount1;
				});

				if (collectionWithCount != null)
				{
					morePages = collectionWithCount.MorePages;

					if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
					{
						var finalList = new List<CollectionItem>();
						// The current list can be null after an empty first page or a reorder. For
						// example, 20 loaded items plus 20 new ones give a new 40-item collection.
						finalList.AddRange(collectionItemList ?? Enumerable.Empty<CollectionItem>());
						finalList.AddRange(collectionWithCount.Items);
						CollectionItemList = new ObservableCollection<CollectionItem>(finalList);
					}
				}
				else
				{
					pageNumber--;
				}
			}
		}

		/// <summary>
		/// IsSilentlyBusy ignores taps while a push is in progress. TypeId is cast to
		/// CollectionItemType: Collection and Comic open their detail pages with ForceLoad set,
		/// while Gallery and any other value do nothing.
		/// </summary>
		private async Task ItemTapCommandExecute(CollectionItem selectedItem)
		{
			if (!IsSilentlyBusy)
			{
				IsSilentlyBusy = true;

				switch ((CollectionItemType)selectedItem.TypeId)
				{
					case CollectionItemType.Collection:
						await NavigationService.PushAsync<SerieDetailViewModel>(delegate (SerieDetailViewModel vm)
						{
							vm.SerieHeader = selectedItem;
							vm.ForceLoad = true;
						});
						break;
					case CollectionItemType.Comic:
						await NavigationService.PushAsync<ComicDetailViewModel>(delegate (ComicDetailViewModel vm)
						{
							vm.ComicHeader = selectedItem;
							vm.ForceLoad = true;
						});
						break;
					case CollectionItemType.Gallery:
						// not implemented
						break;
				}

				IsSilentlyBusy = false;
			}
		}

		/// <summary>
		/// The menu always closes first. Negative values change nothing. A reorder runs only for
		/// the owner, only when the order actually differs, and only while not busy. The list is
		/// cleared before saving, so if the save fails no list is shown after IsBusy returns to
		/// false.
		/// </summary>
		private async Task ChangeOrderCommandExecute(int order)
		{
			ShowOrderMenu = false;

			if (order > -1)
			{
				var newOrder = (WishlistOrder)order;
				if (newOrder != CurrentUserLogged.WishlistOrder && !IsBusy && header.Id == CurrentUserLogged.Id)
				{
					IsBusy = true;
					CollectionItemList = null;

					ApiResult<WishlistOrder> result = null;

					await ExecuteInternetBoundAsync(async delegate
					{
						// save new order
						var result1 = await WebApiProvider.SetUserWishlistOrderAsync(newOrder);
						result = result1;
					});

					if (result != null && result.Success)
					{
						// save new order in storage
						CurrentUserLogged.WishlistOrder = newOrder;
						// The saved user is stored again so the new order is used by later Preload
						// and paging calls.
						settingsService.SecureStoreSave<UserLogged>(CommonSettings.SETTING_USER_DATA, CurrentUserLogged);

						var collectionWithCount = new IEnumerableWithCount<CollectionItem>();

						// reload data
						pageNumber = 1;

						// The delegate can replace the empty instance with null, which the check
						// below covers.
						await ExecuteInternetBoundAsync(async delegate
						{
							// load data async, so no need to inform
							var collectionWithCount1 = await WebApiProvider.GetUserWishlistAsync(header.Id, pageNumber, CurrentUserLogged.WishlistOrder);
							collectionWithCount = collectionWithCount1;
						});

						if (collectionWithCount != null)
						{
							morePages = collectionWithCount.MorePages;

							if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
							{
								CollectionItemList = new ObservableCollection<CollectionItem>(collectionWithCount.Items);
							}
							else if (collectionWithCount.EmptyInfo != null)
							{
								EmptyInfoToShow = new EmptyInfo()
								{
									Title = collectionWithCount.EmptyInfo.Title,
									Image = collectionWithCount.EmptyInfo.Image,
									Message = collectionWithCount.EmptyInfo.Message,
									ButtonAction = collectionWithCount.EmptyInfo.ButtonAction
								};
							}
						}
					}

					IsBusy = false;
				}
			}
		}

		private async Task ShareCommandExecute()
		{
			// Only the owner can share. The link is SELRITRO_WEB, "/", the nickname and "/wanted";
			// for nickname "ana" it ends in "/ana/wanted".
			if (!IsSilentlyBusy && header.Id == CurrentUserLogged.Id)
			{
				IsSilentlyBusy = true;

				// share to native selector
				await Share.RequestAsync(new ShareTextRequest
				{
					Uri = string.Concat(CommonSettings.SELRITRO_WEB, "/", CommonSettings.CurrentUserLogged.NickName, "/wanted"),
					Title = string.Format(Strings.Strings.ShareUserWanted, CommonSettings.CurrentUserLogged.NickName)
				});

				// log analytics event
				var eventProps = new Dictionary<string, string>() { { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Wanted } };
				// Logged after the share sheet's task completes.
				firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, eventProps);

				IsSilentlyBusy = false;
			}
		}

		/// <summary>
		/// Returns null for visitors and the icon name for the owner.
		/// </summary>
		private string ShowActionIcon(string icon)
		{
			return (header.Id != CurrentUserLogged.Id) ? null : icon;
		}

		#endregion
	}
}
