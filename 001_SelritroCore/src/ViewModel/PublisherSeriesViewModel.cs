/*
 * Lists a publisher's series and one-shots for one collection mode, a page at a time. Initialize
 * stores the publisher and mode and sets the header texts. Preload resets paging and fetches page
 * 1 into a buffer, and Load turns that buffer into Series, logs a navigation event and clears the
 * buffer. LoadMoreItemCommand fetches further pages while the last response reported more and no
 * load is running. Selecting an entry opens a series or a comic detail page depending on its
 * TypeId.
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
    public class PublisherSeriesViewModel : ViewModelBase
    {
        #region Fields
        readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// First page handed from Preload to Load. Load uses its Items directly, so it relies on
        /// Preload having returned true.
        /// </summary>
        IEnumerableWithCount<CollectionItem> preloadData;
        RangeEnabledObservableCollection<CollectionItem> series;
        PublisherDetail publisher;
        CommonEnums.PublisherCollection mode;
        bool morePages;
        int pageNumber = 1;
        string subtitle;
        #endregion

        #region Properties
        public PublisherDetail Publisher {
            get { return publisher; }
            private set {
                publisher = value;
                RaisePropertyChanged(nameof(Publisher));
            }
        }
        public RangeEnabledObservableCollection<CollectionItem> Series {
            get { return series; }
            private set {
                series = value;
                RaisePropertyChanged(nameof(Series));
            }
        }
        public string Subtitle {
            get { return subtitle; }
            private set {
                subtitle = value;
                RaisePropertyChanged(nameof(Subtitle));
            }
        }
        #endregion

        #region Commands
        public Command<CollectionItem> SelectedItemCommand { get; private set; }
        public Command LoadMoreItemCommand { get; private set; }
        #endregion

        #region Constructor
        public PublisherSeriesViewModel() {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }
        #endregion

        #region Methods    
        /// <summary>
        /// Has to run before Preload, which reads publisher.Id; with no publisher set, that read
        /// throws.
        /// </summary>
        public void Initialize(PublisherDetail publisher, CommonEnums.PublisherCollection mode) {
            Publisher = publisher;
            this.mode = mode;
            SetTitleAndSubtitle();
        }

        public override async Task<bool> Preload(bool refresh) {
            pageNumber = 1;
            IsBusy = true;
            await ExecuteAndWaitForLoad(async () => {
                preloadData = await WebApiProvider.GetPublisherSeriesCollectionAsync(publisher.Id, mode, pageNumber);
            });
            // True only for a page with at least one item, so a true result means Load finds a
            // non-empty Items list.
            return (preloadData != null && preloadData.Items != null && preloadData.Items.Any());
        }

        public override void Load() {
            Series = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Items);
            morePages = preloadData.MorePages;
            // Headers are set again when either is still empty. For example, in All mode the Title
            // stays unset if the publisher had no name when Initialize ran.
            if (string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(Subtitle))
                SetTitleAndSubtitle();
            preloadData = null;
            IsBusy = false;

            var screenParam = new Dictionary<string, string>();
            // Mode values not listed add no screen name, and the event is still logged with an
            // empty parameter set.
            switch (mode) {
                case CommonEnums.PublisherCollection.NewSeries:
                    screenParam.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.PublisherNewSeries);
                    break;
                case CommonEnums.PublisherCollection.NewOneShots:
                    screenParam.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.PublisherNewOneShots);
                    break;
                case CommonEnums.PublisherCollection.Ongoing:
                    screenParam.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.PublisherOngoingSeries);
                    break;
                case CommonEnums.PublisherCollection.NextReleases:
                    screenParam.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.PublisherNextReleases);
                    break;
                case CommonEnums.PublisherCollection.All:
                    screenParam.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.PublisherAllSeries);
                    break;
            }
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, screenParam);
        }

        void InitializeCommands() {
            SelectedItemCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
        }

        async Task LoadMoreItemCommandExecute() {
            // IsBusy stays true from Preload until Load finishes, so paging cannot start before
            // the first page is in place.
            if (!morePages || IsBusy)
                return;
            // Advanced before the request and restored on failure, so a failed page is requested
            // again on the next attempt.
            pageNumber++;
            IEnumerableWithCount<CollectionItem> collection = null;

            await ExecuteInternetBoundAsync(async () => {
                collection = await WebApiProvider.GetPublisherSeriesCollectionAsync(publisher.Id, mode, pageNumber);
            });
            // A null result counts as a failure. morePages is kept, so the same page can be
            // requested again.
            if (collection == null) {
                pageNumber--;
                return;
            }

            morePages = collection.MorePages;
            if (collection.Items != null && collection.Items.Any()) {
                // The append is posted to the main thread and may run after this method returns,
                // so morePages can already be updated while Series does not yet hold the new
                // items.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Series.AddRange(collection.Items);
                });
            }
        }

        async Task SelectedItemCommandExecute(CollectionItem selectedItem) {
            if (IsSilentlyBusy)
                return;
            IsSilentlyBusy = true;

            // TypeId 0 opens the series detail page with the item as its header; any other value
            // opens the comic detail page.
            if (selectedItem.TypeId == 0) {
                await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                {
                    vm.SerieHeader = selectedItem;
                });
            } else {
                await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                {
                   vm.ComicHeader = selectedItem;
                });
            }
            IsSilentlyBusy = false;
        }

        /// <summary>
        /// NewSeries sets Subtitle itself, and All formats the publisher name into Title. Any
        /// unlisted mode leaves Title unchanged.
        /// </summary>
        void SetTitleAndSubtitle() {
            switch (mode) {
                case CommonEnums.PublisherCollection.NewSeries:
                    Title = Strings.Strings.PublisherNewSeriesTitle;
                    Subtitle = publisher.Name;
                    break;
                case CommonEnums.PublisherCollection.NewOneShots:
                    Title = Strings.Strings.PublisherNewOneShotsSubtitle;
                    break;
                case CommonEnums.PublisherCollection.NextReleases:
                    Title = Strings.Strings.PublisherNextReleasesTitle;
                    break;
                case CommonEnums.PublisherCollection.Ongoing:
                    Title = Strings.Strings.PublisherOngoingSeriesTitle;
                    break;
                case CommonEnums.PublisherCollection.All:
                    // Without a publisher name, the All title is left as it was, and an empty
                    // Title makes Load call this method again.
                    if (publisher != null && !string.IsNullOrEmpty(publisher.Name))
                        Title = string.Format(Strings.Strings.PublisherAllSeriesTitle, publisher.Name);
                    break;
            }
            // Any mode other than the enum's default value also gets the publisher name as
            // Subtitle. The default mode keeps a subtitle only if its own case set one.
            if (publisher != null && mode != default(CommonEnums.PublisherCollection))
                Subtitle = publisher.Name;
        }
        #endregion
    }
}
