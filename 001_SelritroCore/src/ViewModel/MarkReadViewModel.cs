/*
 * Lets the user mark a comic as read. The caller sets ComicReadHeader, which seeds the date choice
 * and the rating, and the commands then change the date before MarkReadCommand posts the read to
 * the web API. After posting, it navigates back and publishes a ComicReadResponse under the
 * readComic message. Backing out without submitting publishes a default response under the same
 * message instead. For a one-shot that got a new rating it then opens the series rating modal;
 * otherwise it may show a toast.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class MarkReadViewModel : Base.ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Both a successful submit and a back-out publish under this key, so listeners receive
        /// either a filled response or a default one.
        /// </summary>
        public const string READ_COMIC_MESSAGE = "readComic";
        public const string SELECTED_DATE_PROPERTY_NAME = "SelectedDate";

        #endregion

        #region Attributes

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IDatePickerService datePickerService;
        private readonly IToastService toastService;

        private ComicReadHeader comicReadHeader;
        /// <summary>
        /// Date from the picker; it stays null until one is chosen, and SelectedDateText shows the
        /// choose-date prompt while it is null.
        /// </summary>
        private DateTime? customDate;
        private DateReadAt selectedDate;
        private int rate;
        /// <summary>
        /// Set as soon as a submit starts; CanGoBack reads it to decide whether to publish the
        /// cancel message, and ClearBindingContext resets it.
        /// </summary>
        private bool markedRead;

        #endregion

        public MarkReadViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            datePickerService = DependencyService.Get<IDatePickerService>();
            toastService = DependencyService.Get<IToastService>();

            InitializeCommands();
        }

        #region Public

        #region Main properties

        public ComicReadHeader ComicReadHeader
        {
            get => comicReadHeader;
            // Derives the starting date choice from the header. An unread comic defaults to
            // ThisMonth, a read one with no date to Unknown, and a read one with a date to Custom
            // holding that date.
            set
            {
                comicReadHeader = value;

                if (!comicReadHeader.Readed)
                {
                    SelectedDate = DateReadAt.ThisMonth;
                }
                else if (!comicReadHeader.ReadDate.HasValue)
                {
                    SelectedDate = DateReadAt.Unknown;
                }
                else
                {
                    CustomDate = comicReadHeader.ReadDate.Value;
                    SelectedDate = DateReadAt.Custom;
                }

                // Rate is only overwritten when the header carries one, so otherwise the current
                // value, 0 after ClearBindingContext, is kept.
                if (comicReadHeader.Rate.HasValue)
                {
                    Rate = comicReadHeader.Rate.Value;
                }
                RaisePropertyChanged();
            }
        }

        public DateTime? CustomDate
        {
            get => customDate;
            set
            {
                customDate = value;
                RaisePropertyChanged();
                // SelectedDateText is computed from customDate, so its binding has to be refreshed
                // here too.
                RaisePropertyChanged(() => SelectedDateText);
            }
        }

        public DateReadAt SelectedDate
        {
            get => selectedDate;
            set
            {
                selectedDate = value;
                RaisePropertyChanged();
            }
        }

        public int Rate
        {
            get => rate;
            set
            {
                rate = value;
                RaisePropertyChanged();
            }
        }

        public string SelectedDateText => customDate.HasValue ? DateHelper.ToDate(customDate.Value) : Strings.Strings.ChooseDate;

        public string CurrentMonth
        {
            get
            {
                // Lower-cases the month name and then capitalises its first letter, so both
                // JANUARY and january display as January.
                var currentMonth = DateHelper.ToMonth(DateTime.Now).ToLower().ToCharArray();
                currentMonth[0] = char.ToUpper(currentMonth[0]);
                return new string(currentMonth);
            }
        }

        public string PastMonth
        {
            get
            {
                // Same formatting for the month before today; AddMonths(-1) on a January date
                // gives December of the previous year.
                var currentMonth = DateHelper.ToMonth(DateTime.Now.AddMonths(-1)).ToLower().ToCharArray();
                currentMonth[0] = char.ToUpper(currentMonth[0]);
                return new string(currentMonth);
            }
        }

        #endregion

        #region Commands

        public Command SelectDateThisMonthCommand { get; private set; }

        public Command SelectDatePastMonthCommand { get; private set; }

        public Command SelectDateUnknownCommand { get; private set; }

        public Command SelectCustomDateCommand { get; private set; }

        public Command MarkReadCommand { get; private set; }

        #endregion

        #endregion

        #region Private

        private void InitializeCommands()
        {
            SelectDateThisMonthCommand = new Command(() => SelectDateCommandExecute(DateReadAt.ThisMonth));
            SelectDatePastMonthCommand = new Command(() => SelectDateCommandExecute(DateReadAt.PastMonth));
            SelectDateUnknownCommand = new Command(() => SelectDateCommandExecute(DateReadAt.Unknown));
            SelectCustomDateCommand = new Command(async () => await SelectCustomDateCommandExecute());
            MarkReadCommand = new Command(async () => await MarkReadCommandExecute());
        }

        /// <summary>
        /// Restores a fresh form (ThisMonth, no custom date, rate 0, not submitted); the header
        /// itself is left as it is.
        /// </summary>
        public override void ClearBindingContext()
        {
            SelectedDate = DateReadAt.ThisMonth;
            CustomDate = null;
            Rate = 0;
            markedRead = false;
        }

        /// <summary>
        /// Publishes the cancel message only when no submit has started, so the listener can
        /// discard its pending changes.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            if (!markedRead)
            {
                //Cancel all data changes
                MessagingCenter.Send(this, READ_COMIC_MESSAGE, default(ComicReadResponse));
            }
            return base.CanGoBack();
        }

        private void SelectDateCommandExecute(DateReadAt date)
        {
            SelectedDate = date;
        }

        private async Task SelectCustomDateCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The picker start date is the header's stored read date, treated as local time,
                // if there is one; otherwise it is any previously picked date, and otherwise now.
                DateTime dateValue = DateTime.Now;
                if (ComicReadHeader.ReadDate.HasValue)
                {
                    dateValue = DateTime.SpecifyKind(ComicReadHeader.ReadDate.Value, DateTimeKind.Local);
                }
                else if (customDate.HasValue)
                {
                    dateValue = customDate.Value;
                }

                // maxDate keeps future read dates from being chosen; a cancelled picker
                // returns null and leaves the selection unchanged.
                var date = await datePickerService.Show(Strings.Strings.ChooseDate, dateValue, Strings.Strings.Accept, Strings.Strings.Cancel,
                    maxDate: DateTime.Now);
                if (date.HasValue)
                {
                    CustomDate = date.Value;
                    SelectedDate = DateReadAt.Custom;
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task MarkReadCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // Set before the network call and the navigation back, so CanGoBack no longer
                // sends the cancel message once a submit is under way.
                markedRead = true;

                ComicRead newReadComic = new ComicRead();
                // Unknown matches no case and leaves ReadDate unset, so no date is sent. Custom
                // without a picked date falls back to 1 January of the current year.
                switch (SelectedDate)
                {
                    case DateReadAt.ThisMonth:
                        newReadComic.ReadDate = CommonFunctions.ToUnixDate(DateTime.Today);
                        break;
                    case DateReadAt.PastMonth:
                        newReadComic.ReadDate = CommonFunctions.ToUnixDate(DateTime.Today.AddMonths(-1));
                        break;
                    case DateReadAt.Custom:
                        newReadComic.ReadDate = customDate.HasValue ? CommonFunctions.ToUnixDate(customDate.Value) : CommonFunctions.ToUnixDate(new DateTime(DateTime.Today.Year, 1, 1));
                        break;
                }

                // A rate of 0 means no choice and is never sent; an existing rating is never
                // replaced from this view.
                if (!comicReadHeader.Rate.HasValue && rate > 0)
                {
                    //Is not rated yet, we will send rate
                    newReadComic.Rate = rate;
                }

                // The web call runs inside the base class wrapper; the response built below uses
                // local values, not anything returned by the API.
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.ReadComicAsync(comicReadHeader.ComicId, newReadComic);
                });

                // The rating view follows only for a one-shot that received a new rating in this
                // submit; ExpectFullRate tells the listener about it.
                bool openRateView = comicReadHeader.IsOneShot && newReadComic.Rate.HasValue;

                ComicReadResponse response = new ComicReadResponse()
                {
                    ComicId = comicReadHeader.ComicId,
                    Rate = newReadComic.Rate,
                    Readed = true,
                    ExpectFullRate = openRateView
                };

                // The date is converted back from its Unix form so the response matches what was
                // sent; with Unknown it stays unset.
                if (newReadComic.ReadDate.HasValue)
                {
                    response.ReadDate = CommonFunctions.FromUnixDate(newReadComic.ReadDate.Value);
                }

                IsSilentlyBusy = false;

                // Goes back first, then publishes the response, then optionally opens the rating
                // modal.
                await GoBack();

                MessagingCenter.Send(this, READ_COMIC_MESSAGE, response);

                if (openRateView)
                {
                    await NavigationService.PushModalAsync<RateSeriesViewModel>((vm) =>
                    {
                        vm.Header = new SeriesRateHeader()
                        {
                            SerieId = comicReadHeader.SerieId,
                            ComicId = comicReadHeader.ComicId,
                            Rate = newReadComic.Rate.Value,
                            Image = comicReadHeader.Image,
                            SerieTitle = comicReadHeader.SerieTitle,
                            IsReviewed = comicReadHeader.IsReviewed
                        };
                    });
                }
                else if(comicReadHeader.ShowToast)
                {
                    // The toast appears only when no rating view opens and the header asks for it.
                    toastService.ShowToast(Strings.Strings.YouHaveReadAComic, false);
                }
            }
        }

        #endregion
    }
}
