/*
 * Drives a user profile page: it loads one user's details and collection summary, exposes them as
 * bindable properties, and handles follow, block, unblock, share and navigation actions. Loading
 * runs in two phases. Preload fetches the user, and the summary only when the relation is Visible,
 * into staging fields. Load then moves them into User and the strip collections through
 * SetCollectionSummary and clears IsBusy. FollowState, IsMyself and the Show flags are computed
 * from User and its CurrentUserRelation, so the code raises their notifications by hand after its
 * changes. Follow, block and unblock update User locally on the main thread before calling the web
 * API, and most commands share IsBusy to ignore taps while another action runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.ViewModel
{
	public class UserProfileViewModel : ViewModelBase
    {
		#region Constants

		/// <summary>
		/// These strings are what FollowState returns; UserButtonCommandExecute and ChangeFollowing
		/// compare against them by value to choose an action.
		/// </summary>
		public static readonly string STATE_FOLLOWING_SELF = "Self";
		public static readonly string STATE_FOLLOWING_NONE = "None";
		public static readonly string STATE_FOLLOWING_FOLLOWING = "Following";
		public static readonly string STATE_FOLLOWING_PENDING = "Pending";
		public static readonly string STATE_FOLLOWING_BLOCKED = "Blocked";

		/// <summary>
		/// Matches the FollowState property name; state changes raise it by hand because
		/// FollowState has no setter to do so.
		/// </summary>
		public const string FOLLOW_STATE_PROPERTY_NAME = "FollowState";

		/// <summary>
		/// These values are the strings OptionSelectedCommand receives; any other string only hides
		/// the menu.
		/// </summary>
		public const string BLOCK_MENU_OPTION = "Block";
		public const string UNBLOCK_MENU_OPTION = "Unblock";
		public const string SHARE_MENU_OPTION = "Share";

		/// <summary>
		/// Target length for the library, wanted and dedications strips: SetCollectionSummary pads
		/// non-empty lists shorter than this up to exactly this many items.
		/// </summary>
		private const int ITEM_COUNT = 30;

		#endregion

		#region Services

		private readonly IDialogService dialogService;
		private readonly IToastService toastService;
		private readonly IFirebaseAnalyticService firebaseAnalyticsService;

		#endregion

		#region Fields

		private int userId;
		/// <summary>
		/// preloadUser and preloadSummary hold what Preload fetched until Load hands them to User
		/// and SetCollectionSummary, so bound properties stay untouched while the fetch runs.
		/// </summary>
		private UserDetail preloadUser;
		private ObservableCollection<CollectionHeader> preloadSummary;
		private UserDetail user;

		private List<CollectionItem> lists;
		private RangeEnabledObservableCollection<CollectionItem> libraryComics;
		private RangeEnabledObservableCollection<CollectionItem> wantedComics;
		private RangeEnabledObservableCollection<CollectionItem> dedications;

		private bool userLoaded;
		private bool noLists;
		private bool showDialogMenu;

		private int userLikeListsCount;
		private string userLikeListsString;

		private string libraryEmptyMessage;
		private string wantedEmptyMessage;
		private string dedicationsEmptyMessage;
		private string listsEmptyMessage;

		#endregion

		#region Constructor

		public UserProfileViewModel()
		{
			// Services are resolved once here, and the commands are created before any page can
			// bind to them.
			dialogService = DependencyService.Get<IDialogService>();
			toastService = DependencyService.Get<IToastService>();
			firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

			InitializeCommands();
		}

		#endregion

		#region Properties

		public int UserId
		{
			set
			{
				userId = value;
				RaisePropertyChanged(nameof(UserId));
			}
			get
			{
				return userId;
			}
		}

		public UserDetail User
		{
			set
			{
				user = value;
				RaisePropertyChanged(nameof(User));
				// IsMyself, FollowState, ShowDedications and both menu flags are computed from
				// User, so replacing it must notify each of them as well.
				RaisePropertyChanged(nameof(IsMyself));
				RaisePropertyChanged(FOLLOW_STATE_PROPERTY_NAME);
                RaisePropertyChanged(nameof(ShowDedications));
                RaisePropertyChanged(nameof(ShowBlockMenuOption));
				RaisePropertyChanged(nameof(ShowUnblockMenuOption));
			}
			get
			{
				return user;
			}
		}

		public bool UserLoaded
		{
			set
			{
				userLoaded = value;
				RaisePropertyChanged(nameof(UserLoaded));
			}
			get
			{
				return userLoaded;
			}
		}

		public RangeEnabledObservableCollection<CollectionItem> LibraryComics
		{
			set
			{
				libraryComics = value;
				RaisePropertyChanged(nameof(LibraryComics));
			}
			get
			{
				return libraryComics;
			}
		}

		public RangeEnabledObservableCollection<CollectionItem> WantedComics
		{
			set
			{
				wantedComics = value;
				RaisePropertyChanged(nameof(WantedComics));
			}
			get
			{
				return wantedComics;
			}
		}

		public RangeEnabledObservableCollection<CollectionItem> Dedications
		{
			set
			{
				dedications = value;
				RaisePropertyChanged(nameof(Dedications));
				// ShowDedications requires Dedications to be non-null, so a new collection can
				// switch the section on.
				RaisePropertyChanged(nameof(ShowDedications));
			}
			get
			{
				return dedications;
			}
		}

		public List<CollectionItem> Lists
		{
			set
			{
				lists = value;
				RaisePropertyChanged(nameof(Lists));
			}
			get
			{
				return lists;
			}
		}

		public String FollowState
		{
			get
			{
				// Order matters. The own profile wins, and a null User counts as self through
				// IsMyself, so User is not read before Load. An active follow comes next, then the
				// relation. Visible, Hidden, AmBlocked and any other relation fall through to
				// None. Example: a private user with a pending request has Following false and
				// relation Pending, which gives Pending.
				if (IsMyself)
				{
					return STATE_FOLLOWING_SELF;
				}
				else if (User.Following)
				{
					return STATE_FOLLOWING_FOLLOWING;
				}
				switch ((UserRelation)User.CurrentUserRelation)
				{
					case UserRelation.Pending:
						return STATE_FOLLOWING_PENDING;
					case UserRelation.IsBlocked:
						return STATE_FOLLOWING_BLOCKED;
				}
				return STATE_FOLLOWING_NONE;
			}
		}

		public int UserLikeListsCount
		{
			set
			{
				userLikeListsCount = value;
				RaisePropertyChanged(nameof(UserLikeListsCount));
			}
			get
			{
				return userLikeListsCount;
			}
		}

		public String UserLikeListsString
		{
			get
			{
				return userLikeListsString;
			}
			set
			{
				userLikeListsString = value;
				RaisePropertyChanged(nameof(UserLikeListsString));
			}
		}

		public String LibraryEmptyMessage
		{
			get
			{
				return libraryEmptyMessage;
			}
			set
			{
				libraryEmptyMessage = value;
				RaisePropertyChanged(nameof(LibraryEmptyMessage));
			}
		}

		public String WantedEmptyMessage
		{
			get
			{
				return wantedEmptyMessage;
			}
			set
			{
				wantedEmptyMessage = value;
				RaisePropertyChanged(nameof(WantedEmptyMessage));
			}
		}

		public String DedicationsEmptyMessage
		{
			get
			{
				return dedicationsEmptyMessage;
			}
			set
			{
				dedicationsEmptyMessage = value;
				RaisePropertyChanged(nameof(DedicationsEmptyMessage));
				// Also announces the DedicationsHeight name, so anything bound to it re-reads
				// after the message changes.
				RaisePropertyChanged("DedicationsHeight");
			}
		}

		public String ListsEmptyMessage
		{
			get
			{
				return listsEmptyMessage;
			}
			set
			{
				listsEmptyMessage = value;
				RaisePropertyChanged(nameof(ListsEmptyMessage));
			}
		}

		public bool NoLists
		{
			set
			{
				noLists = value;
				RaisePropertyChanged(nameof(NoLists));
			}
			get
			{
				return noLists;
			}
		}

		public bool ShowDialogMenu
		{
			set
			{
				showDialogMenu = value;
				RaisePropertyChanged(nameof(ShowDialogMenu));
			}
			get
			{
				return showDialogMenu;
			}
		}

		public bool IsMyself
		{
			get
			{
				// True while User is still null, which keeps FollowState from dereferencing User
				// before Load assigns it.
				return User == null || CurrentUserLogged.Id == User.Id;
			}
		}

		public bool ShowDedications
		{
			get
			{
				// Dedications show only for a Visible relation; Block and the unfollow path raise
				// this after changing the relation.
				return Dedications != null && ((UserRelation)User.CurrentUserRelation) == UserRelation.Visible;
			}
		}

		public bool ShowBlockMenuOption
		{
			get
			{
				// The block option appears only for another user whose relation is neither
				// IsBlocked nor AmBlocked. These flags are computed, so
				// ShowDialogMenuCommandExecute raises them before opening the menu.
				return !IsMyself &&
					   User != null &&
					   ((UserRelation)User.CurrentUserRelation) != UserRelation.IsBlocked &&
					   ((UserRelation)User.CurrentUserRelation) != UserRelation.AmBlocked;
			}
		}

		public bool ShowUnblockMenuOption
		{
			get
			{
				// Offered only for the IsBlocked relation, while the block option excludes it, so
				// block and unblock are never shown together.
				return !IsMyself &&
					   User != null &&
					   ((UserRelation)User.CurrentUserRelation) == UserRelation.IsBlocked &&
					   ((UserRelation)User.CurrentUserRelation) != UserRelation.AmBlocked;
			}
		}

		public Command<CollectionItem> ItemSelectedCommand { get; private set; }
		public Command UserButtonCommand { get; private set; }

		public Command<String> OptionSelectedCommand { get; private set; }
		public Command ShowDialogMenuCommand { get; private set; }

		public Command NavigateToFollowingCommand { get; private set; }
		public Command NavigateToUserLibraryCommand { get; private set; }
		public Command NavigateToUserWantedCommand { get; private set; }
		public Command NavigateToUserDedicationsCommand { get; private set; }
		public Command NavigateToCreatedListsCommand { get; private set; }
		public Command NavigateToFavoriteListsCommand { get; private set; }
		public Command<CollectionItem> NavigateToListCommand { get; private set; }

		#endregion

		#region Navigation Methods

		/// <summary>
		/// Fetches the user first, and asks for the collection summary only when the relation is
		/// Visible. A profile the viewer may not see loads without strips. Returning false when
		/// no user came back lets the caller stop before Load.
		/// </summary>
		public override async Task<bool> Preload(bool refresh)
		{
			// IsBusy is set here and stays true until Load clears it, which covers the gap between
			// the fetch and the handoff.
			EnableMasterMenu(false);
			ForceLoad = false;
			IsBusy = true;

			await ExecuteAndWaitForLoad(async () =>
			{
				// The result goes to preloadUser rather than User. The summary is requested only
				// for a Visible relation; otherwise preloadSummary is not assigned here.
				preloadUser = await WebApiProvider.GetUserDetailAsync(userId);
				if (preloadUser != null && ((UserRelation)preloadUser.CurrentUserRelation) == UserRelation.Visible)
				{
					preloadSummary = await WebApiProvider.GetUserCollectionSummarytAsync(userId);
				}
			});

			return preloadUser != null;
		}

		public override void Load()
		{
			// Hands the staged user and summary to the bound properties and clears the staging
			// fields, so each Load consumes what the preceding Preload fetched. A second Load
			// without a new Preload would set User to null.
			User = preloadUser;
			preloadUser = null;

			SetCollectionSummary(preloadSummary);
			preloadSummary = null;

			// The logged screen name depends on whether the profile belongs to the signed-in user.
			Dictionary<string, string> firebaseParams = new Dictionary<string, string>();
			if (userId == CurrentUserLogged.Id)
			{
				firebaseParams.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyProfile);
			}
			else
			{
				firebaseParams.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.UserProfile);
			}
			firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, firebaseParams);

			OnModelLoaded(this);
			// IsBusy is cleared here to match the set in Preload, and UserLoaded goes true last,
			// after the collections are in place.
			IsBusy = false;
			UserLoaded = true;
		}

		private async Task RefreshCollectionSummary()
		{
			// Reloads the strips after an unblock. collection starts empty, so for a relation
			// other than Visible an empty summary reaches SetCollectionSummary and changes
			// nothing. A null result from the API is skipped. Property changes, analytics and
			// UserLoaded are applied on the main thread.
			if (User != null)
			{
				var collection = new ObservableCollection<CollectionHeader>();
				if (((UserRelation)User.CurrentUserRelation) == UserRelation.Visible)
				{
					await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
					{
						collection = await WebApiProvider.GetUserCollectionSummarytAsync(UserId);
					});
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					if (collection != null)
					{
						SetCollectionSummary(collection);
					}

					Dictionary<string, string> firebaseParams = new Dictionary<string, string>();
					if (UserId == CurrentUserLogged.Id)
					{
						firebaseParams.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyProfile);
					}
					else
					{
						firebaseParams.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.UserProfile);
					}
					firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, firebaseParams);

					OnModelLoaded(this);
					UserLoaded = true;
				});
			}
		}

		private void SetCollectionSummary(ObservableCollection<CollectionHeader> summary)
		{
			if (summary != null)
			{
				foreach (var item in summary)
				{
					// The header's Id picks the strip it fills, and headers with other Ids are
					// ignored. A summary that lacks a given header leaves that strip as it was.
					switch ((WebApiId)item.Id)
					{
						case WebApiId.AllUserCollection:
							// Pads the server list in place with blank items up to ITEM_COUNT, so
							// a strip with 12 entries gains 18 and holds 30. An empty list stays
							// empty, and one longer than 30 is left as is.
							if (item.SummaryItems.Count > 0 && item.SummaryItems.Count <= ITEM_COUNT)
							{
								int listCount = item.SummaryItems.Count;
								for (int i = 0; i < ITEM_COUNT - listCount; i++)
								{
									item.SummaryItems.Add(new CollectionItem());
								}
							}
							LibraryComics = new RangeEnabledObservableCollection<CollectionItem>(item.SummaryItems);
							LibraryEmptyMessage = item.EmptyMessage;
							break;
						case WebApiId.AllUserWanted:
							// Same padding rule as the library strip.
							if (item.SummaryItems.Count > 0 && item.SummaryItems.Count <= ITEM_COUNT)
							{
								int listCount = item.SummaryItems.Count;
								for (int i = 0; i < ITEM_COUNT - listCount; i++)
								{
									item.SummaryItems.Add(new CollectionItem());
								}
							}
							WantedComics = new RangeEnabledObservableCollection<CollectionItem>(item.SummaryItems);
							WantedEmptyMessage = item.EmptyMessage;
							break;
						case WebApiId.AllMyDedications:
							// Same padding rule as the library strip.
							if (item.SummaryItems.Count > 0 && item.SummaryItems.Count <= ITEM_COUNT)
							{
								int listCount = item.SummaryItems.Count;
								for (int i = 0; i < ITEM_COUNT - listCount; i++)
								{
									item.SummaryItems.Add(new CollectionItem());
								}
							}
							Dedications = new RangeEnabledObservableCollection<CollectionItem>(item.SummaryItems);
							DedicationsEmptyMessage = item.EmptyMessage;
							RaisePropertyChanged(nameof(ShowDedications));
							break;
						case WebApiId.AllUserLists:
							Lists = item.SummaryItems;
							ListsEmptyMessage = item.EmptyMessage;
							// Description must hold an integer here, since int.Parse throws
							// otherwise. A count of 1 picks the singular string: "1" gives 1
							// followed by UserLikeListsCountSingle, and "3" gives 3 followed by
							// UserLikeListsCount.
							UserLikeListsCount = int.Parse(item.Description);
							UserLikeListsString = $"{UserLikeListsCount} {((UserLikeListsCount == 1) ? Strings.Strings.UserLikeListsCountSingle : Strings.Strings.UserLikeListsCount)}";
							// NoLists is true only when there are no created lists and no liked
							// lists; NavigateToCreatedListsCommandExecute checks it.
							if (Lists.Count == 0 && UserLikeListsCount == 0)
							{
								NoLists = true;
							}
							else
							{
								NoLists = false;
							}
							break;
					}
				}
			}
		}

		public override async Task<bool> CanGoBack()
		{
			// A back press while the option menu is open only closes the menu and cancels the
			// navigation; the next back press proceeds.
			if (ShowDialogMenu)
			{
				ShowDialogMenu = false;
				return await Task.FromResult(false);
			}
			return await Task.FromResult(true);
		}

		#endregion

		#region Commands

		private void InitializeCommands()
		{
			// Each command wraps an async body in a lambda, so its work is awaited inside the
			// handler.
			UserButtonCommand = new Command(async () => await UserButtonCommandExecute());
			ItemSelectedCommand = new Command<CollectionItem>(async (CollectionItem seletedItem) => await SelectedItemCommandExecute(seletedItem));
			OptionSelectedCommand = new Command<String>(async (String o) => await OptionSelectedCommandExecute(o));
			ShowDialogMenuCommand = new Command(() => ShowDialogMenuCommandExecute());

			NavigateToUserLibraryCommand = new Command(async () => await NavigateToUserLibraryCommandExecute());
			NavigateToUserWantedCommand = new Command(async () => await NavigateToUserWantedCommandExecute());
			NavigateToUserDedicationsCommand = new Command(async () => await NavigateToUserDedicationsCommandExecute());
			NavigateToFollowingCommand = new Command(async () => await NavigateToFollowingCommandExecute());
			NavigateToCreatedListsCommand = new Command(async () => await NavigateToCreatedListsCommandExecute());
			NavigateToFavoriteListsCommand = new Command(async () => await NavigateToFavoriteListsCommandExecute());
			NavigateToListCommand = new Command<CollectionItem>(async (CollectionItem i) => await NavigateToListCommandExecute(i));
		}

		private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// Items with Id 0 are ignored, and IsBusy still resets. Collection and comic items
				// push detail pages with copies of the item. Gallery items pass the
				// sensitive-content check for their Pegi value before the full-screen image opens.
				// Other types do nothing.
				if (selectedItem.Id != 0)
				{
					switch ((Models.Enums.CollectionItemType)selectedItem.TypeId)
					{
						case Models.Enums.CollectionItemType.Collection:
							await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
							{
								vm.SerieHeader = selectedItem.Clone();
							});
							break;
						case Models.Enums.CollectionItemType.Comic:
							await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
							{
								vm.ComicHeader = selectedItem.CloneComic();
							});
							break;
						case Models.Enums.CollectionItemType.Gallery:
							await RequestSensitiveContentConsent(selectedItem.Pegi, async () =>
							{
								await NavigationService.PushModalAsync<CoverFullScreenViewModel>((vm) =>
								{
									vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(selectedItem.Image, ImageType.GalleryLarge);
									vm.ShowInfo = true;
								});
							});
							break;
					}
				}
				IsBusy = false;
			}
		}

		private async Task UserButtonCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;

				// FollowState picks the action: the own profile opens editing, Blocked unblocks,
				// and None, Following or Pending go to ChangeFollowing, which follows only from
				// None.
				if (FollowState == STATE_FOLLOWING_SELF)
				{
					await EditProfile();
				}
				else if (FollowState == STATE_FOLLOWING_BLOCKED)
				{
					await Unblock();
				}
				else
				{
					await ChangeFollowing();
				}

				IsBusy = false;
			}
		}

		private async Task ChangeFollowing()
		{
			// follow is true only from None, so Following and Pending both unfollow, the latter
			// cancelling a request. The local change is queued on the main thread first, then the
			// server call is made with the same flag.
			bool follow = FollowState == STATE_FOLLOWING_NONE;

			Device.BeginInvokeOnMainThread(() =>
			{
				if (follow)
				{
					// A private profile only moves to Pending and shows a toast; a public one
					// becomes Following and Visible at once. Example: following a public user
					// turns FollowState from None to Following.
					if (User.IsPrivate)
					{
						User.Following = false;
						User.CurrentUserRelation = (int)UserRelation.Pending;
						toastService.ShowToast(string.Format(Strings.Strings.SentFollowRequestToUser, User.CleanNickname), false);
					}
					else
					{
						User.Following = true;
						User.CurrentUserRelation = (int)UserRelation.Visible;
					}
				}
				else
				{
					// Unfollowing a private profile drops back to Hidden. The cancel-request
					// toast shows only when the user was pending rather than following.
					if (User.IsPrivate)
					{
						User.CurrentUserRelation = (int)UserRelation.Hidden;
						if (!User.Following)
						{
							toastService.ShowToast(Strings.Strings.CancelFollowRequest, false);
						}
					}
					else
					{
						User.CurrentUserRelation = (int)UserRelation.Visible;
					}
					User.Following = false;
					RaisePropertyChanged(nameof(ShowDedications));
				}
				RaisePropertyChanged(FOLLOW_STATE_PROPERTY_NAME);
			});
			await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
			{
				await WebApiProvider.FollowUserAsync(User.Id, follow);
			});
		}

		private async Task OptionSelectedCommandExecute(String option)
		{
			ShowDialogMenu = false;
			// The menu is hidden before the action runs, so an option string matching no case only
			// closes it.
			switch (option)
			{
				case BLOCK_MENU_OPTION:
					await Block();
					break;
				case UNBLOCK_MENU_OPTION:
					await Unblock();
					break;
				case SHARE_MENU_OPTION:
					await Share();
					break;
			}
		}

		private async Task EditProfile()
		{
			// The subscription is made before the modal opens so its message is not missed, and
			// the handler unsubscribes itself after the first message it receives. Only fields
			// that differ from the current user are copied onto User.
			MessagingCenter.Subscribe<EditProfileViewModel, UserEditableProfile>(this, "updateProfile", (EditProfileViewModel sender, UserEditableProfile updatedProfile) =>
			{
				if (updatedProfile != null)
				{
					if (updatedProfile.Avatar != user.Avatar)
					{
						User.Avatar = null;
						User.Avatar = updatedProfile.Avatar;
					}
					if (updatedProfile.Name != user.Name)
					{
						User.Name = updatedProfile.Name;
					}
					if (updatedProfile.Bio != user.Bio)
					{
						User.Bio = updatedProfile.Bio;
					}
				}
				MessagingCenter.Unsubscribe<EditProfileViewModel, UserEditableProfile>(this, "updateProfile");
			});
			await NavigationService.PushModalAsync<EditProfileViewModel>((vm) =>
			{
				// The edit page receives the current user object as its starting data.
				vm.PreloadData = user;
			});
		}

		private async Task Block()
		{
			MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(Strings.Strings.Block, string.Format(Strings.Strings.BlockConfirmation, user.Nickname), MessageBoxButton.OKCancel, Strings.Strings.Block, "Yes", "No", Strings.Strings.Cancel);
			// Nothing changes unless the dialog returns OK.
			if (result == MessageBoxResult.OK)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// The block shows locally first: Following is cleared and the relation becomes
					// IsBlocked, so FollowState turns Blocked and the user button then routes to
					// Unblock.
					User.Following = false;
					User.CurrentUserRelation = (int)UserRelation.IsBlocked;
					RaisePropertyChanged(FOLLOW_STATE_PROPERTY_NAME);
					RaisePropertyChanged(nameof(ShowDedications));
				});
				await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
				{
					await WebApiProvider.BlockUserAsync(User.Id);
				});
			}
		}

		private async Task Unblock()
		{
			string userNickname = user.Nickname;

			// A leading @ is removed for the dialog text only, so @name appears as name.
			if (userNickname.StartsWith("@"))
			{
				userNickname = userNickname.Substring(1);
			}

			MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(Strings.Strings.UnblockUser, string.Format(Strings.Strings.UnblockConfirmation, userNickname), MessageBoxButton.OKCancel, Strings.Strings.Unblock, "Yes", "No", Strings.Strings.Cancel);
			if (result == MessageBoxResult.OK)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// After unblocking, a private profile becomes Hidden and a public one
					// Visible, matching what ChangeFollowing uses for those cases.
					User.CurrentUserRelation = User.IsPrivate ? (int)UserRelation.Hidden : (int)UserRelation.Visible;
					RaisePropertyChanged(FOLLOW_STATE_PROPERTY_NAME);
				});
				await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
				{
					await WebApiProvider.UnblockUserAsync(User.Id);
				});
				// Only public profiles reload their strips, because RefreshCollectionSummary
				// fetches data only for a Visible relation. UserLoaded is cleared first so the
				// page shows loading until the refresh sets it again.
				if (User.IsPrivate == false)
				{
					UserLoaded = false;
					await RefreshCollectionSummary();
				}
			}
		}

		private void ShowDialogMenuCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// ShowBlockMenuOption and ShowUnblockMenuOption are computed, and Block and
				// Unblock do not raise them, so they are refreshed here before each toggle of the
				// menu.
				RaisePropertyChanged(nameof(ShowBlockMenuOption));
				RaisePropertyChanged(nameof(ShowUnblockMenuOption));
				ShowDialogMenu = !ShowDialogMenu;
				IsBusy = false;
			}
		}

		private async Task Share()
		{
			if (!IsBusy)
			{
				IsBusy = true;

				// Sharing is skipped for either blocked relation. The link is the web base address
				// followed by User.Url, and the share event is logged after the share request
				// returns.
				if (((UserRelation)User.CurrentUserRelation) != UserRelation.IsBlocked &&
					((UserRelation)User.CurrentUserRelation) != UserRelation.AmBlocked)
				{
					await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
					{
						Uri = $"{CommonSettings.SELRITRO_WEB}{User.Url}",
						Title = string.Format(Strings.Strings.ShareUserProfile, User.Nickname)
					});

					Dictionary<string, string> firebaseParams = new Dictionary<string, string>();
					firebaseParams.Add(FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Profile);
					firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, firebaseParams);
				}

				IsBusy = false;
			}
		}

		private async Task NavigateToFollowingCommandExecute()
		{
			// && binds tighter than ||, so the page opens for one's own profile, a public profile,
			// or a private one the viewer follows, and never when User.IsBlocked is set. IsBusy is
			// checked only after this gate.
			if (User != null && !User.IsBlocked &&
				(User.Id == CurrentUserLogged.Id || (User.IsPrivate == true && User.Following || User.IsPrivate == false)))
			{
				if (!IsBusy)
				{
					IsBusy = true;
                    await NavigationService.PushAsync<UserFollowingViewModel>((vm) =>
                    {
                        vm.IdUser = UserId;
                    });
                    IsBusy = false;
				}
			}
		}

		private async Task NavigateToUserLibraryCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// A non-empty message means the strip had nothing, so the tap is ignored. The own
				// profile opens MyCollectionViewModel with the master menu disabled; another
				// user's opens UserProfileCollectionViewModel titled with their nickname.
				if (String.IsNullOrEmpty(LibraryEmptyMessage))
				{
					if (UserId == CurrentUserLogged.Id)
					{
						EnableMasterMenu(false);
						await NavigationService.PushAsync<MyCollectionViewModel>();
					}
					else
					{
						await NavigationService.PushAsync<UserProfileCollectionViewModel>((vm) =>
						{
							vm.UserId = UserId;
							vm.Title = string.Format(Strings.Strings.UserProfileCollections, User.CleanNickname);
						});
					}
				}
				IsBusy = false;
			}
		}

		private async Task NavigateToUserWantedCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// Same empty-message gate; the wanted page is keyed by the user's Id and cleaned
				// nickname for both own and other profiles.
				if (String.IsNullOrEmpty(WantedEmptyMessage))
				{
					EnableMasterMenu(false);
					await NavigationService.PushAsync<WantedViewModel>((vm) =>
					{
						vm.Header = new WantedHeader() { Id = User.Id, NickName = User.CleanNickname };
					});
				}
				IsBusy = false;
			}
		}

		private async Task NavigateToUserDedicationsCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// Same empty-message gate. The title is MyDedications for one's own profile and
				// the nickname-based title otherwise, and the page is initialised with UserId in
				// both cases.
				if (String.IsNullOrEmpty(DedicationsEmptyMessage))
				{
					await NavigationService.PushAsync<MyDedicationsViewModel>((vm) =>
					{
						vm.Initialize(WebApiId.AllMyDedications, UserId == CurrentUserLogged.Id ? Strings.Strings.MyDedications : String.Format(Strings.Strings.UserProfileDedications, User.CleanNickname), UserId);
					});
				}
				IsBusy = false;
			}
		}

		private async Task NavigateToCreatedListsCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// Created lists open only when NoLists is false; favorite lists below open without
				// that gate.
				if (!NoLists)
				{
					await NavigationService.PushAsync<UserListsViewModel>((vm) =>
					{
						vm.Initialize(user, Common.CommonEnums.UserLists.Created);
					});
				}
				IsBusy = false;
			}
		}

		private async Task NavigateToFavoriteListsCommandExecute()
		{
			if (!IsBusy)
			{
				IsBusy = true;
				await NavigationService.PushAsync<UserListsViewModel>((vm) =>
					{
						vm.Initialize(user, Common.CommonEnums.UserLists.Favorite);
					});
				IsBusy = false;
			}
		}

		private async Task NavigateToListCommandExecute(CollectionItem list)
		{
			if (!IsBusy)
			{
				IsBusy = true;
				// The list header is built from the tapped item and the profile user as creator.
				// Type takes RateAverage cast to int, a null IssuesCount gives a ComicCount of 0,
				// Details is cleared and the filter is set to All.
				await NavigationService.PushAsync<ListDetailViewModel>((vm) =>
				{
					vm.Details = null;
					vm.ListHeader = new ListBase()
					{
						Id = list.Id,
						Title = list.Title,
						Creator = new UserData()
						{
							Id = User.Id, NickName = User.CleanNickname, Avatar =  User.Avatar
						},
                        Type = (int)list.RateAverage,
						ComicCount = list.IssuesCount.GetValueOrDefault()
					};
					vm.Filter = ListFilter.All;
				});
				IsBusy = false;
			}
		}

		#endregion
	}
}
