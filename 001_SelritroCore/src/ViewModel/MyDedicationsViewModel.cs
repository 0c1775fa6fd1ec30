/*
 * Shows a paged list of dedications for one user, using the logged-in user's own gallery endpoint
 * when userId equals CurrentUserLogged.Id and the other-user endpoint otherwise. Initialize sets
 * the title and user, Preload fetches the first page into preloadData, and Load moves it into
 * MyDedications or an empty state, logs a navigation event and clears preloadData.
 * LoadMoreItemCommand appends later pages while the server reports more. Adding a dedication opens
 * either the subscription screen or the upload screen, and a one-shot MessagingCenter subscription
 * adds the uploaded item to the list.
 */
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class MyDedicationsViewModel : Base.ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Resolved once through DependencyService in the constructor; Load uses it for the
        /// screen-view event.
        /// </summary>
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        public MyDedicationsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
        }

        #endregion

        #region Independent vars

        /// <summary>
        /// Holds the Preload result until Load consumes it; Load reads MorePages without a null
        /// check, so it expects a Preload that returned true.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;
        private RangeEnabledObservableCollection<CollectionItem> myDedications;
        private EmptyInfo emptyInfoToShow;
        /// <summary>
        /// One-based page last requested; ClearBindingContext resets it to 1, and
        /// LoadMoreItemCommandExecute increments it and rolls it back when no page arrives.
        /// </summary>
        private int pageNumber = 1;
        private int headerId;
        private int userId;
        /// <summary>
        /// Server flag from the last page received; LoadMoreItemCommandExecute requests nothing
        /// while it is false.
        /// </summary>
        private bool morePages;

        #endregion

        #region Dependent vars

        public RangeEnabledObservableCollection<CollectionItem> MyDedications
        {
            get => myDedications;
            set
            {
                myDedications = value;
                RaisePropertyChanged(nameof(MyDedications));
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
        /// Returns the add icon only when the list is the logged-in user's own, and null for anyone
        /// else's list.
        /// </summary>
        public string NavBarAction {
            get
            {
                if (this.userId != CurrentUserLogged.Id)
                {
                    return null;
                }

                return "nav_add_dark.png";
            }
        }

        #endregion

        #region Commands

        public Command LoadMoreItemCommand { get; private set; }

        public Command<CollectionItem> ItemSelectedCommand { get; private set; }

        public Command AddDedicationCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the backing fields directly, so no property-changed notifications are raised
        /// while the paging state is reset.
        /// </summary>
        public override void ClearBindingContext()
        {
            this.myDedications = null;
            this.emptyInfoToShow = null;
            this.pageNumber = 1;
            this.ForceLoad = true;
        }

        /// <summary>
        /// The enum value is cast to int to serve as the header id; userId later selects the
        /// endpoint in Preload and LoadMore.
        /// </summary>
        public void Initialize(CommonEnums.WebApiId desiredContent, string title, int userId)
        {
            this.headerId = (int)desiredContent;
            this.Title = title;
            this.userId = userId;
        }

        //  Header coming from user collection
        public void Initialize(CollectionHeader header, int userId)
        {
            this.headerId = header.Id;
            this.Title = header.Name;
            this.userId = userId;
        }

        /// <summary>
        /// Sets IsBusy and disables the master menu before fetching page pageNumber; IsBusy is
        /// cleared in Load, not here, and the return is true only when a result arrived.
        /// </summary>
        public async override Task<bool> Preload(bool refresh)
        {
            this.IsBusy = true;
            this.EnableMasterMenu(false);

            await ExecuteAndWaitForLoad(async () =>
            {
                if (this.userId == CurrentUserLogged.Id)
                {
                    this.preloadData = await WebApiProvider.GetMyCollectionGalleryAsync(pageNumber);
                }
                else
                {
                    this.preloadData = await WebApiProvider.GetUserDedicationsAsync(this.userId, pageNumber);
                }
            });

            return this.preloadData != null;
        }

        public override void Load()
        {
            // Taken before the item check so an empty first page still records the flag.
            this.morePages = this.preloadData.MorePages;

            // Null and empty Items both lead to the empty state, and MyDedications keeps its
            // previous value.
            if (this.preloadData.Items != null && this.preloadData.Items.Any())
            {
                this.MyDedications = new RangeEnabledObservableCollection<CollectionItem>(this.preloadData.Items);
            }
            else
            {
                this.EmptyInfoToShow = new EmptyInfo
                {
                    Title = Strings.Strings.MyGalleryEmptyTitle,
                    Image = "empty_comissions.png",
                    Message = Strings.Strings.MyGalleryEmpty
                };
            }

            this.preloadData = null;
            this.IsBusy = false;

            // The screen name distinguishes the user's own dedications from another user's.
            this.firebaseAnalyticsService.LogEvent(
                FirebaseAnalyticsEvents.Navigate,
                new System.Collections.Generic.Dictionary<string, string>
                    {
                    { FirebaseAnalyticsParams.ScreenName, this.userId == CurrentUserLogged.Id ? FirebaseAnalyticsScreens.MyDedications : FirebaseAnalyticsScreens.UserDedications }
                    });
        }

        private void InitializeCommands()
        {
            this.LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            this.ItemSelectedCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));
            this.AddDedicationCommand = new Command(async () => await AddDedicationCommandExecute());
        }

        private async Task AddDedicationCommandExecute()
        {
            // The IsSilentlyBusy guard drops repeated taps while a flow is awaiting navigation; it
            // is cleared at the end.
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                // Accounts without IsUnlimited are sent to the subscription screen and cannot
                // upload.
                if (!CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    await this.NavigationService.PushModalAsync<SubscriptionViewModel>();
                }
                else
                {
                    // Subscribes before the upload modal is pushed so its message is caught; the
                    // handler unsubscribes itself after the first message, even a null one, so
                    // each tap handles at most one upload.
                    MessagingCenter.Subscribe<UploadPhotoViewModel, Dedication>(this, "uploadDedication", (sender, dedication) => {
                        if (dedication != null )
                        {
                            if (this.EmptyInfoToShow != null)
                            {
                                this.EmptyInfoToShow = null;
                            }

                            var newItem = new CollectionItem { Id = dedication.Id, TypeId = 2, Image = dedication.Photo };
                            // With no list yet, such as after an empty first page, a new
                            // collection is created holding just the uploaded item, and the empty
                            // state was cleared above.
                            if (this.MyDedications == null)
                            {
                                this.MyDedications = new RangeEnabledObservableCollection<CollectionItem>(new[] { newItem });
                            }
                            else
                            {
                                this.MyDedications.Add(0, newItem);
                            }
                        }

                        MessagingCenter.Unsubscribe<UploadPhotoViewModel, Dedication>(this, "uploadDedication");
                    });

                    await this.NavigationService.PushModalAsync<UploadPhotoViewModel>(vm =>
                    {
                        vm.Initialize(new Dedication(), null, false, false);
                    });
                }

                // Cleared once PushModalAsync returns; the upload handler runs later on its own.
                this.IsSilentlyBusy = false;
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;
                // The item's Pegi value and the navigation callback go to
                // RequestSensitiveContentConsent, which decides whether the full-screen cover is
                // opened.
                await this.RequestSensitiveContentConsent(selectedItem.Pegi, async () =>
                {
                    await this.NavigationService.PushModalAsync<CoverFullScreenViewModel>(vm =>
                    {
                        vm.ImageUrl = ImageHelper.ToAbsoluteImageUrl(selectedItem.Image, CommonEnums.ImageType.GalleryLarge);
                        vm.ShowInfo = true;
                    });
                });
                this.IsSilentlyBusy = false;
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // Runs only when the server reported more pages and no initial load is busy.
            if (this.morePages && !this.IsBusy)
            {
                // Incremented before the request; if page 2 does not arrive, the rollback below
                // returns it to 1 so the next scroll asks for page 2 again.
                this.pageNumber++;
                bool pageLoaded = false;

                await this.ExecuteInternetBoundAsync(async () =>
                {
                    IEnumerableWithCount<CollectionItem> collectionWithCount = null;

                    if (this.userId == CurrentUserLogged.Id)
                    {
                        collectionWithCount = await this.WebApiProvider.GetMyCollectionGalleryAsync(pageNumber);
                    }
                    else
                    {
                        collectionWithCount = await this.WebApiProvider.GetUserDedicationsAsync(this.userId, pageNumber);
                    }

                    if (collectionWithCount != null)
                    {
                        pageLoaded = true;
                        this.morePages = collectionWithCount.MorePages;
                        if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                        {

                            // New items are appended after the ones already shown.
                            this.MyDedications.AddRange(collectionWithCount.Items);
                        }
                    }
                });

                if (!pageLoaded)
                {
                    this.pageNumber--;
                }
            }
        }

        #endregion
    }
}
