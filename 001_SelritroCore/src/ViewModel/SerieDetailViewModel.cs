/*
 * Backs the series detail screen. It receives a CollectionItem header, fetches the full
 * SerieHeader in Preload and applies it in Load. Load's Serie setter spreads the user status into
 * the counters, percentages, rating, review, reading-list and box properties that the view binds
 * to. User actions arrive through Command properties built in InitializeCommands. Most handlers
 * share the IsSilentlyBusy flag to ignore overlapping taps, update bound properties first and then
 * send the change through WebApiProvider inside ExecuteInternetBoundWithoutIsBusyAsync. Server
 * replies are copied back into the same counters before the owned percentages are recomputed, and
 * Refresh reads the data that Preload(true) stored, so that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models.Enums;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// From ViewModelBase it uses IsSilentlyBusy, WebApiProvider, NavigationService,
    /// CurrentUserLogged, ExecuteInternetBoundWithoutIsBusyAsync, ExecuteAndWaitForLoad and
    /// EnableMasterMenu, and it overrides NeedRefresh, Preload, Load, Refresh and CanGoBack.
    /// </summary>
    public class SerieDetailViewModel : ViewModelBase
    {
        #region Consts

        /// <summary>
        /// Option keys the view passes to OptionSelectedCommand. Each value is matched by the
        /// switch in OptionSelectedCommandExecute, so changing a value changes which menu entry
        /// reaches which action.
        /// </summary>
        public const string ADD_TO_READING_LIST_MENU_OPTION = "AddToReadingList";
        public const string REMOVE_FROM_READING_LIST_MENU_OPTION = "RemoveFromReadingList";
        public const string MARK_ALL_READ_MENU_OPTION = "MarkAllRead";
        public const string MAKE_PRIVATE_MENU_OPTION = "MakePrivate";
        public const string MAKE_PUBLIC_MENU_OPTION = "MakePublic";
        public const string COLLECT_FROM_MENU_OPTION = "CollectFrom";
        public const string ADD_REMAINING_COMICS_MENU_OPTION = "AddRemainingComics";
        public const string REMOVE_MENU_OPTION = "RemoveFromLibrary";
        public const string SHARE_MENU_OPTION = "Share";

        #endregion

        #region Services
        /// <summary>
        /// Resolved once in the constructor through DependencyService and kept for the lifetime of
        /// the view model.
        /// </summary>
        private readonly IDialogService dialogService;
        private readonly IMailboxService mailboxService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IFollowupService followupService;
        private readonly IComicService comicService;
        #endregion

        #region Attributes

        /// <summary>
        /// Light header set by the caller before Preload. Its Id selects what Preload(false)
        /// downloads, and Load copies the fetched title, image, Pegi and publisher into it.
        /// </summary>
        private CollectionItem serieHeader;
        /// <summary>
        /// Full series detail, assigned only through the Serie setter. Most handlers read its Id,
        /// Title or UserStatus, so they need Load to have applied data first.
        /// </summary>
        private SerieHeader serie;
        private bool wanted;
        private int ownedIssues;
        private int readIssues;
        private int unreadIssues;
        private int totalIssues;
        private IEnumerable<CollectionItem> comics;
        private double ownedPercentage;
        private double ownedReadPercentage;
        private int myRate;
        private string myReview;
        private MySerie mySerie;
        /// <summary>
        /// Collecting or Stopped. It is derived in the Serie setter and later changed by
        /// UpdateSerieStatusCommandExecute and IOwnedTapCommandExecute.
        /// </summary>
        private UserSeriesStatus userSeriesStatus;
        private BoxUserEditionStatus boxStatus;
        /// <summary>
        /// Issues of this series that are already in the user's box, as reported by the server or
        /// by the add-to-box popup reply.
        /// </summary>
        private IList<BoxItem> issuesInBox;

        /// <summary>
        /// Visibility of the overflow menu and of the series status menu. CanGoBack closes either
        /// of them before it lets the page go back.
        /// </summary>
        private bool showDialogMenu;
        private bool showRatingControl;
        private bool showSerieStatusMenu;
        private bool inReadingList;
        #endregion

        #region Preload data
        /// <summary>
        /// Result of Preload(false), applied and then cleared by Load. It is null when the download
        /// failed or Preload has not run.
        /// </summary>
        SerieHeader preloadedData;

        // Used only to call to refresh
        SeriesRefresh refreshData;
        #endregion

        #region Constructor

        /// <summary>
        /// Services are resolved before the commands are built, because the command handlers use
        /// these services as soon as the view binds and fires them.
        /// </summary>
        public SerieDetailViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            followupService = DependencyService.Get<IFollowupService>();
            comicService = DependencyService.Get<IComicService>();

            // Inizialize all commands
            InitializeCommands();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this raises a change for SerieHeader only. Load later edits the members of this
        /// object directly instead of replacing it.
        /// </summary>
        public CollectionItem SerieHeader
        {
            get { return serieHeader; }
            set
            {
                serieHeader = value;
                RaisePropertyChanged(nameof(SerieHeader));
            }
        }

        /// <summary>
        /// Precondition: the value, its UserStatus and its Box must be non-null, because all three
        /// are dereferenced without checks. Setting it derives the status, the total, every
        /// counter, the rating, the review, the reading-list and box fields, and then both
        /// percentages.
        /// </summary>
        public SerieHeader Serie
        {
            get { return serie; }
            set
            {
                serie = value;
                RaisePropertyChanged(nameof(Serie));

                // Change user series status
                if (serie.UserStatus.OwnedIssues == 0)
                {
                    // A series with zero owned issues is shown as Collecting whatever MySerie
                    // says.
                    UserSeriesStatus = UserSeriesStatus.Collecting;
                }
                else
                {
                    // With at least one owned issue, only an existing MySerie whose Collecting is
                    // true gives Collecting. A null MySerie or Collecting false gives Stopped.
                    if (serie.UserStatus.MySerie != null && serie.UserStatus.MySerie.Collecting == true)
                    {
                        UserSeriesStatus = UserSeriesStatus.Collecting;
                    }
                    else
                    {
                        UserSeriesStatus = UserSeriesStatus.Stopped;
                    }
                }
                // Total issues
                if (serie.UserStatus.TotalIssues.HasValue && serie.UserStatus.TotalIssues.Value > 0)
                {
                    // A positive server total wins. A null or zero total falls back to
                    // IssuesCount; for example, TotalIssues null with IssuesCount 24 gives 24.
                    TotalIssues = serie.UserStatus.TotalIssues.Value;
                }
                else
                {
                    TotalIssues = serie.IssuesCount;
                }
                // My owned issues
                OwnedIssues = serie.UserStatus.OwnedIssues;
                // My read issues
                ReadIssues = serie.UserStatus.ReadIssues;
                // My unread issues
                UnreadIssues = serie.UserStatus.UnreadIssues;
                // My comics
                Comics = serie.Comics;
                // Wanted
                Wanted = serie.UserStatus.Wanted;
                // My serie status
                MySerie = serie.UserStatus.MySerie;
                // My rate
                MyRate = serie.UserStatus.Rate;
                // My review
                MyReview = serie.UserStatus.Review;
                // ReadingList
                InReadingList = serie.UserStatus.InReadingList;

                // Box status
                BoxStatus = serie.Box.Status;
                // Box data is only read here, so Refresh and the other server replies leave
                // BoxStatus and IssuesInBox unchanged.
                IssuesInBox = serie.Box.Issues;

                // Calculate owned percentages
                CalculateOwnedPercentage();
                // Both calculations read the backing fields, so they must run after OwnedIssues,
                // UnreadIssues and TotalIssues are set above.
                CalculateOwnedReadPercentage();

                // Raise Review statistic changed
                RaiseMyReviewPropertyChanged();
            }
        }

        /// <summary>
        /// Raises only on a real change, so reapplying the same server value causes no extra UI
        /// update. The other setters with this check behave the same way.
        /// </summary>
        public bool Wanted
        {
            get { return wanted; }
            set
            {
                if (wanted != value)
                {
                    wanted = value;
                    RaisePropertyChanged(nameof(Wanted));
                }
            }
        }

        public bool InReadingList
        {
            get { return inReadingList; }
            set
            {
                if (inReadingList != value)
                {
                    inReadingList = value;
                    RaisePropertyChanged(nameof(InReadingList));
                }
            }
        }

        /// <summary>
        /// No equality check: every assignment raises a change, including the null assigned when
        /// the last owned issue is released.
        /// </summary>
        public MySerie MySerie
        {
            get { return mySerie; }
            set
            {
                mySerie = value;
                RaisePropertyChanged(nameof(MySerie));
            }
        }

        public UserSeriesStatus UserSeriesStatus
        {
            get { return userSeriesStatus; }
            set
            {
                if (userSeriesStatus != value)
                {
                    userSeriesStatus = value;
                    RaisePropertyChanged(nameof(UserSeriesStatus));
                }
            }
        }

        /// <summary>
        /// Also raises CanBeRated, because that getter reads ownedIssues. ReadIssues, MyRate and
        /// MyReview notify it for the same reason.
        /// </summary>
        public int OwnedIssues
        {
            get { return ownedIssues; }
            set
            {
                if (ownedIssues != value)
                {
                    ownedIssues = value;
                    RaisePropertyChanged(nameof(OwnedIssues));
                    RaisePropertyChanged(nameof(CanBeRated));
                }
            }
        }

        public int ReadIssues
        {
            get { return readIssues; }
            set
            {
                if (readIssues != value)
                {
                    readIssues = value;
                    RaisePropertyChanged(nameof(ReadIssues));
                    RaisePropertyChanged(nameof(CanBeRated));
                }
            }
        }

        public int UnreadIssues
        {
            get { return unreadIssues; }
            set
            {
                if (unreadIssues != value)
                {
                    unreadIssues = value;
                    RaisePropertyChanged(nameof(UnreadIssues));
                }
            }
        }

        /// <summary>
        /// Denominator of both percentages. Every writer except IOwnedTapCommandExecute takes
        /// UserStatus.TotalIssues when it is above zero and IssuesCount otherwise; that handler
        /// moves the total by one.
        /// </summary>
        public int TotalIssues
        {
            get { return totalIssues; }
            set
            {
                if (totalIssues != value)
                {
                    totalIssues = value;
                    RaisePropertyChanged(nameof(TotalIssues));
                }
            }
        }

        /// <summary>
        /// The inequality compares references, so only a different collection instance raises a
        /// change. Edits made inside the same collection do not.
        /// </summary>
        public IEnumerable<CollectionItem> Comics
        {
            get { return comics; }
            set
            {
                if (comics != value)
                {
                    comics = value;
                    RaisePropertyChanged(nameof(Comics));
                }
            }
        }

        /// <summary>
        /// Holds a fraction, not a percent: 0.25 means a quarter of the counted issues are owned.
        /// Only CalculateOwnedPercentage writes it.
        /// </summary>
        public double OwnedPercentage
        {
            get { return ownedPercentage; }
            set
            {
                if (ownedPercentage != value)
                {
                    ownedPercentage = value;
                    RaisePropertyChanged(nameof(OwnedPercentage));
                }
            }
        }

        public double OwnedReadPercentage
        {
            get { return ownedReadPercentage; }
            set
            {
                if (ownedReadPercentage != value)
                {
                    ownedReadPercentage = value;
                    RaisePropertyChanged(nameof(OwnedReadPercentage));
                }
            }
        }

        /// <summary>
        /// Whole-number rating. RateSeriesCommandExecute truncates the incoming double before
        /// storing it here.
        /// </summary>
        public int MyRate
        {
            get { return myRate; }
            set
            {
                myRate = value;
                RaisePropertyChanged(nameof(MyRate));
                RaisePropertyChanged(nameof(CanBeRated));
            }
        }

        public string MyReview
        {
            get { return myReview; }
            set
            {
                myReview = value;
                RaisePropertyChanged(nameof(MyReview));
                RaisePropertyChanged(nameof(CanBeRated));
            }
        }

        /// <summary>
        /// When the status is Available, BoxWidgetCommandExecute opens the add-to-box popup. Any
        /// other status opens the box page.
        /// </summary>
        public BoxUserEditionStatus BoxStatus
        {
            get { return boxStatus; }
            set
            {
                boxStatus = value;
                RaisePropertyChanged(nameof(BoxStatus));
            }
        }

        public IList<BoxItem> IssuesInBox
        {
            get { return issuesInBox; }
            set
            {
                issuesInBox = value;
                RaisePropertyChanged(nameof(IssuesInBox));
            }
        }

        public bool ShowRatingControl
        {
            get { return showRatingControl; }
            set
            {
                showRatingControl = value;
                RaisePropertyChanged(nameof(ShowRatingControl));
            }
        }

        /// <summary>
        /// True when every counted issue is owned and the series is closed. With 12 of 12 owned on
        /// a closed series it is true; with 11 of 12 it is false. It reads serie, so Serie must be
        /// set.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                if (OwnedIssues == TotalIssues && serie.Closed)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Counterpart of IsCompleted for a series that is still open: 12 of 12 owned with Closed
        /// false gives true. Because one requires Closed and the other !Closed, the two are never
        /// true together.
        /// </summary>
        public bool IsUpToDate
        {
            get
            {
                if (OwnedIssues == TotalIssues && !serie.Closed)
                {
                    return true;
                }
                return false;
            }
        }

        public bool ShowDialogMenu
        {
            get { return showDialogMenu; }
            set
            {
                showDialogMenu = value;
                RaisePropertyChanged(nameof(ShowDialogMenu));
            }
        }

        public bool ShowSerieStatusMenu
        {
            get { return showSerieStatusMenu; }
            set
            {
                if (showSerieStatusMenu != value)
                {
                    showSerieStatusMenu = value;
                    RaisePropertyChanged(nameof(ShowSerieStatusMenu));
                }
            }
        }

        /// <summary>
        /// Computed on each read with no backing field, so the view learns of changes only through
        /// RaiseMyReviewPropertyChanged. A missing serie or UserStatus falls back to the prompt
        /// text.
        /// </summary>
        public string ReviewSecondaryText
        {
            get
            {
                string text = Selritro.Core.Strings.Strings.WhatDidYouThinkSerie;
                if (serie != null && serie.UserStatus != null && serie.UserStatus.IsRated)
                {
                    text = Selritro.Core.Strings.Strings.YouHaveRatedThisSerie;
                }
                return text;
            }
        }

        /// <summary>
        /// Looks both colors up by key in the application resources. The rated color is chosen
        /// under the same IsRated condition as ReviewSecondaryText.
        /// </summary>
        public Color ReviewSecondaryTextColor
        {
            get
            {
                Color color = (Color)Application.Current.Resources["DefaultTextAlt"];

                if (serie != null && serie.UserStatus != null && serie.UserStatus.IsRated)
                {
                    color = (Color)Application.Current.Resources["TextLightGray"];
                }

                return color;
            }
        }

        /// <summary>
        /// True once the user has any involvement with the series: at least one owned or read
        /// issue, a rating above zero, or a non-empty review. With 0 owned, 0 read, rate 0 and
        /// review null it is false, and any one of these changing makes it true.
        /// </summary>
        public bool CanBeRated
        {
            get { return ownedIssues > 0 || readIssues > 0 || myRate > 0 || !string.IsNullOrEmpty(myReview); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is assigned once in InitializeCommands. The private setters keep the view
        /// from replacing them.
        /// </summary>
        public Command IHaveItCommand { get; private set; }
        public Command IWantItCommand { get; private set; }
        public Command SeeMoreInfoCommand { get; private set; }
        public Command NavigateToAllReviewsCommand { get; private set; }
        public Command NavigateToAllEditionsReviewsCommand { get; private set; }
        public Command<CollectionItem> ItemSelectedCommand { get; private set; }
        public Command<Edition> EditionSelectedCommand { get; private set; }
        public Command ShowDialogMenuCommand { get; private set; }
        public Command ShowSerieStatusMenuCommand { get; private set; }
        public Command CollectSerieCommand { get; private set; }
        public Command StopCollectingSerieCommand { get; private set; }
        public Command CloseSerieStatusMenuCommand { get; private set; }
        /// <summary>
        /// Receives the rating control's value as a double. The handler truncates it for display
        /// but sends the double itself.
        /// </summary>
        public Command<double> RateSeriesCommand { get; private set; }

        public Command SeeOwnedComicsCommand { get; private set; }
        public Command SeeMissingComicsCommand { get; private set; }
        public Command SeeReadComicsCommand { get; private set; }
        public Command SeeUnreadComicsCommand { get; private set; }
        public Command<SeriesComics> SeeComicsInSerieCommand { get; private set; }
        public Command SeeAllComicsInSerieCommand { get; private set; }

        public Command<CollectionItem> IOwnedTapCommand { get; private set; }
        public Command NavigateToExternalReviewsCommand { get; private set; }
        public Command NavigateToUserProfileCommand { get; private set; }
        public Command NavigateToSerieOwnersListCommand { get; private set; }
        public Command NavigateToEditionOwnersListCommand { get; private set; }
        public Command NavigateToPublisherCommand { get; private set; }
        public Command NavigateToCommentViewCommand { get; private set; }
        /// <summary>
        /// Receives one of the MENU_OPTION constants declared at the top of the class.
        /// </summary>
        public Command<string> OptionSelectedCommand { get; private set; }
        public Command BoxWidgetCommand { get; private set; }
        public Command<Author> AuthorSelectedCommand { get; private set; }
        public Command<IEnumerable<Author>> SeeMoreAuthorsCommand { get; private set; }
        #endregion

        #region Public methods
        public override bool NeedRefresh()
        {
            return true;
        }

        /// <summary>
        /// Has two modes. With refresh true it fetches only the user-side state through
        /// RefreshSeriesAsync, keyed by serie.Id, so Serie must already be loaded. With refresh
        /// false it downloads the full detail keyed by serieHeader.Id. The result waits in
        /// refreshData or preloadedData for Refresh or Load. The return value reports whether data
        /// arrived: a failed call leaves the field null and returns false.
        /// </summary>
        public async override Task<bool> Preload(bool refresh)
        {
            IsSilentlyBusy = true;
            // Cleared first so Load can never apply a result left over from an earlier Preload.
            preloadedData = null;

            if (refresh)
            {
                IsSilentlyBusy = true;
                // Cleared so that a failed request returns false instead of reporting an older
                // result.
                refreshData = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    refreshData = await WebApiProvider.RefreshSeriesAsync(serie.Id);
                }, true);
                return refreshData != null;
            } 
            else
            {
                // The first full download goes through ExecuteAndWaitForLoad, while the refresh
                // path uses the helper that does not show the busy state.
                await ExecuteAndWaitForLoad(async () =>
                {
                    preloadedData = await WebApiProvider.GetSerieDetailAsync(serieHeader.Id);
                });
                return preloadedData != null;
            }
        }

        /// <summary>
        /// When preloadedData is present, Load first copies the header fields and then assigns
        /// Serie, whose setter fills every bound counter. When Preload failed it still clears the
        /// busy flag, disables the master menu and logs the screen view.
        /// </summary>
        public override void Load()
        {
            // If we have data from previusly loaded page, we asign it now
            if (preloadedData != null)
            {
                #region CollectionItem missing data
                // Fill missing data
                if (SerieHeader.Title != preloadedData.Title)
                {
                    // Each header field is written only when it differs from the fetched value,
                    // which avoids needless writes to members the list may already show.
                    SerieHeader.Title = preloadedData.Title;
                }
                if (SerieHeader.Image != preloadedData.Image)
                {
                    SerieHeader.Image = preloadedData.Image;
                }
                if (SerieHeader.Pegi != preloadedData.Pegi)
                {
                    SerieHeader.Pegi = preloadedData.Pegi;
                }
                // A missing publisher clears the header's publisher name instead of leaving the
                // old one.
                if (preloadedData.Publisher != null)
                {
                    if (SerieHeader.Publisher != preloadedData.Publisher.Name)
                    {
                        SerieHeader.Publisher = preloadedData.Publisher.Name;
                    }
                }
                else
                {
                    SerieHeader.Publisher = null;
                }
                #endregion

                // Assigned after the header is updated. The setter derives the status, counters
                // and percentages from this object.
                Serie = preloadedData;

                // Remove preloaded data
                preloadedData = null;
            }

            // Releases the flag that Preload raised, whether or not data arrived.
            IsSilentlyBusy = false;

            EnableMasterMenu(false);

            // Analytics
            Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
            // Logs a Navigate event carrying the series-detail screen name on every Load.
            analyticsParams.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.SeriesDetail);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, analyticsParams);
        }

        /// <summary>
        /// Applies the refreshData stored by Preload(true); it must be non-null here because it is
        /// dereferenced without a check. Only the user status and the comics list change. Title,
        /// box and the other series fields keep their values from Load, and UserSeriesStatus is not
        /// derived again as it is in the Serie setter.
        /// </summary>
        public override void Refresh()
        {
            // Stored on serie first so later readers of serie.UserStatus, such as
            // RateSeriesCommandExecute, SeeComicsInSerieCommandExecute and the review text
            // getters, see the new values.
            serie.UserStatus = refreshData.UserStatus;
            MySerie = refreshData.UserStatus.MySerie;
            MyRate = refreshData.UserStatus.Rate;
            MyReview = refreshData.UserStatus.Review;
            Wanted = refreshData.UserStatus.Wanted;
            InReadingList = refreshData.UserStatus.InReadingList;

            OwnedIssues = refreshData.UserStatus.OwnedIssues;
            ReadIssues = refreshData.UserStatus.ReadIssues;
            UnreadIssues = refreshData.UserStatus.UnreadIssues;
            // Same rule as the Serie setter: a positive server total wins, otherwise IssuesCount
            // is used.
            if (refreshData.UserStatus.TotalIssues.HasValue && refreshData.UserStatus.TotalIssues.Value > 0)
            {
                TotalIssues = refreshData.UserStatus.TotalIssues.Value;
            }
            else
            {
                TotalIssues = serie.IssuesCount;
            }

            Comics = refreshData.Comics;

            // Calculate owned percentages
            CalculateOwnedPercentage();
            // Runs after the counters because both calculations read the backing fields that were
            // just written.
            CalculateOwnedReadPercentage();

            // Needed because the review text and color depend on serie.UserStatus.IsRated, which
            // just changed without any property notification.
            RaiseMyReviewPropertyChanged();

            // Remove refresh data
            refreshData = null;

            IsSilentlyBusy = false;

            EnableMasterMenu(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Each command is a thin lambda over one handler. The view gets no Task to await, so the
        /// IsSilentlyBusy checks inside the handlers are what stop a second tap while one is still
        /// running.
        /// </summary>
        private void InitializeCommands()
        {
            // I have it
            IHaveItCommand = new Command(async () =>
            {
                // Routes to the add-all flow, the same handler the remaining-comics menu option
                // reaches after its confirmation dialog.
                await IHaveItAllCommandExecute();
            });

            // I want it
            IWantItCommand = new Command(async () =>
            {
                await IWantItCommandExecute(); 
            });

            // Go to edition info
            SeeMoreInfoCommand = new Command(async () =>
            {
                await SeeMoreInfoCommandExecute(); 
            });

            // Show dialog menu
            ShowDialogMenuCommand = new Command(() =>
            {
                ShowDialogMenuCommandExecute();
            });

            // Show serie status menu
            ShowSerieStatusMenuCommand = new Command(() =>
            {
                ShowSerieStatusMenuCommandExecute();
            });

            // Collect serie
            CollectSerieCommand = new Command(async () =>
            {
                // Both status commands share one handler. It only closes the menu when the chosen
                // status is already current or when MySerie is null.
                await UpdateSerieStatusCommandExecute(UserSeriesStatus.Collecting);
            });

            // Stop collecting serie
            StopCollectingSerieCommand = new Command(async () =>
            {
                await UpdateSerieStatusCommandExecute(UserSeriesStatus.Stopped);
            });

            // Close serie status menu
            CloseSerieStatusMenuCommand = new Command(() =>
            {
                CloseSerieStatusMenuCommandExecute();
            });

            // Rate serie
            RateSeriesCommand = new Command<double>(async (rate) => {
                await RateSeriesCommandExecute(rate);
            });

            // ItemSelected
            ItemSelectedCommand = new Command<CollectionItem>(async (CollectionItem selectedItem) =>
            {
                await SelectedItemCommandExecute(selectedItem);
            });

            EditionSelectedCommand = new Command<Edition>(async (Edition selectedEdition) =>
            {
                await SelectedEditionItemCommandExecute(selectedEdition);
            });

            // Variant that takes the mode from the view. The five commands below fix the mode
            // instead.
            SeeComicsInSerieCommand = new Command<SeriesComics>(async (SeriesComics mode) =>
            {
                await SeeComicsInSerieCommandExecute(mode);
            });

            // See all comics in serie
            SeeAllComicsInSerieCommand = new Command(async () =>
            {
                await SeeComicsInSerieCommandExecute(SeriesComics.All);
            });

            // See owned comics in serie
            SeeOwnedComicsCommand = new Command(async () =>
            {
                await SeeComicsInSerieCommandExecute(SeriesComics.Owned);
            });

            // See missing comics in serie
            SeeMissingComicsCommand = new Command(async () =>
            {
                await SeeComicsInSerieCommandExecute(SeriesComics.Missing);
            });

            // See read comics in serie
            SeeReadComicsCommand = new Command(async () =>
            {
                await SeeComicsInSerieCommandExecute(SeriesComics.Read);
            });

            // See unread comics in serie
            SeeUnreadComicsCommand = new Command(async () =>
            {
                await SeeComicsInSerieCommandExecute(SeriesComics.Unread);
            });

            // Add to my comics
            IOwnedTapCommand = new Command<CollectionItem>(async (CollectionItem seletedItem) =>
            {
                // Toggles ownership of a single tapped issue, not of the whole series.
                await IOwnedTapCommandExecute(seletedItem);
            });

            // Author selected
            AuthorSelectedCommand = new Command<Author>(async (Author selectedAuthor) =>
            {
                await AuthorSelectedCommandExecute(selectedAuthor);
            });

            // See all user's authors
            SeeMoreAuthorsCommand = new Command<IEnumerable<Author>>(async (IEnumerable<Author> authors) =>
            {
                await SeeMoreAuthorsCommandExecute(authors);
            });

            // NavigateToAllReviews
            NavigateToAllReviewsCommand = new Command(async () =>
            {
                await NavigateToAllReviewsCommandExecute(); 
            });

            // NavigateToAllEditionsReviews
            NavigateToAllEditionsReviewsCommand = new Command(async () =>
            {
                await NavigateToAllEditionsReviewsCommandExecute();
            });

            // NavigateToExternalReviews
            NavigateToExternalReviewsCommand = new Command(async () =>
            {
                await NavigateToExternalReviewsCommandExecute();
            });

            // NavigateToUserProfile
            NavigateToUserProfileCommand = new Command(async (review) =>
            {
                // Built as a plain Command, so the parameter arrives as object and is cast to
                // Review. A parameter of any other type throws InvalidCastException at the cast.
                await NavigateToUserProfileCommandExecute((Review)review);
            });

            // NavigateToOwnersList
            NavigateToSerieOwnersListCommand = new Command(async () =>
            {
                await NavigateToSerieOwnersListCommandExecute();
            });

            // NavigateToOwnersList
            NavigateToEditionOwnersListCommand = new Command(async () =>
            {
                await NavigateToEditionOwnersListCommandExecute();
            });

            // NavigateToPublisher
            NavigateToPublisherCommand = new Command(async () =>
            {
                await NavigateToPublisherCommandExecute();
            });

            // NavigateToCommentView
            NavigateToCommentViewCommand = new Command(async () =>
            {
                await NavigateToCommentViewCommandExecute();
            });

            OptionSelectedCommand = new Command<string>(async (string o) =>
            {
                // A string that matches no MENU_OPTION constant only closes the menu.
                await OptionSelectedCommandExecute(o);
            });

            BoxWidgetCommand = new Command(async () =>
            {
                await BoxWidgetCommandExecute();
            });
        }

        /// <summary>
        /// A back press closes an open overlay instead of leaving the page. The dialog menu is
        /// checked first and then the status menu, and each returns false after hiding itself; only
        /// with both closed does it return true. Task.FromResult just wraps the constant, so
        /// nothing asynchronous happens here.
        /// </summary>
        public async override Task<bool> CanGoBack()
        {
            if (showDialogMenu)
            {
                ShowDialogMenu = false;
                return await Task.FromResult(false);
            }
            
            if (showSerieStatusMenu)
            {
                ShowSerieStatusMenu = false;
                return await Task.FromResult(false);
            }
            
            return await Task.FromResult(true);
        }

        private async Task AuthorSelectedCommandExecute(Author selectedAuthor)
        {
            // Guard pattern shared by the navigation handlers: the flag stays set while the push
            // is awaited, so a second tap during the transition is ignored, and it is cleared
            // afterwards.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<AuthorDetailViewModel>((vm) => {
                    vm.Initialize(selectedAuthor);
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task SeeMoreAuthorsCommandExecute(IEnumerable<Author> authors)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<AuthorListViewModel>((vm) => {
                    vm.Initialize(authors);
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Changes ownership of one issue optimistically. The item flag and the counters change on
        /// screen before the server is told, and then the series-level MySerie and status are
        /// adjusted to the new owned count.
        /// </summary>
        private async Task IOwnedTapCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Change item status
                selectedItem.Owned = !selectedItem.Owned;

                // The counters are bound properties, so they are changed through the main thread
                // together with the percentages that depend on them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Calculate my series owned issues count
                    if (selectedItem.Owned)
                    {
                        // The owned count is capped at IssuesCount: at the cap, owning one more
                        // item leaves OwnedIssues and TotalIssues as they are.
                        if (OwnedIssues < serie.IssuesCount)
                        {
                            // An issue before the user's start number lies outside TotalIssues, so
                            // owning it also grows the total. Example: StartAt 5, total 8, owned
                            // 3. Owning issue 2 gives total 9 and owned 4, while owning issue 6
                            // gives total 8 and owned 4.
                            if (!IsComicAfterStartNum(selectedItem))
                            {
                                TotalIssues = TotalIssues + 1;
                            }

                            OwnedIssues = OwnedIssues + 1;
                        }

                        if (!selectedItem.Readed)
                        {
                            // An owned issue that is not marked read counts toward UnreadIssues.
                            UnreadIssues = UnreadIssues + 1;
                        }
                    }
                    else
                    {
                        if (!IsComicAfterStartNum(selectedItem))
                        {
                            // Mirror of the owning branch, without the cap: releasing an issue
                            // before the start number shrinks the total again.
                            TotalIssues = TotalIssues - 1;
                        }

                        OwnedIssues = OwnedIssues - 1;

                        if (!selectedItem.Readed)
                        {
                            UnreadIssues = UnreadIssues - 1;
                        }
                    }

                    // Calculate owned percentages
                    CalculateOwnedPercentage();
                    // Recomputed inside the same main-thread call so the percentages use the
                    // counters that were just changed.
                    CalculateOwnedReadPercentage();
                });

                // Update data
                await followupService.ComicAdded(serie.Id);

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    // Sends the new Owned value for this issue, keyed by the comic's own id rather
                    // than the series id.
                    await WebApiProvider.AddComicToCollectionAsync(selectedItem.Id, selectedItem.Owned);
                });

                // Analytics
                if (selectedItem.Owned)
                {
                    // Only additions are logged; releasing an issue sends no analytics event.
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddComic);
                }

                // Change serie status collecting to true to add it to my categories
                if (OwnedIssues > 0 && mySerie == null)
                {
                    // The first owned issue with no MySerie creates one as collecting and not
                    // hidden, with no start number, so IsComicAfterStartNum then counts every
                    // issue.
                    MySerie = new MySerie
                    {
                        Collecting = true,
                        Hidden = false,
                        StartAt = null
                    };

                    userSeriesStatus = UserSeriesStatus.Collecting;
                }
                else if (OwnedIssues <= 0)
                {
                    // With nothing owned any more, the series-level settings are dropped and the
                    // status becomes Stopped.
                    MySerie = null;
                    userSeriesStatus = UserSeriesStatus.Stopped;
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Asks for confirmation and, only on Yes, removes the series from the library on the
        /// server, then copies the returned user status and comics back. Any other dialog result,
        /// or a null reply, leaves every property as it was.
        /// </summary>
        private async Task RemoveFromLibrary()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (await dialogService.ShowExtendedDialogAsync(string.Empty, Strings.Strings.RemoveFromLibraryConfirmation, MessageBoxButton.YesNo, "OK", Strings.Strings.RemoveFromLibraryYesButton, Strings.Strings.RemoveFromLibraryNoButton, "Cancel") == MessageBoxResult.Yes)
                {
                    SeriesRefresh refreshedData = null;

                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        refreshedData = await WebApiProvider.RemoveSeriesFromLibraryAsync(serie.Id);
                    });

                    if (refreshedData != null)
                    {
                        // Stored on Serie first so code that reads serie.UserStatus later sees the
                        // state after removal.
                        Serie.UserStatus = refreshedData.UserStatus;
                        Wanted = refreshedData.UserStatus.Wanted;
                        MySerie = refreshedData.UserStatus.MySerie;
                        OwnedIssues = refreshedData.UserStatus.OwnedIssues;
                        ReadIssues = refreshedData.UserStatus.ReadIssues;
                        UnreadIssues = refreshedData.UserStatus.UnreadIssues;

                        // Total issues
                        if (refreshedData.UserStatus.TotalIssues.HasValue && refreshedData.UserStatus.TotalIssues.Value > 0)
                        {
                            TotalIssues = refreshedData.UserStatus.TotalIssues.Value;
                        }
                        else
                        {
                            TotalIssues = serie.IssuesCount;
                        }

                        // Calculate owned percentages
                        CalculateOwnedPercentage();
                        // Both percentages are recomputed before the comics list is replaced,
                        // using the counters just set.
                        CalculateOwnedReadPercentage();
                        // My collection
                        Comics = refreshedData.Comics;
                    }
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the comics list of this series filtered by the given mode. The unread view is only
        /// for users whose account has IsUnlimited; other users get the subscription modal instead.
        /// </summary>
        private async Task SeeComicsInSerieCommandExecute(SeriesComics targetMode)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Use My owned issues
                serie.UserStatus.OwnedIssues = ownedIssues;

                if (targetMode == SeriesComics.Unread)
                {
                    if (CurrentUserLogged.IsUnlimited)
                    {
                        // With zero unread issues, the Read list is opened instead of the Unread
                        // one.
                        if (unreadIssues == 0)
                        {
                            targetMode = SeriesComics.Read;
                        }
                        await NavigationService.PushAsync<MySerieComicsCollectionViewModel>((vm) => {
                            vm.Initialize(serie, targetMode);
                        });
                    }
                    else
                    {
                        await NavigationService.PushModalAsync<SubscriptionViewModel>();
                    }
                }
                else
                {
                    await NavigationService.PushAsync<MySerieComicsCollectionViewModel>((vm) => {
                        vm.Initialize(serie, targetMode);
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        private void ShowDialogMenuCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Toggles the menu, so the same command opens and closes it.
                ShowDialogMenu = !ShowDialogMenu;

                IsSilentlyBusy = false;
            }
        }

        private void ShowSerieStatusMenuCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Toggles in the same way as the dialog menu; CloseSerieStatusMenuCommand only
                // ever closes it.
                ShowSerieStatusMenu = !ShowSerieStatusMenu;

                IsSilentlyBusy = false;
            }
        }

        private void CloseSerieStatusMenuCommandExecute()
        {
            ShowSerieStatusMenu = false;
        }

        /// <summary>
        /// Switches between Collecting and Stopped for a series in the library. This handler has no
        /// IsSilentlyBusy guard. When MySerie is null or the status already matches, only the menu
        /// closes. Otherwise the local status and MySerie.Collecting change before UpdateMySerie
        /// sends the whole MySerie object.
        /// </summary>
        private async Task UpdateSerieStatusCommandExecute(UserSeriesStatus newStatus)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowSerieStatusMenu = false;
            });

            if (userSeriesStatus != newStatus && MySerie != null)
            {
                UserSeriesStatus = newStatus;
                // Keeps MySerie.Collecting in step with the status just set: Collecting gives true
                // and Stopped gives false.
                MySerie.Collecting = newStatus == UserSeriesStatus.Collecting ? true : false;

                ApiResult<MySerie> apiResult = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    apiResult = await WebApiProvider.UpdateMySerie(serie.Id, MySerie);
                });
            }
        }

        /// <summary>
        /// Sets the rating locally, then opens the rating dialog through comicService with the
        /// current script, drawing and publishing sub-ratings. A callback applies what the dialog
        /// returns. The busy flag is released before the rate is sent, so the upload does not block
        /// other taps.
        /// </summary>
        private async Task RateSeriesCommandExecute(double rate)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The cast truncates: 4.5 becomes 4.
                MyRate = (int)rate;

                // IsReviewed tells the dialog whether a review already exists, based on the local
                // myReview rather than the server status.
                var headerInfo = new SeriesRateHeader
                {
                    SerieId = serie.Id,
                    SerieTitle = serie.Title,
                    Image = serie.Image,
                    Rate = (int)rate,
                    RateScript = serie.UserStatus.RateScript,
                    RateDrawing = serie.UserStatus.RateDrawing,
                    RatePublishing = serie.UserStatus.RatePublishing,
                    IsReviewed = !string.IsNullOrEmpty(myReview)
                };

                // Use the service for see the rate dialog
                await comicService.RateSeries(headerInfo, (response) => {
                    // Update my rate
                    MyRate = response.Rate;

                    // Update rate statistics
                    serie.UserStatus.RateScript = response.RateScript;
                    serie.UserStatus.RateDrawing = response.RateDrawing;
                    serie.UserStatus.RatePublishing = response.RatePublishing;

                    // An empty review in the response keeps the existing MyReview, so this
                    // callback never clears a review.
                    if (!string.IsNullOrEmpty(response.Review))
                    {
                        MyReview = response.Review;
                    }
                });

                IsSilentlyBusy = false;

                // Send rate
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    // Sends the original double, not the truncated MyRate, under the default rate
                    // category.
                    await WebApiProvider.RateSerieAsync(serie.Id, ApiSeriesRate.Default, rate);
                });
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                
                // The comic page receives the tapped item as its header and is told to load with
                // ForceLoad.
                await NavigationService.PushAsync<ComicDetailViewModel>((vm) => {
                    vm.ComicHeader = selectedItem;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Turns an Edition into the CollectionItem header that the detail pages expect, then picks
        /// the page by TypeId. Collection opens another page of this kind and Comic opens a comic
        /// page. Any other type navigates nowhere but still clears the busy flag.
        /// </summary>
        private async Task SelectedEditionItemCommandExecute(Edition selectedEdition)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                CollectionItem selectedItem = new CollectionItem()
                {
                    Id = selectedEdition.Id,
                    Title = selectedEdition.Title,
                    Image = selectedEdition.Image,
                    TypeId = selectedEdition.TypeId
                };

                switch (selectedEdition.TypeId)
                {
                    // Serie
                    case (int)CollectionItemType.Collection:
                        {
                            await NavigationService.PushAsync<SerieDetailViewModel>((vm) => {
                                // The new series page starts from this header, so its own Preload
                                // downloads the detail by selectedEdition.Id.
                                vm.SerieHeader = selectedItem;
                                vm.ForceLoad = true;
                            });
                        }
                        break;
                    // Comic
                    case (int)CollectionItemType.Comic:
                        {
                            await NavigationService.PushAsync<ComicDetailViewModel>((vm) => {
                                vm.ComicHeader = selectedItem;
                                vm.ForceLoad = true;
                            });
                        }
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the collect-from modal with this series' id and its current MySerie, which may be
        /// null.
        /// </summary>
        private async Task NavigateToCollectFrom()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                
                await NavigationService.PushModalAsync<CollectFromViewModel>((vm) => {
                    vm.SerieId = serie.Id;
                    vm.PreloadData = MySerie;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the reviews of this edition together with its rate statistics. The header's TypeId
        /// is set to Collection first if it was anything else.
        /// </summary>
        private async Task NavigateToAllReviewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (serieHeader.TypeId != (int)CollectionItemType.Collection)
                {
                    serieHeader.TypeId = (int)CollectionItemType.Collection;
                }

                await NavigationService.PushAsync<ComicReviewsViewModel>((vm) => {
                    vm.Id = serie.Id;
                    vm.Title = serie.Title;
                    vm.RateStatistics = serie.RateStatistics;
                    vm.ReviewsToShow = ReviewsToShow.Edition;
                    vm.ShowIssueNumber = false;
                    vm.ShowEdition = false;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens reviews across all editions: SerieID is passed in addition to Id, ShowEdition is
        /// true and ReviewsToShow is Serie, while the single-edition reviews use Edition with
        /// ShowEdition false.
        /// </summary>
        private async Task NavigateToAllEditionsReviewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (serieHeader.TypeId != (int)CollectionItemType.Collection)
                {
                    serieHeader.TypeId = (int)CollectionItemType.Collection;
                }

                await NavigationService.PushAsync<ComicReviewsViewModel>((vm) => {
                    vm.Id = serie.Id;
                    vm.SerieId = serie.SerieID;
                    vm.Title = serie.Title;
                    vm.ReviewsToShow = ReviewsToShow.Serie;
                    vm.ShowIssueNumber = false;
                    vm.ShowEdition = true;
                    vm.ForceLoad = true;
                });
                
                IsSilentlyBusy = false;
            }
        }

        private async Task SeeMoreInfoCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                
                // The info page receives the loaded serie object itself.
                await NavigationService.PushAsync<SerieInfoViewModel>((vm) => {
                    vm.Initialize(serie);
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Adds every issue of the series to the collection in one server call. Users without
        /// IsUnlimited get the Pro popup instead; that branch clears the flag itself before
        /// returning, because the normal exit at the end is skipped. The AddSeries event is logged
        /// after the call whether or not data came back.
        /// </summary>
        private async Task IHaveItAllCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (!CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    await NavigationService.PushPopupAsync<ProPopupViewModel>((vm) => {
                        vm.Initialize( ProPopupMessage.AddAllComics);
                    });
                    IsSilentlyBusy = false;
                    return;
                }

                SeriesRefresh refreshedData = null;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    refreshedData = await WebApiProvider.AddSerieToCollectionAsync(Serie.Id);
                });

                // Analytics
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddSeries);

                // A null reply, such as after a failed request, keeps the current counters.
                if (refreshedData != null)
                {
                    // The reply replaces the user status wholesale, so rating and review fields on
                    // serie.UserStatus also come from the server.
                    Serie.UserStatus = refreshedData.UserStatus;
                    MySerie = refreshedData.UserStatus.MySerie;
                    Wanted = refreshedData.UserStatus.Wanted;
                    OwnedIssues = refreshedData.UserStatus.OwnedIssues;
                    ReadIssues = refreshedData.UserStatus.ReadIssues;
                    UnreadIssues = refreshedData.UserStatus.UnreadIssues;

                    // Total issues
                    if (refreshedData.UserStatus.TotalIssues.HasValue && refreshedData.UserStatus.TotalIssues.Value > 0)
                    {
                        TotalIssues = refreshedData.UserStatus.TotalIssues.Value;
                    }
                    else
                    {
                        TotalIssues = serie.IssuesCount;
                    }

                    // Calculate owned percentages
                    CalculateOwnedPercentage();
                    CalculateOwnedReadPercentage();

                    // My collection
                    Comics = refreshedData.Comics;
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Confirms before adding the remaining issues. Example: 12 total and 9 owned gives 3, and
        /// the plural message is formatted with 3; exactly 1 uses the single-issue text.
        /// </summary>
        private async Task AddAllComicsToMyCollection()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                int numberOfIssuesToMark = totalIssues - ownedIssues;

                MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(string.Empty, numberOfIssuesToMark == 1 ? Strings.Strings.AddAllToLibraryConfirmationSingle : string.Format(Strings.Strings.AddAllToLibraryConfirmation, numberOfIssuesToMark), MessageBoxButton.YesNo, "OK", Strings.Strings.AddAllToLibraryYesButton, Strings.Strings.AddAllToLibraryNoButton, "Cancel");

                // Cleared before the answer is acted on, because IHaveItAllCommandExecute checks
                // the same flag and would otherwise return without doing anything.
                IsSilentlyBusy = false;

                if (result == MessageBoxResult.Yes)
                {
                    await IHaveItAllCommandExecute();
                }
            }         
        }

        /// <summary>
        /// Toggles the wish-list flag locally and then sends the new value. Only turning it on is
        /// logged.
        /// </summary>
        private async Task IWantItCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                Wanted = !Wanted;

                // Analytics
                if (Wanted)
                {
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.WantSeries);
                }

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.AddSerieToWishListAsync(Serie.Id, Wanted);
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The flag is set before the request and the analytics event is logged after it, whether
        /// or not the request succeeded.
        /// </summary>
        private async Task AddToReadingList()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                InReadingList = true;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.AddToReadingList(serie.Id);
                });

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddToReadingList);

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Mirror of AddToReadingList, without an analytics event.
        /// </summary>
        private async Task RemoveFromReadingList()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                InReadingList = false;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.RemoveFromReadingList(serie.Id);
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Marks issues read on the server and copies the returned SerieUserStatus into the
        /// counters. When the user owns none or all of IssuesCount, a yes/no dialog showing the
        /// issue count appears and Yes sends true. Otherwise a cancelable dialog appears: its Yes
        /// result sends false, its No result sends true, and any other result sends nothing.
        /// </summary>
        private async Task MarkAllRead()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                SerieUserStatus userStatus = null;

                // Example: owning 0 or 24 of IssuesCount 24 takes this branch; owning 10 of 24
                // takes the three-way dialog.
                if (ownedIssues == 0 || ownedIssues == serie.IssuesCount)
                {
                    // Show confirmation popup
                    MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(Strings.Strings.MarkAllRead, String.Format(Strings.Strings.MarkAllReadWarning, serie.IssuesCount), MessageBoxButton.YesNo, "OK", Strings.Strings.MarkAllReadYes, Strings.Strings.MarkAllReadNo, "Cancel");

                    // Send data
                    if (result == MessageBoxResult.Yes)
                    {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            userStatus = await WebApiProvider.ReadSeriesComics(serie.Id, true);
                        });
                    }
                }
                else
                {
                    MessageBoxResult result = await dialogService.ShowCancelableDialogAsync(Strings.Strings.MarkAllRead, Strings.Strings.ConfirmComicsToMarkRead, MessageBoxButton.YesNo, "OK", Strings.Strings.WhatIHave, Strings.Strings.AllOfThem, "Cancel", Strings.Strings.Cancel);

                    if (result == MessageBoxResult.Yes)
                    {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            userStatus = await WebApiProvider.ReadSeriesComics(serie.Id, false);
                        });
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            userStatus = await WebApiProvider.ReadSeriesComics(serie.Id, true);
                        });
                    }
                }

                // userStatus is null when the user declined or the request failed, and then
                // nothing changes.
                if (userStatus != null)
                {
                    // Applied on the main thread because these setters raise changes for bound
                    // properties.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Update comics
                        Serie.UserStatus = userStatus;
                        Wanted = userStatus.Wanted;
                        OwnedIssues = userStatus.OwnedIssues;
                        ReadIssues = userStatus.ReadIssues;
                        UnreadIssues = userStatus.UnreadIssues;

                        // Total issues
                        if (userStatus.TotalIssues.HasValue && userStatus.TotalIssues.Value > 0)
                        {
                            TotalIssues = userStatus.TotalIssues.Value;
                        }
                        else
                        {
                            TotalIssues = serie.IssuesCount;
                        }

                        // Calculate owned percentages
                        CalculateOwnedPercentage();
                        CalculateOwnedReadPercentage();
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// MySerie must be non-null, since Hidden is set on it directly. The whole MySerie is then
        /// sent with the new Hidden value.
        /// </summary>
        private async Task ChangeSerieVisibility(bool hidden)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                MySerie.Hidden = hidden;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.UpdateMySerie(serie.Id, MySerie);
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the platform share sheet with the series title and a link. The link is the site
        /// base from CommonSettings with Serie.Url appended as given, with no separator added.
        /// </summary>
        private async Task Share()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await Xamarin.Essentials.Share.RequestAsync(new ShareTextRequest
                {
                    Title = Serie.Title,
                    Uri = CommonSettings.SELRITRO_WEB + Serie.Url
                });

                // Analytics
                Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
                // The share is logged with the series item type after the share sheet request
                // returns.
                analyticsParams.Add(FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Serie);
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, analyticsParams);

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Hands the external reviews already loaded with the series to the next page; nothing is
        /// fetched here.
        /// </summary>
        private async Task NavigateToExternalReviewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<ExternalReviewsViewModel>((vm) => {
                    vm.ReviewsList = Serie.ExternalReviews;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// review must be non-null, because its UserId selects which profile opens.
        /// </summary>
        private async Task NavigateToUserProfileCommandExecute(Review review)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<UserProfileViewModel>((vm) => {
                    vm.UserId = review.UserId;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Same owners page and id as the next handler; the two differ only in Mode, Serie here and
        /// Edition there.
        /// </summary>
        private async Task NavigateToSerieOwnersListCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<OwnersListViewModel>((vm) => {
                    vm.ItemId = serie.Id;
                    vm.Mode = CommonEnums.OwnerList.Serie;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToEditionOwnersListCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<OwnersListViewModel>((vm) => {
                    vm.ItemId = serie.Id;
                    vm.Mode = CommonEnums.OwnerList.Edition;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Copies only Id and Name into a new Publisher header. serie.Publisher must be non-null
        /// here.
        /// </summary>
        private async Task NavigateToPublisherCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                var publisherHeader = new Publisher()
                {
                    Id = serie.Publisher.Id,
                    Name = serie.Publisher.Name
                };

                await NavigationService.PushAsync<PublisherViewModel>((vm) => {
                    vm.PublisherHeader = publisherHeader;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Edits the user's review in a modal text editor. The subscription is made before the push
        /// so the editor's reply is caught, and the handler unsubscribes itself, so it runs once
        /// per opening. A null reply publishes nothing; any other string goes to PublishReview.
        /// </summary>
        private async Task NavigateToCommentViewCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Subscribe to return event
                MessagingCenter.Subscribe<EditLargeTextViewModel, string>(this, "editLargeText", async (EditLargeTextViewModel sender, string review) =>
                {
                    // Fill review text
                    if (review != null)
                    {
                        await PublishReview(review);
                    }

                    // Unsubscribe event
                    MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, "editLargeText");
                });

                await NavigationService.PushModalAsync<EditLargeTextViewModel>((vm) => {
                    vm.Title = String.Format(Strings.Strings.ReviewingComic, serie.Title);
                    vm.Placeholder = Strings.Strings.LeaveAComment;
                    vm.DefaultText = myReview;
                    // The editor starts from the current review and accepts at most 2000
                    // characters.
                    vm.MaxLength = 2000;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Normalizes the text first: empty or whitespace-only input becomes null, which clears the
        /// review, and anything else is trimmed, so "  Great read " becomes "Great read". The view
        /// updates before the request is sent.
        /// </summary>
        private async Task PublishReview(string review)
        {
            // Normalize text
            if (string.IsNullOrWhiteSpace(review))
            {
                review = null;
            }
            else
            {
                review = review.Trim();
            }

            // Update view
            MyReview = review;

            // Send the updated review
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                await WebApiProvider.ReviewSerieAsync(serie.Id, review);
            });
        }

        /// <summary>
        /// Closes the menu first and then dispatches on the option key. Each target handler manages
        /// its own busy flag.
        /// </summary>
        private async Task OptionSelectedCommandExecute(string option)
        {
            ShowDialogMenu = false;

            switch (option)
            {
                // Add series to reading list
                case ADD_TO_READING_LIST_MENU_OPTION:
                    {
                        await AddToReadingList();
                    }
                    break;

                case REMOVE_FROM_READING_LIST_MENU_OPTION:
                    {
                        await RemoveFromReadingList();
                    }
                    break;

                // MARK_ALL_READ
                case MARK_ALL_READ_MENU_OPTION:
                    {
                        await MarkAllRead();
                    }
                    break;

                // MAKE_PRIVATE
                case MAKE_PRIVATE_MENU_OPTION:
                    {
                        await ChangeSerieVisibility(true);
                    }
                    break;

                // MAKE_PUBLIC
                case MAKE_PUBLIC_MENU_OPTION:
                    {
                        await ChangeSerieVisibility(false);
                    }
                    break;

                case COLLECT_FROM_MENU_OPTION:
                    {
                        await NavigateToCollectFrom();
                    }
                    break;

                // ADD_REMAINING_COMICS
                case ADD_REMAINING_COMICS_MENU_OPTION:
                    {
                        await AddAllComicsToMyCollection();
                    }
                    break;

                // REMOVE_FROM_LIBRARY
                case REMOVE_MENU_OPTION:
                    {
                        await RemoveFromLibrary();
                    }
                    break;

                // SHARE
                case SHARE_MENU_OPTION:
                    {
                        await Share();
                    }
                    break;
            }
        }

        /// <summary>
        /// An Available status opens the add-to-box popup, and any other status opens the box page.
        /// On the popup path, ShowAddSerieToBoxPopup is the one that clears IsSilentlyBusy.
        /// </summary>
        private async Task BoxWidgetCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (boxStatus == BoxUserEditionStatus.Available)
                {
                    await ShowAddSerieToBoxPopup();
                }
                else
                {
                    await NavigationService.PushAsync<MyBoxViewModel>((vm) => {
                        vm.ForceLoad = true;
                    });
                    
                    IsSilentlyBusy = false;
                }
            }
        }

        /// <summary>
        /// Subscribes before the popup opens so its reply is caught, then releases the busy flag
        /// taken by BoxWidgetCommandExecute once the push returns. A null reply, or one for another
        /// series id, changes nothing, and any reply removes the subscription.
        /// </summary>
        private async Task ShowAddSerieToBoxPopup()
        {
            MessagingCenter.Subscribe<AddBoxSeriePopupViewModel, MyBoxEdition>(this, "addBoxSerie", (AddBoxSeriePopupViewModel sender, MyBoxEdition response) =>
            {
                // Update widget data
                if (response != null)
                {
                    if (response.Id == serie.Id)
                    {
                        // When the response has content
                        IssuesInBox = response.IssuesInBox;
                        // Update the widget as InMyBox
                        BoxStatus = BoxUserEditionStatus.InUserBox;
                    }
                }

                // Unsubscribe event
                MessagingCenter.Unsubscribe<AddBoxSeriePopupViewModel, MyBoxEdition>(this, "addBoxSerie");
            });

            await NavigationService.PushPopupAsync<AddBoxSeriePopupViewModel>((vm) => {
                vm.Initialize(serie.Id);
            });

            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Both operands are cast to double so the division keeps the fraction; for example, 6
        /// owned of 24 gives 0.25 instead of 0.
        /// </summary>
        private void CalculateOwnedPercentage()
        {
            OwnedPercentage = (double)ownedIssues / (double)totalIssues;
        }

        /// <summary>
        /// Owned minus unread is the number of owned issues already read. Example: 6 owned, 2
        /// unread and 24 total gives 4 / 24, about 0.167.
        /// </summary>
        private void CalculateOwnedReadPercentage()
        {
            OwnedReadPercentage = (double)(ownedIssues - unreadIssues) / (double)totalIssues;
        }

        /// <summary>
        /// Tells whether an issue falls inside the counted range that starts at MySerie.StartAt.
        /// With no MySerie or no StartAt every issue counts. With StartAt 5, index 7 gives true,
        /// index 3 gives false, and an issue with no Index also gives false.
        /// </summary>
        private bool IsComicAfterStartNum(CollectionItem comic)
        {
            if (MySerie != null)
            {
                if (!MySerie.StartAt.HasValue)
                {
                    return true;
                }

                return comic.Index.HasValue && comic.Index.Value >= MySerie.StartAt.Value;
            }

            return true;
        }

        /// <summary>
        /// Both getters compute from serie.UserStatus.IsRated and have no setter, so callers raise
        /// their changes by hand after the status changes.
        /// </summary>
        private void RaiseMyReviewPropertyChanged()
        {
            RaisePropertyChanged(nameof(ReviewSecondaryText));
            RaisePropertyChanged(nameof(ReviewSecondaryTextColor));
        }

        #endregion
    }
}
