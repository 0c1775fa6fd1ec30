/*
 * Shows the user's comic collection in pages and lets users whose account is IsUnlimited narrow it
 * with filters. The first Preload fetches an unfiltered page into preloadData, and Load turns it
 * into MyCollection or an empty-state message. Filter screens opened from here report back through
 * UpdateFilterValue or ReplaceFilter. Both reset paging and set hasFilterChanges, so NeedRefresh
 * reports true. A Preload with refresh set then reloads through LoadCurrentPage, which uses the
 * search endpoint whenever a filter is active. ClearBindingContext returns everything to the state
 * of a first visit.
 */
namespace Selritro.Core.ViewModel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.CommonEnums;
    using Common.Exceptions;
    using Selritro.Core.Models;
    using Selritro.Core.Models.Base;
    using Selritro.Core.Models.Enums;
    using Selritro.Core.Services;
    using Selritro.Core.Strings;
    using ViewModel.Base;
    using Xamarin.Forms;

    public class ComicMyCollectionViewModel : ViewModelBase, IMyCollectionUpdateFilter, IMyCollectionReplaceFilter
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        /// <summary>
        /// Page fetched by the first-visit Preload, held until Load consumes it and sets it back to
        /// null.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;

        // Data
        private Models.Base.RangeEnabledObservableCollection<CollectionItem> myCollection;
        private CollectionHeader collectionHeader;
        private EmptyInfo emptyInfoToShow;
        private List<MyCollectionQuickFilter> quickFilters;
        /// <summary>
        /// The criteria in force; handed by reference to every filter screen opened from here, and
        /// replaced outright by ReplaceFilter.
        /// </summary>
        private MyCollectionComicsFilter currentFilter;
        private string currentTitleFilter;
        /// <summary>
        /// 1-based page index; reset to 1 whenever the filter changes or the context is cleared.
        /// </summary>
        private int pageNumber = 1;
        private bool morePages;
        /// <summary>
        /// Set by UpdateFilter and cleared when the refresh branch of Preload runs; NeedRefresh
        /// returns it.
        /// </summary>
        private bool hasFilterChanges;
        
        public ComicMyCollectionViewModel() : base()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
            currentFilter = new MyCollectionComicsFilter();
            InitializeQuickFilters();
        }

        #region Binding Variables

        public Models.Base.RangeEnabledObservableCollection<CollectionItem> MyCollection 
        { 
            get => myCollection; 
            set
            {
                myCollection = value;
                RaisePropertyChanged("MyCollection");
            }
        }

        public CollectionHeader CollectionHeader 
        { 
            get => collectionHeader;
            set
            {
                collectionHeader = value;
                RaisePropertyChanged("CollectionHeader");
            }
        } 

        public List<MyCollectionQuickFilter> QuickFilters
        {
            get => quickFilters;
            private set
            {
                quickFilters = value;
                RaisePropertyChanged("QuickFilters");
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged("EmptyInfoToShow");
            }
        }

        public MyCollectionComicsFilter CurrentFilter => currentFilter;

        public string CurrentTitleFilter
        {
            get => currentTitleFilter;
            private set
            {
                currentTitleFilter = value;
                RaisePropertyChanged("CurrentTitleFilter");
            }
        }
        #endregion

        #region Commands
        
        public Command LoadMoreItemCommand { get; private set; }

        public Command<CollectionItem> ItemSelectedCommand { get; private set; }

        public Command<MyCollectionQuickFilter> FilterSelectedCommand { get; private set; }

        public Command SearchTitleCommand { get; private set; }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());

            ItemSelectedCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));

            FilterSelectedCommand = new Command<MyCollectionQuickFilter>(async (i) => await SelectedFilterSelectedCommandExecute(i));

            SearchTitleCommand = new Command(async () => await SearchTitleCommandExecute());
        }

        #endregion

        #region Methods

        /// <summary>
        /// Used when only the tab is known: the header is created carrying just the tab's numeric
        /// id. The field is written directly, so no change notification is raised.
        /// </summary>
        public void Initialize(WebApiId desiredTab)
        {
            collectionHeader = new CollectionHeader { Id = (int)desiredTab };
        }

        public void Initialize(CollectionHeader header)
        {
            collectionHeader = header;
        }

        /// <summary>
        /// Resets paging, filter and quick filters to the state of a new instance and sets
        /// ForceLoad. Fields are written directly, so bound views get no change notification from
        /// this method.
        /// </summary>
        public override void ClearBindingContext()
        {
            myCollection = null;
            emptyInfoToShow = null;
            pageNumber = 1;
            morePages = false;
            ForceLoad = true;
            currentFilter = new MyCollectionComicsFilter();
            hasFilterChanges = false;
            InitializeQuickFilters();
        }

        public override bool NeedRefresh()
        {
            return hasFilterChanges;
        }

        /// <summary>
        /// Without refresh this is a first visit: the master menu is disabled and the page in
        /// pageNumber (1 after construction or ClearBindingContext) is fetched unfiltered into
        /// preloadData. With refresh it reloads in place after a filter change: the items go
        /// straight into MyCollection rather than through preloadData, and the method returns false
        /// whatever the fetch returned.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            if (!refresh)
            {
                EnableMasterMenu(false);
                IsBusy = true;

                await ExecuteAndWaitForLoad(async () => 
                {
                    preloadData = await WebApiProvider.GetMyCollectionComicsAsync(pageNumber);
                });

                return preloadData != null;
            }

            // Cleared before the fetch so NeedRefresh stops reporting a change that is now being
            // applied.
            hasFilterChanges = false;
            await LoadCurrentPage();
            return false;
        }

        public override void Load()
        {
            morePages = preloadData.MorePages;
            // An empty first page shows the empty-collection message, not the filter no-results
            // message that LoadCurrentPage uses.
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                MyCollection = new Models.Base.RangeEnabledObservableCollection<CollectionItem>(preloadData.Items);
            }
            else
            {
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = Strings.MyComicsEmptyTitle, 
                    Image = "empty_my_comics.png", 
                    Message = Strings.MyComicsEmpty
                };
            }
            
            preloadData = null;
            IsBusy = false;

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>()
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.MyComics }
            });
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // Later pages go through LoadCurrentPage, so they keep applying the active filter.
            // IsBusy blocks this path between Preload and Load, and again once UpdateFilter sets
            // it.
            if (morePages && !IsBusy)
            {
                pageNumber++;
                await LoadCurrentPage();
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            // Only comics open a screen. Collection and gallery items are accepted but do nothing,
            // and any other type id matches no case.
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
                    break;
                case CollectionItemType.Gallery:
                    break;
            }
            IsSilentlyBusy = false;
        }

        private async Task SelectedFilterSelectedCommandExecute(MyCollectionQuickFilter selectedFilter)
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            // Filter editing is limited to IsUnlimited users; everyone else gets the ProPopup with
            // the MyCollectionFilters message instead.
            if (CurrentUserLogged.IsUnlimited)
            {
                MyCollectionFilterType? filterType = null;
                // Quick filter ids are cast straight to MyCollectionFilterType. The Filters chip
                // has id -1, which leaves filterType null and opens the full filter screen.
                if (selectedFilter.Id >= 0)
                {
                    filterType = (MyCollectionFilterType)selectedFilter.Id;
                }

                await OpenFilterEdit(filterType);
            }
            else 
            {
                await NavigationService.PushPopupAsync<ProPopupViewModel>(vm => 
                {
                    vm.Initialize(ProPopupMessage.MyCollectionFilters);
                });
            }
            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Opens the title search directly, under the same IsUnlimited rule as the quick filters.
        /// </summary>
        private async Task SearchTitleCommandExecute()
        {
            if (IsSilentlyBusy)
            {
                return;
            }

            IsSilentlyBusy = true;
            if (CurrentUserLogged.IsUnlimited)
            {
                await OpenFilterEdit(MyCollectionFilterType.Title);
            }
            else 
            {
                await NavigationService.PushPopupAsync<ProPopupViewModel>(vm => 
                {
                    vm.Initialize(ProPopupMessage.MyCollectionFilters);
                });
            }
            IsSilentlyBusy = false;
        }

        /// <summary>
        /// Picks the editor from the filter type. Title, author and publisher use the search
        /// selector, the option types use the options screen, Notes uses a free-text modal, and no
        /// type opens the overview of all filters. Each screen receives this view model so it can
        /// report its result back; a value matching no case opens nothing.
        /// </summary>
        private async Task OpenFilterEdit(MyCollectionFilterType? filterType)
        {
            if (filterType.HasValue)
            {
                switch (filterType.Value)
                {
                    case MyCollectionFilterType.Title:
                    case MyCollectionFilterType.Author:
                    case MyCollectionFilterType.Publisher:
                        await NavigationService.PushAsync<MyCollectionSearchSelectorViewModel>(vm =>
                        {
                            vm.Initialize(filterType.Value, currentFilter, null, this);
                        });
                        break;
                    case MyCollectionFilterType.OrderBy:
                    case MyCollectionFilterType.Grade:
                    case MyCollectionFilterType.Place:
                    case MyCollectionFilterType.ReadStatus:
                    case MyCollectionFilterType.Rate:
                    case MyCollectionFilterType.Review:
                        await NavigationService.PushAsync<MyCollectionSearchOptionsViewModel>(vm =>
                        {
                            vm.Initialize(filterType.Value, currentFilter, null, this);
                        });
                        break;
                    case MyCollectionFilterType.Notes:
                        await PushEditText(MyCollectionFilterType.Notes);
                        break;
                }
            }
            else 
            {
                // Select the desired comic filter
                await NavigationService.PushAsync<MyCollectionFilterViewModel>(vm => 
                {
                    vm.Initialize(this, currentFilter);
                });
            }
        }

        private async Task PushEditText(MyCollectionFilterType filter)
        {
            // Subscribes before the modal opens so that its reply is caught. The handler
            // unsubscribes on the first message, so each PushEditText call takes at most one
            // reply, and a null comment applies nothing.
            MessagingCenter.Subscribe<EditLargeTextViewModel, string>(this, "editLargeText", (sender, comment) =>
            {
                MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, "editLargeText");
                if (comment != null)
                {
                    UpdateFilterValue(filter, new SuggestSearch { Value = comment });
                }
            });

            await NavigationService.PushModalAsync<EditLargeTextViewModel>(vm =>
            {
                vm.Title = Strings.FindNote;
                vm.Placeholder = Strings.WriteYourNotesSearch;
                // Prefills the editor with the filter's current value as text.
                vm.DefaultText = CurrentFilter.GetValueAsString(filter);
            });
        }

        /// <summary>
        /// Fetches the page in pageNumber. It uses the search endpoint when any filter is active,
        /// with the criteria copied into a MyCollectionSearchComicsFilter, and the plain collection
        /// endpoint otherwise. Items are appended to MyCollection, or start it after UpdateFilter
        /// has cleared it. A failed fetch leaves morePages and the list untouched.
        /// </summary>
        private async Task LoadCurrentPage()
        {
            IEnumerableWithCount<CollectionItem> collectionWithCount = null;
            if (currentFilter.HasFiltersActive()) 
            {
                MyCollectionSearchComicsFilter apiFilter = new MyCollectionSearchComicsFilter(currentFilter);
                
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetMyCollectionSearchComicsAsync(apiFilter, pageNumber);
                });
            }
            else 
            {
                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetMyCollectionComicsAsync(pageNumber);
                });
            }

            if (collectionWithCount != null) 
            {
                morePages = collectionWithCount.MorePages;
                if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                {
                    if (MyCollection != null)
                    {
                        MyCollection.AddRange(collectionWithCount.Items);
                    }
                    else 
                    {
                        MyCollection = new Models.Base.RangeEnabledObservableCollection<CollectionItem>(collectionWithCount.Items);
                    }
                }
                else if (pageNumber == 1)
                {
                    // If it will be empty response, empty info comic.
                    EmptyInfoToShow = new EmptyInfo
                    {
                        Title = Strings.MyCollectionFilterNoResultsTitle, 
                        Image = "empty_generic.png", 
                        Message = Strings.MyCollectionFilterNoResults
                    };
                }
            }
        }

        private void InitializeQuickFilters()
        {
            // Each Id is cast to MyCollectionFilterType when the chip is used, so the ids must
            // match that enum's values; -1 is reserved for the chip that opens the full filter
            // screen.
            quickFilters = new List<MyCollectionQuickFilter>
            {
                new MyCollectionQuickFilter { Id = -1, Title = Strings.Filters, Order = 1000 },
                new MyCollectionQuickFilter { Id = 5, Title = Strings.Place, Order = 9 },
                new MyCollectionQuickFilter { Id = 7, Title = Strings.Reading, Order = 8 },
                new MyCollectionQuickFilter { Id = 8, Title = Strings.Assessment, Order = 7 },
                new MyCollectionQuickFilter { Id = 4, Title = Strings.Grade, Order = 6 },
                new MyCollectionQuickFilter { Id = 2, Title = Strings.Author, Order = 5 },
                new MyCollectionQuickFilter { Id = 3, Title = Strings.Publisher, Order = 4 },
                new MyCollectionQuickFilter { Id = 9, Title = Strings.Review, Order = 3 },
                new MyCollectionQuickFilter { Id = 6, Title = Strings.Notes, Order = 2 },
                new MyCollectionQuickFilter { Id = 0, Title = Strings.Order, Order = 1 }
            };
        }

        private void RefreshQuickFilters()
        {
            // Marks each chip active when currentFilter has a criterion for its type. The -1 chip
            // is cast too, so its IsActive depends on how HasFilterActive treats that value.
            foreach (var i in QuickFilters) 
            {
                i.IsActive = currentFilter.HasFilterActive((MyCollectionFilterType)i.Id);
            }

            // Assigning a new sorted list through the setter raises the QuickFilters change
            // notification, so the chip row rebinds in its new order.
            QuickFilters = QuickFilters.OrderByDescending(i => i.Weight).ToList();
        }
        
        #region IMycollectionUpdateFilter

        /// <summary>
        /// Applies a value picked in a search or text editor; nothing changes unless
        /// SetValueFromSuggestSearch reports a change. A changed title is also copied into the
        /// bindable CurrentTitleFilter.
        /// </summary>
        public void UpdateFilterValue(MyCollectionFilterType filterType, SuggestSearch value)
        {
            if (currentFilter.SetValueFromSuggestSearch(filterType, value)) 
            {
                if (filterType == MyCollectionFilterType.Title)
                {
                    CurrentTitleFilter = currentFilter.Title;
                }

                UpdateFilter();
            }
        }

        #endregion

        #region IMycollectionReplaceFilter

        /// <summary>
        /// Replaces the criteria wholesale, then updates the title copy and resets paging through
        /// UpdateFilter.
        /// </summary>
        public void ReplaceFilter(IMyCollectionFilter newFilter)
        {
            currentFilter = newFilter as MyCollectionComicsFilter;
            CurrentTitleFilter = currentFilter.Title;
            UpdateFilter();
        }

        #endregion

        /// <summary>
        /// Does not fetch anything. It clears the results, returns to page 1 and sets
        /// hasFilterChanges, so the reload happens once NeedRefresh is checked and Preload runs
        /// with refresh set. The IsBusy set here also keeps LoadMoreItemCommand idle in the
        /// meantime.
        /// </summary>
        private void UpdateFilter()
        {
            RefreshQuickFilters();
            IsBusy = true;
            pageNumber = 1;
            MyCollection = null;
            EmptyInfoToShow = null;
            hasFilterChanges = true;
        }
        #endregion
    }
}
