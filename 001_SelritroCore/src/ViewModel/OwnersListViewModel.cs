/*
 * Shows a paged list of users tied to one item, with the web request and the screen title both
 * chosen by Mode. Preload resets paging to page 1 and fetches the first page into preloadData.
 * Load then moves that page into UserList, records whether more pages exist, clears the buffer and
 * logs a navigation event. LoadMoreItemCommand appends later pages while morePages is set and no
 * load is running, and it shares pageNumber and morePages with Preload. Selecting a user opens
 * their profile, and the follow command flips the user's follow state and sends it to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class OwnersListViewModel : ViewModelBase
    {
        #region Fields
        readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the first page between Preload and Load. Load reads it without a null check and
        /// sets it back to null once consumed.
        /// </summary>
        IEnumerableWithCount<UserData> preloadData;
        RangeEnabledObservableCollection<UserData> userList;
        /// <summary>
        /// pageNumber starts at 1 and grows as pages load; Preload sets it back to 1, so a refresh
        /// after scrolling fetches the first page.
        /// </summary>
        int itemId, pageNumber = 1;
        /// <summary>
        /// Copied from each response's MorePages flag. While it is false,
        /// LoadMoreItemCommandExecute returns without making a request.
        /// </summary>
        bool morePages;
        /// <summary>
        /// Chooses both the web request and the title. Serie and Edition share the series endpoint
        /// and differ only in its last argument.
        /// </summary>
        CommonEnums.OwnerList mode;
        #endregion

        #region Properties
        public int ItemId {
            get { return itemId; }
            set {
                itemId = value;
                RaisePropertyChanged(nameof(ItemId));
            }
        }
        public CommonEnums.OwnerList Mode {
            get { return mode; }
            set {
                mode = value;
                RaisePropertyChanged(nameof(Mode));
                // ViewTitle is computed from mode, so a change of Mode has to announce it too, or
                // a bound title would keep the old text.
                RaisePropertyChanged(nameof(ViewTitle));
            }
        }
        public RangeEnabledObservableCollection<UserData> UserList {
            get { return userList; }
            set {
                userList = value;
                RaisePropertyChanged(nameof(UserList));
            }
        }
        public string ViewTitle {
            get {
                switch (mode) {
                    case CommonEnums.OwnerList.Comic:
                        return Strings.Strings.PeopleHaveComic;
                    case CommonEnums.OwnerList.Serie:
                        return Strings.Strings.PeopleHaveSerie;
                    case CommonEnums.OwnerList.Edition:
                        return Strings.Strings.PeopleHaveEdition;
                    case CommonEnums.OwnerList.LikesList:
                        return Strings.Strings.PeopleLikedList;
                    // Any value not matched above falls back to the comic title.
                    default:
                        return Strings.Strings.PeopleHaveComic;
                }
            }
        }
        #endregion

        #region Commands
        public Command LoadMoreItemCommand { get; private set; }
        public Command<UserData> FollowUserCommand { get; private set; }
        public Command<UserData> ItemSelectedCommand { get; private set; }
        #endregion

        #region Constructor
        public OwnersListViewModel() {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }
        #endregion

        #region Methods
        void InitializeCommands() {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<UserData>(async (i) => await ItemSelectedCommandExecute(i));
            FollowUserCommand = new Command<UserData>(async (selectedItem) => await FollowUserCommandExecute(selectedItem));
        }

        /// <summary>
        /// Returns true when the request produced a page, even an empty one. A false result means
        /// preloadData is still null, and Load dereferences it without checking.
        /// </summary>
        public override async Task<bool> Preload(bool refresh) {
            IsBusy = true;
            pageNumber = 1;
            await ExecuteAndWaitForLoad(async () => {
                switch (mode) {
                    case CommonEnums.OwnerList.Comic:
                        preloadData = await WebApiProvider.GetComicOwnersListAsync(itemId, pageNumber);
                        break;
                    case CommonEnums.OwnerList.LikesList:
                        preloadData = await WebApiProvider.GetListAlsoLikedAsync(itemId, pageNumber);
                        break;
                    default:
                        // Covers Serie, Edition and any other mode. For example, Mode Edition with
                        // itemId 42 requests GetSeriesOwnersListAsync(42, 1, true); Serie sends
                        // false.
                        preloadData = await WebApiProvider.GetSeriesOwnersListAsync(itemId, pageNumber, (mode == CommonEnums.OwnerList.Edition));
                        break;
                }
            });
            return (preloadData != null);
        }

        public override void Load() {
            morePages = preloadData.MorePages;
            // An empty or missing first page leaves UserList as it was, so a refresh that returns
            // no users keeps the previous list on screen.
            if (preloadData.Items != null && preloadData.Items.Any())
                UserList = new RangeEnabledObservableCollection<UserData>(preloadData.Items);
            preloadData = null;
            IsBusy = false;

            var screenParam = new Dictionary<string, string>();
            string screenName;
            switch (mode) {
                case CommonEnums.OwnerList.Comic:
                    screenName = FirebaseAnalyticsScreens.ComicOwners;
                    break;
                case CommonEnums.OwnerList.LikesList:
                    screenName = FirebaseAnalyticsScreens.ListAlsoLiked;
                    break;
                // Serie, Edition and any unlisted mode all log under the series owners screen
                // name.
                default:
                    screenName = FirebaseAnalyticsScreens.SerieOwners;
                    break;
            }
            screenParam.Add(FirebaseAnalyticsParams.ScreenName, screenName);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, screenParam);
        }

        async Task LoadMoreItemCommandExecute() {
            // IsBusy is set by Preload and cleared only in Load, so a scroll-triggered call during
            // the first load cannot fetch page 2 ahead of page 1.
            if (!morePages || IsBusy)
                return;
            IEnumerableWithCount<UserData> collectionWithCount = null;
            // Incremented before the request; if the request fails the number is rolled back,
            // so the next call asks for the same page again.
            pageNumber++;

            switch (mode) {
                case CommonEnums.OwnerList.Comic:
                    await ExecuteInternetBoundAsync(async () => {
                        collectionWithCount = await WebApiProvider.GetComicOwnersListAsync(itemId, pageNumber);
                    });
                    break;
                case CommonEnums.OwnerList.LikesList:
                    await ExecuteInternetBoundAsync(async () => {
                        collectionWithCount = await WebApiProvider.GetListAlsoLikedAsync(itemId, pageNumber);
                    });
                    break;
                default:
                    await ExecuteInternetBoundAsync(async () => {
                        collectionWithCount = await WebApiProvider.GetSeriesOwnersListAsync(itemId, pageNumber, (mode == CommonEnums.OwnerList.Edition));
                    });
                    break;
            }
            // A null result counts as a failed request. morePages is left as it was, so a later
            // call retries the same page.
            if (collectionWithCount == null) {
                pageNumber--;
                return;
            }
            morePages = collectionWithCount.MorePages;
            // Only the new page is appended; earlier pages stay in userList in the order they
            // arrived.
            if (collectionWithCount.Items != null) {
                userList.AddRange(collectionWithCount.Items);
            }
        }

        async Task ItemSelectedCommandExecute(UserData selectedItem) {
            // IsSilentlyBusy stops a second tap from starting another navigation before the first
            // push completes. The page loads set IsBusy instead, so selection is not blocked by
            // them.
            if (IsSilentlyBusy)
                return;
            IsSilentlyBusy = true;
            await NavigationService.PushAsync<UserProfileViewModel>((vm) =>
            {
                // Only the user's Id is handed to the profile; the rest of UserData is not passed
                // along.
                vm.UserId = selectedItem.Id;
                vm.ForceLoad = true;
            });
            IsSilentlyBusy = false;
        }

        async Task FollowUserCommandExecute(UserData selectedItem) {
            if (IsSilentlyBusy)
                return;
            IsSilentlyBusy = true;

            // The flag is flipped before the request, and the flipped value is what
            // FollowUserAsync receives. For example, a user with Following false is sent true.
            selectedItem.Following = !selectedItem.Following;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () => {
                await WebApiProvider.FollowUserAsync(selectedItem.Id, selectedItem.Following);
            });
            IsSilentlyBusy = false;
        }
        #endregion
    }
}
