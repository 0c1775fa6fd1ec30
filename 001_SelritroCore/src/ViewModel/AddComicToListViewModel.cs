/*
 * Shows a paged list of the user's lists so the comic identified by ComicId can be added to one of
 * them or to a newly created list. Preload resets paging and fetches the first page. Load turns
 * that page into Lists, and LoadMoreItemCommand appends later pages while the server reports more.
 * Adding a comic first navigates back, then calls the web API and reports the result with a toast
 * and an analytics event. Paging, adding and list creation each check and set IsSilentlyBusy
 * before awaiting, so only one of them runs at a time.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AddComicToListViewModel : ViewModelBase
    {
        private readonly IDialogService dialogService;
        private readonly IToastService toastService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the first page between Preload and Load; Load clears it.
        /// </summary>
        private IEnumerableWithCount<UserList> preloadedData;
        private RangeEnabledObservableCollection<UserList> lists;
        /// <summary>
        /// Set only from a server response; Preload clears it so paging stays off until Load has
        /// run.
        /// </summary>
        private bool morePages;
        private bool isBusyPaging;
        /// <summary>
        /// Page number of the last page requested, starting at 1.
        /// </summary>
        private int pageNumber = 1;

        private Command loadMoreItemCommand;
        private Command createNewListcommand;
        private Command<UserList> addComicToListCommand;

        /// <summary>
        /// Set by the caller before an add; also handed to the create-list screen.
        /// </summary>
        public int ComicId;



        public AddComicToListViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            toastService = DependencyService.Get<IToastService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        #region Properties

        public RangeEnabledObservableCollection<UserList> Lists
        {
            get { return lists; }
            set
            {
                lists = value;
                RaisePropertyChanged(nameof(Lists));
            }
        }

        public bool IsBusyPaging
        {
            get
            {
                return isBusyPaging;
            }
            set
            {
                isBusyPaging = value;
                RaisePropertyChanged(nameof(IsBusyPaging));
            }
        }

        public Command LoadMoreItemCommand
        {
            get { return loadMoreItemCommand; }
        }

        public Command CreateNewListCommand
        {
            get { return createNewListcommand; }
        }

        public Command<UserList> AddComicToListCommand
        {
            get { return addComicToListCommand; }
        }
        #endregion

        #region Commands

        private void InitializeCommands()
        {
            loadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            addComicToListCommand = new Command<UserList>(async (UserList i) => await AddComicToListCommandExecute(i));
            createNewListcommand = new Command(async () => await CreateNewListCommandExecute());
        }

        public override void ClearBindingContext()
        {
            // Goes through the property, so bound views are notified that the list is gone.
            Lists = null;
        }
        #endregion

        #region Preload

        public override async Task<bool> Preload(bool refresh)
        {
            pageNumber = 1;
            morePages = false;
            // Shows the paging indicator during the first-page fetch; Load turns it off.
            IsBusyPaging = true;
            await ExecuteAndWaitForLoad(async ()
                => preloadedData = await WebApiProvider.GetUserListsLastUpdatedAsync(pageNumber)
            );

            return preloadedData != null;
        }


        public override void Load()
        {
            // Replaces any earlier collection rather than appending, so a refresh starts again
            // from page one; preloadedData must be non-null here.
            Lists = new RangeEnabledObservableCollection<UserList>(preloadedData.Items);
            IsBusyPaging = false;
            morePages = preloadedData.MorePages;
            preloadedData = null;
        }
        #endregion

        #region Private Methods

        private async Task LoadMoreItemCommandExecute()
        {
            // For example, after page 1 with MorePages true a call requests page 2, and a second
            // call made during that request is ignored because IsSilentlyBusy is set.
            if (morePages && !IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                IsBusyPaging = true;

                IEnumerableWithCount<UserList> collectionWithCount = null;

                // Incremented before the request and rolled back if it fails, so a failed page is
                // requested again on the next load.
                pageNumber++;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserListsLastUpdatedAsync(pageNumber);
                });

                if (collectionWithCount != null)
                {
                    // An empty page adds nothing but still updates morePages, which can end
                    // paging.
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        // AddRange is queued to the main thread, so it can run after IsBusyPaging
                        // and IsSilentlyBusy have been cleared below.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Lists.AddRange(collectionWithCount.Items);
                        });
                    }
                    morePages = collectionWithCount.MorePages;
                }
                else
                {
                    pageNumber--;
                }

                IsBusyPaging = false;
                IsSilentlyBusy = false;
            }
        }

        private async Task AddComicToListCommandExecute(UserList selectedItem)
        {
            if (IsSilentlyBusy) { return; }
            IsSilentlyBusy = true;

            // Stays false unless the API call returns true, so any other outcome shows the
            // already-in-list toast.
            var comicAdded = false;
            // The popup is dismissed before the request, so the toast appears over the screen
            // underneath.
            await GoBack();
            await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
            {
                comicAdded = await WebApiProvider.AddComicToListAsync(selectedItem.Id, ComicId);
            });

            if (comicAdded)
            {
                toastService.ShowToast(string.Format(Strings.Strings.ComicAddedToList, selectedItem.Title), longDuration: false);
            }
            else
            {
                toastService.ShowToast(Strings.Strings.ComicAlreadyInList, longDuration: false);
            }

            // Logged whatever the result of the request.
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddComicToList);

            IsSilentlyBusy = false;
        }

        private async Task CreateNewListCommandExecute()
        {
            if (IsSilentlyBusy) { return; }
            IsSilentlyBusy = true;

            // The new-list screen receives the same ComicId.
            await NavigationService.PushModalAsync<CreateNewListViewModel>(vm =>
            {
                vm.ComicId = ComicId;
            });

            // Cleared once the push has been awaited, letting the other commands run again.
            IsSilentlyBusy = false;
        }


        #endregion
    }
}
