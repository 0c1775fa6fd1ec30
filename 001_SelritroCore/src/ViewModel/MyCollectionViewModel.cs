using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Hub of the user's library: the comics and collections counts on top, then one widget per
    /// section (last comics, collections, reading list, reading statistics, charts, gallery and,
    /// for free users, the Pro banner). Each widget leads to its own page.
    /// </summary>
    public class MyCollectionViewModel : ViewModelBase
    {
        #region Fields

        private readonly IComicService comicService;
        private readonly IMailboxService mailboxService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        private MyCollectionStadistics preloadStatistics;
        private MyCollectionHome preloadHome;

        private MyCollectionStadistics statistics;
        private MyCollectionHome home;
        private ObservableCollection<MyCollectionSection> sections;

        #endregion

        #region Constructor

        public MyCollectionViewModel()
        {
            comicService = DependencyService.Get<IComicService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
        }

        #endregion

        #region Public Properties

        public MyCollectionStadistics Statistics
        {
            get => statistics;
            set
            {
                statistics = value;
                RaisePropertyChanged(nameof(Statistics));
                RaisePropertyChanged(nameof(ShowStatistics));
            }
        }

        /// <summary>
        /// The counts on top are shown once the library holds at least one comic.
        /// </summary>
        public bool ShowStatistics => statistics != null && statistics.Comics > 0;

        /// <summary>
        /// The widgets, in display order. A section replaced in place raises a Replace change, which
        /// the page uses to rebind or swap that single widget; a new collection is announced
        /// through ModelLoaded.
        /// </summary>
        public ObservableCollection<MyCollectionSection> Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(nameof(Sections));
            }
        }

        public Command<object> SelectedItemCommand { get; private set; }
        public Command<ReadingListComic> MarkReadCommand { get; private set; }
        public Command NavigateToMyCollectionsCommand { get; private set; }
        public Command NavigateToMyComicsCommand { get; private set; }
        public Command NavigateToMyGalleryCommand { get; private set; }
        public Command NavigateToReadingListCommand { get; private set; }
        public Command NavigateToReadingStatisticsCommand { get; private set; }
        public Command NavigateToSubscribeCommand { get; private set; }
        public Command ShowStatisticsProPopupCommand { get; private set; }
        public Command ShareCommand { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Drops everything loaded, so the next appearance loads the library again. Called when the
        /// user signs out or the subscription changes, since the widgets depend on both.
        /// </summary>
        public void Reset()
        {
            preloadStatistics = null;
            preloadHome = null;
            home = null;
            Statistics = null;
            Sections = null;
            ForceLoad = true;
        }

        /// <summary>
        /// The library may have changed on any page opened from here, so every return refreshes it.
        /// </summary>
        public override bool NeedRefresh() => true;

        public override async Task<bool> Preload(bool refresh)
        {
            if (!refresh)
            {
                EnableMasterMenu(false);
                IsBusy = true;
            }

            preloadStatistics = null;
            preloadHome = null;

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadStatistics = await WebApiProvider.GetMyCollectionStadistics();
                preloadHome = await WebApiProvider.GetMyCollectionHomeAsync();
            });

            IsBusy = false;

            return preloadStatistics != null && preloadHome != null;
        }

        public override void Load()
        {
            Statistics = preloadStatistics;
            home = preloadHome;
            Sections = new ObservableCollection<MyCollectionSection>(BuildSections(preloadStatistics, preloadHome));
            OnModelLoaded(this);

            var eventData = new Dictionary<string, string>();
            eventData.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyCollection);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, eventData);
        }

        public override void Refresh()
        {
            Statistics = preloadStatistics;
            home = preloadHome;
            UpdateSections(BuildSections(preloadStatistics, preloadHome));
        }

        #endregion

        #region Private Methods

        private void InitializeCommands()
        {
            SelectedItemCommand = new Command<object>(async (item) => await SelectedItemCommandExecute(item));
            MarkReadCommand = new Command<ReadingListComic>(async (comic) => await MarkReadCommandExecute(comic));
            NavigateToMyCollectionsCommand = new Command(async () => await NavigateAsync(() => NavigationService.PushAsync<MyCollectionsViewModel>()));
            NavigateToMyComicsCommand = new Command(async () => await NavigateAsync(() => NavigationService.PushAsync<ComicMyCollectionViewModel>(vm => vm.Initialize(CommonEnums.WebApiId.AllComicsFromMyCollection))));
            NavigateToMyGalleryCommand = new Command(async () => await NavigateAsync(() => NavigationService.PushAsync<MyDedicationsViewModel>(vm => vm.Initialize(CommonEnums.WebApiId.AllMyDedications, Strings.Strings.MyDedications, CurrentUserLogged.Id))));
            NavigateToReadingListCommand = new Command(async () => await NavigateAsync(() => NavigateToReadingList()));
            NavigateToReadingStatisticsCommand = new Command(async () => await NavigateAsync(() => NavigateToReadingStatistics()));
            NavigateToSubscribeCommand = new Command(async () => await NavigateAsync(() => NavigationService.PushModalAsync<SubscriptionViewModel>()));
            ShowStatisticsProPopupCommand = new Command(async () => await NavigateAsync(() => NavigationService.PushPopupAsync<ProPopupViewModel>(vm => vm.Initialize(CommonEnums.ProPopupMessage.MyCollectionStatistics))));
            ShareCommand = new Command(async () => await ShareCommandExecute());
        }

        /// <summary>
        /// Runs one navigation at a time; taps that arrive while a page is being pushed are dropped.
        /// </summary>
        private async Task NavigateAsync(System.Func<Task> navigation)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await navigation();
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The reading list is a Pro feature; free users get its Pro popup instead.
        /// </summary>
        private async Task NavigateToReadingList()
        {
            if (CurrentUserLogged.IsUnlimited)
            {
                await NavigationService.PushAsync<ReadingListViewModel>();
            }
            else
            {
                await NavigationService.PushPopupAsync<ProPopupViewModel>(vm => vm.Initialize(CommonEnums.ProPopupMessage.ReadingList));
            }
        }

        /// <summary>
        /// The library already holds the reading history, so the statistics page is handed it
        /// instead of asking the server again; without it the page loads it itself.
        /// </summary>
        private async Task NavigateToReadingStatistics()
        {
            var readingStatistics = home?.ReadingList?.Statistics;
            await NavigationService.PushAsync<ReadingStatisticsViewModel>(vm =>
            {
                if (readingStatistics?.MonthlyReadComicsCount != null)
                {
                    vm.Initialize(readingStatistics);
                }
                else
                {
                    vm.ForceLoad = true;
                }
            });
        }

        /// <summary>
        /// Widgets hand over either a library item (comic, collection or gallery picture) or the
        /// next comic of the reading list.
        /// </summary>
        private async Task SelectedItemCommandExecute(object item)
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            if (item is ReadingListComic readingListComic)
            {
                var comicHeader = new CollectionItem
                {
                    Id = readingListComic.IdComic,
                    Title = readingListComic.Title,
                    IssueNumber = readingListComic.IssueNumber,
                    Image = readingListComic.Image,
                    TypeId = (int)CollectionItemType.Comic
                };
                await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                {
                    vm.ComicHeader = comicHeader;
                    vm.ForceLoad = true;
                });
            }
            else if (item is CollectionItem selectedItem)
            {
                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                        {
                            vm.ComicHeader = selectedItem;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Collection:
                        var serieClone = selectedItem.Clone();
                        await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                        {
                            vm.SerieHeader = serieClone;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Gallery:
                        await RequestSensitiveContentConsent(selectedItem.Pegi, async () =>
                        {
                            await NavigationService.PushModalAsync<CoverFullScreenViewModel>(vm =>
                            {
                                vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(selectedItem.Image, CommonEnums.ImageType.GalleryLarge);
                                vm.ShowInfo = true;
                            });
                        });
                        break;
                }
            }

            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Opens the mark-read modal for the next comic of the reading list. Once it is read, the
        /// library is fetched again so the widget moves on to the following comic, or to the
        /// all-read state, and the reading list page knows it must reload.
        /// </summary>
        private async Task MarkReadCommandExecute(ReadingListComic comic)
        {
            if (comic == null || IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            await comicService.MarkRead(new ComicReadHeader(comic, true), async (ComicReadResponse response) =>
            {
                mailboxService.Add(MailboxMessage.REFRESH_READING_LIST, true);

                if (await Preload(true))
                {
                    Device.BeginInvokeOnMainThread(() => Refresh());
                }
            });

            IsSilentlyBusy = false;
        }

        private async Task ShareCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = string.Concat(CommonSettings.SELRITRO_WEB, "/", CurrentUserLogged.NickName, "/collection"),
                    Title = string.Format(Strings.Strings.ShareUserCollection, CurrentUserLogged.NickName)
                });

                var eventProps = new Dictionary<string, string>() { { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.MyCollection } };
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, eventProps);

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// An empty library gets the search invitation instead of the comics and collections
        /// widgets. Pro users get the full reading list (or its all-read state) and the reading
        /// statistics; free users get the reading list teaser and the Pro banner.
        /// </summary>
        private List<MyCollectionSection> BuildSections(MyCollectionStadistics stats, MyCollectionHome home)
        {
            var result = new List<MyCollectionSection>();
            bool isPro = CurrentUserLogged.IsUnlimited;

            if (stats.Comics == 0)
            {
                result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.Search, stats, home));
            }
            else
            {
                if (home.Comic != null)
                {
                    result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.Comics, stats, home));
                }
                result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.Collections, stats, home));
            }

            if (isPro)
            {
                if (home.ReadingList != null)
                {
                    result.Add(new MyCollectionSection(
                        home.ReadingList.NextReading != null ? CommonEnums.MyCollectionSectionType.ReadingList : CommonEnums.MyCollectionSectionType.ReadingListAllRead,
                        stats,
                        home));
                    result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.ReadingStatistics, stats, home));
                }
            }
            else
            {
                result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.ReadingListBasic, stats, home));
            }

            if (stats.Comics > 0 && home.Comic != null)
            {
                result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.Charts, stats, home));
            }

            if (home.Gallery?.LastAdded != null)
            {
                result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.Gallery, stats, home));
            }

            if (!isPro)
            {
                result.Add(new MyCollectionSection(CommonEnums.MyCollectionSectionType.BasicBanner, stats, home));
            }

            return result;
        }

        /// <summary>
        /// When the new sections line up with the shown ones (same types, or a reading list that
        /// switched between unread and all read), each one is replaced in place so only its widget
        /// is rebound. Any other change rebuilds the whole page.
        /// </summary>
        private void UpdateSections(List<MyCollectionSection> newSections)
        {
            if (Sections != null && Sections.Count == newSections.Count &&
                Enumerable.Range(0, newSections.Count).All(i => SameWidget(Sections[i].Type, newSections[i].Type)))
            {
                for (int i = 0; i < newSections.Count; i++)
                {
                    Sections[i] = newSections[i];
                }
            }
            else
            {
                Sections = new ObservableCollection<MyCollectionSection>(newSections);
                OnModelLoaded(this);
            }
        }

        private static bool SameWidget(CommonEnums.MyCollectionSectionType current, CommonEnums.MyCollectionSectionType updated)
        {
            if (current == updated)
            {
                return true;
            }

            var readingListTypes = new[] { CommonEnums.MyCollectionSectionType.ReadingList, CommonEnums.MyCollectionSectionType.ReadingListAllRead };
            return readingListTypes.Contains(current) && readingListTypes.Contains(updated);
        }

        #endregion
    }
}
