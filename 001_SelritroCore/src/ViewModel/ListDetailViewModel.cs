using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Detail of one user list: its header, description, likes, latest comments and its comics,
    /// paged by Filter. ListHeader must be set before Preload; the view calls LoadComics once the
    /// details are shown. Edits made on the edit pages come back through the mailbox.
    /// </summary>
    public class ListDetailViewModel : ViewModelBase
    {
        #region Fields

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IMailboxService mailboxService;

        /// <summary>
        /// Holds the details fetched by Preload until Load or Refresh consumes them.
        /// </summary>
        private ListDetail preloadData;

        private ListBase listHeader;
        private ListDetail details;
        private CommonEnums.ListFilter filter;
        private RangeEnabledObservableCollection<ListCollectionItem> comics;
        private bool moreComics;
        private bool isBusyComics;

        /// <summary>
        /// 1-based page of the most recent comics request. LoadComics starts it again at 1.
        /// </summary>
        private int comicsPageNumber = 1;

        /// <summary>
        /// Set by NeedRefresh when the comics were edited, so Refresh reloads them too.
        /// </summary>
        private bool refreshComics;

        #endregion

        #region Properties

        /// <summary>
        /// What the caller knows of the list; at least its Id. Load replaces it with the details,
        /// so the header is complete even when the page was opened from an id alone.
        /// </summary>
        public ListBase ListHeader
        {
            get => listHeader;
            set
            {
                listHeader = value;
                RaisePropertyChanged(nameof(ListHeader));
                RaisePropertyChanged(nameof(IsCreator));
            }
        }

        /// <summary>
        /// Null until Load. Callers set it to null so a reused model never shows another list.
        /// </summary>
        public ListDetail Details
        {
            get => details;
            set
            {
                details = value;
                RaisePropertyChanged(nameof(Details));
                RaisePropertyChanged(nameof(LikeCount));
                RaisePropertyChanged(nameof(LikedBy));
            }
        }

        /// <summary>
        /// Sent with both the detail and the comics requests.
        /// </summary>
        public CommonEnums.ListFilter Filter
        {
            get => filter;
            set
            {
                filter = value;
                RaisePropertyChanged(nameof(Filter));
            }
        }

        public RangeEnabledObservableCollection<ListCollectionItem> Comics
        {
            get => comics;
            set
            {
                comics = value;
                RaisePropertyChanged(nameof(Comics));
            }
        }

        /// <summary>
        /// Taken from the last comics response; shows the "more comics" button.
        /// </summary>
        public bool MoreComics
        {
            get => moreComics;
            set
            {
                moreComics = value;
                RaisePropertyChanged(nameof(MoreComics));
            }
        }

        /// <summary>
        /// True while a page of comics is being fetched; kept apart from IsBusy so the rest of the
        /// page stays usable.
        /// </summary>
        public bool IsBusyComics
        {
            get => isBusyComics;
            set
            {
                isBusyComics = value;
                RaisePropertyChanged(nameof(IsBusyComics));
            }
        }

        /// <summary>
        /// Only the creator may edit the list and its comics.
        /// </summary>
        public bool IsCreator => listHeader?.Creator != null && CurrentUserLogged != null && listHeader.Creator.Id == CurrentUserLogged.Id;

        /// <summary>
        /// ListBase.LikeCount raises no change notification, so the page reads it through here.
        /// </summary>
        public int LikeCount => details?.LikeCount ?? 0;

        /// <summary>
        /// Some of the users who liked the list, for the avatar row.
        /// </summary>
        public List<UserData> LikedBy => details?.AlsoLikeThisList?.Items?.ToList();

        #endregion

        #region Commands

        public Command LoadMoreComicsCommand { get; private set; }
        public Command<CollectionItem> ItemSelectedCommand { get; private set; }
        public Command<int> NavigateToUserProfileCommand { get; private set; }
        public Command LikeListCommand { get; private set; }
        public Command NavigateToCommentsCommand { get; private set; }
        public Command NavigateToLikesCommand { get; private set; }
        public Command EditListCommand { get; private set; }
        public Command EditListComicsCommand { get; private set; }
        public Command ShareCommand { get; private set; }

        #endregion

        #region Constructor

        public ListDetailViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            LoadMoreComicsCommand = new Command(async () => await LoadMoreComicsCommandExecute());
            ItemSelectedCommand = new Command<CollectionItem>(async (i) => await ItemSelectedCommandExecute(i));
            NavigateToUserProfileCommand = new Command<int>(async (i) => await NavigateToUserProfileCommandExecute(i));
            LikeListCommand = new Command(async () => await LikeListCommandExecute());
            NavigateToCommentsCommand = new Command(async () => await NavigateToCommentsCommandExecute());
            NavigateToLikesCommand = new Command(async () => await NavigateToLikesCommandExecute());
            EditListCommand = new Command(async () => await EditListCommandExecute());
            EditListComicsCommand = new Command(async () => await EditListComicsCommandExecute());
            ShareCommand = new Command(async () => await ShareCommandExecute());
        }

        #endregion

        #region Load

        /// <summary>
        /// The model is shared between pages, so each new page starts from a clean state and is
        /// loaded again.
        /// </summary>
        public override void ClearBindingContext()
        {
            preloadData = null;
            Details = null;
            Comics = null;
            MoreComics = false;
            comicsPageNumber = 1;
            refreshComics = false;
            Filter = CommonEnums.ListFilter.All;
            ForceLoad = true;
        }

        /// <summary>
        /// Picks up the edit pages' messages. New info is shown in the header at once; either
        /// message reloads the details, and edited comics are reloaded as well.
        /// </summary>
        public override bool NeedRefresh()
        {
            bool refreshInfo = mailboxService.Contains(MailboxMessage.REFRESH_LIST_INFO);
            if (refreshInfo)
            {
                var updatedList = mailboxService.PickUp<UpdatedUserList>(MailboxMessage.REFRESH_LIST_INFO);
                if (updatedList != null && listHeader != null && updatedList.Id == listHeader.Id)
                {
                    listHeader.Title = updatedList.Title;
                    listHeader.Type = updatedList.Type;
                    listHeader.IsPrivate = updatedList.IsPrivate;
                }
            }

            refreshComics = mailboxService.PickUp<bool>(MailboxMessage.REFRESH_LIST_COMICS, false);

            return refreshInfo || refreshComics;
        }

        /// <summary>
        /// Returns false without a header or when no details came back, so Load only runs after
        /// this returns true.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            preloadData = null;

            if (listHeader == null)
            {
                return false;
            }

            // Marshalled to the main thread because Preload may run off it and IsBusy drives the
            // UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetListDetailAsync(listHeader.Id, (int)filter);
            });

            return preloadData != null;
        }

        /// <summary>
        /// Assumes Preload succeeded. The comics are not part of the details: the view asks for
        /// them with LoadComics.
        /// </summary>
        public override void Load()
        {
            ShowDetails();

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>()
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ListDetail }
            });
        }

        /// <summary>
        /// Shows the reloaded details, and reloads the comics when they were edited.
        /// </summary>
        public override void Refresh()
        {
            ShowDetails();

            if (refreshComics)
            {
                refreshComics = false;
                Device.BeginInvokeOnMainThread(async () => await LoadComics());
            }
        }

        /// <summary>
        /// Fetches the first page of comics for the current Filter and replaces Comics with it.
        /// </summary>
        public async Task LoadComics()
        {
            if (listHeader == null || IsBusyComics)
            {
                return;
            }

            IsBusyComics = true;
            comicsPageNumber = 1;

            IEnumerableWithCount<ListCollectionItem> firstPage = null;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                firstPage = await WebApiProvider.GetListIssuesAsync(listHeader.Id, (int)filter, comicsPageNumber);
            });

            if (firstPage != null)
            {
                Comics = new RangeEnabledObservableCollection<ListCollectionItem>(firstPage.Items ?? Enumerable.Empty<ListCollectionItem>());
                MoreComics = firstPage.MorePages;
            }

            IsBusyComics = false;
        }

        /// <summary>
        /// The details also become the header, with its banner covers picked from the samples.
        /// </summary>
        private void ShowDetails()
        {
            if (preloadData.SampleIssues != null)
            {
                CommonFunctions.GetListHeaderWithSelectedBannerCovers(preloadData);
            }

            Details = preloadData;
            ListHeader = preloadData;

            // Released so a later Load cannot re-show stale data.
            preloadData = null;
            IsBusy = false;
        }

        #endregion

        #region Commands Implementations

        /// <summary>
        /// Ignored while a page is loading or when the server reported no more pages.
        /// </summary>
        private async Task LoadMoreComicsCommandExecute()
        {
            if (listHeader != null && moreComics && !IsBusyComics)
            {
                IsBusyComics = true;

                IEnumerableWithCount<ListCollectionItem> nextPage = null;
                // Incremented before the request and rolled back if it fails, so a failed page is
                // requested again.
                comicsPageNumber++;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    nextPage = await WebApiProvider.GetListIssuesAsync(listHeader.Id, (int)filter, comicsPageNumber);
                });

                if (nextPage != null)
                {
                    if (nextPage.Items != null && nextPage.Items.Any())
                    {
                        // Appended on the main thread because Comics is bound to the UI.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            comics.AddRange(nextPage.Items);
                        });
                    }

                    MoreComics = nextPage.MorePages;
                }
                else
                {
                    comicsPageNumber--;
                }

                IsBusyComics = false;
            }
        }

        private async Task ItemSelectedCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                {
                    vm.ComicHeader = selectedItem;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Used for the creator and for the authors of the comments.
        /// </summary>
        private async Task NavigateToUserProfileCommandExecute(int userId)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    vm.UserId = userId;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The server toggles the like; a true answer means it did, so the like and its count
        /// flip here too.
        /// </summary>
        private async Task LikeListCommandExecute()
        {
            if (details != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                bool toggled = false;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    toggled = await WebApiProvider.LikeList(details.Id);
                });

                if (toggled)
                {
                    details.UserLike = !details.UserLike;
                    details.LikeCount += details.UserLike ? 1 : -1;
                    RaisePropertyChanged(nameof(LikeCount));

                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.LikeList, null);
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToCommentsCommandExecute()
        {
            if (listHeader != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ListCommentsViewModel>(vm =>
                {
                    vm.ListHeader = listHeader;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToLikesCommandExecute()
        {
            if (listHeader != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<OwnersListViewModel>(vm =>
                {
                    vm.ItemId = listHeader.Id;
                    vm.Mode = CommonEnums.OwnerList.LikesList;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The edit page sends the saved info back through REFRESH_LIST_INFO.
        /// </summary>
        private async Task EditListCommandExecute()
        {
            if (details != null && IsCreator && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<EditListViewModel>(vm =>
                {
                    vm.UpdatedList = new UpdatedUserList
                    {
                        Id = details.Id,
                        Title = details.Title,
                        Description = details.Description,
                        Type = details.Type,
                        IsPrivate = details.IsPrivate,
                        IsRanked = details.IsRanked
                    };
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The comics editor announces saved changes through REFRESH_LIST_COMICS.
        /// </summary>
        private async Task EditListComicsCommandExecute()
        {
            if (listHeader != null && IsCreator && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<EditListComicsViewModel>(vm =>
                {
                    vm.ListId = listHeader.Id;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task ShareCommandExecute()
        {
            if (details != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The link joins the web base and the list's relative Url.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Title = details.Title,
                    Uri = $"{CommonSettings.SELRITRO_WEB}{details.Url}"
                });

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, new Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.List }
                });

                IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
