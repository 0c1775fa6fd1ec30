/*
 * Shows the user's collection series as a paged list, with quick-filter chips and a title search.
 * Preload fetches the first page into preloadData, and Load then moves it into Collections or an
 * empty-state message and logs a navigation event. Filter changes come back through
 * UpdateFilterValue or ReplaceFilter. Each change clears the list, resets to page 1 and sets
 * hasFilterChanges, so NeedRefresh asks for a refresh and Preload(true) reloads through
 * LoadCurrentPage. LoadMoreItemCommand appends later pages while the last response reports more.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Models.Enums;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class MyCollectionsViewModel : ViewModelBase, IMyCollectionUpdateFilter, IMyCollectionReplaceFilter
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the first page between Preload and Load; Load sets it back to null once it has
        /// been consumed.
        /// </summary>
        private IEnumerableWithCount<MySeriesItem> preloadData;
        private RangeEnabledObservableCollection<MySeriesItem> collections;
        private EmptyInfo emptyInfoToShow;
        private List<MyCollectionQuickFilter> quickFilters;
        private MyCollectionEditionsFilter currentFilter;
        private string currentTitleFilter;
        private bool hasFilterChanges;
        /// <summary>
        /// Copied from the most recent page response; once it is false, LoadMoreItemCommandExecute
        /// requests nothing.
        /// </summary>
        private bool morePages;

        /// <summary>
        /// The 1-based page sent to the web API. It goes back to 1 whenever the filter changes or
        /// the binding context is cleared.
        /// </summary>
        private int pageNumber = 1;

        public MyCollectionsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
            currentFilter = new MyCollectionEditionsFilter();
            InitializeQuickFilters();
        }

        public RangeEnabledObservableCollection<MySeriesItem> Collections
        {
            get => collections;
            private set
            {
                collections = value;
                RaisePropertyChanged();
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            private set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged();
            }
        }

        public List<MyCollectionQuickFilter> QuickFilters
        {
            get => quickFilters;
            private set
            {
                quickFilters = value;
                RaisePropertyChanged();
            }
        }

        public MyCollectionEditionsFilter CurrentFilter => currentFilter;

        public string CurrentTitleFilter
        {
            get => currentTitleFilter;
            private set
            {
                currentTitleFilter = value;
                RaisePropertyChanged();
            }
        }


        public Command LoadMoreItemCommand { get; private set; }

        public Command<MySeriesItem> ItemSelectedCommand { get; private set; }

        public Command<MyCollectionQuickFilter> FilterSelectedCommand { get; private set; }

        public Command SearchTitleCommand { get; private set; }

        public override void ClearBindingContext()
        {
            // Writes the backing fields rather than the properties, so bound views get no change
            // notification for the cleared list and empty info.
            collections = null;
            emptyInfoToShow = null;
            pageNumber = 1;
            morePages = false;
            ForceLoad = true;
            currentFilter = new MyCollectionEditionsFilter();
            hasFilterChanges = false;
            InitializeQuickFilters();
        }

        /// <summary>
        /// Stays true from the last filter change until the refresh branch of Preload clears it.
        /// </summary>
        public override bool NeedRefresh() => hasFilterChanges;

        public override async Task<bool> Preload(bool refresh)
        {
            // First load: the page goes into preloadData rather than Collections, and true is
            // returned only when a response arrived, since Load reads from preloadData.
            if (!refresh)
            {
                IsBusy = true;
                await ExecuteAndWaitForLoad(async () =>
                {
                    preloadData = await WebApiProvider.GetMyCollectionSeriesListAsync(pageNumber);
                });

                return preloadData != null;
            }
            else
            {
                // The flag is cleared before loading. The page then goes straight into Collections
                // through LoadCurrentPage, and this branch returns false whatever the outcome.
                hasFilterChanges = false;
                await LoadCurrentPage();
                return false;
            }
        }

        public override void Load()
        {
            morePages = preloadData.MorePages;

            // A non-empty first page becomes a new collection. A null or empty item list shows the
            // empty-collection message instead, and Collections is left as it was.
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                Collections = new RangeEnabledObservableCollection<MySeriesItem>(preloadData.Items);
            }
            else
            {
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = Strings.Strings.MyCollectionsEmptyTitle,
                    Image = "empty_my_series.png",
                    Message = Strings.Strings.MyCollectionsEmpty
                };
            }

            // Releases the preloaded page and ends the busy state that Preload started.
            preloadData = null;
            IsBusy = false;

            var analyticParams = new Dictionary<string, string>();
            analyticParams.Add(FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyCollections);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, analyticParams);
        }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<MySeriesItem>(async (i) => await SelectedItemCommandExecute(i));
            FilterSelectedCommand = new Command<MyCollectionQuickFilter>(async (i) => await SelectedFilterSelectedCommandExecute(i));
            SearchTitleCommand = new Command(async () => await SearchTitleCommandExecute());
        }

        private async Task SelectedItemCommandExecute(MySeriesItem selectedItem)
        {
            // Taps that arrive while an earlier navigation is still awaited are dropped; the flag
            // is reset once the push completes.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Copies the list item's header fields so the detail page has a header to show.
                CollectionItem colItem = new CollectionItem { Id = selectedItem.Id, TypeId = selectedItem.TypeId, Image = selectedItem.Image, Title = selectedItem.Title, Pegi = selectedItem.Pegi };

                // TypeId is cast to CollectionItemType. Collection opens the series detail and
                // Comic opens the comic detail; Gallery, or any other value, pushes nothing.
                switch ((CollectionItemType)selectedItem.TypeId)
                {
                    case CollectionItemType.Collection:
                        await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                        {
                            vm.SerieHeader = colItem;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Comic:
                        await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                        {
                            vm.ComicHeader = colItem;
                            vm.ForceLoad = true;
                        });
                        break;
                    case CollectionItemType.Gallery:
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // The page number is raised first and rolled back when LoadCurrentPage gets no
            // response, so the same page is asked for again. For example, if page 3 fails,
            // pageNumber returns to 2 and the next scroll requests 3 again.
            if (morePages && !IsBusy)
            {
                pageNumber++;
                if (!await LoadCurrentPage())
                {
                    pageNumber--;
                }
            }
        }

        private async Task SelectedFilterSelectedCommandExecute(MyCollectionQuickFilter selectedFilter)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Only unlimited users reach the filter screens; other users get the pro popup
                // instead.
                if (CurrentUserLogged.IsUnlimited)
                {
                    MyCollectionFilterType? filterType = null;
                    // The general Filters chip has Id -1, so a negative Id leaves filterType null
                    // and opens the full filter screen. Any other Id is cast directly to
                    // MyCollectionFilterType.
                    if (selectedFilter.Id >= 0)
                    {
                        filterType = (MyCollectionFilterType)selectedFilter.Id;
                    }
                    await OpenFilterEdit(filterType);
                }
                else
                {
                    await NavigationService.PushPopupAsync<ProPopupViewModel>((vm) =>
                    {
                        vm.Initialize(CommonEnums.ProPopupMessage.MyCollectionFilters);
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task SearchTitleCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // Same gate as the chips, but the title filter screen opens directly.
                if (CurrentUserLogged.IsUnlimited)
                {
                    await OpenFilterEdit(MyCollectionFilterType.Title);
                }
                else
                {
                    await NavigationService.PushPopupAsync<ProPopupViewModel>((vm) =>
                    {
                        vm.Initialize(CommonEnums.ProPopupMessage.MyCollectionFilters);
                    });
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task OpenFilterEdit(MyCollectionFilterType? filterType)
        {
            // Title and Publisher open the selector screen. Status, visibility and order open the
            // options screen. Any other type opens nothing. Both screens receive the current
            // filter and this view model.
            if (filterType.HasValue)
            {
                switch (filterType.Value)
                {
                    case MyCollectionFilterType.Title:
                    case MyCollectionFilterType.Publisher:
                        await NavigationService.PushAsync<MyCollectionSearchSelectorViewModel>((vm) =>
                        {
                            vm.Initialize(filterType.Value, currentFilter, null, this);
                        });
                        break;
                    case MyCollectionFilterType.EditionStatus:
                    case MyCollectionFilterType.EditionVisibility:
                    case MyCollectionFilterType.OrderBy:
                        await NavigationService.PushAsync<MyCollectionSearchOptionsViewModel>((vm) =>
                        {
                            vm.Initialize(filterType.Value, currentFilter, null, this);
                        });
                        break;
                }
            }
            else
            {
                // No specific type was chosen, so the full filter screen is opened with this view
                // model and the current filter.
                await NavigationService.PushAsync<MyCollectionFilterViewModel>((vm) =>
                {
                    vm.Initialize(this, currentFilter);
                });
            }
        }

        private void RefreshQuickFilters()
        {
            // Each chip's active state is recomputed from currentFilter. The list is then
            // re-sorted by Weight, highest first; OrderByDescending is stable, so ties keep their
            // current order. Assigning the new list through the property raises PropertyChanged.
            foreach (var filter in QuickFilters)
            {
                filter.IsActive = currentFilter.HasFilterActive((MyCollectionFilterType)filter.Id);
            }
            QuickFilters = QuickFilters.OrderByDescending(i => i.Weight).ToList();
        }

        public void UpdateFilterValue(MyCollectionFilterType filterType, SuggestSearch value)
        {
            // Only a real change to the value resets the list. SetValueFromSuggestSearch reports
            // whether the filter changed; an unchanged value leaves a pending change in place.
            if (currentFilter.SetValueFromSuggestSearch(filterType, value))
            {
                // The title is mirrored into CurrentTitleFilter so the bound search field shows
                // the value that was just applied.
                if (filterType == MyCollectionFilterType.Title)
                {
                    CurrentTitleFilter = currentFilter.Title;
                }
                UpdateFilter();
            }
        }

        public void ReplaceFilter(IMyCollectionFilter newFilter)
        {
            // The whole filter is swapped for the one returned by the filter screen, and its title
            // is mirrored into the search field.
            currentFilter = newFilter as MyCollectionEditionsFilter;

            CurrentTitleFilter = currentFilter.Title;

            UpdateFilter();
        }

        /// <summary>
        /// Fetches nothing itself. It resets the page and list, shows the busy state, and sets
        /// hasFilterChanges so that the next refresh reloads page 1.
        /// </summary>
        private void UpdateFilter()
        {
            RefreshQuickFilters();
            IsBusy = true;
            EmptyInfoToShow = null;
            pageNumber = 1;
            // A null Collections makes LoadCurrentPage build a fresh collection instead of
            // appending to results from the old filter.
            Collections = null;
            hasFilterChanges = true;
        }

        private void InitializeQuickFilters()
        {
            // Assigns the field directly, so no change notification is raised. It runs from the
            // constructor and from ClearBindingContext.
            quickFilters = new List<MyCollectionQuickFilter>
            {
                new MyCollectionQuickFilter
                {
                    // This chip has no filter type; the chip-selection handler treats any negative
                    // Id as a request for the full filter screen.
                    Id = -1,
                    Title = Strings.Strings.Filters,
                    Order = 1000
                },
                new MyCollectionQuickFilter
                {
                    Id = (int)MyCollectionFilterType.EditionStatus,
                    Title = Strings.Strings.EditionStatus,
                    Order = 9
                },
                new MyCollectionQuickFilter
                {
                    Id = (int)MyCollectionFilterType.Publisher,
                    Title = Strings.Strings.Publisher,
                    Order = 8
                },
                new MyCollectionQuickFilter
                {
                    Id = (int)MyCollectionFilterType.EditionVisibility,
                    Title = Strings.Strings.Visibility,
                    Order = 7
                },
                new MyCollectionQuickFilter
                {
                    Id = (int)MyCollectionFilterType.OrderBy,
                    Title = Strings.Strings.Order,
                    Order = 6
                },
            };
        }

        private async Task<bool> LoadCurrentPage()
        {
            IEnumerableWithCount<MySeriesItem> collectionWithCount = null;

            // When any filter is active, the search endpoint gets a request filter built from
            // currentFilter. Otherwise the plain list endpoint is used. Both receive the current
            // pageNumber.
            if (currentFilter.HasFiltersActive())
            {
                MyCollectionSearchEditionsFilter apiFilter = new MyCollectionSearchEditionsFilter(currentFilter);

                await ExecuteInternetBoundAsync(async () =>
                {
                    var data = await WebApiProvider.GetMyCollectionSeriesSearchAsync(apiFilter, pageNumber);
                    collectionWithCount = data;
                });
            }
            else
            {
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetMyCollectionSeriesListAsync(pageNumber);
                });
            }

            // A null result means no response. In that case the list, the empty info and morePages
            // are all left untouched.
            if (collectionWithCount != null)
            {
                morePages = collectionWithCount.MorePages;

                if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                {
                    // Later pages are appended to the existing list. After a filter reset
                    // Collections is null, so a new collection is created for page 1.
                    if (Collections != null)
                    {
                        Collections.AddRange(collectionWithCount.Items);
                    }
                    else
                    {
                        Collections = new RangeEnabledObservableCollection<MySeriesItem>(collectionWithCount.Items);
                    }
                }
                //No results in search
                else if (pageNumber == 1)
                {
                    EmptyInfoToShow = new EmptyInfo
                    {
                        Title = Strings.Strings.MyCollectionFilterNoResultsTitle,
                        Image = "empty_generic.png",
                        Message = Strings.Strings.MyCollectionFilterNoResults
                    };
                }
            }

            // The result reports whether a response arrived, not whether it held any items;
            // LoadMoreItemCommandExecute relies on it to roll back pageNumber.
            return collectionWithCount != null;
        }
    }
}
