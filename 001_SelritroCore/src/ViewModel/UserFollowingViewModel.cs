/*
 * Shows a paged list of the users a given user follows, or of their followers, switched by tab,
 * and lets the viewer follow or unfollow an entry or open its profile. Preload fetches the first
 * page of the following list into preloadData, and Load moves it into UserList or EmptyInfoToShow,
 * so Load must follow a successful Preload. A tab change resets to page 1 and reloads the chosen
 * list. LoadMoreItemCommand appends further pages while the server reports more. The mode,
 * pageNumber and morePages fields are shared by these paths and decide which endpoint and page are
 * requested. For the logged-in user's own private profile, the followers tab also fetches a
 * pending follow-request count shown as a caption.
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
    public class UserFollowingViewModel : ViewModelBase
    {
        /// <summary>
        /// Tab names are parsed with Enum.TryParse into FriendLists, so they must match that enum's
        /// member names.
        /// </summary>
        public const string TAB_FOLLOWING = "Following";
        public const string TAB_FOLLOWERS = "Followers";

        private readonly IMailboxService mailboxService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the Preload result until Load consumes it; Load sets it back to null.
        /// </summary>
        private IEnumerableWithCount<UserData> preloadData;
        private RangeEnabledObservableCollection<UserData> userList;
        private CollectionHeader collectionHeader;
        private int iduser;
        private CommonEnums.FriendLists mode;
        private bool morePages;
        /// <summary>
        /// One-based page index for the current list; reset to 1 on every tab reload.
        /// </summary>
        private int pageNumber = 1;
        private EmptyInfo emptyInfoToShow;
        /// <summary>
        /// Count of follow requests awaiting approval; its setter also refreshes
        /// PendingRequestsCaption.
        /// </summary>
        private int pendingRequests;

        public UserFollowingViewModel()
        {
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Properties

        public int IdUser
        {
            get => iduser;
            set
            {
                iduser = value;
                RaisePropertyChanged();
            }
        }

        public CollectionHeader CollectionHeader
        {
            get => collectionHeader;
            set
            {
                collectionHeader = value;
                RaisePropertyChanged();
            }
        }

        public RangeEnabledObservableCollection<UserData> UserList
        {
            get => userList;
            set
            {
                userList = value;
                RaisePropertyChanged();
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged();
            }
        }

        public int PendingRequests
        {
            get => pendingRequests;
            set
            {
                pendingRequests = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(PendingRequestsCaption));
            }
        }

        /// <summary>
        /// For example, 1 gives the singular text and 3 formats the plural text with 3; zero or
        /// less gives null.
        /// </summary>
        public string PendingRequestsCaption
        {
            get
            {
                if (pendingRequests > 0)
                {
                    if (pendingRequests == 1)
                        return Strings.Strings.YouHaveFollowRequest;
                    else
                        return string.Format(Strings.Strings.YouHaveFollowRequests, pendingRequests);
                }
                return null;
            }
        }
        #endregion

        public Command LoadMoreItemCommand { get; private set; }
        public Command<string> SelectedTabCommand { get; private set; }
        public Command NavigateToFollowRequestsCommand { get; private set; }
        public Command<UserData> FollowUserCommand { get; private set; }
        public Command<UserData> ItemSelectedCommand { get; private set; }

        /// <summary>
        /// Always loads the following list, whatever mode is set; returns false when no data came
        /// back, so Load should not run.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetUserFollowingAsync(iduser, pageNumber);
            });
            return preloadData != null;
        }

        /// <summary>
        /// When the page has no items and no EmptyInfo, neither UserList nor EmptyInfoToShow is
        /// set.
        /// </summary>
        public override void Load()
        {
            morePages = preloadData.MorePages;
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                UserList = new RangeEnabledObservableCollection<UserData>(preloadData.Items);
            }
            else if (preloadData.EmptyInfo != null)
            {
                EmptyInfoToShow = new EmptyInfo()
                {
                    Title = preloadData.EmptyInfo.Title,
                    Image = preloadData.EmptyInfo.Image,
                    Message = preloadData.EmptyInfo.Message
                };
            }
            preloadData = null;

            IsBusy = false;

            // A navigation event for this screen is logged on every Load.
            Dictionary<string, string> analyticsData = new Dictionary<string, string>();
            analyticsData.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.UserFollowing);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, analyticsData);
        }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            NavigateToFollowRequestsCommand = new Command(async () => await NavigateToFollowRequestsCommandExecute());
            ItemSelectedCommand = new Command<UserData>(async (UserData i) => await ItemSelectedCommandExecute(i));
            SelectedTabCommand = new Command<string>(async (string tabName) => await SelectedTabCommandExecute(tabName));
            FollowUserCommand = new Command<UserData>(async (UserData selectedItem) => await FollowUserCommandExecute(selectedItem));
        }

        private async Task SelectedTabCommandExecute(string tabName)
        {
            // Tab taps during any load are ignored, and an unparsable tab name changes nothing.
            if (IsBusy)
                return;

            if (Enum.TryParse(tabName, out CommonEnums.FriendLists tabSelected))
            {
                IsBusy = true;
                mode = tabSelected;
                // The request count is updated before the list reload, so the caption matches the
                // new tab.
                await UpdateFollowRequests();
                await ReloadCollectionToUserList();
                IsBusy = false;
            }
        }

        private async Task ItemSelectedCommandExecute(UserData selectedItem)
        {
            // IsSilentlyBusy prevents a double tap from pushing the profile page twice.
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;

            await NavigationService.PushAsync<UserProfileViewModel>(vm =>
            {
                vm.UserId = selectedItem.Id;
                vm.ForceLoad = true;
            });

            IsSilentlyBusy = false;
        }

        private async Task FollowUserCommandExecute(UserData selectedItem)
        {
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;
            // The flag is flipped before the request, and the new value is what is sent to the
            // API.
            selectedItem.Following = !selectedItem.Following;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                await WebApiProvider.FollowUserAsync(selectedItem.Id, selectedItem.Following);
            });

            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Clears the list and empty info first, so the view empties while the first page of the
        /// selected list loads.
        /// </summary>
        private async Task ReloadCollectionToUserList()
        {
            pageNumber = 1;
            UserList = null;
            EmptyInfoToShow = null;
            IEnumerableWithCount<UserData> collectionWithCount = null;
            if (mode.Equals(CommonEnums.FriendLists.Following))
            {
                // The following tab never shows a request caption, so the count is zeroed here as
                // well.
                PendingRequests = 0;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserFollowingAsync(iduser, pageNumber);
                });
            }
            else
            {
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserFollowersAsync(iduser, pageNumber);
                });
            }

            // A null result leaves the list and empty info cleared.
            if (collectionWithCount != null)
            {
                morePages = collectionWithCount.MorePages;
                if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                {
                    UserList = new RangeEnabledObservableCollection<UserData>(collectionWithCount.Items);
                }
                else if (collectionWithCount.EmptyInfo != null)
                {
                    EmptyInfoToShow = new EmptyInfo()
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
            // Runs only when the last response reported more pages and no other load is in
            // progress.
            if (morePages && !IsBusy)
            {
                IEnumerableWithCount<UserData> collectionWithCount = null;
                // If the request fails, pageNumber is moved back, so the next scroll asks for the
                // same page again.
                pageNumber++;

                if (mode.Equals(CommonEnums.FriendLists.Following))
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await WebApiProvider.GetUserFollowingAsync(iduser, pageNumber);
                    });
                }
                else
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await WebApiProvider.GetUserFollowersAsync(iduser, pageNumber);
                    });
                }

                if (collectionWithCount == null)
                    pageNumber--;

                if (collectionWithCount != null)
                {
                    morePages = collectionWithCount.MorePages;
                    // Items are appended with AddRange, so page 2 with 20 users extends the 20
                    // from page 1 to 40. A new collection is made when earlier pages were empty.
                    if (collectionWithCount.Items != null)
                    {
                        if (userList != null)
                        {
                            userList.AddRange(collectionWithCount.Items);
                        }
                        else
                        {
                            UserList = new RangeEnabledObservableCollection<UserData>(collectionWithCount.Items);
                        }
                    }
                }
            }
        }

        private async Task NavigateToFollowRequestsCommandExecute()
        {
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;
            // Opens the follow-requests page with no setup on its view model.
            await NavigationService.PushAsync<FollowRequestsViewModel>(null);
            IsSilentlyBusy = false;
        }

        private async Task UpdateFollowRequests()
        {
            // Only the followers tab can show pending requests.
            if (mode == CommonEnums.FriendLists.Following)
            {
                PendingRequests = 0;
                return;
            }

            // The count is fetched only for the logged-in user's own private profile; otherwise
            // PendingRequests keeps its current value.
            if (IdUser == CurrentUserLogged.Id &&
                CurrentUserLogged.Settings.PrivacyPrivateProfile)
            {
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    PendingRequests = await WebApiProvider.GetFollowRequestsCountAsync();
                });
            }
        }
    }
}
