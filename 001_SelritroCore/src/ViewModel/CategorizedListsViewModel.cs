/*
 * Loads one category of lists, pages through it, and opens list details or user profiles when an
 * item is chosen. Preload resets paging to page 1 and fetches the first page into preloadData.
 * Load must run after a Preload that returned true, because it reads preloadData directly. It
 * copies either the items or the empty-state info into bindable properties, records whether more
 * pages exist, clears preloadData and logs an analytics event. LoadMoreItemCommand fetches later
 * pages and appends them to Lists. The two navigation commands share IsSilentlyBusy, so a second
 * tap is ignored while a push is awaited.
 */
using System;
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
    public class CategorizedListsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the first page between Preload and Load; Load sets it back to null, so each
        /// Preload feeds exactly one Load.
        /// </summary>
        private IEnumerableWithCount<ListBase> preloadData;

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

        /// <summary>
        /// Copied from the latest response's MorePages; while false, LoadMoreItemCommandExecute
        /// requests nothing.
        /// </summary>
        private bool morePages;

        private EmptyInfo emptyInfoToShow;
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
        /// Set before Preload; it chooses which lists the web API returns and which analytics
        /// category Load logs.
        /// </summary>
        public CommonEnums.ListsCategory Category { get; set; }

        /// <summary>
        /// 1-based and reset by Preload. It is the page of the most recent request.
        /// </summary>
        private int pageNumber = 1;

        public Command LoadMoreItemCommand { get; private set; }
        public Command<ListBase> ItemSelectedCommand { get; private set; }
        public Command<int> NavigateToUserProfileCommand { get; private set; }

        public CategorizedListsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<ListBase>(async (i) => await ItemSelectedCommandExecute(i));
            NavigateToUserProfileCommand = new Command<int>(async (i) => await NavigateToUserProfileCommandExecute(i));
        }

        /// <summary>
        /// Returns false when the request produced no data; Load dereferences preloadData, so it
        /// should only follow a true result.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            EnableMasterMenu(false);
            ForceLoad = false;
            pageNumber = 1;

            // IsBusy is raised through the main thread dispatcher; while it is true,
            // LoadMoreItemCommandExecute ignores requests.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = true;
            });
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetListsAsync(Category, pageNumber);
            });

            return preloadData != null;
        }

        public override void Load()
        {
            // Items take priority over EmptyInfo; when a page has neither, Lists and
            // EmptyInfoToShow keep their previous values.
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                Lists = new RangeEnabledObservableCollection<ListBase>(preloadData.Items);
            }
            else if (preloadData.EmptyInfo != null)
            {
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = preloadData.EmptyInfo.Title,
                    Image = preloadData.EmptyInfo.Image,
                    Message = preloadData.EmptyInfo.Message,
                };
            }

            morePages = preloadData.MorePages;

            preloadData = null;
            IsBusy = false;

            // Categories not matched below are logged with an empty string as the category
            // parameter.
            string category = string.Empty;

            switch (Category)
            {
                case CommonEnums.ListsCategory.PopularAll:
                    category = FirebaseAnalyticsListCategories.Popular;
                    break;
                case CommonEnums.ListsCategory.New:
                    category = FirebaseAnalyticsListCategories.New;
                    break;
                case CommonEnums.ListsCategory.ReadingGuide:
                    category = FirebaseAnalyticsListCategories.ReadingGuide;
                    break;
                case CommonEnums.ListsCategory.Crossover:
                    category = FirebaseAnalyticsListCategories.Crossover;
                    break;
                case CommonEnums.ListsCategory.Friends:
                    category = FirebaseAnalyticsListCategories.Friends;
                    break;
                default:
                    break;
            }

            var eventParameters = new System.Collections.Generic.Dictionary<string, string>();
            eventParameters.Add(FirebaseAnalyticsParams.ListCategory, category);
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.SeeListCategory, eventParameters);
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // This local shadows the field of the same name, so loading more pages leaves the
            // Preload and Load state untouched.
            var preloadData = new IEnumerableWithCount<ListBase>();
            if (morePages && !IsBusy)
            {
                // The page number is advanced before the request and rolled back when no items
                // arrive, so a failed page is asked for again next time. For example, 2 becomes 3,
                // an empty reply sets it back to 2, and the next call again asks for 3.
                pageNumber++;
                await ExecuteInternetBoundAsync(async () =>
                {
                    preloadData = await WebApiProvider.GetListsAsync(Category, pageNumber);
                });

                if (preloadData == null || preloadData.Items == null || !preloadData.Items.Any())
                {
                    pageNumber--;
                }

                // morePages follows any non-null reply, even one without items, so a reply with
                // MorePages false stops further requests.
                if (preloadData != null)
                {
                    morePages = preloadData.MorePages;
                    if (preloadData.Items != null)
                    {
                        // The page is appended on the main thread to the collection Load created,
                        // extending Lists rather than replacing it.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lists.AddRange(preloadData.Items);
                        });
                    }
                }
            }
        }

        private async Task ItemSelectedCommandExecute(ListBase selectedItem)
        {
            // The flag is set before the push is awaited and cleared after it completes;
            // NavigateToUserProfileCommandExecute checks the same flag.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // The callback configures the pushed view model: it sets ForceLoad, clears
                // Details, builds the header from the selected item's banner covers and starts
                // with the All filter.
                await NavigationService.PushAsync<ListDetailViewModel>(vm =>
                {
                    vm.ForceLoad = true;
                    vm.Details = null;
                    vm.ListHeader = CommonFunctions.GetListHeaderWithSelectedBannerCovers(selectedItem);
                    vm.Filter = CommonEnums.ListFilter.All;
                });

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
    }
}
