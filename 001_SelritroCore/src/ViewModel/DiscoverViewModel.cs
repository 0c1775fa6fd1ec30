using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Home page after sign-in: the discover groups (banner, box widget, comic rows, reading list
    /// and the verify-email card) and the hub header. It is a shared instance, so
    /// ClearBindingContext resets it for every new DiscoverView.
    /// </summary>
    public class DiscoverViewModel : ViewModelBase
    {
        #region Fields

        private readonly IMailboxService mailboxService;
        private readonly ISettingsService settingsService;
        private readonly IToastService toastService;
        private readonly IComicService comicService;
        private readonly IBarCodeScanWithAdsService barCodeScanWithAdsService;

        // Preload data
        private Discovery preloadData;
        private IEnumerable<CollectionItem> preloadReadingList;

        // Data
        private RangeEnabledObservableCollection<CollectionHeader> groups;
        private CustomBanner banner;
        private BoxStatusSummary boxStatus;
        private bool hasNewActivity;
        private bool hasNewReleases;
        private bool isVerifyMailVisible;
        private bool hideVerifyMail;
        private bool showVersionNews;
        private bool firstLoad = true;

        #endregion Fields

        #region Constructors

        public DiscoverViewModel()
        {
            mailboxService = DependencyService.Get<IMailboxService>();
            settingsService = DependencyService.Get<ISettingsService>();
            toastService = DependencyService.Get<IToastService>();
            comicService = DependencyService.Get<IComicService>();
            barCodeScanWithAdsService = DependencyService.Get<IBarCodeScanWithAdsService>();

            InitializeCommands();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Replaced as a whole on every load or refresh; DiscoverView rebinds its layout when this
        /// property changes.
        /// </summary>
        public RangeEnabledObservableCollection<CollectionHeader> Groups
        {
            get => groups;
            private set
            {
                groups = value;
                RaisePropertyChanged(nameof(Groups));
            }
        }

        public CustomBanner Banner
        {
            get => banner;
            private set
            {
                banner = value;
                RaisePropertyChanged(nameof(Banner));
            }
        }

        public BoxStatusSummary BoxStatus
        {
            get => boxStatus;
            private set
            {
                boxStatus = value;
                RaisePropertyChanged(nameof(BoxStatus));
            }
        }

        public bool HasNewActivity
        {
            get => hasNewActivity;
            private set
            {
                hasNewActivity = value;
                RaisePropertyChanged(nameof(HasNewActivity));
            }
        }

        public bool HasNewReleases
        {
            get => hasNewReleases;
            private set
            {
                hasNewReleases = value;
                RaisePropertyChanged(nameof(HasNewReleases));
            }
        }

        /// <summary>
        /// Bound two-way by the verify-email card, which writes false once it has hidden itself.
        /// </summary>
        public bool IsVerifyMailVisible
        {
            get => isVerifyMailVisible;
            set
            {
                isVerifyMailVisible = value;
                RaisePropertyChanged(nameof(IsVerifyMailVisible));
            }
        }

        /// <summary>
        /// Turning it true makes the verify-email card fade out.
        /// </summary>
        public bool HideVerifyMail
        {
            get => hideVerifyMail;
            set
            {
                hideVerifyMail = value;
                RaisePropertyChanged(nameof(HideVerifyMail));
            }
        }

        /// <summary>
        /// Bound two-way by the version news overlay; once it is dismissed the news is not shown
        /// again in this run.
        /// </summary>
        public bool ShowVersionNews
        {
            get => showVersionNews;
            set
            {
                showVersionNews = value;
                if (!value)
                {
                    CommonSettings.IsNewVersion = false;
                }
                RaisePropertyChanged(nameof(ShowVersionNews));
            }
        }

        /// <summary>
        /// True until the first load has completed; pull-to-refresh stays disabled meanwhile.
        /// </summary>
        public bool FirstLoad
        {
            get => firstLoad;
            private set
            {
                firstLoad = value;
                RaisePropertyChanged(nameof(FirstLoad));
            }
        }

        #endregion Properties

        #region Commands

        public Command BannerTopCommand { get; private set; }
        public Command SeeMyBoxCommand { get; private set; }
        public Command<CollectionHeader> SeeMoreCommand { get; private set; }
        public Command<CollectionItem> ItemSelectedCommand { get; private set; }
        public Command<CollectionItem> MarkReadCommand { get; private set; }
        public Command NavigateToReadingListCommand { get; private set; }
        public Command<int> NavigateToUserProfileCommand { get; private set; }
        public Command SendVerificationMailCommand { get; private set; }
        public Command ChangeMailCommand { get; private set; }
        public Command RefreshDiscoverCommand { get; private set; }
        public Command SearchBarCodeCommand { get; private set; }
        public Command NavigateToComicLibraryCommand { get; private set; }
        public Command NavigateToWantedCommand { get; private set; }
        public Command NavigateToNewsCommand { get; private set; }
        public Command NavigateToActivityCommand { get; private set; }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Resets every field without notifications and forces a fresh load, ready for the next
        /// DiscoverView.
        /// </summary>
        public override void ClearBindingContext()
        {
            ForceLoad = true;
            preloadData = null;
            preloadReadingList = null;
            groups = null;
            banner = null;
            boxStatus = null;
            hasNewActivity = false;
            hasNewReleases = false;
            isVerifyMailVisible = false;
            hideVerifyMail = false;
            showVersionNews = false;
            firstLoad = true;
        }

        /// <summary>
        /// Runs each time the page comes back. The side menu gesture is turned on again here,
        /// since the pages pushed from Discover turn it off. A reading list change posted by
        /// another page (comics added from the pending page, or a change made on the reading
        /// list page) asks for a refresh of that group only.
        /// </summary>
        public override bool NeedRefresh()
        {
            EnableMasterMenu(true);

            return Groups != null && (mailboxService.PickUp(MailboxMessage.ADDED_COMICS_TO_READING_LIST_TEMPORARY, 0) > 0
                | mailboxService.PickUp(MailboxMessage.REFRESH_DISCOVER_READING_LIST_TEMPORARY, false));
        }

        /// <summary>
        /// The first load fetches the whole discover page; a refresh fetches only the reading
        /// list group.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            if (refresh)
            {
                preloadReadingList = null;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    preloadReadingList = await WebApiProvider.GetDiscoverReadingListAsync();
                });

                return preloadReadingList != null;
            }

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetDiscoversAsync();
            });

            return preloadData != null;
        }

        public override void Load()
        {
            // The field is set without a change notification: on the first load DiscoverView
            // binds the list itself, once its template selector is in place.
            groups = SetDiscovery(preloadData);
            preloadData = null;

            ShowVersionNews = CommonSettings.IsNewVersion;
            FirstLoad = false;
            EnableMasterMenu(true);
        }

        public override void Refresh()
        {
            UpdateReadingList(preloadReadingList);
            preloadReadingList = null;
        }

        private void InitializeCommands()
        {
            BannerTopCommand = new Command(async () => await BannerTopCommandExecute());
            SeeMyBoxCommand = new Command(async () => await SeeMyBoxCommandExecute());
            SeeMoreCommand = new Command<CollectionHeader>(async (selectedHeader) => await SeeMoreCommandExecute(selectedHeader));
            ItemSelectedCommand = new Command<CollectionItem>(async (selectedItem) => await ItemSelectedCommandExecute(selectedItem));
            MarkReadCommand = new Command<CollectionItem>(async (selectedItem) => await MarkReadCommandExecute(selectedItem));
            NavigateToReadingListCommand = new Command(async () => await NavigateToReadingListCommandExecute());
            NavigateToUserProfileCommand = new Command<int>(async (userId) => await NavigateToUserProfileCommandExecute(userId));
            SendVerificationMailCommand = new Command(async () => await SendVerificationMailCommandExecute());
            ChangeMailCommand = new Command(async () => await ChangeMailCommandExecute());
            RefreshDiscoverCommand = new Command(async () => await RefreshDiscoverCommandExecute());
            SearchBarCodeCommand = new Command(async () => await barCodeScanWithAdsService.Scan());
            NavigateToComicLibraryCommand = new Command(async () => await NavigateToComicLibraryCommandExecute());
            NavigateToWantedCommand = new Command(async () => await NavigateToWantedCommandExecute());
            NavigateToNewsCommand = new Command(async () => await NavigateToNewsCommandExecute());
            NavigateToActivityCommand = new Command(async () => await NavigateToActivityCommandExecute());
        }

        /// <summary>
        /// Publishes a discover answer and returns its groups for the caller to set. The
        /// verify-email group is dropped once a verification mail has been sent from this device.
        /// </summary>
        private RangeEnabledObservableCollection<CollectionHeader> SetDiscovery(Discovery discovery)
        {
            var newGroups = discovery.Groups ?? new RangeEnabledObservableCollection<CollectionHeader>();
            var verifyEmailGroup = newGroups.FirstOrDefault(g => g.Id == (int)CommonEnums.WebApiId.VerifyEmailInformation);

            if (verifyEmailGroup != null && settingsService.SecureStoreRead<bool>(CommonSettings.SETTING_SEND_EMAIL_VERIFICATION))
            {
                newGroups.Remove(verifyEmailGroup);
                verifyEmailGroup = null;
            }

            Banner = discovery.BannerTop;
            BoxStatus = discovery.BoxStatus;
            HasNewActivity = discovery.NewActivities;
            HasNewReleases = discovery.NewReleases;
            HideVerifyMail = false;
            IsVerifyMailVisible = verifyEmailGroup != null;

            return newGroups;
        }

        /// <summary>
        /// Replaces the items of the reading list group, which makes its cell update in place.
        /// </summary>
        private void UpdateReadingList(IEnumerable<CollectionItem> readingList)
        {
            var readingListGroup = Groups?.FirstOrDefault(g => g.Id == (int)CommonEnums.WebApiId.CurrentReadingList);

            if (readingListGroup != null && readingList != null)
            {
                readingListGroup.SummaryItems = new List<CollectionItem>(readingList);
            }
        }

        private async Task RefreshDiscoverCommandExecute()
        {
            Discovery discovery = null;

            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                discovery = await WebApiProvider.GetDiscoversAsync();
            });

            if (discovery != null)
            {
                Groups = SetDiscovery(discovery);
            }

            IsBusy = false;
        }

        /// <summary>
        /// The banner carries its target as an app page number and an id, so it goes through the
        /// by-number navigation.
        /// </summary>
        private async Task BannerTopCommandExecute()
        {
            if (Banner != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync(Banner.TargetType, Banner.TargetId);
                IsSilentlyBusy = false;
            }
        }

        private async Task SeeMyBoxCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<MyBoxViewModel>(vm => vm.ForceLoad = true);
                IsSilentlyBusy = false;
            }
        }

        private async Task SeeMoreCommandExecute(CollectionHeader selectedHeader)
        {
            if (selectedHeader != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<GenericCollectionItemListViewModel>(vm =>
                {
                    vm.Initialize(selectedHeader, CommonEnums.TypeGenericCollectionSource.Discover);
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        private async Task ItemSelectedCommandExecute(CollectionItem selectedItem)
        {
            if (selectedItem != null && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                if ((CollectionItemType)selectedItem.TypeId == CollectionItemType.Collection)
                {
                    await NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                    {
                        vm.SerieHeader = selectedItem.Clone();
                        vm.ForceLoad = true;
                    });
                }
                else
                {
                    // A clone is passed, so changes made on the detail page do not reach the
                    // discover item.
                    await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                    {
                        vm.ComicHeader = selectedItem.CloneComic();
                        vm.ForceLoad = true;
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Marking read is for unlimited users only; others get the pro popup. Once the comic is
        /// read, its id is posted for the reading list cell and the group is reloaded, so the cell
        /// animates the item out or on to the next issue.
        /// </summary>
        private async Task MarkReadCommandExecute(CollectionItem selectedItem)
        {
            if (selectedItem == null || IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;

            if (CurrentUserLogged.IsUnlimited)
            {
                var comicRead = new ComicReadHeader
                {
                    ComicId = selectedItem.Id,
                    Image = selectedItem.Image,
                    SerieTitle = selectedItem.Title,
                    IsOneShot = string.IsNullOrEmpty(selectedItem.IssueNumber),
                    Readed = false,
                    ShowToast = true
                };

                await comicService.MarkRead(comicRead, async (ComicReadResponse response) =>
                {
                    mailboxService.Add(MailboxMessage.MARK_READ_DISCOVER_COMIC, response.ComicId);

                    IEnumerable<CollectionItem> readingList = null;
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        readingList = await WebApiProvider.GetDiscoverReadingListAsync();
                    });

                    UpdateReadingList(readingList);
                });
            }
            else
            {
                await NavigationService.PushPopupAsync<ProPopupViewModel>(vm => vm.Initialize(CommonEnums.ProPopupMessage.MarkRead));
            }

            IsSilentlyBusy = false;
        }

        private async Task NavigateToReadingListCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ReadingListViewModel>(vm => vm.ForceLoad = true);
                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToUserProfileCommandExecute(int userId)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    vm.UserId = userId;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The server answers with the text to show. The sent state is kept on the device, so the
        /// card does not come back on later loads.
        /// </summary>
        private async Task SendVerificationMailCommandExecute()
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            string message = null;

            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                message = await WebApiProvider.SendVerificationMailAsync();
            });

            if (message != null)
            {
                settingsService.SecureStoreSave(CommonSettings.SETTING_SEND_EMAIL_VERIFICATION, true);
                HideVerifyMail = true;

                if (!string.IsNullOrEmpty(message))
                {
                    toastService.ShowToast(message, true);
                }
            }

            IsSilentlyBusy = false;
        }

        /// <summary>
        /// The address is changed on the web account page, opened signed in.
        /// </summary>
        private async Task ChangeMailCommandExecute()
        {
            string url = CommonFunctions.AutoLoginToSelritro(CommonSettings.SELRITRO_WEB_USER_ACCOUNT, CommonSettings.LoginData);
            await OpenUrl(url);
        }

        private async Task NavigateToComicLibraryCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<MyCollectionViewModel>(vm => vm.ForceLoad = true);
                IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToWantedCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<WantedViewModel>(vm =>
                {
                    vm.Header = new WantedHeader { Id = CurrentUserLogged.Id, NickName = CurrentUserLogged.NickName };
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opening the news clears its dot.
        /// </summary>
        private async Task NavigateToNewsCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                HasNewReleases = false;
                await NavigationService.PushAsync<ComicNewsViewModel>();
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Opening the activity feed clears its dot.
        /// </summary>
        private async Task NavigateToActivityCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                HasNewActivity = false;
                await NavigationService.PushAsync<ActivityViewModel>(vm => vm.ForceLoad = true);
                IsSilentlyBusy = false;
            }
        }

        #endregion Methods
    }
}
