using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Reading progress against the monthly objective: a carousel of months, each with its read
    /// count on a ring, the details of the month on screen and the year's total. Sibling of
    /// ReadingStatisticsViewModel, which shows the same history as bars.
    /// </summary>
    public class ReadingProgressViewModel : Base.ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Layout sizes below were set for a 360-wide screen and scale with the real width.
        /// </summary>
        private const int DEFAULT_SCREEN_WIDTH = 360;

        #endregion

        #region Fields

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private ReadingStatistics preloadData;
        private List<ReadingStatisticsMonth> months;
        private ReadingStatisticsMonth selectedMonth;
        private string motivationalText;
        private IEnumerable<KeyValuePair<string, string>> additionalData;
        private int comicsReadThisYear;

        #endregion

        #region Public Properties

        /// <summary>
        /// Oldest first, so the page opens on the last position, the current month.
        /// </summary>
        public List<ReadingStatisticsMonth> Months { get => months; set { months = value; RaisePropertyChanged(nameof(Months)); } }

        public string MotivationalText { get => motivationalText; set { motivationalText = value; RaisePropertyChanged(nameof(MotivationalText)); } }

        /// <summary>
        /// The extra figures of the selected month.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> AdditionalData { get => additionalData; set { additionalData = value; RaisePropertyChanged(nameof(AdditionalData)); } }

        public int ComicsReadThisYear
        {
            get => comicsReadThisYear;
            set
            {
                comicsReadThisYear = value;
                RaisePropertyChanged(nameof(ComicsReadThisYear));
                RaisePropertyChanged(nameof(ComicsReadThisYearText));
            }
        }

        public string ComicsReadThisYearText => string.Format(Strings.Strings.ReadComicsThisYear, comicsReadThisYear);

        public Command NavigateToReadComicsListCommand { get; private set; }

        #endregion

        #region Layout Properties

        private double Factor => CommonSettings.Screenwidth > 0 ? CommonSettings.Screenwidth / DEFAULT_SCREEN_WIDTH : 1;

        public double CarouselHeight => MonthHeight.Value + PieChartSize;

        public Thickness CarouselMargin => new Thickness(0, 10 * Factor, 0, 40 * Factor);

        public GridLength MonthHeight => new GridLength(40 * Factor);

        public double MonthFontSize => 18 * Factor;

        public double PieChartSize => 180 * Factor;

        public double PieChartStrokeWidth => 6 * Factor;

        public double ReadInfoSpacing => (Device.RuntimePlatform == Device.iOS ? 1 : -4) * Factor;

        public Thickness ReadInfoMargin => new Thickness(0, (Device.RuntimePlatform == Device.iOS ? -4 : -10) * Factor, 0, 0);

        public double ReadCountFontSize => 56 * Factor;

        public double ReadCountCaptionFontSize => 14 * Factor;

        public Thickness PrevDiffMargin => new Thickness(0, 4 * Factor, 0, 0);

        public double PrevDiffFontSize => 13 * Factor;

        /// <summary>
        /// Narrow screens get half the side margin, as on the statistics page.
        /// </summary>
        public Thickness AdditionalDataMargin => new Thickness(CommonSettings.Screenwidth < DEFAULT_SCREEN_WIDTH ? 5 : 10, 0);

        #endregion

        #region Constructor

        public ReadingProgressViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            NavigateToReadComicsListCommand = new Command(async () => await NavigateToReadComicsListCommandExecute());
        }

        #endregion

        #region Public Methods

        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            IsBusy = true;

            preloadData = null;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetReadingHistoryAsync(CurrentUserLogged.Id);
            });

            IsBusy = false;

            return preloadData != null;
        }

        public override void Load()
        {
            Months = (preloadData.MonthlyReadComicsCount ?? new List<ReadingStatisticsMonth>()).OrderBy(m => m.Date).ToList();
            ComicsReadThisYear = preloadData.ReadThisYear;
            preloadData = null;
        }

        /// <summary>
        /// Called by the page when the carousel settles on a month; out-of-range positions are
        /// ignored.
        /// </summary>
        public void SelectMonth(int position)
        {
            if (months == null || position < 0 || position >= months.Count)
            {
                return;
            }

            selectedMonth = months[position];
            AdditionalData = selectedMonth.AdditionalData;

            // Past months only celebrate a reached objective; the current month also says how far
            // it is from it.
            var objective = CurrentUserLogged.ReadingObjective;
            var date = CommonFunctions.FromUnixDate(selectedMonth.Date);
            bool isCurrentMonth = date.Year == DateTime.Now.Year && date.Month == DateTime.Now.Month;
            if (isCurrentMonth || (objective > 0 && selectedMonth.ReadComicsCount >= objective))
            {
                MotivationalText = ReadingListViewModel.GetMotivationalMessage(selectedMonth.ReadComicsCount, objective);
            }
            else
            {
                MotivationalText = string.Empty;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens the comics read in the selected month, as the statistics page does; a month
        /// without reads does nothing.
        /// </summary>
        private async Task NavigateToReadComicsListCommandExecute()
        {
            if (!IsSilentlyBusy && selectedMonth != null && selectedMonth.ReadComicsCount > 0)
            {
                IsSilentlyBusy = true;

                await ReadingStatisticsViewModel.PushReadComicsOfMonthAsync(NavigationService, firebaseAnalyticsService, CurrentUserLogged.Id, selectedMonth);

                IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
