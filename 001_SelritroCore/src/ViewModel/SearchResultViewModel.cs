/*
 * Drives a search results screen: a typed query or a scanned barcode is fetched in Preload, turned
 * into bindable state in Load, and extended page by page through LoadMoreItemCommand. Text
 * searches of comics also return facets (type, publisher, language), which the filter modal edits
 * through the selection commands. The IsSelected flags on facet entries hold pending choices,
 * while the selected*Filter fields hold the committed ones sent with every comics request.
 * Applying filters sets appliedFilters, which NeedRefresh reports and Preload(true) clears before
 * Refresh consumes the new result. Switching tabs, following a suggestion or widening the language
 * reloads directly through ReloadCollectionToSearchResult, and derived banner flags are recomputed
 * only when something raises them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Modals;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// View model for the search page; its commands are built in the constructor, and the
    /// overridden hooks Preload, Load, Refresh, CanGoBack and NeedRefresh carry the page's load
    /// cycle.
    /// </summary>
    public class SearchResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once through DependencyService and used to log the search and create-collection
        /// events.
        /// </summary>
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Result fetched by Preload for a text search and consumed by LoadSearchResult, which sets
        /// it back to null afterwards; CompleteLanguageFacet also reads it, so it must still be set
        /// while facets are built.
        /// </summary>
        private SearchResult preloadData;
        /// <summary>
        /// Barcode result fetched by Preload, then consumed and cleared by Load.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadDataBarcode;

        private RangeEnabledObservableCollection<CollectionItem> mySearch;
        private ObservableCollection<SearchFilter> facetType;
        private ObservableCollection<SearchFilter> facetPub;
        private ObservableCollection<SearchFilter> facetLang;
        private string didYouMean;
        private string redirectedSearchTo;
        private bool hasOtherLangsResults;
        /// <summary>
        /// Committed filters sent with every comics request; null means no filter for that facet.
        /// They are assigned only in ApplyFiltersCommandExecute, ViewResultsInAllLanguagesExecute
        /// and ClearAllSelectedFilters, and CanGoBack uses them to undo unapplied taps.
        /// </summary>
        private SearchFilter selectedTypeFilter;
        private SearchFilter selectedPubFilter;
        private SearchFilter selectedLangFilter;
        /// <summary>
        /// Its Key serves both as the barcode query and as the search text; Load resets it to
        /// default once consumed.
        /// </summary>
        private KeyValuePair<string, string> barCode;

        private string textToSearch;
        private string filterNavAction;
        /// <summary>
        /// Whether the server reported another page; it gates LoadMoreItemCommand and the banner
        /// flags.
        /// </summary>
        private bool morePages;
        private bool notFounded;

        /// <summary>
        /// True while the filter modal is open, so CanGoBack knows to discard unapplied choices;
        /// cleared on apply or on back.
        /// </summary>
        private bool showFilters;
        /// <summary>
        /// Reported by NeedRefresh after filters are applied; Preload(true) resets it.
        /// </summary>
        private bool appliedFilters;

        /// <summary>
        /// False while a request is in flight; every banner flag requires it, so banners stay
        /// hidden during loading.
        /// </summary>
        private bool searchFinished;
        private EmptyInfo emptyInfoToShow;
        /// <summary>
        /// Row height for comics; ReloadCollectionToSearchResult switches it to 70 for users and 96
        /// for lists, and ClearBindingContext resets it to 136.
        /// </summary>
        private int rowHeight = 136;
        private CommonEnums.SearchCategories searchCategory;

        /// <summary>
        /// Values compared against the SelectedTabCommand parameter; any other value leaves
        /// SearchCategory unchanged but still triggers a reload.
        /// </summary>
        public const string TAB_COMICS = "comics";
        public const string TAB_USERS = "users";
        public const string TAB_LISTS = "lists";

        public SearchResultViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        /// <summary>
        /// Set to null to empty the list before a reload; further pages are appended with AddRange
        /// instead of replacing the collection.
        /// </summary>
        public RangeEnabledObservableCollection<CollectionItem> MySearch
        {
            get => mySearch;
            set
            {
                mySearch = value;
                RaisePropertyChanged(nameof(MySearch));
                RaiseCollaborativePropertiesChanged();
            }
        }

        /// <summary>
        /// Each facet setter also raises HasAnyFilter, which depends on all three collections.
        /// </summary>
        public ObservableCollection<SearchFilter> FacetType
        {
            get => facetType;
            set
            {
                facetType = value;
                RaisePropertyChanged(nameof(FacetType));
                RaisePropertyChanged(nameof(HasAnyFilter));
            }
        }

        public ObservableCollection<SearchFilter> FacetPub
        {
            get => facetPub;
            set
            {
                facetPub = value;
                RaisePropertyChanged(nameof(FacetPub));
                RaisePropertyChanged(nameof(HasAnyFilter));
            }
        }

        public ObservableCollection<SearchFilter> FacetLang
        {
            get => facetLang;
            set
            {
                facetLang = value;
                RaisePropertyChanged(nameof(FacetLang));
                RaisePropertyChanged(nameof(HasAnyFilter));
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged(nameof(EmptyInfoToShow));
            }
        }

        /// <summary>
        /// Set when a request returns null, which separates a failed fetch from an empty result
        /// that carries EmptyInfo.
        /// </summary>
        public bool NotFounded
        {
            get => notFounded;
            set
            {
                notFounded = value;
                RaisePropertyChanged(nameof(NotFounded));
            }
        }

        public string TextToSearch
        {
            get => textToSearch;
            set
            {
                textToSearch = value;
                RaisePropertyChanged(nameof(TextToSearch));
            }
        }

        public int RowHeight
        {
            get => rowHeight;
            set
            {
                rowHeight = value;
                RaisePropertyChanged(nameof(RowHeight));
            }
        }

        public string FilterNavAction
        {
            get => filterNavAction;
            set
            {
                filterNavAction = value;
                RaisePropertyChanged(nameof(FilterNavAction));
            }
        }

        /// <summary>
        /// Raises HasAnyFilter because facets count only for the Comics category.
        /// </summary>
        public CommonEnums.SearchCategories SearchCategory
        {
            get => searchCategory;
            set
            {
                searchCategory = value;
                RaisePropertyChanged(nameof(SearchCategory));
                RaisePropertyChanged(nameof(HasAnyFilter));
            }
        }

        public string DidYouMean
        {
            get => didYouMean;
            set
            {
                didYouMean = value;
                RaisePropertyChanged(nameof(DidYouMean));
                RaisePropertyChanged(nameof(DidYouMeanZoneBackground));
                RaisePropertyChanged(nameof(ShowDidYouMean));
            }
        }

        /// <summary>
        /// Only null hides the suggestion; an empty string still counts as present.
        /// </summary>
        public bool ShowDidYouMean => didYouMean != null;

        public string RedirectedSearchTo
        {
            get => redirectedSearchTo;
            set
            {
                redirectedSearchTo = value;
                RaisePropertyChanged(nameof(RedirectedSearchTo));
                RaisePropertyChanged(nameof(DidYouMeanZoneBackground));
                RaisePropertyChanged(nameof(ShowRedirectedSearchTo));
            }
        }

        public bool ShowRedirectedSearchTo => redirectedSearchTo != null;

        /// <summary>
        /// Depends only on the suggestion, so a redirect without a suggestion keeps a transparent
        /// background even though the RedirectedSearchTo setter re-raises it.
        /// </summary>
        public Color DidYouMeanZoneBackground => ShowDidYouMean ? ColorHelper.Theme("BackgroundDark") : Color.Transparent;

        /// <summary>
        /// Chooses the barcode branch in Preload and Load; only ClearBindingContext sets it back to
        /// false.
        /// </summary>
        public bool FromBarCode { get; private set; }
        /// <summary>
        /// Set to 1 on a reload, on a refreshing Preload and in ClearBindingContext, and stepped by
        /// LoadMoreItemCommandExecute.
        /// </summary>
        public int CurrentPage { get; private set; }
        /// <summary>
        /// The button appears only for comics past page 3: with CurrentPage 4, a finished search,
        /// morePages true and no empty info it is true, while at page 3 it is false.
        /// </summary>
        public bool ShowLoadMore
        {
            get
            {
                return SearchCategory == CommonEnums.SearchCategories.Comics &&
                    searchFinished && morePages && EmptyInfoToShow == null && CurrentPage > 3;
            }
        }

        /// <summary>
        /// Example: with no committed language filter and hasOtherLangsResults true, page 2 with
        /// more pages pending gives false; once morePages turns false or the page reaches 4 it
        /// becomes true.
        /// </summary>
        public bool ShowMoreResultsInOtherLang
        {
            get
            {
                return SearchCategory == CommonEnums.SearchCategories.Comics &&
                    searchFinished && selectedLangFilter == null && hasOtherLangsResults && (!morePages || CurrentPage > 3);
            }
        }

        /// <summary>
        /// Shown for comics once a search ends with no further pages, with an empty result, or past
        /// page 3; page 2 with more pages pending hides it.
        /// </summary>
        public bool ShowCollaborativeInfo
        {
            get
            {
                return SearchCategory == CommonEnums.SearchCategories.Comics &&
                    searchFinished && (!morePages || EmptyInfoToShow != null || CurrentPage > 3);
            }
        }

        /// <summary>
        /// Uses the no-results wording when empty info is shown and the
        /// not-what-you-are-looking-for wording otherwise; null outside comics.
        /// </summary>
        public string CollaborativeInfoTitle
        {
            get
            {
                if (SearchCategory == CommonEnums.SearchCategories.Comics)
                {
                    if (EmptyInfoToShow != null)
                        return Strings.Strings.NotResult;
                    return Strings.Strings.NotWhatYouAreLookingFor;
                }
                return null;
            }
        }

        /// <summary>
        /// True only for comics with at least one non-empty facet collection; after
        /// ClearAllSelectedFilters it reads false until facets load again.
        /// </summary>
        public bool HasAnyFilter
        {
            get
            {
                if (searchCategory == CommonEnums.SearchCategories.Comics)
                    return (facetLang != null && facetLang.Count > 0) || (facetPub != null && facetPub.Count > 0) || (facetType != null && facetType.Count > 0);
                return false;
            }
        }

        /// <summary>
        /// A server redirect takes precedence over the typed text, so further comics pages and the
        /// create-collection link use the redirected term.
        /// </summary>
        private string CurrentTextSoSearch => redirectedSearchTo ?? textToSearch;
        public Command<string> SelectedTabCommand { get; private set; }
        public Command<SearchFilter> SelectTypeFilterCommand { get; private set; }
        public Command<SearchFilter> SelectPubFilterCommand { get; private set; }
        public Command<SearchFilter> SelectLangFilterCommand { get; private set; }
        public Command ApplyFiltersCommand { get; private set; }
        public Command ClearFiltersCommand { get; private set; }
        public Command CreateCollectionCommand { get; private set; }
        public Command ViewResultsInAllLanguages { get; private set; }
        public Command SearchDidYouMeanSuggestion { get; private set; }
        public Command ShowFiltersCommand { get; private set; }
        public Command LoadMoreItemCommand { get; private set; }
        public Command<CollectionItem> ItemSelectedCommand { get; private set; }

        /// <summary>
        /// Prepares a text search: ForceLoad is set and earlier filters and facets are dropped so
        /// the new query starts unfiltered.
        /// </summary>
        public void Initialize(string textToSearch)
        {
            this.textToSearch = textToSearch;
            ForceLoad = true;
            ClearAllSelectedFilters();
        }

        /// <summary>
        /// Barcode variant: FromBarCode routes Preload and Load to the barcode request with the
        /// pair's Key.
        /// </summary>
        public void Initialize(KeyValuePair<string, string> bc)
        {
            barCode = bc;
            textToSearch = bc.Key;
            FromBarCode = true;
            ForceLoad = true;
            ClearAllSelectedFilters();
        }

        /// <summary>
        /// Resets display state by writing backing fields directly, so no change notifications are
        /// raised; committed filters and SearchCategory keep their values.
        /// </summary>
        public override void ClearBindingContext()
        {
            mySearch = null;
            emptyInfoToShow = null;
            notFounded = false;
            searchFinished = false;
            rowHeight = 136;
            CurrentPage = 1;
            FromBarCode = false;
            filterNavAction = null;
            hasOtherLangsResults = false;
            didYouMean = null;
            redirectedSearchTo = null;
        }

        /// <summary>
        /// While the filter modal is open, going back discards unapplied taps by restoring each
        /// facet's IsSelected flags from the committed filter; back navigation is allowed in every
        /// case.
        /// </summary>
        public override Task<bool> CanGoBack()
        {
            if (showFilters)
            {
                showFilters = false;
                if (HasAnyFilter)
                {
                    RestoreFacet(facetLang, selectedLangFilter);
                    RestoreFacet(facetPub, selectedPubFilter);
                    RestoreFacet(facetType, selectedTypeFilter);
                }
                return Task.FromResult(true);
            }
            return Task.FromResult(true);
        }

        public override bool NeedRefresh()
        {
            return appliedFilters;
        }

        /// <summary>
        /// The barcode branch always returns true and leaves a null result for Load to report as
        /// NotFounded, while the text branch returns false when the search returned null.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            if (FromBarCode)
            {
                await ExecuteAndWaitForLoad(async () =>
                {
                    preloadDataBarcode = await WebApiProvider.SearchbyBarCode(barCode.Key, CurrentPage);
                });
                return true;
            }
            else
            {
                // A refresh after applying filters restarts at page 1 and clears the flag so
                // NeedRefresh stops reporting it.
                if (refresh)
                {
                    appliedFilters = false;
                    CurrentPage = 1;
                }

                await ExecuteAndWaitForLoad(async () =>
                {
                    // Uses CurrentTextSoSearch, so an earlier redirect stays in effect.
                    this.preloadData = await WebApiProvider.Search(CurrentTextSoSearch,
                                                                   selectedTypeFilter?.Key,
                                                                   selectedPubFilter?.Key,
                                                                   selectedLangFilter?.Key,
                                                                   CurrentPage);
                });
                return this.preloadData != null;
            }
        }

        public override void Load()
        {
            // Set before any property is raised so the banner flags computed below see the search
            // as complete.
            searchFinished = true;
            if (FromBarCode)
            {
                if (preloadDataBarcode != null)
                {
                    morePages = preloadDataBarcode.MorePages;
                    if (preloadDataBarcode.Items != null && preloadDataBarcode.Items.Any())
                        MySearch = new RangeEnabledObservableCollection<CollectionItem>(preloadDataBarcode.Items);
                    else if (preloadDataBarcode.EmptyInfo != null)
                    {
                        EmptyInfoToShow = preloadDataBarcode.EmptyInfo;
                        RaiseCollaborativePropertiesChanged();
                    }
                }
                else
                {
                    NotFounded = true;
                }
                // The barcode pair and its result are dropped once consumed; FromBarCode stays
                // set.
                barCode = default;
                preloadDataBarcode = null;
            }
            else
            {
                // Text results always open on the comics tab, and each such load logs a search
                // event.
                SearchCategory = CommonEnums.SearchCategories.Comics;
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Search, null);
                LoadSearchResult(false);
            }
            IsBusy = false;
            this.OnModelLoaded(this);
        }

        /// <summary>
        /// Consumes a refreshed Preload result; unlike Load it keeps the current category, logs
        /// nothing and passes fromFilters true so the suggestion and redirect are cleared.
        /// </summary>
        public override void Refresh()
        {
            searchFinished = true;
            LoadSearchResult(true);
            IsBusy = false;
        }

        /// <summary>
        /// With fromFilters false a non-blank redirect wins and DidYouMean is left unset; with true
        /// both are cleared, since ApplyFiltersCommandExecute already moved the redirected term
        /// into TextToSearch. Items replace MySearch and rebuild facets, an empty result with
        /// EmptyInfo shows that instead, and a null preloadData sets NotFounded.
        /// </summary>
        private void LoadSearchResult(bool fromFilters)
        {
            if (this.preloadData != null)
            {
                morePages = this.preloadData.MorePages;
                if (!fromFilters)
                {
                    if (!string.IsNullOrWhiteSpace(this.preloadData.RedirectedSearchTo))
                        RedirectedSearchTo = this.preloadData.RedirectedSearchTo;
                    else
                        DidYouMean = this.preloadData.DidYouMean;
                }
                else
                {
                    RedirectedSearchTo = null;
                    DidYouMean = null;
                }
                if (this.preloadData.Items != null && this.preloadData.Items.Any())
                {
                    MySearch = new RangeEnabledObservableCollection<CollectionItem>(this.preloadData.Items);
                    LoadFacets(this.preloadData);
                    RaisePropertyChanged(nameof(ShowMoreResultsInOtherLang));
                }
                else if (preloadData.EmptyInfo != null)
                {
                    EmptyInfoToShow = preloadData.EmptyInfo;
                    RaiseCollaborativePropertiesChanged();
                }
                // Cleared only after LoadFacets, because CompleteLanguageFacet compares
                // preloadData.Count with the facet totals.
                this.preloadData = null;
            }
            else
            {
                NotFounded = true;
            }
        }

        /// <summary>
        /// Async lambdas are passed to Command, so each Execute returns before its task finishes;
        /// most handlers guard against reentry with IsBusy or IsSilentlyBusy checks.
        /// </summary>
        private void InitializeCommands()
        {
            ShowFiltersCommand = new Command(async () => await ShowFiltersCommandExecute());
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            SelectedTabCommand = new Command<string>(async (tabName) => await SelectedTabCommandExecute(tabName));
            SelectTypeFilterCommand = new Command<SearchFilter>((i) => SelectTypeFilterCommandExecute(i));
            SelectPubFilterCommand = new Command<SearchFilter>((i) => SelectPubFilterCommandExecute(i));
            SelectLangFilterCommand = new Command<SearchFilter>((i) => SelectLangFilterCommandExecute(i));
            ApplyFiltersCommand = new Command(async () => await ApplyFiltersCommandExecute());
            ClearFiltersCommand = new Command(async () => await ClearFiltersCommandExecute());
            CreateCollectionCommand = new Command(async () => await CreateCollectionCommandExecute());
            ViewResultsInAllLanguages = new Command(async () => await ViewResultsInAllLanguagesExecute());
            SearchDidYouMeanSuggestion = new Command(async () => await SearchDidYouMeanSuggestionExecute());
            ItemSelectedCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));
        }

        /// <summary>
        /// Clears and re-fetches page 1 for the chosen category without rebuilding facets;
        /// FilterNavAction is recomputed first, which sets it to null outside comics.
        /// </summary>
        private async Task SelectedTabCommandExecute(string tabName)
        {
            if (!IsBusy)
            {
                IsBusy = true;
                switch (tabName)
                {
                    case TAB_COMICS:
                        SearchCategory = CommonEnums.SearchCategories.Comics;
                        break;

                    case TAB_USERS:
                        SearchCategory = CommonEnums.SearchCategories.Users;
                        break;

                    case TAB_LISTS:
                        SearchCategory = CommonEnums.SearchCategories.Lists;
                        break;
                }
                UpdateFilterNavAction();
                await ReloadCollectionToSearchResult(false);
                IsBusy = false;
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // The page counter is advanced only when a request is made.
            if (morePages && !IsBusy)
            {
                CurrentPage++;
                searchFinished = false;
                IEnumerableWithCount<CollectionItem> collectionWithCount = null;
                if (SearchCategory.Equals(CommonEnums.SearchCategories.Comics))
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        // Comics use CurrentTextSoSearch and the committed filters; users and
                        // lists searches pass textToSearch and the page only.
                        collectionWithCount = await WebApiProvider.Search(CurrentTextSoSearch,
                                                                          selectedTypeFilter?.Key,
                                                                          selectedPubFilter?.Key,
                                                                          selectedLangFilter?.Key,
                                                                          CurrentPage);
                    });
                }
                else if (SearchCategory.Equals(CommonEnums.SearchCategories.Users))
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await WebApiProvider.SearchUsers(textToSearch, CurrentPage);
                    });
                }
                else
                {
                    await ExecuteInternetBoundAsync(async () =>
                    {
                        collectionWithCount = await WebApiProvider.SearchLists(textToSearch, CurrentPage);
                    });
                }

                searchFinished = true;
                if (collectionWithCount != null)
                {
                    morePages = collectionWithCount.MorePages;
                    RaiseCollaborativePropertiesChanged();
                    // An empty page still updates morePages but adds nothing, and if MySearch is
                    // null the fetched items are discarded.
                    if (MySearch != null && collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        MySearch.AddRange(collectionWithCount.Items);
                    }
                }
                else
                {
                    // Steps the counter back after a null response, so the next call asks for the
                    // same page again.
                    CurrentPage--;
                }
            }
        }

        /// <summary>
        /// Opens the detail page matching the item's TypeId; User and Gallery both open a profile
        /// by Id, and other types do nothing. IsSilentlyBusy blocks a second tap until navigation
        /// completes.
        /// </summary>
        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Collection:
                        var serieClone = selectedItem.Clone();
                        await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                        {
                            vm.SerieHeader = serieClone;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Comic:
                        var selectedItemClone = selectedItem.Clone();
                        selectedItemClone.Title = null;
                        await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                        {
                            vm.ComicHeader = selectedItemClone;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Publisher:
                        var publisher = new Publisher()
                        {
                            Id = selectedItem.Id,
                            Name = selectedItem.Title
                        };
                        await NavigationService.PushAsync<PublisherViewModel>((vm) => vm.PublisherHeader = publisher);
                        break;
                    case CollectionItemType.Author:
                        var author = new Author()
                        {
                            Id = selectedItem.Id,
                            Name = selectedItem.Title
                        };
                        await NavigationService.PushAsync<AuthorDetailViewModel>((vm) => vm.Initialize(author));
                        break;
                    case CollectionItemType.User:
                    case CollectionItemType.Gallery:
                        await NavigationService.PushAsync<UserProfileViewModel>((vm) =>
                        {
                            vm.UserId = selectedItem.Id;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.List:
                        await NavigationService.PushAsync<ListDetailViewModel>((vm) =>
                        {
                            // The list header takes the item's RateCount as its comic count.
                            vm.ListHeader = new ListBase
                            {
                                Id = selectedItem.Id,
                                Title = selectedItem.Title,
                                ComicCount = selectedItem.RateCount
                            };
                            vm.ForceLoad = true;
                            vm.Filter = CommonEnums.ListFilter.All;
                        });
                        break;
                }
                IsSilentlyBusy = false;
            }
        }

        private async Task ShowFiltersCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // Raised before the modal opens so CanGoBack treats the next back navigation as
                // closing the filter view.
                showFilters = true;
                await NavigationService.PushModalAsync<SearchFilterView>();
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Single-choice toggle for the language facet: tapping an unselected entry selects it and
        /// clears every other, while tapping an already selected entry changes nothing. Entries are
        /// matched by Key, so the null-key entry at index 0 behaves the same. Only IsSelected flags
        /// change; nothing is committed until filters are applied.
        /// </summary>
        private void SelectLangFilterCommandExecute(SearchFilter i)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                foreach (var f in facetLang)
                {
                    if (f.Key == i.Key && !i.IsSelected)
                        f.IsSelected = true;
                    else if (f.Key != i.Key && f.IsSelected)
                        f.IsSelected = false;
                }
                UpdateFilterNavAction();
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Same single-choice rule as the language toggle, applied to the publisher facet.
        /// </summary>
        private void SelectPubFilterCommandExecute(SearchFilter i)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                foreach (var f in facetPub)
                {
                    if (f.Key == i.Key && !i.IsSelected)
                        f.IsSelected = true;
                    else if (f.Key != i.Key && f.IsSelected)
                        f.IsSelected = false;
                }
                UpdateFilterNavAction();
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Same single-choice rule as the language toggle, applied to the type facet.
        /// </summary>
        private void SelectTypeFilterCommandExecute(SearchFilter i)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                foreach (var f in facetType)
                {
                    if (f.Key == i.Key && !i.IsSelected)
                        f.IsSelected = true;
                    else if (f.Key != i.Key && f.IsSelected)
                        f.IsSelected = false;
                }
                UpdateFilterNavAction();
                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Shows the clear caption when any facet has an entry other than its first selected. Each
        /// loop stops as soon as index 0 is selected, so such a facet never contributes. Example:
        /// languages [my languages, all languages, ...] with all languages selected yields the
        /// Delete caption; outside comics the result is always null.
        /// </summary>
        private void UpdateFilterNavAction()
        {
            string clrAction = null;
            if (searchCategory == CommonEnums.SearchCategories.Comics)
            {
                if (facetLang != null)
                {
                    foreach (var f in facetLang)
                    {
                        if (facetLang[0].IsSelected)
                            break;
                        if (f.IsSelected)
                        {
                            clrAction = Strings.Strings.Delete;
                            break;
                        }
                    }
                }

                if (clrAction == null && facetPub != null)
                {
                    foreach (var f in facetPub)
                    {
                        if (facetPub[0].IsSelected)
                            break;
                        if (f.IsSelected)
                        {
                            clrAction = Strings.Strings.Delete;
                            break;
                        }
                    }
                }

                if (clrAction == null && facetType != null)
                {
                    foreach (var f in facetType)
                    {
                        if (facetType[0].IsSelected)
                            break;
                        if (f.IsSelected)
                        {
                            clrAction = Strings.Strings.Delete;
                            break;
                        }
                    }
                }
            }
            FilterNavAction = clrAction;
        }

        /// <summary>
        /// Moves each facet back to its first entry: the first selected entry found is deselected
        /// and index 0 selected, and a facet already on index 0 is left alone. Applying then
        /// commits the reset and pops the page, and the caption is recomputed last from the reset
        /// flags.
        /// </summary>
        private async Task ClearFiltersCommandExecute()
        {
            foreach (var f in facetLang ?? Enumerable.Empty<SearchFilter>())
            {
                if (facetLang.IndexOf(f) == 0 && f.IsSelected)
                    break;
                if (f.IsSelected)
                {
                    f.IsSelected = false;
                    facetLang[0].IsSelected = true;
                    break;
                }
            }

            foreach (var f in facetPub ?? Enumerable.Empty<SearchFilter>())
            {
                if (facetPub.IndexOf(f) == 0 && f.IsSelected)
                    break;
                if (f.IsSelected)
                {
                    f.IsSelected = false;
                    facetPub[0].IsSelected = true;
                    break;
                }
            }

            foreach (var f in facetType ?? Enumerable.Empty<SearchFilter>())
            {
                if (facetType.IndexOf(f) == 0 && f.IsSelected)
                    break;
                if (f.IsSelected)
                {
                    f.IsSelected = false;
                    facetType[0].IsSelected = true;
                    break;
                }
            }

            await ApplyFiltersCommandExecute();

            UpdateFilterNavAction();
        }

        /// <summary>
        /// Commits pending choices: the first selected entry of each facet becomes its filter, and
        /// a null Key (the leading catch-all entry) means no filter, while the all-languages entry
        /// keeps its non-null key. Results are cleared, appliedFilters is set, and the redirected
        /// term becomes TextToSearch so later requests keep it.
        /// </summary>
        private async Task ApplyFiltersCommandExecute()
        {
            if (HasAnyFilter)
            {
                if (facetLang != null)
                {
                    selectedLangFilter = facetLang.FirstOrDefault((f) => f.IsSelected);
                    if (selectedLangFilter != null && selectedLangFilter.Key == null)
                        selectedLangFilter = null;
                }
                if (facetPub != null)
                {
                    selectedPubFilter = facetPub.FirstOrDefault((f) => f.IsSelected);
                    if (selectedPubFilter != null && selectedPubFilter.Key == null)
                        selectedPubFilter = null;
                }
                if (facetType != null)
                {
                    selectedTypeFilter = facetType.FirstOrDefault((f) => f.IsSelected);
                    if (selectedTypeFilter != null && selectedTypeFilter.Key == null)
                        selectedTypeFilter = null;
                }
                showFilters = false;
                appliedFilters = true;
                MySearch = null;
                TextToSearch = CurrentTextSoSearch;
                RedirectedSearchTo = null;
            }

            // The pop runs even when HasAnyFilter is false and nothing was committed.
            await NavigationService.PopAsync();
        }

        /// <summary>
        /// Looks up the all-languages entry by the key CompleteLanguageFacet gives it and returns
        /// without change if none exists; otherwise it marks and commits that entry, then reloads
        /// page 1 with the current facets.
        /// </summary>
        private async Task ViewResultsInAllLanguagesExecute()
        {
            SearchFilter allLangFilter = null;
            foreach (var i in FacetLang)
            {
                if (i.Key == "0") 
                {
                    allLangFilter = i;
                    break;
                }
            }

            if (allLangFilter == null)
                return;

            SelectLangFilterCommandExecute(allLangFilter);
            selectedLangFilter = allLangFilter;
            // The reload reads textToSearch and clears RedirectedSearchTo, so the redirected term
            // is copied into TextToSearch first to stay in effect.
            TextToSearch = CurrentTextSoSearch;

            if (!IsBusy)
            {
                IsBusy = true;
                await ReloadCollectionToSearchResult(false);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Searches the suggested spelling from scratch: filters and facets are dropped, and
        /// reloadFacets true rebuilds facets from the new result.
        /// </summary>
        private async Task SearchDidYouMeanSuggestionExecute()
        {
            if (!IsBusy)
            {
                IsBusy = true;
                TextToSearch = DidYouMean;
                ClearAllSelectedFilters();
                hasOtherLangsResults = false;
                await ReloadCollectionToSearchResult(true);
                IsBusy = false;
            }
        }

        private async Task CreateCollectionCommandExecute()
        {
            // The current term, redirect included, is URL-encoded into the CommonSettings address,
            // which then goes through AutoLoginToSelritro with the stored login data before it is
            // opened and the event logged.
            string collectionNewUrl = string.Format(CommonSettings.SELRITRO_WEB_NEWCOLLECTION, WebUtility.UrlEncode(CurrentTextSoSearch));
            collectionNewUrl = CommonFunctions.AutoLoginToSelritro(collectionNewUrl, CommonSettings.LoginData);
            await OpenUrl(collectionNewUrl);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.CreateCollection, null);
        }

        /// <summary>
        /// Fetches page 1 for the current category and replaces all display state. Everything shown
        /// is cleared and the banner flags are re-raised before the request, so stale banners
        /// disappear while loading.
        /// </summary>
        private async Task ReloadCollectionToSearchResult(bool reloadFacets)
        {
            // Starts non-null, so NotFounded is set only when a request actually returns null.
            var searchResult = new SearchResult();
            CurrentPage = 1;
            MySearch = null;
            DidYouMean = null;
            RedirectedSearchTo = null;
            EmptyInfoToShow = null;
            NotFounded = false;
            searchFinished = false;
            RaiseCollaborativePropertiesChanged();
            if (SearchCategory.Equals(CommonEnums.SearchCategories.Comics))
            {
                RowHeight = 136;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    searchResult = await WebApiProvider.Search(textToSearch,
                                                               selectedTypeFilter?.Key,
                                                               selectedPubFilter?.Key,
                                                               selectedLangFilter?.Key,
                                                               CurrentPage);
                });
            }
            else if (SearchCategory.Equals(CommonEnums.SearchCategories.Users))
            {
                RowHeight = 70;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    searchResult = await WebApiProvider.SearchUsers(textToSearch, CurrentPage);
                });
            }
            else
            {
                RowHeight = 96;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    searchResult = await WebApiProvider.SearchLists(textToSearch, CurrentPage);
                });
            }
            searchFinished = true;
            if (searchResult != null)
            {
                morePages = searchResult.MorePages;
                if (searchResult.Items != null && searchResult.Items.Any())
                {
                    MySearch = new RangeEnabledObservableCollection<CollectionItem>(searchResult.Items);
                    if (!string.IsNullOrWhiteSpace(searchResult.RedirectedSearchTo))
                        RedirectedSearchTo = searchResult.RedirectedSearchTo;
                    else
                        DidYouMean = searchResult.DidYouMean;
                    // Facets are rebuilt only for comics and only when the caller asks; a tab
                    // switch keeps the existing facet collections.
                    if (SearchCategory == CommonEnums.SearchCategories.Comics && reloadFacets)
                        LoadFacets(searchResult);
                    // OnModelLoaded is raised for results or empty info, but not for a response
                    // that has neither.
                    this.OnModelLoaded(this);
                }
                else if (searchResult.EmptyInfo != null)
                {
                    // Only Title, Image and Message are carried into the shown empty info.
                    EmptyInfoToShow = new EmptyInfo()
                    {
                        Title = searchResult.EmptyInfo.Title,
                        Image = searchResult.EmptyInfo.Image,
                        Message = searchResult.EmptyInfo.Message
                    };
                    this.OnModelLoaded(this);
                }
                RaiseCollaborativePropertiesChanged();
            }
            else
            {
                NotFounded = true;
            }
        }

        /// <summary>
        /// Writes backing fields directly, so no change notifications are raised; HasAnyFilter
        /// reads false until LoadFacets assigns new collections.
        /// </summary>
        public void ClearAllSelectedFilters()
        {
            selectedTypeFilter = null;
            selectedPubFilter = null;
            selectedLangFilter = null;
            facetType = facetLang = facetPub = null;
        }

        /// <summary>
        /// Each facet is rebuilt only if the server sent it; otherwise the previous collection
        /// stays bound. Catch-all entries are prepended so index 0 always stands for no filter.
        /// </summary>
        private void LoadFacets(SearchResult searchResult)
        {
            if (searchResult.FacetType != null)
                FacetType = new ObservableCollection<SearchFilter>(CompleteFacet(searchResult.FacetType, selectedTypeFilter, Strings.Strings.SearchFilterTypeAll));
            if (searchResult.FacetPub != null)
                FacetPub = new ObservableCollection<SearchFilter>(CompleteFacet(searchResult.FacetPub, selectedPubFilter, Strings.Strings.SearchFilterPublisherAll));
            if (searchResult.FacetLang != null)
                FacetLang = new ObservableCollection<SearchFilter>(CompleteLanguageFacet(searchResult.FacetLang, selectedLangFilter, Strings.Strings.SearchFilterLanguageMyLangs, Strings.Strings.SearchFilterLanguageAll));
        }

        /// <summary>
        /// Re-marks entries to match the committed filter: a committed publisher key "12" selects
        /// only the entry keyed "12", and with no committed filter only the null-key entry is
        /// selected.
        /// </summary>
        private void RestoreFacet(ObservableCollection<SearchFilter> filter, SearchFilter currentFilter)
        {
            if(filter != null)
            {
                foreach (var subFilter in filter)
                {
                    if (subFilter.Key == null && currentFilter == null)
                    {
                        subFilter.IsSelected = true;
                    }
                    else if (currentFilter != null && subFilter.Key == currentFilter.Key)
                    {
                        subFilter.IsSelected = true;
                    }
                    else
                    {
                        subFilter.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Prepends a null-key catch-all entry, selected when no filter is committed. If the server
        /// returns no entries while a filter is committed, the committed entry is added so it stays
        /// visible. The passed list is changed in place and returned.
        /// </summary>
        private List<SearchFilter> CompleteFacet(List<SearchFilter> facet, SearchFilter selectedFilter, string allFilterCaption)
        {
            if (selectedFilter != null && facet.Count == 0)
                facet.Add(selectedFilter);

            facet.Insert(0, new SearchFilter() { Key = null, Label = allFilterCaption, Count = 0, IsSelected = selectedFilter == null });
            return facet;
        }

        /// <summary>
        /// Builds [my languages (null key), all languages ("0"), server entries]. With a committed
        /// filter each entry's IsSelected follows key equality; otherwise server flags are kept and
        /// my languages is selected. hasOtherLangsResults compares summed facet counts with the
        /// result count: 30 and 25 against 40 results gives 55 &gt; 40, so true; it is false when
        /// preloadData is null.
        /// </summary>
        private List<SearchFilter> CompleteLanguageFacet(List<SearchFilter> facet, SearchFilter selectedFilter, string myLangsFilterCaption, string allFilterCaption)
        {
            facet.Insert(0, new SearchFilter() { Key = "0", Label = allFilterCaption, Count = 0 });
            var totalCount = 0;
            foreach (var f in facet)
            {
                if (selectedFilter != null)
                    f.IsSelected = selectedFilter.Key == f.Key;
                totalCount += f.Count;
            }
            hasOtherLangsResults = preloadData != null && preloadData.Count < totalCount;

            facet.Insert(0, new SearchFilter() { Key = null, Label = myLangsFilterCaption, Count = 0, IsSelected = selectedFilter == null });
            return facet;
        }

        /// <summary>
        /// Re-raises the four derived flags, which have no setters and depend on searchFinished,
        /// morePages, CurrentPage and EmptyInfoToShow.
        /// </summary>
        private void RaiseCollaborativePropertiesChanged()
        {
            RaisePropertyChanged(nameof(ShowCollaborativeInfo));
            RaisePropertyChanged(nameof(CollaborativeInfoTitle));
            RaisePropertyChanged(nameof(ShowLoadMore));
            RaisePropertyChanged(nameof(ShowMoreResultsInOtherLang));
        }
    }
}
