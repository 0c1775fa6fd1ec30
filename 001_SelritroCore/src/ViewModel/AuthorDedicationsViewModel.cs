/*
 * Lists an author's dedications page by page and opens the selected dedication's photo full
 * screen. Initialize supplies the author whose Id every request uses. Preload fetches page 1 under
 * IsBusy, and Load builds Dedications, clears IsBusy and logs a screen-view event.
 * LoadMoreItemsCommand then appends pages while the server reports more, and rolls the page number
 * back when a request returns nothing. Opening a photo goes through RequestSensitiveContentConsent
 * with the dedication's Pegi value.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AuthorDedicationsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds page 1 between Preload and Load.
        /// </summary>
        private IEnumerableWithCount<DedicationDetail> preloadData;
        private RangeEnabledObservableCollection<DedicationDetail> dedications;
        private Author header;

        private bool morePages;
        /// <summary>
        /// Last page requested, starting at 1; Preload resets it.
        /// </summary>
        private int page = 1;

        #region Properties
        public RangeEnabledObservableCollection<DedicationDetail> Dedications
        {
            get { return dedications; }
            private set
            {
                dedications = value;
                RaisePropertyChanged(nameof(Dedications));
            }
        }


        #endregion

        #region Commands

        public Command LoadMoreItemsCommand { get; private set; }

        public Command<DedicationDetail> SelectedItemCommand { get; private set; }


        #endregion

        public AuthorDedicationsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Preload

        /// <summary>
        /// Must run before Preload, which reads header.Id.
        /// </summary>
        public void Initialize(Author author)
        {
            this.header = author;
            this.Title = author.Name;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            // Stays raised until Load, which keeps LoadMoreItemsCommandExecute idle before the
            // first page exists.
            IsBusy = true;
            page = 1;
            await ExecuteAndWaitForLoad(async ()
                => preloadData = await WebApiProvider.GetAuthorDedicationsAsync(header.Id, page)
            );

            return preloadData != null;
        }

        public override void Load()
        {
            // Requires preloadData set by a Preload that returned true.
            morePages = preloadData.MorePages;
            Dedications = new RangeEnabledObservableCollection<DedicationDetail>(preloadData.Items);
            preloadData = null;

            IsBusy = false;

            var eventParameters = new System.Collections.Generic.Dictionary<string, string>();
            eventParameters.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorDedications);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventParameters);
        }
        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItemsCommandExecute());
            SelectedItemCommand = new Command<DedicationDetail>(async (DedicationDetail selectedItem) => await SelectedItemCommandExecute(selectedItem));
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            // For example, once a page arrives with MorePages false, further calls do nothing
            // until the next Preload.
            if (IsBusy == false && morePages == true)
            {
                // Incremented before the request and rolled back if it fails, so a failed page is
                // requested again next time.
                page++;
                IEnumerableWithCount<DedicationDetail> collectionWithCount = null;
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetAuthorDedicationsAsync(header.Id, page);
                    if (collectionWithCount != null)
                    {
                        // Set from the response inside the wrapped call; an empty page appends
                        // nothing but can still end paging.
                        morePages = collectionWithCount.MorePages;
                        if (collectionWithCount.Items.Count() > 0)
                        {
                            Dedications.AddRange(collectionWithCount.Items);
                        }
                    }
                });
                if (collectionWithCount == null)
                {
                    page--;
                }
            }
        }

        private async Task SelectedItemCommandExecute(DedicationDetail selectedItem)
        {
            // Repeated taps are ignored while a selection is being handled.
            if (IsSilentlyBusy) { return; }
            IsSilentlyBusy = true;

            // The navigation is passed as a callback together with the item's Pegi rating; this
            // method awaits the consent call and only then clears IsSilentlyBusy.
            await RequestSensitiveContentConsent(selectedItem.Pegi, async () =>
            {
                await NavigationService.PushModalAsync<CoverFullScreenViewModel>(vm =>
                {
                    // The stored photo path is turned into an absolute GalleryLarge image URL, and
                    // ShowInfo is set for the viewer.
                    vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(selectedItem.Photo, CommonEnums.ImageType.GalleryLarge);
                    vm.ShowInfo = true;
                });
            });

            IsSilentlyBusy = false;
        }

        #endregion
    }
}
