/*
 * Fetches external reviews page by page from the web API, shows them in a bindable collection,
 * appends further pages on demand, and reacts to taps by opening a review's URL or pushing a
 * detail page. Preload fetches one page into preloadData, then Load moves it into Reviews, reads
 * the MorePages flag, clears the buffer and logs a navigation event, so Load must run after a
 * Preload that returned data. Later pages arrive through LoadMoreItemCommand, which advances
 * pageNumber and appends to the existing collection. Cover taps build a CollectionItem header from
 * the review and choose the detail view model by item type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ReviewsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Holds the page fetched by Preload until Load reads it; it is null again once Load
        /// finishes.
        /// </summary>
        private IEnumerableWithCount<ExternalReview> preloadData;
        private RangeEnabledObservableCollection<ExternalReview> _reviews;
        /// <summary>
        /// Page number of the most recently requested page; it starts at 1 and only paging or a
        /// refresh changes it.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Stays false until Load copies MorePages, so load-more requests do nothing before the
        /// first page is shown.
        /// </summary>
        private bool morePages = false;

        public ReviewsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        public RangeEnabledObservableCollection<ExternalReview> Reviews
        {
            get => _reviews;

            set
            {
                _reviews = value;
                RaisePropertyChanged(nameof(Reviews));
            }
        }

        public Command<ExternalReview> CoverSelectedCommand { get; private set; }
        public Command<ExternalReview> ItemSelectedCommand { get; private set; }
        public Command LoadMoreItemCommand { get; private set; }

        #region Preload / Load

        /// <summary>
        /// IsBusy is set here and only cleared in Load, which also keeps load-more blocked until
        /// the first page is shown; the return value tells whether the fetch produced data for Load
        /// to use.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            EnableMasterMenu(false);

            // Without refresh, the fetch reuses whatever page number earlier paging left behind.
            if (refresh)
            {
                pageNumber = 1;
            }

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetReviewsAsync(pageNumber);
            });

            return preloadData != null;
        }

        public override void Load()
        {
            morePages = preloadData.MorePages;

            // When Items is null, the previous Reviews collection is kept and not replaced by an
            // empty one.
            if (preloadData.Items != null)
            {
                this.Reviews = new RangeEnabledObservableCollection<ExternalReview>(preloadData.Items);
            }

            preloadData = null;
            IsBusy = false;

            var properties = new Dictionary<string, string>
            {
                {FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ExternalReviewsHome}
            };

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, properties);
        }

        #endregion Preload / Load

        #region Command Execute

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            CoverSelectedCommand = new Command<ExternalReview>(async i => await CoverSelectedCommandExecute(i));
            ItemSelectedCommand = new Command<ExternalReview>(async i => await ItemSelectedCommandExecute(i));
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // The IsBusy check stops paging while a Preload is still running.
            if (morePages && !IsBusy)
            {
                // Incremented before the request and rolled back if the fetch fails, so a failed
                // page is requested again.
                pageNumber++;

                IEnumerableWithCount<ExternalReview> reviewsPreload = null;
                await ExecuteInternetBoundAsync(async () =>
                {
                    reviewsPreload = await WebApiProvider.GetReviewsAsync(pageNumber);
                    // A null result leaves morePages unchanged, so the next request asks for this
                    // page again.
                    if (reviewsPreload != null)
                    {
                        morePages = reviewsPreload.MorePages;

                        if (reviewsPreload.Items != null)
                        {
                            // Appends to the collection created in Load instead of replacing it,
                            // so items already shown stay in place.
                            Reviews.AddRange(reviewsPreload.Items);
                        }
                    }
                });

                // For example, with pageNumber at 2 the request asks for page 3; if that returns
                // null, pageNumber goes back to 2 and the next call asks for page 3 again.
                if (reviewsPreload == null)
                {
                    pageNumber--;
                }
            }
        }

        private async Task ItemSelectedCommandExecute(ExternalReview selectedItem)
        {
            await OpenUrl(selectedItem.Url);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.VisitExternalReview, null);
        }

        private async Task CoverSelectedCommandExecute(ExternalReview selectedItem)
        {
            // The flag drops repeated taps while a navigation is in progress, so one tap pushes
            // only one detail page.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                var header = new CollectionItem
                {
                    Id = selectedItem.IdRelated,
                    Image = selectedItem.ImgUrl,
                    Title = selectedItem.TitleRelated,
                    IssueNumber = selectedItem.IssueNumber,
                    TypeId = selectedItem.IdItemType,
                    Pegi = selectedItem.Pegi
                };

                // An item type other than Collection or Comic pushes nothing, but the busy flag is
                // still cleared below.
                switch ((Models.Enums.CollectionItemType)selectedItem.IdItemType)
                {
                    case Models.Enums.CollectionItemType.Collection:
                        await NavigationService.PushAsync<SerieDetailViewModel>(vm => {
                            vm.SerieHeader = header;
                            vm.ForceLoad = true;
                        });
                        break;

                    case Models.Enums.CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>(vm => {
                            vm.ComicHeader = header;
                            vm.ForceLoad = true;
                        });
                        break;
                }

                IsSilentlyBusy = false;

            }
        }
        #endregion Command Execute
    }
}
