using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Home of the user lists. Preload fetches the lists summary: its Categories become the
    /// category chips, and the first entry of its Content becomes the feed, which
    /// LoadMoreItemCommand pages through in that entry's category.
    /// </summary>
    public class ListsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the summary fetched by Preload until Load consumes it. Load clears it again.
        /// </summary>
        private ListsSummary preloadData;

        private RangeEnabledObservableCollection<ListBase> lists;
        public RangeEnabledObservableCollection<ListBase> Lists
        {
            get => lists;
            set
            {
                lists = value;
                RaisePropertyChanged(nameof(Lists));
            }
        }

        private List<Category> categories;
        public List<Category> Categories
        {
            get => categories;
            set
            {
                categories = value;
                RaisePropertyChanged(nameof(Categories));
            }
        }

        /// <summary>
        /// Category of the feed shown in Lists, taken from the summary entry it came from.
        /// </summary>
        private CommonEnums.ListsCategory feedCategory;

        /// <summary>
        /// Taken from the last response. While false, LoadMoreItemCommand does nothing.
        /// </summary>
        private bool morePages;

        /// <summary>
        /// 1-based; the summary holds page 1 of the feed, and each further page advances it.
        /// </summary>
        private int pageNumber = 1;

        public Command LoadMoreItemCommand { get; private set; }
        public Command<ListBase> ItemSelectedCommand { get; private set; }
        public Command<Category> CategorySelectedCommand { get; private set; }
        public Command<int> NavigateToUserProfileCommand { get; private set; }

        public ListsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<ListBase>(async (i) => await ItemSelectedCommandExecute(i));
            CategorySelectedCommand = new Command<Category>(async (c) => await CategorySelectedCommandExecute(c));
            NavigateToUserProfileCommand = new Command<int>(async (i) => await NavigateToUserProfileCommandExecute(i));
        }

        /// <summary>
        /// Every load starts again from page 1. Returns false when no summary came back, so Load
        /// only runs after this returns true.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);

            // Marshalled to the main thread because Preload may run off it and IsBusy drives the
            // UI.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });

            pageNumber = 1;
            preloadData = null;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetListsSummaryAsync();
            });

            return preloadData != null;
        }

        /// <summary>
        /// Assumes Preload succeeded. A summary without content leaves an empty feed with no
        /// further pages.
        /// </summary>
        public override void Load()
        {
            Categories = preloadData.Categories;

            var feed = preloadData.Content?.FirstOrDefault();
            if (feed != null && feed.Lists != null)
            {
                feedCategory = (CommonEnums.ListsCategory)feed.Id;
                Lists = new RangeEnabledObservableCollection<ListBase>(feed.Lists.Items ?? Enumerable.Empty<ListBase>());
                morePages = feed.Lists.MorePages;
            }
            else
            {
                Lists = new RangeEnabledObservableCollection<ListBase>();
                morePages = false;
            }

            // Released so a later Load cannot re-show stale data.
            preloadData = null;
            IsBusy = false;

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, new Dictionary<string, string>()
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.ListsHome }
            });
        }

        /// <summary>
        /// Ignored while a load is busy or when the server reported no more pages.
        /// </summary>
        private async Task LoadMoreItemCommandExecute()
        {
            if (morePages && !IsBusy)
            {
                IEnumerableWithCount<ListBase> nextPage = null;

                // Incremented before the request and rolled back if it fails, so a failed page is
                // requested again.
                pageNumber++;
                await ExecuteInternetBoundAsync(async () =>
                {
                    nextPage = await WebApiProvider.GetListsAsync(feedCategory, pageNumber);
                });

                if (nextPage != null)
                {
                    morePages = nextPage.MorePages;
                    if (nextPage.Items != null)
                    {
                        // Appended on the main thread because Lists is bound to the UI.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lists.AddRange(nextPage.Items);
                        });
                    }
                }
                else
                {
                    pageNumber--;
                }
            }
        }

        /// <summary>
        /// IsSilentlyBusy drops repeat taps until the push completes, so only one detail page is
        /// opened.
        /// </summary>
        private async Task ItemSelectedCommandExecute(ListBase selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ListDetailViewModel>(vm =>
                {
                    // The target page reloads its details instead of reusing earlier ones.
                    vm.ForceLoad = true;
                    vm.Details = null;
                    vm.ListHeader = CommonFunctions.GetListHeaderWithSelectedBannerCovers(selectedItem);
                    vm.Filter = CommonEnums.ListFilter.All;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// The chip's id is the ListsCategory that the categorized page requests.
        /// </summary>
        private async Task CategorySelectedCommandExecute(Category selectedCategory)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<CategorizedListsViewModel>(vm =>
                {
                    vm.Title = selectedCategory.Name;
                    vm.Category = (CommonEnums.ListsCategory)selectedCategory.Id;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Guarded like item selection, so repeat taps open only one profile.
        /// </summary>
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
    }
}
