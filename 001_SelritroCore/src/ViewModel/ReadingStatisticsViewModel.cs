/*
 * Backs a reading statistics screen that shows monthly read-comic counts as horizontal bars. Data
 * arrives in one of two ways: Initialize receives statistics already in hand, or Preload fetches
 * the reading history and holds it until Load passes it to LoadData. LoadData rebuilds the bar
 * collection and logs a navigation event. The load-more command appends further months page by
 * page, tracking the page number and whether the server reports more pages. Selecting a bar stores
 * its month and retitles the screen, and navigating then opens that month's read comics through
 * the shared static helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ReadingStatisticsViewModel : Base.ViewModelBase
    {
        #region Fields

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Holds the fetched statistics between Preload and Load; Load passes it to LoadData and
        /// then clears it.
        /// </summary>
        private ReadingStatistics preloadData;
        private ObservableCollection<HorizontalBarEntry> chartBars;
        /// <summary>
        /// Set by the month selection command and read when navigating to that month's comics; it
        /// stays null until a month is chosen.
        /// </summary>
        private ReadingStatisticsMonth selectedMonth;
        private int maxValue;
        /// <summary>
        /// Starts at 1 and is raised before each load-more request, so the first such request asks
        /// for page 2.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Cleared once a response reports no more pages; after that the load-more command does
        /// nothing.
        /// </summary>
        private bool morePages = true;

        #endregion

        #region Public Properties

        public ObservableCollection<HorizontalBarEntry> ChartBars { get => chartBars; set { chartBars = value; RaisePropertyChanged("ChartBars"); } }
        public int MaxValue { get => maxValue; set { maxValue = value; RaisePropertyChanged("MaxValue"); } }
        public Command LoadMoreItemsCommand { get; private set; }
        public Command<ReadingStatisticsMonth> SelectedMonthCommand { get; private set; }
        public Command NavigateToReadComicsListCommand { get; private set; }
        public Command ShareCommand { get; private set; }

        #endregion

        #region Constructor

        public ReadingStatisticsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used when the caller already has the statistics: it skips the fetch, sets ForceLoad to
        /// false and fills the chart at once.
        /// </summary>
        public void Initialize(ReadingStatistics statistics)
        {
            EnableMasterMenu(false);

            ForceLoad = false;
            LoadData(statistics);
        }

        /// <summary>
        /// Fetches the user's reading history into preloadData; the result is true only when the
        /// fetch left a non-null object there.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);

            await ExecuteAndWaitForLoad(
                async ()=>
                {
                    var data = await WebApiProvider.GetReadingHistoryAsync(CurrentUserLogged.Id);
                    preloadData = data;
                });


            return preloadData != null;
        }

        /// <summary>
        /// Hands the preloaded data to LoadData and then drops the reference, so it is not kept
        /// after the chart is built.
        /// </summary>
        public override void Load()
        {
            LoadData(preloadData);
            preloadData = null;
        }

        /// <summary>
        /// Sets MaxValue, builds a fresh collection with one bar per monthly entry, keeps the month
        /// object as TagData for selection, and replaces ChartBars in one assignment so a single
        /// property change is raised.
        /// </summary>
        public void LoadData(ReadingStatistics data)
        {
            MaxValue = data.MaxValue;

            ObservableCollection<HorizontalBarEntry> charBars = new ObservableCollection<HorizontalBarEntry>();

            foreach (var item in data.MonthlyReadComicsCount)
            {
                charBars.Add(new HorizontalBarEntry
                {
                    Legend = item.MonthAbbreviation,
                    Value = item.ReadComicsCount,
                    TagData=item
                });
            }

            ChartBars = charBars;

            var eventData = new Dictionary<string, string>();
            eventData.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ReadingStatistics);

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventData);
        }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItemsCommandExecute());
            SelectedMonthCommand = new Command<ReadingStatisticsMonth>((m) => SelectedMonthCommandExecute(m));
            NavigateToReadComicsListCommand = new Command(async () => await NavigateToReadComicsListCommandExecute());
            ShareCommand = new Command(() => ShareCommandExecute());
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            // Requests run only while more pages remain and no busy operation is in progress.
            if (morePages && !IsBusy)
            {
                // The page number goes up before the request and back down if it fails, so a
                // failed page is requested again.
                pageNumber += 1;
                IEnumerableWithCount<ReadingStatisticsMonth> collectionWithCount = null;
                await ExecuteInternetBoundAsync(
                    async () =>
                    {
                        collectionWithCount = await WebApiProvider.GetReadingStatisticsAsync(CurrentUserLogged.Id, pageNumber);
                    });

                if (collectionWithCount != null)
                {
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        // Bars are added on the main thread because ChartBars is bound to the
                        // view; the addition is only queued here, so morePages below can be
                        // updated before the bars appear.
                        Device.BeginInvokeOnMainThread(
                            () =>
                            {
                                foreach (var item in collectionWithCount.Items)
                                {
                                    ChartBars.Add(new HorizontalBarEntry
                                    {
                                        Legend = item.MonthAbbreviation,
                                        Value = item.ReadComicsCount,
                                        TagData = item
                                    });
                                }
                            });
                    }

                    // Taken from any non-null response, even one with no items, so a page with
                    // MorePages false stops further requests.
                    morePages = collectionWithCount.MorePages;
                }
                else
                {
                    pageNumber--;
                }
            }
        }

        /// <summary>
        /// Stores the tapped month for later navigation and sets the title to its month name
        /// followed by the year of its Unix timestamp.
        /// </summary>
        private void SelectedMonthCommandExecute(ReadingStatisticsMonth month)
        {
            selectedMonth = month;
            Title = string.Format("{0} {1}", month.MonthName(),CommonFunctions.FromUnixDate(month.Date).Year);
        }

        private async Task NavigateToReadComicsListCommandExecute()
        {
            // Months with zero reads open nothing, and IsSilentlyBusy blocks a second tap while
            // the push is awaited.
            if (!IsSilentlyBusy && selectedMonth.ReadComicsCount > 0)
            {
                IsSilentlyBusy = true;

                await PushReadComicsOfMonthAsync(NavigationService, firebaseAnalyticsService, CurrentUserLogged.Id, selectedMonth);

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the comics a user read in a month; the statistics and progress pages share it.
        /// </summary>
        internal static async Task PushReadComicsOfMonthAsync(INavigationService navigationService, IFirebaseAnalyticService firebaseAnalyticsService, int userId, ReadingStatisticsMonth month)
        {
            // The range runs from the first day of the month of month.Date to the first day of the
            // next month; for a December date AddMonths(1) rolls over to January of the following
            // year, so the year change needs no special case.
            var date = CommonFunctions.FromUnixDate(month.Date);

            DateTime beginDate = new DateTime(date.Year, date.Month, 1);
            

            var header = new CollectionHeader
            {
                Id = 8000,
                Name = string.Format("{0} {1} {2}",Strings.Strings.ReadComicsFrom,month.MonthName(false),date.Year),
                ShowTitle = true,
                ShowRate = false,
                ShowAddButton = false,
                ShowExtendedHeader = true
            };

            // Both bounds are turned back into Unix dates for the list query, with the end set to
            // the start of the next month.
            var readComicsListHeader = new ReadComicsListHeader
            {
                IdUser = userId,
                StartDate = CommonFunctions.ToUnixDate(beginDate),
                EndDate = CommonFunctions.ToUnixDate(beginDate.AddMonths(1))
            };

            // The pushed list view model receives the header, the read-comics source and the date
            // range, and its ForceLoad is set to true.
            await navigationService.PushAsync<GenericCollectionItemListViewModel>(
                (vm) =>
                {
                    vm.Initialize(header, Common.CommonEnums.TypeGenericCollectionSource.ReadComics, readComicsListHeader);
                    vm.ForceLoad = true;
                });

            // The navigation event is logged only after the push has been awaited.
            var eventData = new Dictionary<string, string>();
            eventData.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ReadComicsList);

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventData);
        }

        private void ShareCommandExecute()
        {
            // Records a share analytics event and nothing more; IsSilentlyBusy is raised and
            // lowered around it.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                var eventData = new Dictionary<string, string>();
                eventData.Add(FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.ReadingStatistics);

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, eventData);

                IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
