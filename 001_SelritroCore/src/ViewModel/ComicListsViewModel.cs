/*
 * Shows the lists that contain one comic, fetched from the web API a page at a time. ComicId must
 * be set before Preload, which fetches the page held in pageNumber into preloadData; Load then
 * moves that page into List and logs a screen view. LoadMoreItemCommand appends later pages while
 * the last response reported more pages. Tapping an item opens the list detail screen.
 */
namespace Selritro.Core.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.CommonEnums;
    using Common.CommonFunctions;
    using Common.Exceptions;
    using Selritro.Core.Models;
    using Selritro.Core.Models.Base;
    using Selritro.Core.Services;
    using ViewModel.Base;
    using Xamarin.Forms;

    public class ComicListsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Holds the page fetched by Preload until Load consumes it; Load sets it back to null, so
        /// Load must follow a Preload that returned true.
        /// </summary>
        private IEnumerableWithCount<ListBase> preloadData;

        // Data
        private Models.Base.RangeEnabledObservableCollection<ListBase> list;
        private int comicId;
        /// <summary>
        /// 1-based page index sent to the API; Preload always requests the value currently held, so
        /// a new instance starts from the first page.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Copied from the latest successful response and gates any further loading.
        /// </summary>
        private bool morePages;

        public ComicListsViewModel() : base()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Binding Variables

        public int ComicId
        {
            get => comicId;
            set
            {
                comicId = value;
                RaisePropertyChanged("ComicId");
            }
        }

        public Models.Base.RangeEnabledObservableCollection<ListBase> List
        { 
            get => list;
            set
            {
                list = value;
                RaisePropertyChanged("List");
            }
        }

        #endregion

        #region Commands
        
        public Command LoadMoreItemCommand { get; private set; }

        public Command<ListBase> ItemSelectedCommand { get; private set; }
        
        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());

            ItemSelectedCommand = new Command<ListBase>(async (i) => await ItemSelectedCommandExecute(i));
        }

        #endregion

        #region Methods

        /// <summary>
        /// The refresh flag is not used: every call requests the page held in pageNumber, and a
        /// null response makes it return false.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;

            await ExecuteAndWaitForLoad(async () => 
            {
                preloadData = await WebApiProvider.GetComicListsAsync(comicId, pageNumber);
            });

            return preloadData != null;
        }

        public override void Load()
        {
            morePages = preloadData.MorePages;
            
            // When the first page has no items, List keeps its previous value, so the view gets no
            // new rows.
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                List = new Models.Base.RangeEnabledObservableCollection<ListBase>(preloadData.Items);
            }
            
            preloadData = null;
            IsBusy = false;

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>()
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ComicLists }
            });
        }

        private async Task ItemSelectedCommandExecute(ListBase selectedItem)
        {
            // Drops a second tap while the navigation from an earlier tap is still awaited; the
            // flag is cleared once PushAsync returns.
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            // The detail screen is forced to reload with no cached details and shows every entry
            // (ListFilter.All), under a header built from the tapped list.
            await NavigationService.PushAsync<ListDetailViewModel>(vm =>
            {
                vm.ForceLoad = true;
                vm.Details = null;
                vm.ListHeader = CommonFunctions.GetListHeaderWithSelectedBannerCovers(selectedItem);
                vm.Filter = ListFilter.All;
            });
            IsSilentlyBusy = false;
        }

        private async Task LoadMoreItemCommandExecute()
        {
            IEnumerableWithCount<ListBase> collectionWithCount = null;
            // IsBusy is true between Preload and Load, so more pages cannot be requested before
            // the first page is shown.
            if (morePages && !IsBusy)
            {
                // The page number is advanced before the fetch and rolled back if it fails, so a
                // failed page is retried.
                pageNumber++;

                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetComicListsAsync(comicId, pageNumber);
                });

                if (collectionWithCount != null) 
                {
                    morePages = collectionWithCount.MorePages;
                    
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

        #endregion
    }
}
