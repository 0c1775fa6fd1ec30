using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// The user's reading list: one row per collection with the next comic to read, in the order
    /// the user drags them into. A tap marks the comic read, the row menu removes the collection,
    /// and the header follows the monthly reading objective.
    /// </summary>
    public class ReadingListViewModel : ViewModelBase
    {
        #region Constants

        public const string EDIT_READING_OBJECTIVE_MENU_OPTION = "EditReadingObjective";
        public const string HELP_MENU_OPTION = "Help";
        public const string REMOVE_MENU_OPTION = "Remove";

        #endregion

        #region Fields

        private readonly IComicService comicService;
        private readonly IMailboxService mailboxService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private ReadingList preloadData;
        private ReadingList readingList;
        private bool showEmptyListState;
        private bool showDialogMenu;
        private bool showDefaultMenu;
        private bool showComicMenu;
        /// <summary>
        /// The row whose menu is open; Remove acts on it.
        /// </summary>
        private ReadingListComic selectedComic;

        #endregion

        #region Constructor

        public ReadingListViewModel()
        {
            comicService = DependencyService.Get<IComicService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            // The tutorial shown while the list is empty: three pages, as the view's automatic
            // scroll expects.
            EmptyStateTutorial = new List<EmptyInfo>
            {
                new EmptyInfo { Image = "toread_empty.png", Title = Strings.Strings.EmptyDiscoverReadingListTitle, Message = Strings.Strings.EmptyDiscoverReadingListDescription },
                new EmptyInfo { Image = "pro_f_to_read.png", Title = Strings.Strings.ProPopupReadingListTitle, Message = Strings.Strings.ProPopupReadingList },
                new EmptyInfo { Image = "pro_f_reading_date.png", Title = Strings.Strings.ProPopupMarkReadTitle, Message = Strings.Strings.ProPopupMarkRead }
            };

            InitializeCommands();
        }

        #endregion

        #region Public Properties

        public ReadingList ReadingList
        {
            get => readingList;
            set
            {
                readingList = value;
                RaisePropertyChanged(nameof(ReadingList));
                RaiseReadingListInfoChanged();
            }
        }

        /// <summary>
        /// Raised on every set, even with the same value, because the page rebuilds its empty
        /// state on each notification.
        /// </summary>
        public bool ShowEmptyListState
        {
            get => showEmptyListState;
            set
            {
                showEmptyListState = value;
                RaisePropertyChanged(nameof(ShowEmptyListState));
            }
        }

        public List<EmptyInfo> EmptyStateTutorial { get; }

        public bool ShowDialogMenu
        {
            get => showDialogMenu;
            set
            {
                showDialogMenu = value;
                RaisePropertyChanged(nameof(ShowDialogMenu));
            }
        }

        /// <summary>
        /// The page menu: edit objective and help.
        /// </summary>
        public bool ShowDefaultMenu
        {
            get => showDefaultMenu;
            set
            {
                showDefaultMenu = value;
                RaisePropertyChanged(nameof(ShowDefaultMenu));
            }
        }

        /// <summary>
        /// The row menu: remove from the reading list.
        /// </summary>
        public bool ShowComicMenu
        {
            get => showComicMenu;
            set
            {
                showComicMenu = value;
                RaisePropertyChanged(nameof(ShowComicMenu));
            }
        }

        /// <summary>
        /// The objective header needs this month's count, which the server may leave out (-1).
        /// </summary>
        public bool ShowReadingObjectiveWidget => readingList != null && readingList.ReadedThisMonth >= 0;

        public int ReadThisMonth => readingList != null ? Math.Max(readingList.ReadedThisMonth, 0) : 0;

        /// <summary>
        /// Share of the monthly objective read so far; above 1 once it is exceeded, 0 without an
        /// objective.
        /// </summary>
        public double ReadingObjectiveCompletion => CurrentUserLogged.ReadingObjective > 0 ? (double)ReadThisMonth / CurrentUserLogged.ReadingObjective : 0;

        public string ReadingObjectiveMotivationalTitle => string.Format(Strings.Strings.ReadingObjectiveProgressTitle, ReadThisMonth, CurrentUserLogged.ReadingObjective);

        public string ReadingObjectiveMotivationalMessage => GetMotivationalMessage(ReadThisMonth, CurrentUserLogged.ReadingObjective);

        public bool ShowAddMoreComicsButton => readingList != null && readingList.PendingComics > 0;

        public string ComicsNotInReadingList => readingList != null ? string.Format(Strings.Strings.ComicsNotInReadingList, readingList.PendingComics) : string.Empty;

        public Command<ReadingListComic> MarkReadCommand { get; private set; }
        public Command<ReadingListComic> ComicSelectedCommand { get; private set; }
        public Command<ReadingListComic> ShowComicMenuCommand { get; private set; }
        public Command ShowDefaultMenuCommand { get; private set; }
        public Command<string> OptionSelectedCommand { get; private set; }
        public Command ReorderListCommand { get; private set; }
        public Command NavigateToPendingCommand { get; private set; }
        public Command NavigateToReadingProgressCommand { get; private set; }
        public Command EditReadingObjectiveCommand { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The motivational line shared by the reading list header and the progress page: what is
        /// left of the objective, or that it is reached.
        /// </summary>
        public static string GetMotivationalMessage(int read, int objective)
        {
            if (objective <= 0)
            {
                return string.Empty;
            }
            if (read >= objective)
            {
                return Strings.Strings.ReadingObjectiveMotivationalReached;
            }
            if (read == 0)
            {
                return Strings.Strings.ReadingObjectiveMotivationalStart;
            }
            return string.Format(Strings.Strings.ReadingObjectiveMotivationalKeepGoing, objective - read);
        }

        public override void ClearBindingContext()
        {
            ShowDialogMenu = false;
            selectedComic = null;
            ForceLoad = true;
        }

        /// <summary>
        /// Reloads when another page changed the list (comics added from the pending page, or a
        /// comic read elsewhere).
        /// </summary>
        public override bool NeedRefresh()
        {
            return mailboxService.PickUp(MailboxMessage.REFRESH_READING_LIST, false);
        }

        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            if (!refresh)
            {
                IsBusy = true;
            }

            preloadData = null;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetReadingList();
            });

            IsBusy = false;

            return preloadData != null;
        }

        public override void Load()
        {
            ReadingList = preloadData;
            ShowEmptyListState = preloadData.Comics == null || preloadData.Comics.Count == 0;
            preloadData = null;

            var eventData = new Dictionary<string, string>();
            eventData.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ReadingList);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventData);
        }

        public override void Refresh()
        {
            ReadingList = preloadData;
            ShowEmptyListState = preloadData.Comics == null || preloadData.Comics.Count == 0;
            preloadData = null;
        }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            MarkReadCommand = new Command<ReadingListComic>(async (comic) => await MarkReadCommandExecute(comic));
            ComicSelectedCommand = new Command<ReadingListComic>(async (comic) => await ComicSelectedCommandExecute(comic));
            ShowComicMenuCommand = new Command<ReadingListComic>((comic) => ShowComicMenuCommandExecute(comic));
            ShowDefaultMenuCommand = new Command(() => ShowDefaultMenuCommandExecute());
            OptionSelectedCommand = new Command<string>(async (option) => await OptionSelectedCommandExecute(option));
            ReorderListCommand = new Command(async () => await ReorderListCommandExecute());
            NavigateToPendingCommand = new Command(async () => await NavigateToPendingCommandExecute());
            NavigateToReadingProgressCommand = new Command(async () => await NavigateToReadingProgressCommandExecute());
            EditReadingObjectiveCommand = new Command(async () => await EditReadingObjectiveCommandExecute());
        }

        private void RaiseReadingListInfoChanged()
        {
            RaisePropertyChanged(nameof(ShowReadingObjectiveWidget));
            RaisePropertyChanged(nameof(ReadThisMonth));
            RaisePropertyChanged(nameof(ReadingObjectiveCompletion));
            RaisePropertyChanged(nameof(ReadingObjectiveMotivationalTitle));
            RaisePropertyChanged(nameof(ReadingObjectiveMotivationalMessage));
            RaisePropertyChanged(nameof(ShowAddMoreComicsButton));
            RaisePropertyChanged(nameof(ComicsNotInReadingList));
        }

        /// <summary>
        /// Opens the mark-read modal for the tapped comic. Once read, the list is fetched again,
        /// since the row moves on to the next comic of its collection or leaves the list. Free
        /// users get the mark-read Pro popup instead.
        /// </summary>
        private async Task MarkReadCommandExecute(ReadingListComic comic)
        {
            if (comic == null || IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            // Marking read is a Pro feature, as on the comic page.
            if (CurrentUserLogged.IsUnlimited)
            {
                await comicService.MarkRead(new ComicReadHeader(comic, true), async (ComicReadResponse response) =>
                {
                    mailboxService.Add(MailboxMessage.REFRESH_DISCOVER_READING_LIST_TEMPORARY, true);
                    if (await Preload(true))
                    {
                        Device.BeginInvokeOnMainThread(() => Refresh());
                    }
                });
            }
            else
            {
                await NavigationService.PushPopupAsync<ProPopupViewModel>(vm => vm.Initialize(CommonEnums.ProPopupMessage.MarkRead));
            }

            IsSilentlyBusy = false;
        }

        private async Task ComicSelectedCommandExecute(ReadingListComic comic)
        {
            if (comic == null || IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            var comicHeader = new CollectionItem
            {
                Id = comic.IdComic,
                Title = comic.Title,
                IssueNumber = comic.IssueNumber,
                Image = comic.Image,
                TypeId = (int)CollectionItemType.Comic
            };
            await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
            {
                vm.ComicHeader = comicHeader;
                vm.ForceLoad = true;
            });

            IsSilentlyBusy = false;
        }

        /// <summary>
        /// The visibilities are set before ShowDialogMenu, because the page reads them when that
        /// one changes.
        /// </summary>
        private void ShowComicMenuCommandExecute(ReadingListComic comic)
        {
            selectedComic = comic;
            ShowDefaultMenu = false;
            ShowComicMenu = true;
            ShowDialogMenu = true;
        }

        private void ShowDefaultMenuCommandExecute()
        {
            selectedComic = null;
            ShowComicMenu = false;
            ShowDefaultMenu = true;
            ShowDialogMenu = true;
        }

        /// <summary>
        /// The menu closes for every option, including the empty one sent by a tap outside it.
        /// </summary>
        private async Task OptionSelectedCommandExecute(string option)
        {
            ShowDialogMenu = false;

            switch (option)
            {
                case EDIT_READING_OBJECTIVE_MENU_OPTION:
                    await EditReadingObjectiveCommandExecute();
                    break;
                case HELP_MENU_OPTION:
                    await OpenUrl(CommonSettings.SELRITRO_WEB_ABOUT_READING_LIST);
                    break;
                case REMOVE_MENU_OPTION:
                    await RemoveSelectedComic();
                    break;
            }
        }

        /// <summary>
        /// Removes the collection of the row whose menu was opened. Once the server agrees, the
        /// list is fetched again, so the row goes and the count of comics left out grows, and
        /// Discover is told to refresh its reading list widget.
        /// </summary>
        private async Task RemoveSelectedComic()
        {
            var comic = selectedComic;
            if (comic == null || IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            selectedComic = null;

            bool removed = false;
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                removed = await WebApiProvider.RemoveFromReadingList(comic.IdEdition);
            });

            IsSilentlyBusy = false;

            if (removed)
            {
                mailboxService.Add(MailboxMessage.REFRESH_DISCOVER_READING_LIST_TEMPORARY, true);
                if (await Preload(true))
                {
                    Refresh();
                }
            }
        }

        /// <summary>
        /// The list view has already moved the row in ReadingList.Comics; the new order of
        /// collections is sent as it now stands, and Discover is told to refresh its widget.
        /// </summary>
        private async Task ReorderListCommandExecute()
        {
            if (ReadingList?.Comics == null)
            {
                return;
            }

            var editionIds = ReadingList.Comics.Select(c => c.IdEdition).ToList();
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                await WebApiProvider.ReorderReadingListAsync(editionIds);
                mailboxService.Add(MailboxMessage.REFRESH_DISCOVER_READING_LIST_TEMPORARY, true);
            });
        }

        private async Task NavigateToPendingCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ReadingListPendingViewModel>();
                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToReadingProgressCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ReadingProgressViewModel>(vm => vm.ForceLoad = true);
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the objective editor; a saved change refreshes the header, which reads the
        /// objective from the signed-in user.
        /// </summary>
        private async Task EditReadingObjectiveCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                MessagingCenter.Subscribe<EditReadingObjectiveViewModel, bool>(this, "editReadingObjective", (sender, changed) =>
                {
                    if (changed)
                    {
                        RaisePropertyChanged(nameof(CurrentUserLogged));
                        RaiseReadingListInfoChanged();
                    }

                    MessagingCenter.Unsubscribe<EditReadingObjectiveViewModel, bool>(this, "editReadingObjective");
                });

                await NavigationService.PushModalAsync<EditReadingObjectiveViewModel>();

                IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
