/*
 * View model for a comic detail screen. It fetches a comic from the web API, copies the user's
 * status flags (owned, wanted, Readed, reading list, MyComic) into bindable properties, and offers
 * commands that toggle those flags, rate, review and share the comic, and push related screens.
 * Preload puts fetched data into recoveredData, and Load or Refresh then moves it onto the view
 * model and clears it, so Preload has to run first. Almost every command checks IsSilentlyBusy,
 * sets it, does its work and clears it, so a tap made while another command is running is ignored.
 * Status toggles update the bound properties first and then send the change to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using MessageBoxResult = Selritro.Core.Common.CommonEnums.MessageBoxResult;
using MessageBoxButton = Selritro.Core.Common.CommonEnums.MessageBoxButton;

using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Selritro.Core.Models.Base;

namespace Selritro.Core.ViewModel
{
    public class ComicDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Names that the matching setters pass to RaisePropertyChanged. Each must equal its
        /// property's name, or bindings on that property would not refresh.
        /// </summary>
        public const string SHOW_DIALOG_MENU_PROPERTY_NAME = "ShowDialogMenu";
        public const string OWNED_PROPERTY_NAME = "Owned";
        public const string WANTED_PROPERTY_NAME = "Wanted";
        public const string MY_COMIC_PROPERTY_NAME = "MyComic";
        public const string READED_PROPERTY_NAME = "Readed";
        public const string READED_AT_PROPERTY_NAME = "ReadedAt";
        public const string OWNERS_PROPERTY_NAME = "Owners";

        /// <summary>
        /// Option keys that OptionSelectedCommandExecute compares against the string parameter of
        /// OptionSelectedCommand.
        /// </summary>
        public const string ADD_TO_READING_LIST_MENU_OPTION = "AddToReadingList";
        public const string REMOVE_FROM_READING_LIST_MENU_OPTION = "RemoveFromReadingList";
        public const string MARK_READ_MENU_OPTION = "MarkRead";
        public const string MARK_UNREAD_MENU_OPTION = "MarkUnread";
        public const string MAKE_PRIVATE_MENU_OPTION = "MakePrivate";
        public const string MAKE_PUBLIC_MENU_OPTION = "MakePublic";

        /// <summary>
        /// Option key that OptionSelectedCommandExecute routes to Share.
        /// </summary>
        public const string SHARE_MENU_OPTION = "Share";

        /// <summary>
        /// Services resolved once, in the constructor, from DependencyService global instances and
        /// kept for the life of the view model.
        /// </summary>
        private readonly IDialogService dialogService;
        private readonly IToastService toastService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IFollowupService followupService;
        private readonly IComicService comicService;

        /// <summary>
        /// The item handed in by the caller. Its Id drives the full fetch in Preload, and Load
        /// overwrites its issue number, image, Pegi and title from the fetched detail.
        /// </summary>
        private CollectionItem comicHeader;
        /// <summary>
        /// Backing field for Comic. Load assigns it directly before going through the setter, and
        /// many commands read it without a null check, so they assume a successful Load.
        /// </summary>
        private ComicDetail comic;

        /// <summary>
        /// Holds what Preload fetched until Load or Refresh consumes it. Both reset it to null
        /// afterwards.
        /// </summary>
        private ComicDetail recoveredData;

        private MyComic myComic;

        /// <summary>
        /// First holds the blank placeholders made by InitializeOwnersList, then the fetched list
        /// that GetOwnersList assigns.
        /// </summary>
        private List<UserData> owners;
        private bool owned;
        private bool wanted;
        private bool readed;
        private DateTime? readedAt;
        private bool showDialogMenu;
        private bool inReadingList;

        /// <summary>
        /// Resolves each service before InitializeCommands runs, so the command lambdas can use
        /// them.
        /// </summary>
        public ComicDetailViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>(DependencyFetchTarget.GlobalInstance);
            toastService = DependencyService.Get<IToastService>(DependencyFetchTarget.GlobalInstance);
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>(DependencyFetchTarget.GlobalInstance);
            followupService = DependencyService.Get<IFollowupService>(DependencyFetchTarget.GlobalInstance);
            comicService = DependencyService.Get<IComicService>(DependencyFetchTarget.GlobalInstance);
            InitializeCommands();
        }

        #region Public properties

        public CollectionItem ComicHeader
        {
            get { return comicHeader; }
            set
            {
                comicHeader = value;
                RaisePropertyChanged(nameof(ComicHeader));
            }
        }

        /// <summary>
        /// Besides raising Comic, the setter copies every UserStatus field into its own property,
        /// so the value and its UserStatus must be non-null. The Owned, Wanted, Readed, ReadedAt
        /// and InReadingList setters raise only if their value changes.
        /// </summary>
        public ComicDetail Comic
        {
            get { return comic; }
            set
            {
                comic = value;
                RaisePropertyChanged(nameof(Comic));
                Owned = comic.UserStatus.Owned;
                Wanted = comic.UserStatus.Wanted;
                Readed = comic.UserStatus.Readed;
                ReadedAt = comic.UserStatus.ReadedAt;
                InReadingList = comic.UserStatus.InReadingList;
                MyComic = comic.UserStatus.MyComic;
            }
        }

        /// <summary>
        /// Raises CanBeRated as well, because that computed property reads Owned.
        /// </summary>
        public bool Owned
        {
            get { return owned; }
            set
            {
                if (owned != value)
                {
                    owned = value;
                    RaisePropertyChanged(OWNED_PROPERTY_NAME);
                    RaisePropertyChanged("CanBeRated");
                }
            }
        }

        /// <summary>
        /// Raises only on a real change, so repeated assignments from Comic or Refresh stay silent.
        /// </summary>
        public bool Wanted
        {
            get { return wanted; }
            set
            {
                if (wanted != value)
                {
                    wanted = value;
                    RaisePropertyChanged(WANTED_PROPERTY_NAME);
                }
            }
        }

        /// <summary>
        /// Raises CanBeRated as well, because CanBeRated reads Readed.
        /// </summary>
        public bool Readed
        {
            get { return readed; }
            set
            {
                if (readed != value)
                {
                    readed = value;
                    RaisePropertyChanged(READED_PROPERTY_NAME);
                    RaisePropertyChanged("CanBeRated");
                }
            }
        }

        /// <summary>
        /// Nullable comparison: null to null counts as no change, and null to a date counts as a
        /// change.
        /// </summary>
        public DateTime? ReadedAt
        {
            get { return readedAt; }
            set
            {
                if (readedAt != value)
                {
                    readedAt = value;
                    RaisePropertyChanged(READED_AT_PROPERTY_NAME);
                }
            }
        }

        /// <summary>
        /// Set from the comic status and cleared whenever ownership is removed or the comic is
        /// marked read.
        /// </summary>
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
        /// Raises on every assignment, even when the same reference is set again.
        /// </summary>
        public MyComic MyComic
        {
            get { return myComic; }
            set
            {
                myComic = value;
                RaisePropertyChanged(MY_COMIC_PROPERTY_NAME);
            }
        }

        /// <summary>
        /// Replacing the whole list is what refreshes the binding. Changing items in place raises
        /// nothing.
        /// </summary>
        public List<UserData> Owners
        {
            get { return owners; }
            set
            {
                owners = value;
                RaisePropertyChanged(OWNERS_PROPERTY_NAME);
            }
        }

        /// <summary>
        /// CanGoBack reads the backing field, so back navigation closes an open menu instead of
        /// leaving the page.
        /// </summary>
        public bool ShowDialogMenu
        {
            get { return showDialogMenu; }
            set
            {
                if (showDialogMenu != value)
                {
                    showDialogMenu = value;
                    RaisePropertyChanged(SHOW_DIALOG_MENU_PROPERTY_NAME);
                }
            }
        }

        /// <summary>
        /// When non-empty, IHaveItCommandExecute sends this value with LogComicScanned after the
        /// comic is added to the collection.
        /// </summary>
        public string FromBarcodeSearch { get; set; }

        /// <summary>
        /// True if any of these holds: owned, rated above zero, a non-empty review, or Readed. For
        /// example, not owned with Rate 0, Review "" and Readed true still gives true. It reads the
        /// comic field directly, so comic must already be loaded.
        /// </summary>
        public bool CanBeRated { get { return Owned || comic.UserStatus.Rate > 0 || !string.IsNullOrEmpty(comic.UserStatus.Review) || Readed; } }

        #endregion



        #region Commands

        /// <summary>
        /// Each command is assigned once in InitializeCommands. The private setters keep bindings
        /// on the same instances.
        /// </summary>
        public Command IHaveItCommand { get; private set; }
        public Command IWantItCommand { get; private set; }
        public Command IReadItCommand { get; private set; }
        public Command UnreadCommand { get; private set; }
        public Command<string> OptionSelectedCommand { get; private set; }

        public Command SeeMoreInfoCommand { get; private set; }
        public Command ShowDialogMenuCommand { get; private set; }
        public Command ShowCommentViewCommand { get; private set; }

        public Command NavigateToAllReviewsCommand { get; private set; }
        public Command NavigateToAllEditionsReviewsCommand { get; private set; }
        public Command NavigateToExternalReviewsCommand { get; private set; }
        public Command NavigateToComicListsCommand { get; private set; }
        public Command NavigateToUserProfileCommand { get; private set; }
        public Command NavigateToOwnersListCommand { get; private set; }
        public Command NavigateToBuyComicCommand { get; private set; }
        public Command NavigateToPublisherCommand { get; private set; }
        public Command NavigateToSeriesDetailCommand { get; private set; }

        public Command<double> RateCommand { get; private set; }

        public Command ShowComicCoverFullScreenCommand { get; private set; }

        public Command DedicationSelectedCommand { get; private set; }

        public Command EditMyComicCommand { get; private set; }

        public Command AddToListCommand { get; private set; }

        public Command<Edition> EditionSelectedCommand { get; private set; }
        public Command<Author> AuthorSelectedCommand { get; private set; }
        public Command<IEnumerable<Author>> SeeMoreAuthorsCommand { get; private set; }

        #endregion

        #region Implementation of ViewModelBase

        /// <summary>
        /// Always reports that a refresh is needed.
        /// </summary>
        public override bool NeedRefresh()
        {
            return true;
        }

        /// <summary>
        /// With refresh, fetches only the user status for comic.Id (0 when comic is null) into a
        /// new ComicDetail. Without refresh, fetches the full detail for comicHeader.Id (0 when
        /// null). IsSilentlyBusy is set here and cleared later by Load or Refresh.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            if (refresh)
            {
                IsSilentlyBusy = true;
                recoveredData = new ComicDetail();
                // We need to update only the userStatus
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    recoveredData.UserStatus = await WebApiProvider
                        .GetComicUserStatusAsync(comic != null
                        ? comic.Id
                        : 0);
                }, true);
                // False when the request failed or returned no status, leaving recoveredData with
                // a null UserStatus.
                return recoveredData.UserStatus != null;
            }
            else
            {
                IsSilentlyBusy = true;
                await ExecuteAndWaitForLoad(async () =>
                   recoveredData = await WebApiProvider.GetComicDetailAsync(comicHeader != null
                        ? comicHeader.Id
                        : 0));
                // False when the full fetch produced nothing. Load then only clears the busy flag.
                return recoveredData != null;
            }
        }

        /// <summary>
        /// Moves fetched detail into comic, aligns the header with it, builds the page title,
        /// pushes the status flags through the Comic setter, creates owner placeholders and logs a
        /// navigation event. If nothing was fetched, it only clears the busy flag before the shared
        /// tail.
        /// </summary>
        public override void Load()
        {
            if (recoveredData != null)
            {
                // The field is set first so the header sync below reads the new data. The Comic
                // setter further down raises the notifications.
                comic = recoveredData;

                // Sync comic thumbnail (when search comic through barcode)
                if (comicHeader.IssueNumber != comic.IssueNumber)
                {
                    comicHeader.IssueNumber = !String.IsNullOrEmpty(comic.IssueNumber)
                    ? "#" + comic.IssueNumber
                    : null;
                }
                if (comicHeader.Image != comic.Image)
                {
                    comicHeader.Image = comic.Image;
                }

                if (comicHeader.Pegi != comic.Pegi)
                {
                    comicHeader.Pegi = comic.Pegi;
                }

                // The header title takes the series name, so a header built from an edition or
                // barcode result ends up showing the series.
                if (comicHeader.Title != comic.SeriesName)
                {
                    comicHeader.Title = comic.SeriesName;
                }

                // Example: IssueNumber "5" and SeriesName "Saga" give the title "#5 · Saga". With
                // no issue number the title is the series name, or "" when that is null too.
                if (comic.IssueNumber != null)
                {
                    Title = "#" + comic.IssueNumber + " · " + comic.SeriesName;
                }
                else
                {
                    Title = comic.SeriesName ?? "";
                }
                // Going through the setter raises Comic and copies every status flag into its
                // property.
                Comic = comic;

                if (comic.IssueOwners != null && comic.IssueOwners.Count > 0)
                {
                    // At most 20 blank placeholders; for example, 35 owners give 20 entries. The
                    // blank Avatar on the first entry is what later lets GetOwnersList fetch the
                    // real list.
                    InitializeOwnersList(Math.Min(comic.IssueOwners.Count, 20));
                }
                IsSilentlyBusy = false;
                // Cleared so a later Refresh or Load does not reuse this detail.
                recoveredData = null;
            }
            else
            {
                IsSilentlyBusy = false;
            }
            EnableMasterMenu(false);

            // Logged on every Load, whether or not data was fetched.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ComicDetail);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
        }

        /// <summary>
        /// Applies the status-only data from Preload(true) to the bindable flags. comic and its
        /// UserStatus keep their earlier values. recoveredData and its UserStatus must be non-null,
        /// that is, Preload must have returned true.
        /// </summary>
        public override void Refresh()
        {
            IsSilentlyBusy = false;
            Owned = recoveredData.UserStatus.Owned;
            Wanted = recoveredData.UserStatus.Wanted;
            Readed = recoveredData.UserStatus.Readed;
            ReadedAt = recoveredData.UserStatus.ReadedAt;
            InReadingList = recoveredData.UserStatus.InReadingList;
            MyComic = recoveredData.UserStatus.MyComic;
            recoveredData = null;
            EnableMasterMenu(false);
        }

        /// <summary>
        /// While the dialog menu is open, back closes it and returns false to stay on the page.
        /// Otherwise it allows leaving.
        /// </summary>
        public override async Task<bool> CanGoBack()
        {
            if (showDialogMenu)
            {
                ShowDialogMenu = false;
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }
        #endregion

        /// <summary>
        /// Fetches the first page of owners only when the comic has owners and the first entry
        /// still has no Avatar, meaning placeholders are shown. Once the real list is in, later
        /// calls do nothing. Owners must already be non-empty here, which Load ensures whenever
        /// IssueOwners has items.
        /// </summary>
        public void GetOwnersList()
        {
            if (comic != null && comic.IssueOwners != null && comic.IssueOwners.Count > 0 && Owners[0].Avatar == null)
            {
                // Runs on the thread pool. The result is assigned on the main thread because the
                // Owners setter raises a change the UI listens to.
                Task.Run(async () =>
                {
                    IEnumerableWithCount<UserData> owners = null;
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        owners = await WebApiProvider.GetComicOwnersListAsync(comicHeader.Id, 1);
                    }).ConfigureAwait(false);

                    // A failed or empty response leaves the placeholders in place.
                    if (owners != null && owners.Items != null && owners.Items.Any())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Owners = new List<UserData>(owners.Items);
                        });
                    }
                });
            }
        }

        #region Methods

        /// <summary>
        /// Each command wraps its async method in an async lambda. The commands built with a
        /// parameter but without a type cast it inside: NavigateToUserProfileCommand to Review and
        /// DedicationSelectedCommand to Dedication.
        /// </summary>
        private void InitializeCommands()
        {
            IHaveItCommand = new Command(async () => await IHaveItCommandExecute());
            IWantItCommand = new Command(async () => await IWantItCommandExecute());
            IReadItCommand = new Command(async () => await ChangeReadingStatus(true));
            UnreadCommand = new Command(async () => await ChangeReadingStatus(false));
            SeeMoreInfoCommand = new Command(async () => await SeeMoreInfoCommandExecute());
            ShowDialogMenuCommand = new Command(() => ShowDialogMenuCommandExecute());
            ShowCommentViewCommand = new Command(async () => await ShowCommentViewCommandExecute());

            NavigateToAllReviewsCommand = new Command(async () => await NavigateToAllReviewsCommandExecute());
            NavigateToAllEditionsReviewsCommand = new Command(async () => await NavigateToAllEditionsReviewsCommandExecute());
            NavigateToExternalReviewsCommand = new Command(async () => await NavigateToExternalReviewsCommandExecute());
            NavigateToComicListsCommand = new Command(async () => await NavigateToComicListsCommandExecute());
            NavigateToUserProfileCommand = new Command(async (review) => await NavigateToUserProfileCommandExecute((Review)review));
            NavigateToOwnersListCommand = new Command(async () => await NavigateToOwnersListCommandExecute());
            NavigateToBuyComicCommand = new Command(async () => await NavigateToBuyComicCommandExecute());
            NavigateToPublisherCommand = new Command(async () => await NavigateToPublisherCommandExecute());
            NavigateToSeriesDetailCommand = new Command(async () => await NavigateToSeriesDetailCommandExecute());

            RateCommand = new Command<double>(async (rate) => await RateCommandExecute(rate));

            ShowComicCoverFullScreenCommand = new Command(async () => await SeeComicCoverFullScreenCommandExecute());
            DedicationSelectedCommand = new Command(async (dedicationSelected) => await DedicationSelectedCommandExecute((Dedication)dedicationSelected));

            EditionSelectedCommand = new Command<Edition>(async (selectedEdition) => await EditionSelectedCommandExecute(selectedEdition));
            AuthorSelectedCommand = new Command<Author>(async (selectedAuthor) => await AuthorSelectedCommandExecute(selectedAuthor));
            SeeMoreAuthorsCommand = new Command<IEnumerable<Author>>(async (authors) => await SeeMoreAuthorsCommandExecute(authors));

            EditMyComicCommand = new Command(async () => await EditMyComicCommandExecute());
            AddToListCommand = new Command(async () => await AddToListCommandExecute());
            OptionSelectedCommand = new Command<string>(async (o) => await OptionSelectedCommandExecute(o));
        }

        /// <summary>
        /// Builds a header from the selected edition and chooses the target screen by casting its
        /// TypeId to CollectionItemType. The new screen is told to ForceLoad.
        /// </summary>
        private async Task EditionSelectedCommandExecute(Edition selectedEdition)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                var selectedItem = new CollectionItem
                {
                    Id = selectedEdition.Id,
                    Title = selectedEdition.Title,
                    Image = selectedEdition.Image,
                    TypeId = selectedEdition.TypeId,
                    Pegi = selectedEdition.Pegi
                };
                // Only Collection and Comic push a screen. Any other type falls through and just
                // clears the busy flag.
                switch ((CollectionItemType)selectedEdition.TypeId)
                {
                    case CollectionItemType.Collection:
                        await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                        {
                            vm.SerieHeader = selectedItem;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                        {
                            vm.ComicHeader = selectedItem;
                            vm.ForceLoad = true;
                        });
                        break;
                }
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Hands the selected author to AuthorDetailViewModel.Initialize.
        /// </summary>
        private async Task AuthorSelectedCommandExecute(Author selectedAuthor)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<AuthorDetailViewModel>(vm => vm.Initialize(selectedAuthor));
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Hands the whole author sequence to AuthorListViewModel.Initialize.
        /// </summary>
        private async Task SeeMoreAuthorsCommandExecute(IEnumerable<Author> authors)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<AuthorListViewModel>(vm => vm.Initialize(authors));
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// A user who is not unlimited gets the subscription modal instead of the editor, and the
        /// busy flag is cleared before the early return.
        /// </summary>
        private async Task EditMyComicCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                if (!CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    await NavigationService.PushModalAsync<SubscriptionViewModel>();
                    IsSilentlyBusy = false;
                    return;
                }

                await NavigationService.PushAsync<EditMyComicViewModel>(vm => vm.Initialize(comic.Id, comic.Authors));
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The full-screen push is a callback passed to RequestSensitiveContentConsent with the
        /// dedication's Pegi, so it happens only if that helper invokes it. The photo is turned
        /// into an absolute URL of GalleryLarge type.
        /// </summary>
        private async Task DedicationSelectedCommandExecute(Dedication dedicationSelected)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await RequestSensitiveContentConsent(dedicationSelected.Pegi, async () =>
                {
                    await NavigationService.PushModalAsync<CoverFullScreenViewModel>(vm =>
                    {
                        vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(dedicationSelected.Photo, CommonEnums.ImageType.GalleryLarge);
                        vm.ShowInfo = true;
                    });
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Same consent flow as dedications, using the comic's Pegi and the cover's Large image
        /// URL.
        /// </summary>
        private async Task SeeComicCoverFullScreenCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await RequestSensitiveContentConsent(Comic.Pegi, async () =>
                {
                    await NavigationService.PushModalAsync<CoverFullScreenViewModel>(vm =>
                    {
                        vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(comic.Image, CommonEnums.ImageType.Large);
                        vm.ShowInfo = true;
                    });
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the add-to-list modal for this comic id with ForceLoad set.
        /// </summary>
        private async Task AddToListCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushModalAsync<AddComicToListViewModel>(vm =>
                {
                    vm.ComicId = comic.Id;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Forces the header's TypeId to Comic before opening reviews scoped to this issue, without
        /// issue numbers or editions shown.
        /// </summary>
        private async Task NavigateToAllReviewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                if (comicHeader.TypeId != (int)CollectionItemType.Comic)
                {
                    comicHeader.TypeId = (int)CollectionItemType.Comic;
                }
                await NavigationService.PushAsync<ComicReviewsViewModel>(vm =>
                {
                    vm.Id = comic.Id;
                    vm.Title = comic.SeriesName;
                    // Falls back to the series statistics when the comic has none.
                    vm.RateStatistics = (comic.RateStatistics != null) ? comic.RateStatistics : comic.SerieRateStatistics;
                    vm.ReviewsToShow = CommonEnums.ReviewsToShow.Comic;
                    vm.ShowIssueNumber = false;
                    vm.ShowEdition = false;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Reviews across all editions: passes SeriesId as Id, SerieId separately and ReviewsToShow
        /// Serie, and shows the edition column.
        /// </summary>
        private async Task NavigateToAllEditionsReviewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ComicReviewsViewModel>(vm =>
                {
                    vm.Id = comic.SeriesId;
                    vm.SerieId = comic.SerieId;
                    vm.Title = comic.SeriesName;
                    vm.ReviewsToShow = CommonEnums.ReviewsToShow.Serie;
                    vm.ShowIssueNumber = false;
                    vm.ShowEdition = true;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Passes the comic's external reviews to the next screen as they are, without a fetch.
        /// </summary>
        private async Task NavigateToExternalReviewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ExternalReviewsViewModel>(vm => vm.ReviewsList = comic.ExternalReviews);
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the screen of lists that contain this comic.
        /// </summary>
        private async Task NavigateToComicListsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ComicListsViewModel>(vm =>
                {
                    vm.ComicId = comic.Id;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the profile of the review's author, given the Review cast in InitializeCommands.
        /// </summary>
        private async Task NavigateToUserProfileCommandExecute(Review review)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    vm.UserId = review.UserId;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the full owners list for this comic in Comic mode, unlike the capped preview kept
        /// in Owners.
        /// </summary>
        private async Task NavigateToOwnersListCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<OwnersListViewModel>(vm =>
                {
                    vm.ItemId = comic.Id;
                    vm.Mode = CommonEnums.OwnerList.Comic;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;

            }
        }

        /// <summary>
        /// Copies only Id and Name into a new Publisher header for the publisher screen.
        /// </summary>
        private async Task NavigateToPublisherCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                var publisher = new Publisher
                {
                    Id = comic.Publisher.Id,
                    Name = comic.Publisher.Name
                };
                await NavigationService.PushAsync<PublisherViewModel>(vm => vm.PublisherHeader = publisher);
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Does nothing unless the comic is loaded and has an issue number. The series header gets
        /// TypeId 0 and the comic's Pegi.
        /// </summary>
        private async Task NavigateToSeriesDetailCommandExecute()
        {
            if (!IsSilentlyBusy && comic != null && comic.IssueNumber != null)
            {
                IsSilentlyBusy = true;
                var serieHeader = new CollectionItem
                {
                    Id = comic.SeriesId,
                    Title = comic.SeriesName,
                    Image = comic.SeriesImage,
                    TypeId = 0,
                    Pegi = comic.Pegi
                };

                await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                    {
                        vm.SerieHeader = serieHeader;
                        vm.ForceLoad = true;
                    });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opens the buy modal for this comic id.
        /// </summary>
        private async Task NavigateToBuyComicCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushModalAsync<BuyComicViewModel>(vm =>
                {
                    vm.ComicId = comic.Id;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Passes the loaded comic to ComicInfoViewModel.Initialize.
        /// </summary>
        private async Task SeeMoreInfoCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ComicInfoViewModel>(vm => vm.Initialize(comic));
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Toggles the menu. The busy flag is set and cleared synchronously, so it only blocks the
        /// toggle while another command holds it.
        /// </summary>
        private void ShowDialogMenuCommandExecute()
        {
            if (!IsSilentlyBusy && comic != null)
            {
                IsSilentlyBusy = true;
                ShowDialogMenu = !ShowDialogMenu;
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Subscribes to "editLargeText" before opening the editor so its reply is not missed. The
        /// handler publishes a non-null reply and then unsubscribes itself, so each opening handles
        /// one reply.
        /// </summary>
        private async Task ShowCommentViewCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                MessagingCenter.Subscribe<EditLargeTextViewModel, string>(this, "editLargeText", async (sender, review) =>
                {
                    if (review != null)
                    {
                        await PublishReview(review);
                    }
                    MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, "editLargeText");
                });

                await NavigationService.PushModalAsync<EditLargeTextViewModel>(vm =>
                {
                    // Example: series "Saga" with issue "5" formats ReviewingComic with "Saga #5".
                    // Without an issue number it uses only "Saga".
                    vm.Title = String.IsNullOrEmpty(comic.IssueNumber)
                                        ? String.Format(Strings.Strings.ReviewingComic, comic.SeriesName)
                                        : String.Format(Strings.Strings.ReviewingComic, comic.SeriesName + " #" + comic.IssueNumber);
                    vm.Placeholder = Strings.Strings.LeaveAComment;
                    // Prefills the editor with the current review.
                    vm.DefaultText = comic.UserStatus.Review;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Toggles ownership. Adding a comic with coming-soon info asks for confirmation first. The
        /// UI flips Owned and clears Wanted on the main thread, then the change goes to the server.
        /// </summary>
        private async Task IHaveItCommandExecute()
        {
            if (Comic == null)
            {
                return;
            }

            Boolean executeCommand = true;
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // The confirmation is asked only when adding, since a comic that is already owned
                // is being removed.
                if (!String.IsNullOrEmpty(Comic.ComingSoonInfo) && !owned)
                {
                    var result = await dialogService.ShowExtendedDialogAsync(
                    string.Empty,
                    Strings.Strings.AddingComicComingSoon,
                    MessageBoxButton.YesNo,
                        "OK", Strings.Strings.Add, Strings.Strings.Cancel, "Cancel");

                    // Only an explicit No cancels. Any other result goes ahead.
                    if (result.Equals(MessageBoxResult.No))
                    {
                        executeCommand = false;
                    }
                }

                if (executeCommand)
                {
                    // The target value is computed from the field once, because Owned is updated
                    // asynchronously on the main thread and all later steps must use the same
                    // value.
                    Boolean currentOwned = !owned;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Owned = currentOwned;
                        Wanted = false;
                    });

                    if (currentOwned)
                    {
                        // Gives a newly owned comic an empty MyComic so the bound personal-details
                        // area has an object to show.
                        if (MyComic == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                MyComic = new MyComic
                                {
                                    Place = null,
                                    SignaturesList = null,
                                    Note = null,
                                    Grade = null,
                                    Hidden = false,
                                };
                            });
                        }

                        // The toast shows only when ComicAdded returns false.
                        if (!(await followupService.ComicAdded(comic.SeriesId)))
                        {
                            toastService.ShowToast(Strings.Strings.AddedToCollection, false);
                        }

                        firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddComic);
                    }
                    else
                    {
                        // Removing ownership also clears InReadingList locally.
                        toastService.ShowToast(Strings.Strings.RemovedFromCollection, false);
                        Device.BeginInvokeOnMainThread(() =>
                            InReadingList = false
                        );
                    }

                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        await WebApiProvider.AddComicToCollectionAsync(Comic.Id, currentOwned);
                    });

                    // Cleared before the scan log, so that request does not block other commands.
                    IsSilentlyBusy = false;

                    if (currentOwned && !String.IsNullOrEmpty(FromBarcodeSearch))
                    {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                        {
                            await WebApiProvider.LogComicScanned(Comic.Id, FromBarcodeSearch);
                        });
                    }

                }
                else
                {
                    IsSilentlyBusy = false;
                }
            }
        }

        /// <summary>
        /// Toggles wanted and sends it to the server. Owned is not touched.
        /// </summary>
        private async Task IWantItCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                Boolean currentWanted = !wanted;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Wanted = currentWanted;
                });

                if (currentWanted)
                {
                    toastService.ShowToast(Strings.Strings.AddedToWanted, false);
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.WantComic);
                }
                else
                {
                    toastService.ShowToast(Strings.Strings.RemovedFromWanted, false);
                }
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.AddComicToWishListAsync(Comic.Id, currentWanted);
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Only unlimited users can change read status; others get the pro popup. Marking read
        /// hands a ComicReadHeader to comicService.MarkRead, and the callback applies the returned
        /// date and rate. Marking unread asks for confirmation, then clears the flags.
        /// </summary>
        private async Task ChangeReadingStatus(Boolean read)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if (CurrentUserLogged.IsUnlimited)
                {
                    if (read)
                    {
                        // Readed and ReadDate carry the current values, so the service can tell a
                        // first read from a re-read.
                        var comicRead = new ComicReadHeader
                        {
                            ComicId = comic.Id,
                            SerieId = comic.SeriesId,
                            Readed = readed,
                            ReadDate = readedAt,
                            IsOneShot = comic.IsOneShot,
                            Image = comic.SeriesImage,
                            SerieTitle = comic.SeriesName,
                            IsReviewed = !string.IsNullOrEmpty(comic.UserStatus.Review)
                        };

                        // The rate is sent only when the user has rated, so an unrated comic sends
                        // none.
                        if (comic.UserStatus.Rate > 0)
                        {
                            comicRead.Rate = comic.UserStatus.Rate;
                        }

                        await comicService.MarkRead(comicRead, (ComicReadResponse response) =>
                        {
                            // On a first read the date goes to the backing field without a
                            // ReadedAt notification, and only Readed raises. On a re-read ReadedAt
                            // is set through its property.
                            if (!readed)
                            {
                                readedAt = response.ReadDate;
                                Readed = true;
                            }
                            else
                            {
                                ReadedAt = response.ReadDate;
                            }
                            InReadingList = false;
                            if (response.Rate.HasValue)
                            {
                                Comic.UserStatus.Rate = response.Rate.Value;
                            }

                            // When the service expects a full series rating, listens once on
                            // "ratedSeries" and copies the ratings received. The handler
                            // unsubscribes after the first message, even a null one.
                            if (response.ExpectFullRate)
                            {
                                // We need the ratings
                                MessagingCenter.Subscribe<RateSeriesViewModel, SeriesRateResponse>(this, "ratedSeries", (sender, ratings) =>
                                {
                                    if (ratings != null)
                                    {
                                        UpdateRatings(ratings);
                                    }

                                    MessagingCenter.Unsubscribe<RateSeriesViewModel, SeriesRateResponse>(this, "ratedSeries");
                                });
                            }
                        });
                    }
                    else
                    {
                        var result = await dialogService.ShowExtendedDialogAsync(
                            string.Empty,
                            Strings.Strings.ConfirmUnread,
                            MessageBoxButton.YesNo,
                            "OK", Strings.Strings.Unmark, Strings.Strings.BetterNot, "Cancel");
                        // Only Yes unmarks. The server call runs before the local flags are
                        // cleared on the main thread.
                        if (result.Equals(MessageBoxResult.Yes))
                        {
                            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                            {
                                await WebApiProvider.UnreadComicAsync(comic.Id);
                            });
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                readedAt = null;
                                Readed = false;
                            });
                        }
                    }

                }
                else
                {
                    await NavigationService.PushPopupAsync<ProPopupViewModel>(vm => vm.Initialize(CommonEnums.ProPopupMessage.MarkRead));
                }
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Whitespace-only text becomes null, so the review is removed. Other text is trimmed: "
        /// Great  " becomes "Great". The local status is updated before the request.
        /// </summary>
        private async Task PublishReview(string review)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                if (String.IsNullOrWhiteSpace(review))
                {
                    review = null;
                }
                else
                {
                    review = review.Trim();
                }
                Comic.UserStatus.Review = review;

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.ReviewComicAsync(comic.Id, review);
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Truncates the rating: 3.7 becomes 3. One-shot comics also send a series rating through
        /// comicService, whose callback copies the response into the local status.
        /// </summary>
        private async Task RateCommandExecute(double rate)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.RateComic);

                comic.UserStatus.Rate = (int)rate;

                if (comic.IsOneShot)
                {
                    var rateSeries = new SeriesRateHeader
                    {
                        SerieId = comic.SeriesId,
                        ComicId = comic.Id,
                        SerieTitle = comic.SeriesName,
                        Image = comic.SeriesImage,
                        Rate = (int)rate,
                        RateScript = comic.UserStatus.RateScript,
                        RateDrawing = comic.UserStatus.RateDrawing,
                        RatePublishing = comic.UserStatus.RatePublishing,
                        IsReviewed = !string.IsNullOrEmpty(comic.UserStatus.Review)

                    };
                    await comicService.RateSeries(rateSeries, (SeriesRateResponse response) =>
                    {
                        UpdateRatings(response);
                    });
                }
                // Cleared before the comic rating request, so other commands can run while it is
                // in flight.
                IsSilentlyBusy = false;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await WebApiProvider.RateComicAsync(comic.Id, (int)rate);
                });
            }
        }

        /// <summary>
        /// The reading list is keyed by SeriesId. The local flag changes on the main thread before
        /// the request, and analytics are logged only when adding.
        /// </summary>
        private async Task ChangeReadingListStatus(Boolean addedToList)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    InReadingList = addedToList;
                });

                if (addedToList)
                {
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        await WebApiProvider.AddToReadingList(comic.SeriesId);
                    });
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddToReadingList);
                }
                else
                {
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        await WebApiProvider.RemoveFromReadingList(comic.SeriesId);
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Closes the menu before acting. An option string with no matching case does nothing more.
        /// </summary>
        private async Task OptionSelectedCommandExecute(String option)
        {
            ShowDialogMenu = false;

            switch (option)
            {
                case ADD_TO_READING_LIST_MENU_OPTION:
                    await ChangeReadingListStatus(true);
                    break;
                case REMOVE_FROM_READING_LIST_MENU_OPTION:
                    await ChangeReadingListStatus(false);
                    break;
                case MARK_READ_MENU_OPTION:
                    await ChangeReadingStatus(true);
                    break;
                case MARK_UNREAD_MENU_OPTION:
                    await ChangeReadingStatus(false);
                    break;
                case SHARE_MENU_OPTION:
                    await Share();
                    break;
            }
        }

        /// <summary>
        /// Shares the web base address followed by the comic's Url, titled with its FullTitle. The
        /// analytics event is logged after the share request returns.
        /// </summary>
        private async Task Share()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                ShareTextRequest shareRequest = new ShareTextRequest
                {
                    Uri = CommonSettings.SELRITRO_WEB + Comic.Url,
                    Title = Comic.FullTitle
                };

                await Xamarin.Essentials.Share.RequestAsync(shareRequest);

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.Comic);
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, parameters);
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Copies the overall rating and the three part ratings. The review is overwritten only
        /// when the response has a non-empty one, so an empty response keeps the local review.
        /// </summary>
        private void UpdateRatings(SeriesRateResponse response)
        {
            comic.UserStatus.Rate = response.Rate;
            comic.UserStatus.RateScript = response.RateScript;
            comic.UserStatus.RateDrawing = response.RateDrawing;
            comic.UserStatus.RatePublishing = response.RatePublishing;

            if (!string.IsNullOrEmpty(response.Review))
            {
                Comic.UserStatus.Review = response.Review;
            }
        }

        /// <summary>
        /// Adds userCount blank UserData entries. Zero gives an empty list. Their null Avatar is
        /// what GetOwnersList checks before fetching.
        /// </summary>
        private void InitializeOwnersList(int userCount)
        {
            List<UserData> owners = new List<UserData>();
            for (int i = 0; i < userCount; i++)
            {
                owners.Add(new UserData());
            }
            Owners = owners;
        }

        #endregion
    }
}
