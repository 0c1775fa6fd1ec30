/*
 * Shows one paged list of collection items, fetched from the source chosen in Initialize together
 * with a header and, for read comics, an extra header. Preload fetches the first page through
 * GetList into preloadData, and Load then turns it into either the bound CollectionItemList or an
 * EmptyInfoToShow. LoadMoreItemCommand appends further pages, using the pageNumber and morePages
 * state it shares with GetList and Load. The tap commands open detail pages, toggle ownership of a
 * comic, or share a read-comics month. IsBusy guards the loading paths, and IsSilentlyBusy stops
 * the tap commands from running again while one is still in progress.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class GenericCollectionItemListViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        #region - Attributes -

        private CollectionHeader collectionHeader;
        /// <summary>
        /// Only GetList and NavBarActionCommandExecute read this, and both cast it to
        /// ReadComicsListHeader, so any other type fails at the cast.
        /// </summary>
        private object auxiliarHeader;

        /// <summary>
        /// Holds the first page from Preload until Load consumes it, and Load sets it back to null
        /// afterwards.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;

        private RangeEnabledObservableCollection<CollectionItem> collectionItemList;

        private EmptyInfo emptyInfoToShow;

        /// <summary>
        /// A 1-based page index that GetList sends with every request; it starts at 1, so Preload
        /// asks for page 1.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Copied from each response's MorePages, and LoadMoreItemCommandExecute does nothing while
        /// it is false.
        /// </summary>
        private bool morePages;

        #endregion

        #region - Properties -

        public CollectionHeader CollectionHeader
        {
            get { return this.collectionHeader; }
            private set
            {
                this.collectionHeader = value;
                RaisePropertyChanged(nameof(CollectionHeader));
            }
        }

        public RangeEnabledObservableCollection<CollectionItem> CollectionItemList
        {
            get { return this.collectionItemList; }
            private set
            {
                this.collectionItemList = value;
                RaisePropertyChanged(nameof(CollectionItemList));
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get { return this.emptyInfoToShow; }
            private set
            {
                this.emptyInfoToShow = value;
                RaisePropertyChanged(nameof(EmptyInfoToShow));
            }
        }

        public TypeGenericCollectionSource CollectionSource { get; private set; }

        #endregion

        #region - Commands -

        public Command LoadMoreItemCommand { get; private set; }

        public Command IOwnedTapCommand { get; private set; }

        public Command<CollectionItem> ItemTapCommand { get; private set; }

        public Command NavBarActionCommand { get; private set; }

        #endregion

        #region - Constructores y Metodos de Inicializacion -

        public GenericCollectionItemListViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>(DependencyFetchTarget.GlobalInstance);
            InitializeCommands();
        }

        /// <summary>
        /// Must run before Preload, because GetList and Load read CollectionHeader.Id. A null
        /// auxHeader leaves any earlier auxiliary header in place rather than clearing it.
        /// </summary>
        public void Initialize(CollectionHeader header, TypeGenericCollectionSource source, object auxHeader = null)
        {
            this.CollectionHeader = header;
            this.CollectionSource = source;
            if (auxHeader != null) auxiliarHeader = auxHeader;
        }

        #endregion

        #region - Metodos de Carga -

        /// <summary>
        /// Returns true only when GetList produced a result, so an unknown source, or ReadComics
        /// without an auxiliary header, yields false.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            this.IsBusy = true;
            this.EnableMasterMenu(false);

            await this.ExecuteAndWaitForLoad(async () =>
            {
                this.preloadData = await GetList();
            });

            return this.preloadData != null;
        }

        public override void Load()
        {
            this.morePages = this.preloadData.MorePages;

            // A non-empty page replaces the list, while an empty page with EmptyInfo shows a copy
            // of it instead; when neither holds, CollectionItemList and EmptyInfoToShow keep
            // whatever they held before.
            if (this.preloadData.Items != null && this.preloadData.Items.Any())
            {
                this.CollectionItemList = new RangeEnabledObservableCollection<CollectionItem>(this.preloadData.Items);
            }
            else if (this.preloadData.EmptyInfo != null)
            {
                this.EmptyInfoToShow = new EmptyInfo
                {
                    Title = this.preloadData.EmptyInfo.Title,
                    Image = this.preloadData.EmptyInfo.Image,
                    Message = this.preloadData.EmptyInfo.Message,
                    ButtonAction = this.preloadData.EmptyInfo.ButtonAction
                };
            }

            this.preloadData = null;

            this.IsBusy = false;

            // The Navigate analytics event with the MyNews screen name is logged only when the
            // header Id is exactly 5000.
            if (this.collectionHeader.Id == 5000)
            {
                var parameters = new System.Collections.Generic.Dictionary<string, string>
                {
                    { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyNews }
                };

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
            }
        }

        #endregion

        #region - Metodos Relacionados con Comandos -

        private void InitializeCommands()
        {
            this.LoadMoreItemCommand = new Command(async () => { await LoadMoreItemCommandExecute(); });
            this.ItemTapCommand = new Command<CollectionItem>(async (CollectionItem selectedItem) => { await ItemTapCommandExecute(selectedItem); });
            this.IOwnedTapCommand = new Command<CollectionItem>(async (CollectionItem selectedItem) => { await IOwnedTapCommandExecute(selectedItem); });
            this.NavBarActionCommand = new Command(async () => { await NavBarActionCommandExecute(); });
        }

        /// <summary>
        /// The item's TypeId picks the detail page. Collections open SerieDetailViewModel and
        /// comics open ComicDetailViewModel, both with ForceLoad set, and any other type does
        /// nothing.
        /// </summary>
        private async Task ItemTapCommandExecute(CollectionItem selectedItem)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Collection:
                        await this.NavigationService.PushAsync<SerieDetailViewModel>(vm =>
                        {
                            vm.SerieHeader = selectedItem;
                            vm.ForceLoad = true;
                        });
                        break;

                    case CollectionItemType.Comic:
                        await this.NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                        {
                            vm.ComicHeader = selectedItem;
                            vm.ForceLoad = true;
                        });
                        break;

                    default:
                        break;
                }

                this.IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Appends the next page. For example, after Preload with pageNumber 1, a call requests
        /// page 2 and appends its items. If that request yields null, pageNumber drops back to 1.
        /// The call is skipped while busy, without a header, or once morePages is false.
        /// </summary>
        private async Task LoadMoreItemCommandExecute()
        {
            IEnumerableWithCount<CollectionItem> collectionWithCount = null;

            if (!this.IsBusy && this.collectionHeader != null && this.morePages)
            {
                this.pageNumber++;

                await this.ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await GetList();
                });

                if (collectionWithCount != null)
                {
                    // morePages is updated even when the page has no items, so an empty last page
                    // stops further requests.
                    this.morePages = collectionWithCount.MorePages;

                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        this.CollectionItemList.AddRange(collectionWithCount.Items);
                    }
                }
                else
                {
                    // Nothing arrived, so the same page is requested again next time.
                    this.pageNumber--;
                }
            }
        }

        /// <summary>
        /// Chooses the web API call from CollectionSource, passing the header Id and the current
        /// pageNumber. ReadComics instead uses the user id and date range from the auxiliary
        /// header.
        /// </summary>
        private async Task<IEnumerableWithCount<CollectionItem>> GetList()
        {
            IEnumerableWithCount<CollectionItem> list = null;

            switch (this.CollectionSource)
            {
                case TypeGenericCollectionSource.Discover:
                    list = await this.WebApiProvider.GetDiscoverListAsync(this.CollectionHeader.Id, this.pageNumber);
                    break;

                case TypeGenericCollectionSource.ComicNews:
                    list = await this.WebApiProvider.GetComicNewsListAsync(this.CollectionHeader.Id, this.pageNumber);
                    break;

                case TypeGenericCollectionSource.PublisherNews:
                    list = await this.WebApiProvider.GetComicNewsByPublisherAsync(this.CollectionHeader.Id, this.pageNumber);
                    break;

                case TypeGenericCollectionSource.ReadComics:
                    if (auxiliarHeader != null)
                    {
                        var readComicsListHeader = (ReadComicsListHeader) auxiliarHeader;

                        list = await this.WebApiProvider.GetReadComicsAsync(
                            readComicsListHeader.IdUser,
                            readComicsListHeader.StartDate,
                            readComicsListHeader.EndDate,
                            this.pageNumber);
                    }
                    break;

                // An unrecognised source returns null, which Preload reports as false and
                // LoadMoreItemCommandExecute treats as a failed page.
                default:
                    break;
            }

            return list;
        }

        /// <summary>
        /// The Owned flag is flipped before the request, so the request sends the new state. Owned
        /// stays flipped whatever the request's outcome.
        /// </summary>
        private async Task IOwnedTapCommandExecute(CollectionItem seletedItem)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                //Efecto visual de circulos
                seletedItem.Owned = !seletedItem.Owned;

                await this.ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    await this.WebApiProvider.AddComicToCollectionAsync(seletedItem.Id, seletedItem.Owned);
                });

                // AddComic is logged only when the item has just been switched to owned, not when
                // it is removed.
                if (seletedItem.Owned)
                {
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddComic, null);
                }

                this.IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Acts only for the ReadComics source. It asks the server for a share path for the month
        /// of the header's StartDate, prefixes it with CommonSettings.SELRITRO_WEB, and opens the
        /// system share sheet.
        /// </summary>
        private async Task NavBarActionCommandExecute()
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                if (this.CollectionSource == TypeGenericCollectionSource.ReadComics)
                {
                    var readDate = (auxiliarHeader as ReadComicsListHeader).StartDate;
                    string url = null;
                    await this.ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    {
                        url = await this.WebApiProvider.GetReadComicsShareUrlAsync(readDate);
                    });

                    if (url != null)
                    {
                        // The title formats the month and year of readDate into the localized
                        // share string, and the Share event is logged once the share request
                        // returns.
                        await Share.RequestAsync(new ShareTextRequest
                        {
                            Uri = CommonSettings.SELRITRO_WEB + url,
                            Title = string.Format(Strings.Strings.ShareReadComicsMonthTitle, DateHelper.ToMonthYearLong(readDate))
                        });

                        var parameters = new System.Collections.Generic.Dictionary<string, string>
                        {
                            { FirebaseAnalyticsParams.SharedItem, FirebaseAnalyticsSharedItems.MonthReadings }
                        };

                        firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Share, parameters);
                    }
                }

                this.IsSilentlyBusy = false;
            }
        }

        #endregion
    }
}
