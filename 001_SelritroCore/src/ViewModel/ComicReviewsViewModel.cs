/*
 * Loads reviews in pages for one of three scopes picked by ReviewsToShow: comic reviews by Id,
 * GetSerieReviewsAsync by Id, or GetAllSeriesReviewsAsync by SerieId and Id. Preload fetches page
 * 1 into preloadData. Load then moves those items into ReviewsList, records morePages and clears
 * preloadData, so Load needs a Preload that returned true first. LoadMoreItemCommand fetches each
 * later page as the list scrolls and appends it on the main thread. Two navigation commands open a
 * user profile or a serie detail page, and IsSilentlyBusy stops a second push while one is
 * pending.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ComicReviewsViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the first page only between Preload and Load, since Load sets it back to null once
        /// it has read it.
        /// </summary>
        IEnumerableWithCount<Review> preloadData;
        RangeEnabledObservableCollection<Review> reviewsList;
        /// <summary>
        /// Pages start at 1; the number is raised before each further fetch and is reset to 1
        /// by Preload.
        /// </summary>
        int pageNumber = 1;
        /// <summary>
        /// Copied from the MorePages of the last page fetched; while false,
        /// LoadMoreItemCommandExecute returns at once.
        /// </summary>
        bool morePages;
        RateStatistics rateStatistics;
        /// <summary>
        /// Selects the API call used by both Preload and LoadMoreItemCommandExecute; SerieId is
        /// read only in the Serie case.
        /// </summary>
        ReviewsToShow reviewsToShow;
        bool showIssueNumber;
        bool showEdition;

        public ComicReviewsViewModel()
        {
            InitializeCommands();
        }

        public ReviewsToShow ReviewsToShow
        {
            get => reviewsToShow;
            set
            {
                reviewsToShow = value;
                RaisePropertyChanged(nameof(ReviewsToShow));
            }
        }

        public RangeEnabledObservableCollection<Review> ReviewsList
        {
            get => reviewsList;
            set
            {
                reviewsList = value;
                RaisePropertyChanged(nameof(ReviewsList));
            }
        }

        public bool ShowIssueNumber
        {
            get => showIssueNumber;
            set
            {
                showIssueNumber = value;
                RaisePropertyChanged(nameof(ShowIssueNumber));
            }
        }

        public bool ShowEdition
        {
            get => showEdition;
            set
            {
                showEdition = value;
                RaisePropertyChanged(nameof(ShowEdition));
            }
        }

        public RateStatistics RateStatistics
        {
            get => rateStatistics;
            set
            {
                rateStatistics = value;
                RaisePropertyChanged(nameof(RateStatistics));
            }
        }

        public int Id { get; set; }
        public int SerieId { get; set; }

        public Command LoadMoreItemCommand { get; private set; }
        public Command NavigateToUserProfileCommand { get; private set; }
        public Command NavigateToEditionCommand { get; private set; }

        void InitializeCommands()
        {
            // Command parameters arrive as object and are cast to Review, so the binding must pass
            // a Review.
            LoadMoreItemCommand = new Command(async (lastItemAppeared) => await LoadMoreItemCommandExecute((Review)lastItemAppeared));
            NavigateToUserProfileCommand = new Command(async review => await NavigateToUserProfileCommandExecute((Review)review));
            NavigateToEditionCommand = new Command(async review => await NavigateToEditionCommandExecute((Review)review));
        }

        public override async Task<bool> Preload(bool refresh)
        {
            // IsBusy stays true until Load clears it, which also blocks LoadMoreItemCommandExecute
            // during the first load.
            IsBusy = true;
            pageNumber = 1;

            switch (reviewsToShow)
            {
                case ReviewsToShow.Comic:
                    await ExecuteAndWaitForLoad(async () => preloadData = await WebApiProvider.GetComicReviewsAsync(Id, pageNumber));
                    break;
                case ReviewsToShow.Edition:
                    await ExecuteAndWaitForLoad(async () => preloadData = await WebApiProvider.GetSerieReviewsAsync(Id, pageNumber));
                    break;
                case ReviewsToShow.Serie:
                    await ExecuteAndWaitForLoad(async () => preloadData = await WebApiProvider.GetAllSeriesReviewsAsync(SerieId, Id, pageNumber));
                    break;
            }

            // True only when the fetch produced a page object, even if that page has no items.
            return preloadData != null;
        }

        public override void Load()
        {
            // A null or empty first page leaves ReviewsList and morePages as they were.
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                ReviewsList = new RangeEnabledObservableCollection<Review>(preloadData.Items);
                morePages = preloadData.MorePages;
            }

            IsBusy = false;
            preloadData = null;
        }

        #region COMMANDS EXECUTION

        async Task LoadMoreItemCommandExecute(Review lastItemAppeared)
        {
            // Fetches only when the item that appeared is fifth from the end: with 20 reviews,
            // index 15 triggers it and any other index returns.
            if (!morePages || IsBusy || reviewsList.IndexOf(lastItemAppeared) != reviewsList.Count - 5)
                return;

            IEnumerableWithCount<Review> tmpReviews = null;
            // Raised before the request and rolled back if the fetch fails, so that page is tried
            // again.
            pageNumber++;

            switch (reviewsToShow)
            {
                case ReviewsToShow.Comic:
                    await ExecuteInternetBoundAsync(async () => tmpReviews = await WebApiProvider.GetComicReviewsAsync(Id, pageNumber));
                    break;
                case ReviewsToShow.Edition:
                    await ExecuteInternetBoundAsync(async () => tmpReviews = await WebApiProvider.GetSerieReviewsAsync(Id, pageNumber));
                    break;
                case ReviewsToShow.Serie:
                    await ExecuteInternetBoundAsync(async () => tmpReviews = await WebApiProvider.GetAllSeriesReviewsAsync(SerieId, Id, pageNumber));
                    break;
            }

            // No page came back, so the number is lowered again and the next trigger asks for the
            // same page.
            if (tmpReviews == null)
            {
                pageNumber--;
                return;
            }

            if (tmpReviews.Items != null && tmpReviews.Items.Any())
                Device.BeginInvokeOnMainThread(() => ReviewsList.AddRange(tmpReviews.Items));

            // Updated even when the page had no items, so an empty last page still ends paging.
            morePages = tmpReviews.MorePages;
        }

        async Task NavigateToUserProfileCommandExecute(Review review)
        {
            // A tap while a push is pending returns without navigating.
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;

            await NavigationService.PushAsync<UserProfileViewModel>(vm =>
            {
                vm.UserId = review.UserId;
                vm.ForceLoad = true;
            });

            IsSilentlyBusy = false;
        }

        async Task NavigateToEditionCommandExecute(Review review)
        {
            if (IsSilentlyBusy)
                return;

            IsSilentlyBusy = true;

            await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
            {
                // Only the Id, taken from the review's RelatedId, is set on the header.
                vm.SerieHeader = new CollectionItem { Id = review.RelatedId };
                vm.ForceLoad = true;
            });

            IsSilentlyBusy = false;
        }

        #endregion
    }
}
