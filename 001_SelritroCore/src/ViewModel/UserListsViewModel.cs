/*
 * Shows one user's lists in one of two modes, created or favorite, and fetches them page by page
 * from WebApiProvider. Initialize must run first, because Preload reads the user and Mode it
 * stores. Preload fetches page 1 into preloadData, and Load then moves that result into List or
 * EmptyInfoToShow. The tab command switches Mode and fetches page 1 again through
 * ReloadCollectionToList, and the load-more command appends later pages. All three paths share
 * pageNumber and morePages, while the item and share commands only read the stored user.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Common;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Essentials;
using Selritro.Core.Common.CommonFunctions;

namespace Selritro.Core.ViewModel
{
    public class UserListsViewModel : ViewModelBase
    {
        /// <summary>
        /// SelectedTabCommandExecute only acts on a tab name that Enum.TryParse accepts as a
        /// CommonEnums.UserLists value; any other string is ignored.
        /// </summary>
        public const string TAB_CREATED = "Created";
        public const string TAB_FAVORITE = "Favorite";

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the page-1 result only between Preload and Load, and Load sets it back to null
        /// once it has copied the data out.
        /// </summary>
        private IEnumerableWithCount<ListBase> preloadData;
        
        /// <summary>
        /// Page-1 loads replace this collection, or set it to null, so the binding sees a new
        /// instance; later pages are added in place with AddRange.
        /// </summary>
        private RangeEnabledObservableCollection<ListBase> list;
        public RangeEnabledObservableCollection<ListBase> List {
            get => list;
            set
            {
                list = value;
                RaisePropertyChanged(() => List);
            }
        }

        private CollectionHeader collectionHeader;
        public CollectionHeader CollectionHeader
        {
            get => collectionHeader;
            set
            {
                collectionHeader = value;
                RaisePropertyChanged(() => CollectionHeader);
            }
        }

        private UserDetail user;
        /// <summary>
        /// Page of the last request; Preload and ReloadCollectionToList reset it to 1, and
        /// load-more raises it by one per successful page.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Copied from the most recent successful response; load-more fetches nothing while it is
        /// false.
        /// </summary>
        private bool morePages;

        private EmptyInfo emptyInfoToShow;
        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged(() => EmptyInfoToShow);
            }
        }

        /// <summary>
        /// Chooses between the created-lists and favorite-lists calls in every fetch path; only
        /// Initialize and the tab command change it.
        /// </summary>
        public CommonEnums.UserLists Mode { get; private set; }

        public UserListsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        /// <summary>
        /// The title is the generic lists string when the user is the logged-in user, and otherwise
        /// is formatted with the user's CleanNickname.
        /// </summary>
        public void Initialize(UserDetail user, CommonEnums.UserLists mode)
        {
            this.user = user;
            this.Mode = mode;

            Title = user.Id == CurrentUserLogged.Id ? Strings.Strings.Lists : string.Format(Strings.Strings.UserProfileLists, user.CleanNickname);
            ForceLoad = true;
        }

        /// <summary>
        /// Always fetches page 1 for the current Mode. Returning false on a null result
        /// tells the base class not to call Load, which would otherwise dereference preloadData.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            pageNumber = 1;

            await ExecuteAndWaitForLoad(async () =>
            {
                if (Mode.Equals(CommonEnums.UserLists.Created))
                {
                    preloadData = await WebApiProvider.GetUserCreatedListsAsync(user.Id, pageNumber);
                }
                else
                {
                    preloadData = await WebApiProvider.GetUserFavoriteListsAsync(user.Id, pageNumber);
                }
            });

            return preloadData != null;
        }

        /// <summary>
        /// Clears List and EmptyInfoToShow first so a previous result stays hidden, then sets at
        /// most one of them: List when page 1 has items, otherwise an EmptyInfo copy when the
        /// server sent one, otherwise neither.
        /// </summary>
        public override void Load()
        {
            morePages = preloadData.MorePages;
            List = null;
            EmptyInfoToShow = null;

            if (preloadData.Items != null && preloadData.Items.Any())
            {
                List = new RangeEnabledObservableCollection<ListBase>(preloadData.Items);
            }
            else if (preloadData.EmptyInfo != null)
            {
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = preloadData.EmptyInfo.Title,
                    Image = preloadData.EmptyInfo.Image,
                    Message = preloadData.EmptyInfo.Message
                };
            }

            preloadData = null;

            // IsBusy was set by Preload and is cleared only here, which lets the load-more and tab
            // commands run again.
            IsBusy = false;

            // analytics
            var screenName = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.UserLists }
            };
            // A Navigate event with this screen name is logged on each Load.
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, screenName);
        }

        /// <summary>
        /// Each command wraps an async method in a lambda, so the Command itself returns before the
        /// awaited work finishes.
        /// </summary>
        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<ListBase>(async (i) => await ItemSelectedCommandExecute(i));
            SelectedTabCommand = new Command<string>(async (tabName) => await SelectedTabCommandExecute(tabName));
            ShareCommand = new Command(async () => await ShareCommandExecute());
        }

        public Command LoadMoreItemCommand { get; private set; }
        public Command<string> SelectedTabCommand { get; private set; }
        public Command ShareCommand { get; private set; }
        public Command<ListBase> ItemSelectedCommand { get; private set; }

        /// <summary>
        /// Uses the WithoutIsBusy variant because the caller, SelectedTabCommandExecute, sets and
        /// clears IsBusy itself. If the request yields nothing, List and EmptyInfoToShow both stay
        /// null and morePages keeps its previous value.
        /// </summary>
        private async Task ReloadCollectionToList()
        {
            pageNumber = 1;
            List = null;
            EmptyInfoToShow = null;

            IEnumerableWithCount<ListBase> collectionWithCount = null;
            if (Mode.Equals(CommonEnums.UserLists.Created))
            {
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserCreatedListsAsync(user.Id, pageNumber);
                });
            }
            else
            {
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserFavoriteListsAsync(user.Id, pageNumber);
                });
            }

            if (collectionWithCount != null)
            {
                morePages = collectionWithCount.MorePages;

                // Same choice as in Load: items give a new List, and an empty page with EmptyInfo
                // gives a copied EmptyInfoToShow.
                if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                {
                    List = new RangeEnabledObservableCollection<ListBase>(collectionWithCount.Items);
                }
                else if (collectionWithCount.EmptyInfo != null)
                {
                    EmptyInfoToShow = new EmptyInfo
                    {
                        Title = collectionWithCount.EmptyInfo.Title,
                        Image = collectionWithCount.EmptyInfo.Image,
                        Message = collectionWithCount.EmptyInfo.Message
                    };
                }
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            IEnumerableWithCount<ListBase> collectionWithCount = null;

            // The IsBusy check stops a page fetch from overlapping the initial load or a tab
            // reload. Both of those reset pageNumber to 1.
            if (morePages && !IsBusy)
            {
                // pageNumber is increased before the request and is rolled back on failure.
                // For example, if page 3 fails, the next scroll asks for page 3 again.
                pageNumber++;

                if (Mode.Equals(CommonEnums.UserLists.Created))
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await WebApiProvider.GetUserCreatedListsAsync(user.Id, pageNumber);
                    });
                }
                else
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await WebApiProvider.GetUserFavoriteListsAsync(user.Id, pageNumber);
                    });
                }

                if (collectionWithCount != null)
                {
                    morePages = collectionWithCount.MorePages;

                    // Items are appended to the current list in place, and an empty page is added
                    // without effect.
                    if (collectionWithCount.Items != null)
                    {
                        list.AddRange(collectionWithCount.Items);
                    }
                }
                else
                {
                    pageNumber--;
                }
            }
        }

        private async Task SelectedTabCommandExecute(string tabName)
        {
            // Busy state or an unparsable tab name makes the call a no-op. IsBusy stays true for
            // the whole reload, so load-more is blocked until the new page 1 is in place.
            if (!IsBusy && Enum.TryParse(tabName, out CommonEnums.UserLists mode))
            {
                IsBusy = true;
                Mode = mode;
                await ReloadCollectionToList();
                IsBusy = false;
            }
        }

        private async Task ItemSelectedCommandExecute(ListBase selectedItem)
        {
            // IsSilentlyBusy drops a second tap that arrives while the push is still being
            // awaited.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The detail view model is configured before it is shown. Details is cleared, the
                // header is built from the selected list, and the filter starts at All.
                await NavigationService.PushAsync<ListDetailViewModel>(vm =>
                {
                    vm.ForceLoad = true;
                    vm.Details = null;
                    vm.ListHeader = CommonFunctions.GetListHeaderWithSelectedBannerCovers(selectedItem);
                    vm.Filter = CommonEnums.ListFilter.All;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task ShareCommandExecute()
        {
            // Uses the same IsSilentlyBusy guard as item selection, so repeated taps open only one
            // share sheet.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // The URI is the site root, then the nickname, then "/lists". For example, the
                // nickname "ana" gives SELRITRO_WEB + "/ana/lists".
                await Share.RequestAsync(new ShareTextRequest
                {
                    Title = string.Format(Strings.Strings.ShareUserLists, user.CleanNickname),
                    Uri = CommonSettings.SELRITRO_WEB + "/" + user.CleanNickname + "/lists"
                });

                // analytics
                var sharedItem = new Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.MyLists }
                };
                // The share event is logged only after the share request's await completes.
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, sharedItem);

                IsSilentlyBusy = false;
            }
        }
    }
}
