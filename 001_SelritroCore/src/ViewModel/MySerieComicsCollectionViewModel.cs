/*
 * Lists the comics of one series by tab (Mode: Missing, Owned, Read, Unread) and sort Order,
 * paging web API results into MyCollections or an EmptyInfo state. Initialize sets the series and
 * starting tab, Preload fetches the first page, and Load turns it into a list or an empty message;
 * tab and order changes go through ReloadComics, which repeats that fetch and display in one step.
 * The Unread tab on a series with no owned issues uses a separate endpoint, and the Missing tab on
 * such a series makes no request at all. Rows toggle owned and read state at once and then call
 * the API, and owned toggles also adjust serieHeader's OwnedIssues count, which the tab logic
 * reads.
 */
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Providers;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class MySerieComicsCollectionViewModel : Base.ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Services are resolved once through DependencyService in the constructor and used for the
        /// life of the view model.
        /// </summary>
        private readonly IWebApiProvider webApiProvider;
        private readonly INavigationService navigationService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Notified with the series id each time an issue becomes owned.
        /// </summary>
        private readonly IFollowupService followupService;

        public MySerieComicsCollectionViewModel()
        {
            this.webApiProvider = DependencyService.Get<IWebApiProvider>();
            this.navigationService = DependencyService.Get<INavigationService>();
            this.firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            this.followupService = DependencyService.Get<IFollowupService>();

            InitializeCommands();
        }

        #endregion

        #region Independent vars

        /// <summary>
        /// First page from Preload, consumed and then cleared by Load.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;
        private RangeEnabledObservableCollection<CollectionItem> myCollections;
        /// <summary>
        /// Set by Initialize; its UserStatus.OwnedIssues picks endpoints and empty messages and is
        /// changed by the owned toggle.
        /// </summary>
        private SerieHeader serieHeader;
        private EmptyInfo emptyInfoToShow;
        /// <summary>
        /// One-based page last requested; Preload and ReloadComics reset it to 1.
        /// </summary>
        private int pageNumber = 1;
        // Whether the first page came from the unowned-unread endpoint, so further pages follow
        // it even after an issue is marked owned.
        private bool unownedUnread;
        /// <summary>
        /// Server flag from the last page received; LoadMoreItemCommandExecute requests nothing
        /// while it is false. Neither Preload nor Load resets it when the first page is empty.
        /// </summary>
        private bool morePages;
        private bool showOrderMenu;

        #endregion

        #region Dependent vars

        public RangeEnabledObservableCollection<CollectionItem> MyCollections
        {
            get => myCollections;
            private set
            {
                myCollections = value;
                RaisePropertyChanged(nameof(MyCollections));
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            private set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged(nameof(EmptyInfoToShow));
            }
        }

        public bool ShowOrderMenu
        {
            get => showOrderMenu;
            private set
            {
                showOrderMenu = value;
                RaisePropertyChanged(nameof(ShowOrderMenu));
            }
        }

        /// <summary>
        /// Current tab; SelectedTabCommand replaces it before reloading.
        /// </summary>
        public CommonEnums.SeriesComics Mode { get; private set; }

        /// <summary>
        /// Holds the default ListOrder value until ChangeOrderCommand assigns a different one.
        /// </summary>
        public CommonEnums.ListOrder Order { get; private set; }

        #endregion

        #region Commands

        public Command LoadMoreItemCommand { get; private set; }

        /// <summary>
        /// Declared as Command but assigned a Command&lt;CollectionItem&gt;, its subclass, so
        /// bindings pass the tapped item.
        /// </summary>
        public Command ItemSelectedCommand { get; private set; }

        public Command IOwnedTapCommand { get; private set; }

        public Command IReadTapCommand { get; private set; }

        public Command<string> SelectedTabCommand { get; private set; }

        public Command ShowOrderMenuCommand { get; private set; }

        public Command<int> ChangeOrderCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Must run before Preload, which reads serieHeader.UserStatus.
        /// </summary>
        public void Initialize(SerieHeader header, CommonEnums.SeriesComics startTab)
        {
            this.Title = header.Title;
            this.serieHeader = header;
            this.Mode = startTab;
        }

        /// <summary>
        /// Resets paging, then chooses one of three paths by tab and owned count; the return is
        /// false whenever preloadData stays null, as on the Missing tab of an unowned series.
        /// </summary>
        public async override Task<bool> Preload(bool refresh)
        {
            this.preloadData = null;
            this.pageNumber = 1;
            // For example, Mode Unread with OwnedIssues 0 sets the flag and routes to
            // GetUnownedSerieUnreadComicsAsync.
            this.unownedUnread = this.Mode == CommonEnums.SeriesComics.Unread && this.serieHeader.UserStatus.OwnedIssues == 0;

            // A series with no owned issues gets an explanatory empty state here and no request.
            if (this.Mode == CommonEnums.SeriesComics.Missing && this.serieHeader.UserStatus.OwnedIssues == 0)
            {
                this.EmptyInfoToShow = new EmptyInfo
                {
                    Title = Strings.Strings.EmptyTitleUnownedSeriesMissingComics,
                    Message = Strings.Strings.EmptyMessageUnownedSeriesMissingComics
                };
            }
            else if (this.unownedUnread)
            {
                await ExecuteAndWaitForLoad(async () =>
                {
                    this.preloadData = await this.webApiProvider.GetUnownedSerieUnreadComicsAsync(this.serieHeader.Id, this.Order, this.pageNumber);
                });
            }
            else
            {
                await ExecuteAndWaitForLoad(async () =>
                {
                    this.preloadData = await this.webApiProvider.GetSerieComicsAsync(this.serieHeader.Id, this.Mode, this.Order, this.pageNumber);
                });
                
            }

            return this.preloadData != null;
        }

        public override void Load()
        {
            // morePages is updated only when items came back; an empty first page leaves it at its
            // earlier value.
            if (this.preloadData.Items != null && this.preloadData.Items.Any())
            {
                this.MyCollections = new RangeEnabledObservableCollection<CollectionItem>(this.preloadData.Items);
                this.morePages = this.preloadData.MorePages;
            }
            else
            {
                switch (Mode)
                {
                    // Reached with an empty result, so the celebratory title marks a series with
                    // nothing missing.
                    case CommonEnums.SeriesComics.Missing:
                        this.EmptyInfoToShow = new EmptyInfo
                        {
                            Title = Strings.Strings.Yay,
                            Message = Strings.Strings.EmptyMessageSeriesMissingComics
                        };
                        break;
                    case CommonEnums.SeriesComics.Owned:
                        this.EmptyInfoToShow = new EmptyInfo
                        {
                            Title = Strings.Strings.EmptyTitleSeriesOwnedComics,
                            Message = Strings.Strings.EmptyMessageSeriesOwnedComics
                        };
                        break;
                    case CommonEnums.SeriesComics.Read:
                        this.EmptyInfoToShow = new EmptyInfo
                        {
                            Title = Strings.Strings.EmptyTitleSeriesReadComics,
                            Message = Strings.Strings.EmptyMessageSeriesReadComics
                        };
                        break;

                    case CommonEnums.SeriesComics.Unread:
                        this.EmptyInfoToShow = new EmptyInfo
                        {
                            Title = Strings.Strings.EmptyTitleSeriesUnreadComics,
                            Message = Strings.Strings.EmptyMessageSeriesUnreadComics
                        };
                        break;

                    // Covers any SeriesComics value not listed above.
                    default:
                        this.EmptyInfoToShow = new EmptyInfo
                        {
                            Title = Strings.Strings.EmptyTitleDefault,
                            Message = Strings.Strings.EmptyMessageDefault
                        };
                        break;

                }
            }

            this.preloadData = null;
        }

        private void InitializeCommands()
        {
            this.LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            this.ItemSelectedCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));
            this.IOwnedTapCommand = new Command<CollectionItem>(async selectedItem => await IOwnedTapCommandExecute(selectedItem));
            this.IReadTapCommand = new Command<CollectionItem>(async selectedItem => await IReadTapCommandExecute(selectedItem));
            this.SelectedTabCommand = new Command<string>(async (string tabName) => await SelectedTabCommandExecute(tabName));
            // Opens the order menu; ChangeOrderCommandExecute closes it again.
            this.ShowOrderMenuCommand = new Command(() => this.ShowOrderMenu = true);
            this.ChangeOrderCommand = new Command<int>(async (int i) => await ChangeOrderCommandExecute(i));
        }

        /// <summary>
        /// The tab name must match a SeriesComics name (Enum.TryParse also accepts numeric
        /// strings); anything else leaves Mode and the list unchanged.
        /// </summary>
        private async Task SelectedTabCommandExecute(string tabName)
        {
            if (System.Enum.TryParse(tabName, out CommonEnums.SeriesComics newTab))
            {
                this.Mode = newTab;
                await this.ReloadComics();
            }
        }

        /// <summary>
        /// Repeats the Preload-and-Load sequence for a tab or order change, and does nothing at all
        /// while IsBusy is set.
        /// </summary>
        private async Task ReloadComics()
        {
            IEnumerableWithCount<CollectionItem> collectionWithCount;
            if (!this.IsBusy)
            {
                // Dropping the old list also makes any pending LoadMore append skip, since its
                // ReferenceEquals check no longer matches.
                this.MyCollections = null;
                this.EmptyInfoToShow = null;
                // Starts from a non-null empty result so that when no request is made, on the
                // Missing tab of an unowned series, the code below can still read MorePages and
                // Items and reach the empty branch.
                collectionWithCount = new IEnumerableWithCount<CollectionItem>();
                this.pageNumber = 1;
                this.unownedUnread = this.Mode == CommonEnums.SeriesComics.Unread && this.serieHeader.UserStatus.OwnedIssues == 0;

                if (this.unownedUnread)
                {
                    await this.ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await this.webApiProvider.GetUnownedSerieUnreadComicsAsync(this.serieHeader.Id, this.Order, this.pageNumber);
                    });
                }
                else if (this.Mode != CommonEnums.SeriesComics.Missing || this.serieHeader.UserStatus.OwnedIssues != 0)
                {
                    await this.ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await this.webApiProvider.GetSerieComicsAsync(this.serieHeader.Id, this.Mode, this.Order, this.pageNumber);
                    });
                }

                this.morePages = collectionWithCount.MorePages;
                if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                {
                    this.MyCollections = new RangeEnabledObservableCollection<CollectionItem>(collectionWithCount.Items);
                }
                else
                {
                    // Defaults apply to any mode without a case below.
                    var emptyTitle = Strings.Strings.EmptyTitleDefault;
                    var emptyMessage = Strings.Strings.EmptyMessageDefault;

                    switch (Mode)
                    {
                        case CommonEnums.SeriesComics.Missing:
                            // OwnedIssues 3 gives the celebratory Missing title; OwnedIssues 0
                            // gives the unowned-series text that Preload also uses.
                            emptyTitle = this.serieHeader.UserStatus.OwnedIssues > 0 ? Strings.Strings.Yay : Strings.Strings.EmptyTitleUnownedSeriesMissingComics;
                            emptyMessage = this.serieHeader.UserStatus.OwnedIssues > 0 ? Strings.Strings.EmptyMessageSeriesMissingComics : Strings.Strings.EmptyMessageUnownedSeriesMissingComics;
                            break;
                        case CommonEnums.SeriesComics.Owned:
                            emptyTitle = Strings.Strings.EmptyTitleSeriesOwnedComics;
                            emptyMessage = Strings.Strings.EmptyMessageSeriesOwnedComics;
                            break;
                        case CommonEnums.SeriesComics.Read:
                            emptyTitle = Strings.Strings.EmptyTitleSeriesReadComics;
                            emptyMessage = Strings.Strings.EmptyMessageSeriesReadComics;
                            break;
                        case CommonEnums.SeriesComics.Unread:
                            emptyTitle = Strings.Strings.EmptyTitleSeriesUnreadComics;
                            emptyMessage = Strings.Strings.EmptyMessageSeriesUnreadComics;
                            break;
                    }

                    this.EmptyInfoToShow = new EmptyInfo
                    {
                        Title = emptyTitle,
                        Message = emptyMessage
                    };
                }
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            IEnumerableWithCount<CollectionItem> collectionWithCount = null;
            // Captured before the await so the append targets the collection that was showing when
            // the request began.
            var list = this.MyCollections;

            // The page number is bumped before the request so each call fetches the next page of
            // the current tab and order, and stepped back if the request fails.
            if (this.morePages && !this.IsBusy)
            {
                this.pageNumber++;
                await this.ExecuteInternetBoundAsync(async () =>
                {
                    // unownedUnread comes from the last Preload or ReloadComics and is not
                    // recomputed here.
                    collectionWithCount = this.unownedUnread
                        ? await this.webApiProvider.GetUnownedSerieUnreadComicsAsync(this.serieHeader.Id, this.Order, this.pageNumber)
                        : await this.webApiProvider.GetSerieComicsAsync(this.serieHeader.Id, Mode, this.Order, this.pageNumber);
                });

                if (collectionWithCount != null)
                {
                    this.morePages = collectionWithCount.MorePages;
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        // The new items are appended on the main thread because the bound
                        // collection drives the list view. A tab switch that replaces
                        // MyCollections before this runs skips the append.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (list != null && ReferenceEquals(list, this.MyCollections))
                            {
                                list.AddRange(collectionWithCount.Items);
                            }
                        });
                    }
                }
                else
                {
                    // Rolls back so a failed page 3 is requested again as page 3 next time.
                    this.pageNumber--;
                }
            }
        }

        private async Task IOwnedTapCommandExecute(CollectionItem selectedItem)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;
                // The item flips before the API call, so the row changes at once.
                selectedItem.Owned = !selectedItem.Owned;

                if (selectedItem.Owned)
                {
                    // Keeps the count in step so a later reload of the Unread tab switches from
                    // the unowned endpoint to GetSerieComicsAsync once this reaches 1.
                    this.serieHeader.UserStatus.OwnedIssues++;
                    // Follow-up is notified only when an issue becomes owned, not when it is
                    // removed.
                    await this.followupService.ComicAdded(this.serieHeader.Id);
                }
                else
                {
                    this.serieHeader.UserStatus.OwnedIssues--;
                }

                // The API call runs without raising IsBusy, so page loading and tab reloads stay
                // available.
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await this.webApiProvider.AddComicToCollectionAsync(selectedItem.Id, selectedItem.Owned);
                });

                if (selectedItem.Owned)
                {
                    // Only additions are logged to analytics.
                    this.firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddComic);
                }

                this.IsSilentlyBusy = false;
            }
        }

        private async Task IReadTapCommandExecute(CollectionItem selectedItem)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;
                // The new state picks the call: ReadComicAsync with a new ComicRead when now read,
                // UnreadComicAsync otherwise.
                selectedItem.Readed = !selectedItem.Readed;

                if (selectedItem.Readed)
                {
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        await this.webApiProvider.ReadComicAsync(selectedItem.Id, new ComicRead());
                    });
                }
                else
                {
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        await this.webApiProvider.UnreadComicAsync(selectedItem.Id);
                    });
                }

                this.IsSilentlyBusy = false;
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                // Pushed onto the navigation stack, not as a modal, with the tapped item as the
                // detail header and ForceLoad set.
                await this.navigationService.PushAsync<ComicDetailViewModel>(vm =>
                {
                    vm.ComicHeader = selectedItem;
                    vm.ForceLoad = true;
                });

                this.IsSilentlyBusy = false;
            }
        }

        private async Task ChangeOrderCommandExecute(int selectedOrder)
        {
            this.ShowOrderMenu = false;

            // Negative values close the menu without a change; any other value is cast to
            // ListOrder, and choosing the current order does not reload.
            if (selectedOrder > -1)
            {
                var newOrder = (CommonEnums.ListOrder)selectedOrder;
                if (newOrder != this.Order)
                {
                    this.Order = newOrder;
                    await ReloadComics();
                }
            }
        }

        #endregion
    }
}
