/*
 * Shows the comics of one series in a user's collection, filtered by a CollectionComics mode that
 * starts at Owned. Callers set UserId and SerieHeader before Preload, as
 * UserProfileCollectionViewModel does. Every request sends the user id, the series id, the mode
 * and the page. Preload and Load hand page 1 over through preloadData, the tab command reloads
 * page 1 for the new mode through ReloadComics, and load-more appends later pages. pageNumber,
 * morePages and mode are shared by these paths.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using System.Linq;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Selritro.Core.ViewModel
{
    public class UserProfileComicsViewModel : ViewModelBase
    {
        /// <summary>
        /// SelectedTabCommandExecute acts only on a tab name that Enum.TryParse accepts as a
        /// CommonEnums.CollectionComics value.
        /// </summary>
        public const string TAB_OWNED = "Owned";
        public const string TAB_MISSING = "Missing";

        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds only the result passed from Preload to Load, and Load clears it after use.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;

        private RangeEnabledObservableCollection<CollectionItem> comicsList;
        public RangeEnabledObservableCollection<CollectionItem> ComicsList
        {
            get => comicsList;
            set
            {
                comicsList = value;
                RaisePropertyChanged(() => ComicsList);
            }
        }

        /// <summary>
        /// Its Id selects the series in every request, so it must be set before Preload runs.
        /// </summary>
        private CollectionItem serieHeader;
        public CollectionItem SerieHeader
        {
            get => serieHeader;
            set
            {
                serieHeader = value;
                RaisePropertyChanged(() => SerieHeader);
            }
        }

        private int userId;
        public int UserId
        {
            get => userId;
            set
            {
                userId = value;
                RaisePropertyChanged(() => UserId);
            }
        }

        private EmptyInfo emptyInfoToShow;
        public EmptyInfo EmptyInfoToShow
        {
            get => emptyInfoToShow;
            set
            {
                emptyInfoToShow = value;
                RaisePropertyChanged(() => EmptyInfoToShow);
            }
        }

        public CommonEnums.CollectionComics StartTab = CommonEnums.CollectionComics.Owned;

        private int pageNumber = 1;
        private bool morePages;
        /// <summary>
        /// The current filter; it is sent with every request and changed only by the tab command.
        /// </summary>
        private CommonEnums.CollectionComics mode = CommonEnums.CollectionComics.Owned;

        public UserProfileComicsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            InitializeCommands();
        }

        public Command LoadMoreItemCommand { get; private set; }
        public Command<CollectionItem> ItemSelectedCommand { get; private set; }
        public Command<string> SelectedTabCommand { get; private set; }

        /// <summary>
        /// Reads SerieHeader.Id, so SerieHeader must already be assigned. A null result returns
        /// false so that Load is skipped.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;

            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetUserCollectionComicsAsync(UserId, SerieHeader.Id, mode, pageNumber);
            });

            return preloadData != null;
        }

        /// <summary>
        /// Sets ComicsList when page 1 has items, or else EmptyInfoToShow from the server's
        /// EmptyInfo. preloadData is then dropped and IsBusy is cleared.
        /// </summary>
        public override void Load()
        {
            morePages = preloadData.MorePages;

            if (preloadData.Items != null && preloadData.Items.Any())
            {
                ComicsList = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Items);
            }
            else if (preloadData.EmptyInfo != null)
            {
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = preloadData.EmptyInfo.Title,
                    Image = preloadData.EmptyInfo.Image,
                    Message = preloadData.EmptyInfo.Message
                };
            }

            preloadData = null;

            IsBusy = false;

            // analytics
            var screenName = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.UserComics }
            };
            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, screenName);
        }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            ItemSelectedCommand = new Command<CollectionItem>(async (i) => await SelectedItemCommandExecute(i));
            SelectedTabCommand = new Command<string>(async (tabName) => await SelectedTabCommandExecute(tabName));
        }

        /// <summary>
        /// The tapped CollectionItem itself becomes the comic detail header. IsSilentlyBusy drops
        /// repeat taps while the push is awaited.
        /// </summary>
        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                await NavigationService.PushAsync<ComicDetailViewModel>(vm =>
                {
                    vm.ComicHeader = selectedItem;
                    vm.ForceLoad = true;
                });
                IsSilentlyBusy = false;
            }
        }

        private async Task LoadMoreItemCommandExecute()
        {
            // The request starts from null, and a failed fetch still leaves it null; the null check
            // below covers that case.
            IEnumerableWithCount<CollectionItem> collectionWithCount = null;
            // The collection is captured before the await. A tab switch during the request
            // replaces ComicsList, and comparing against this reference detects that.
            var list = ComicsList;

            if (morePages && !IsBusy)
            {
                // Increased before the fetch and rolled back on failure.
                pageNumber++;

                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetUserCollectionComicsAsync(UserId, SerieHeader.Id, mode, pageNumber);
                });

                if (collectionWithCount == null)
                {
                    pageNumber--;
                }

                // morePages and the items are used only if ComicsList is still the captured
                // instance. For example, if page 2 of Owned arrives after a switch to Missing, it
                // is discarded and the Missing paging state is kept.
                if (collectionWithCount != null && list != null && ReferenceEquals(list, ComicsList))
                {
                    morePages = collectionWithCount.MorePages;

                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        // The append is marshalled to the UI thread because ComicsList is bound to
                        // the view. A tab switch that replaces ComicsList before this runs skips
                        // the append.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (ReferenceEquals(list, ComicsList))
                            {
                                list.AddRange(collectionWithCount.Items);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// The out variable mode shadows the field, so this.mode is the field that the following
        /// requests read.
        /// </summary>
        private async Task SelectedTabCommandExecute(string tabName)
        {
            if (!IsBusy && Enum.TryParse(tabName, out CommonEnums.CollectionComics mode))
            {
                IsBusy = true;
                this.mode = mode;
                await ReloadComics();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Resets the page and clears both display properties, so the view is empty until the new
        /// page 1 arrives.
        /// </summary>
        private async Task ReloadComics()
        {
            pageNumber = 1;
            ComicsList = null;
            EmptyInfoToShow = null;

            // All handling happens inside the delegate. A failed request leaves both properties
            // null and morePages unchanged.
            await ExecuteInternetBoundAsync(async () =>
            {
                var collectionWithCount = await WebApiProvider.GetUserCollectionComicsAsync(UserId, SerieHeader.Id, mode, pageNumber);
                if (collectionWithCount != null)
                {
                    morePages = collectionWithCount.MorePages;

                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        ComicsList = new RangeEnabledObservableCollection<CollectionItem>(collectionWithCount.Items);
                    }
                    else if (collectionWithCount.EmptyInfo != null)
                    {
                        EmptyInfoToShow = new EmptyInfo
                        {
                            Title = collectionWithCount.EmptyInfo.Title,
                            Image = collectionWithCount.EmptyInfo.Image,
                            Message = collectionWithCount.EmptyInfo.Message
                        };
                    }
                }
            });
        }
    }
}
