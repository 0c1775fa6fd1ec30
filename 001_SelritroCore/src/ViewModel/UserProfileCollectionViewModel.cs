/*
 * Shows the series items in one user's collection, fetched page by page from
 * GetUserCollectionAsync. UserId must be set before Preload, which fetches the page in pageNumber
 * into preloadData. Load then moves that result into UserCollection or EmptyInfoToShow and clears
 * preloadData. The load-more command appends later pages while morePages is true and nothing is
 * busy. Selecting an item opens a comics-of-series screen or a comic detail screen, depending on
 * its TypeId.
 */
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Selritro.Core.ViewModel
{
    public class UserProfileCollectionViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds only the result passed from Preload to Load, and Load sets it to null afterward.
        /// </summary>
        private IEnumerableWithCount<MySeriesItem> preloadData;
        
        private RangeEnabledObservableCollection<MySeriesItem> userCollection;
        public RangeEnabledObservableCollection<MySeriesItem> UserCollection {
            get => userCollection;
            set
            {
                userCollection = value;
                RaisePropertyChanged(() => UserCollection);
            }
        }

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
        /// Sent as the user id in every collection request and passed on to the comics screen when
        /// a series is opened.
        /// </summary>
        private int userID;
        public int UserId
        {
            get => userID;
            set
            {
                userID = value;
                RaisePropertyChanged(() => UserId);
            }
        }

        /// <summary>
        /// Starts at 1 and is raised by one for each successful load-more page.
        /// </summary>
        private int pageNumber = 1;
        private bool morePages;

        public UserProfileCollectionViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        public Command<MySeriesItem> ItemSelectedCommand { get; private set; }
        public Command LoadMoreItemCommand { get; private set; }

        /// <summary>
        /// Requests whatever pageNumber holds at the time, which is 1 on a new instance. A null
        /// result returns false, so Load does not run on it.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetUserCollectionAsync(UserId, pageNumber);
            });

            return preloadData != null;
        }

        /// <summary>
        /// Sets UserCollection when the page has items, or else EmptyInfoToShow when the server
        /// sent one. A property that no branch touches keeps its earlier value.
        /// </summary>
        public override void Load()
        {
            morePages = preloadData.MorePages;

            if (preloadData.Items != null && preloadData.Items.Any())
            {
                UserCollection = new RangeEnabledObservableCollection<MySeriesItem>(preloadData.Items);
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

            // IsBusy was set in Preload. Clearing it here is what allows load-more to fetch.
            IsBusy = false;

            // analytics
            var screenName = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.UserCollections }
            };
            // Logs a Navigate event for the collections screen on each Load.
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, screenName);
        }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<MySeriesItem>(async (i) => await SelectedItemCommandExecute(i));
        }

        /// <summary>
        /// IsSilentlyBusy ignores taps while a navigation is being awaited. The selected item is
        /// copied into a CollectionItem that serves as the next screen's header.
        /// </summary>
        private async Task SelectedItemCommandExecute(MySeriesItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                
                var colItem = new CollectionItem
                {
                    Id = selectedItem.Id,
                    TypeId = selectedItem.TypeId,
                    Image = selectedItem.Image,
                    Title = selectedItem.Title
                };

                switch (selectedItem.TypeId)
                {
                    // A series opens the comics screen for this same UserId, with the copied item
                    // as its header.
                    case (int)CollectionItemType.Collection:
                        await NavigationService.PushAsync<UserProfileComicsViewModel>(vm =>
                        {
                            vm.UserId = UserId;
                            vm.SerieHeader = colItem;
                            vm.ForceLoad = true;
                        });
                        break;

                    case (int)CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                        {
                            vm.ComicHeader = colItem;
                            vm.ForceLoad = true;
                        });
                        break;

                    // Gallery items, and any TypeId that no case matches, cause no navigation.
                    // IsSilentlyBusy is still cleared below.
                    case (int)CollectionItemType.Gallery:
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            if (morePages && !IsBusy)
            {
                // pageNumber is increased before the fetch and rolled back if the fetch fails.
                pageNumber++;

                IEnumerableWithCount<MySeriesItem> collectionWithCount = null;
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserCollectionAsync(UserId, pageNumber);
                });

                // A null result means the request failed. The page counter then goes back, so the
                // next scroll asks for the same page again.
                if (collectionWithCount != null)
                {
                    morePages = collectionWithCount.MorePages;

                    // Empty pages only update morePages; nothing is appended.
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        UserCollection.AddRange(collectionWithCount.Items);
                    }
                }
                else
                {
                    pageNumber--;
                }
            }
        }
    }
}
