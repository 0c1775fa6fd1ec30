/*
 * Loads and shows one publisher's detail page and routes taps from it to other pages or to the
 * share sheet. Preload fills any unset section sizes with defaults, fetches the detail with those
 * sizes and parks it in preloadData; Load then publishes it through the Publisher property and
 * logs the screen view. The navigation and share commands use the loaded detail, so they depend on
 * Load having run. Each command handler is guarded by IsSilentlyBusy, so a second tap while one is
 * running is ignored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class PublisherViewModel : ViewModelBase
    {        
        /// <summary>
        /// Row counts per section. CheckSectionItemCount multiplies the new-series, one-shot and
        /// next-release defaults by these; with one row and five columns, five new series are
        /// requested.
        /// </summary>
        private const int MAX_NEW_SERIES_ROWS = 1;
        private const int MAX_NEW_ONESHOTS_ROWS = 1;
        private const int MAX_NEXT_RELEASES_ROWS = 1;
        private const int MAX_ONGOING_SERIES_ROWS = 2;
        private const int MAX_BEST_SERIES_ROWS = 2;

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private Publisher publisherHeader;
        /// <summary>
        /// Holds the fetched detail between Preload and Load; Load moves it into Publisher and then
        /// clears it.
        /// </summary>
        private PublisherDetail preloadData;
        private PublisherDetail publisher;

        /// <summary>
        /// Column counts per section, set through the write-only properties below. Zero means not
        /// set, and CheckSectionItemCount replaces it with a default before the fetch.
        /// </summary>
        private int newSeriesColumns;
        private int newOneShotsColumns;
        private int nextReleasesColumns;
        private int ongoingSeriesColumns;
        private int bestSeriesColumns;

        private Command<CollectionItem> selectedItemCommand;
        private Command navigateToNewSeriesCommand;
        private Command navigateToNewOneShotsCommand;
        private Command navigateToNextReleasesCommand;
        private Command navigateToOngoingSeriesCommand;
        private Command navigateToAllSeriesCommand;
        private Command shareCommand;

        #region Public Properties

        public Publisher PublisherHeader
        {
            get { return publisherHeader; }
            set
            {
                publisherHeader = value;
                RaisePropertyChanged("PublisherHeader");
            }
        }

        public PublisherDetail Publisher
        {
            get { return publisher; }
            set
            {
                publisher = value;
                RaisePropertyChanged("Publisher");
                // PublisherComics is notified along with Publisher, so bindings on that name
                // refresh whenever the detail is replaced.
                RaisePropertyChanged("PublisherComics");
            }
        }

        /// <summary>
        /// Write-only. A value above zero set before Preload is kept and sent to the API; zero
        /// falls back to the default.
        /// </summary>
        public int NewSeriesColumns { set { newSeriesColumns = value; } }
        public int NewOneShotsColumns { set { newOneShotsColumns = value; } }
        public int NextReleasesColumns { set { nextReleasesColumns = value; } }
        public int OngoingSeriesColumns { set { ongoingSeriesColumns = value; } }
        public int BestSeriesColumns { set { bestSeriesColumns = value; } }

        public Command<CollectionItem> SelectedItemCommand => selectedItemCommand;
        public Command NavigateToNewSeriesCommand => navigateToNewSeriesCommand;
        public Command NavigateToNewOneShotsCommand => navigateToNewOneShotsCommand;
        public Command NavigateToNextReleasesCommand => navigateToNextReleasesCommand;
        public Command NavigateToOngoingSeriesCommand => navigateToOngoingSeriesCommand;
        public Command NavigateToAllSeriesCommand => navigateToAllSeriesCommand;
        public Command ShareCommand => shareCommand;
        #endregion

        #region Constructor and bindable methods
        public PublisherViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        /// <summary>
        /// Marks the page busy and turns off the master menu, then fetches the detail;
        /// PublisherHeader must already be set because its Id picks the publisher.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            EnableMasterMenu(false);

            CheckSectionItemCount();

            await ExecuteAndWaitForLoad(async () =>
            {
                // Ongoing and best series ask for twice their column count; with the defaults of 5
                // and 6 that is 10 and 12 items.
                preloadData = await WebApiProvider.GetPublisherDetailAsync(publisherHeader.Id, newSeriesColumns, newOneShotsColumns, ongoingSeriesColumns * 2, bestSeriesColumns * 2, nextReleasesColumns);
            });

            // Success is judged only by whether the fetch stored a result.
            return preloadData != null;
        }

        public override void Load()
        {
            // Copies the fetched name onto the header only when it differs, so the header object
            // passed in shows the server's name.
            if (publisherHeader.Name != preloadData.Name) { publisherHeader.Name = preloadData.Name; }
            Publisher = preloadData;
            IsBusy = false;
            // Clearing the parked result means a leftover value from this load cannot make a later
            // Preload report success.
            preloadData = null;

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.Publisher }
            });
        }
        #endregion

        #region Commands

        private void InitializeCommands()
        {
            selectedItemCommand = new Command<CollectionItem>(async (CollectionItem i) => { await SelectedItemCommandExecute(i); });
            navigateToNewSeriesCommand = new Command(async () => { await NavigateToPublisherCollectionCommandExecute(PublisherCollection.NewSeries); });
            navigateToNewOneShotsCommand = new Command(async () => { await NavigateToPublisherCollectionCommandExecute(PublisherCollection.NewOneShots); });
            navigateToNextReleasesCommand = new Command(async () => { await NavigateToPublisherCollectionCommandExecute(PublisherCollection.NextReleases); });
            navigateToOngoingSeriesCommand = new Command(async () => { await NavigateToPublisherCollectionCommandExecute(PublisherCollection.Ongoing); });
            navigateToAllSeriesCommand = new Command(async () => { await NavigateToPublisherCollectionCommandExecute(PublisherCollection.All); });
            shareCommand = new Command(async () => { await ShareCommandExecute(); });
        }

        /// <summary>
        /// TypeId 0 opens the series detail page and any other value opens the comic detail page.
        /// Both are given the tapped item as header and told to load their full data.
        /// </summary>
        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (selectedItem.TypeId == 0)
                {
                    await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                    {
                        vm.SerieHeader = selectedItem;
                        vm.ForceLoad = true;
                    });
                }
                else
                {
                    await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                    {
                        vm.ComicHeader = selectedItem;
                        vm.ForceLoad = true;
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToPublisherCollectionCommandExecute(PublisherCollection mode)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Passes the full loaded detail rather than the header, so this needs Load to have
                // run.
                await NavigationService.PushAsync<PublisherSeriesViewModel>(vm => { vm.Initialize(publisher, mode); });

                IsSilentlyBusy = false;
            }
        }

        private async Task ShareCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // For publisher Id 42 the shared link is the site root followed by
                // /editoriales/42, titled with the publisher's name.
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = string.Format("{0}/editoriales/{1}", CommonSettings.SELRITRO_WEB, publisher.Id),
                    Title = publisher.Name
                });

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, new Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Publisher }
                });

                IsSilentlyBusy = false;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Only counts still at zero are replaced. New series get 5, one-shots and next releases
        /// get 6 each (times one row), ongoing gets 5 and best gets 6; Preload later doubles the
        /// last two.
        /// </summary>
        private void CheckSectionItemCount()
        {
            if (newSeriesColumns == 0) { newSeriesColumns = 5 * MAX_NEW_SERIES_ROWS;  }
            if (newOneShotsColumns == 0) { newOneShotsColumns = 6 * MAX_NEW_ONESHOTS_ROWS;  }
            if (nextReleasesColumns == 0) { nextReleasesColumns = 6 * MAX_NEXT_RELEASES_ROWS; }
            if (ongoingSeriesColumns == 0) { ongoingSeriesColumns = 5; }
            if (bestSeriesColumns == 0) { bestSeriesColumns = 6; }
        }

        #endregion
    }
}
