/*
 * Lists the comics owned by one author page by page, and opens a comic's detail screen when one is
 * selected. Initialize must come first, since it stores the author whose Id every request uses.
 * Preload then fetches page 1, and Load builds Comics and logs a screen-view event.
 * LoadMoreItemsCommand appends further pages while the server reports more. IsBusy, raised in
 * Preload and cleared in Load, keeps paging off until the first page is shown.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AuthorComicsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds page 1 between Preload and Load.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;
        private RangeEnabledObservableCollection<CollectionItem> comics;
        private Author header;

        private bool morePages;
        /// <summary>
        /// Last page requested, starting at 1; Preload resets it.
        /// </summary>
        private int page = 1;


        #region Properties
        public RangeEnabledObservableCollection<CollectionItem> Comics
        {
            get { return comics; }
            private set
            {
                comics = value;
                RaisePropertyChanged(nameof(Comics));
            }
        }


        #endregion

        #region Commands

        public Command LoadMoreItemsCommand { get; private set; }
        public Command<CollectionItem> SelectedItemCommand { get; private set; }

        #endregion

        public AuthorComicsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Preload

        public void Initialize(Author author)
        {
            this.header = author;
            this.Title = author.Name;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            // Stays raised until Load, so LoadMoreItemsCommandExecute does nothing before the
            // first page has been applied.
            IsBusy = true;
            page = 1;
            await ExecuteAndWaitForLoad(async ()
                => preloadData = await WebApiProvider.GetAuthorOwnedComicsAsync(header.Id, page)
            );

            return preloadData != null;
        }

        public override void Load()
        {
            // Expects Preload to have returned true, since preloadData is read without a null
            // check.
            morePages = preloadData.MorePages;
            Comics = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Items);
            preloadData = null;

            IsBusy = false;

            // Records a navigation event naming this screen each time Load runs.
            var eventParameters = new System.Collections.Generic.Dictionary<string, string>();
            eventParameters.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorOwnedComics);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventParameters);
        }
        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItemsCommandExecute());
            SelectedItemCommand = new Command<CollectionItem>(async (CollectionItem selectedItem) => await SelectedItemCommandExecute(selectedItem));
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            // For example, with page 1 loaded and MorePages true, this call requests page 2.
            if (IsBusy == false && morePages == true)
            {
                // Incremented before the request and rolled back if it fails, so a failed page is
                // requested again next time.
                page++;
                IEnumerableWithCount<CollectionItem> collectionWithCount = null;
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetAuthorOwnedComicsAsync(header.Id, page);
                    if (collectionWithCount != null)
                    {
                        // morePages and the appended items come from the response inside the
                        // wrapped call.
                        morePages = collectionWithCount.MorePages;
                        // An empty page appends nothing, but its MorePages flag still decides
                        // whether paging continues.
                        if (collectionWithCount.Items.Count() > 0)
                        {
                            Comics.AddRange(collectionWithCount.Items);
                        }
                    }
                });
                if (collectionWithCount == null)
                {
                    page--;
                }
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            // Blocks a second navigation while one is under way.
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                {
                    // The detail screen receives the item's CloneComic() result as its header and
                    // ForceLoad set to true.
                    vm.ComicHeader = selectedItem.CloneComic();
                    vm.ForceLoad = true;
                });

                this.IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
