/*
 * Lists the comics of one edition by an author, one server page at a time, with a choosable sort
 * order. Initialize must run first, since Preload fetches the first page using the author id,
 * edition id, Order and page. Load then builds Comics from that page and clears IsBusy. Later
 * pages arrive through LoadMoreItemsCommand, and choosing a new order starts again from page 1.
 * Both go through GetComicsPage, which creates Comics when it is null and appends to it otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AuthorEditionComicsViewModel : ViewModelBase
    {
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;
        private readonly IFollowupService followupService;

        /// <summary>
        /// The fetched first page, held only from Preload to Load and read there without a null
        /// check.
        /// </summary>
        private IEnumerableWithCount<CollectionItem> preloadData;

        private RangeEnabledObservableCollection<CollectionItem> comics;
        public RangeEnabledObservableCollection<CollectionItem> Comics
        {
            get { return comics; }
            private set
            {
                comics = value;
                RaisePropertyChanged("Comics");
            }
        }

        private bool showOrderMenu;
        public bool ShowOrderMenu
        {
            get { return showOrderMenu; }
            private set
            {
                showOrderMenu = value;
                RaisePropertyChanged("ShowOrderMenu");
            }
        }

        private Author header;
        private CollectionItem edition;

        public string AuthorName { get; private set; }

        /// <summary>
        /// Starts at the enum's default value until ChangeOrderCommand picks another.
        /// </summary>
        public CommonEnums.ListOrder Order { get; private set; }

        /// <summary>
        /// Next page to fetch; it starts at 1 for the first page and goes back to 1 on an order
        /// change.
        /// </summary>
        private int page = 1;
        /// <summary>
        /// Set from the server's MorePages flag after each fetch; LoadMoreItemsCommandExecute does
        /// nothing while it is false.
        /// </summary>
        private bool morePages;

        public Command LoadMoreItemsCommand { get; private set; }
        public Command<CollectionItem> SelectedItemCommand { get; private set; }
        public Command IOwnedTapCommand { get; private set; }
        public Command ShowOrderMenuCommand { get; private set; }
        public Command NavigateToSeriesCommand { get; private set; }
        public Command<int> ChangeOrderCommand { get; private set; }

        public AuthorEditionComicsViewModel()
        {
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();
            followupService = DependencyService.Get<IFollowupService>();

            InitializeCommands();
        }

        /// <summary>
        /// Keeps the whole selected edition item, which GetComicsPage uses for its id and
        /// NavigateToSeriesCommandExecute passes on as the series header.
        /// </summary>
        public void Initialize(Author author, CollectionItem selectedEdition)
        {
            header = author;
            AuthorName = author.Name;
            edition = selectedEdition;
            Title = selectedEdition.Title;
        }

        /// <summary>
        /// IsBusy stays true after this returns. Load clears it, which also unblocks
        /// LoadMoreItemsCommandExecute.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            IsBusy = true;
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetAuthorEditionComicsAsync(header.Id, edition.Id, Order, page);
            });

            return preloadData != null;
        }

        public override void Load()
        {
            morePages = preloadData.MorePages;
            Comics = new RangeEnabledObservableCollection<CollectionItem>(preloadData.Items);

            preloadData = null;
            IsBusy = false;

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { FirebaseAnalyticsParams.ScreenName, FirebaseAnalyticsScreens.AuthorEditionComics }
            };

            firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.Navigate, parameters);
        }

        private void InitializeCommands()
        {
            LoadMoreItemsCommand = new Command(async () => await LoadMoreItemsCommandExecute());

            SelectedItemCommand = new Command<CollectionItem>(
                async (CollectionItem selectedItem) => await SelectedItemCommandExecute(selectedItem));

            // Assigned a Command<CollectionItem> even though the property is typed Command, so the
            // bound parameter still reaches IOwnedTapCommandExecute.
            IOwnedTapCommand = new Command<CollectionItem>(
                async (CollectionItem selectedItem) => await IOwnedTapCommandExecute(selectedItem));

            ShowOrderMenuCommand = new Command(() => ShowOrderMenuCommandExecute());

            ChangeOrderCommand = new Command<int>(async (int i) => await ChangeOrderCommandExecute(i));

            NavigateToSeriesCommand = new Command(async () => await NavigateToSeriesCommandExecute());
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            // Not run while IsBusy, which stays true from Preload until Load, so scrolling cannot
            // ask for page 2 before page 1 is shown. The page number rises before the fetch and
            // falls back if it fails, so that page is asked for again on the next request.
            if (!IsBusy && morePages)
            {
                page++;
                if (!await GetComicsPage())
                {
                    page--;
                }
            }
        }

        private async Task SelectedItemCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<ComicDetailViewModel>((vm) =>
                {
                    vm.ComicHeader = selectedItem.CloneComic();
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Flips Owned on the item before sending the new state to the server, so the list shows
        /// the change at once. Only when the item becomes owned does it notify followupService with
        /// the edition's id and log an AddComic event; removing a comic does neither.
        /// </summary>
        private async Task IOwnedTapCommandExecute(CollectionItem selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                selectedItem.Owned = !selectedItem.Owned;
                if (selectedItem.Owned)
                {
                    await followupService.ComicAdded(edition.Id);
                }

                await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                    await WebApiProvider.AddComicToCollectionAsync(selectedItem.Id, selectedItem.Owned));

                if (selectedItem.Owned)
                {
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddComic, null);
                }

                IsSilentlyBusy = false;
            }
        }

        private void ShowOrderMenuCommandExecute()
        {
            ShowOrderMenu = true;
        }

        /// <summary>
        /// Any negative value only closes the menu, and choosing the current order changes nothing.
        /// A different order resets page to 1 and clears Comics, so GetComicsPage builds a new
        /// collection instead of appending to the old list.
        /// </summary>
        private async Task ChangeOrderCommandExecute(int selectedOrder)
        {
            ShowOrderMenu = false;
            if (selectedOrder > -1)
            {
                CommonEnums.ListOrder order = (CommonEnums.ListOrder)selectedOrder;
                if (order != Order)
                {
                    page = 1;
                    Order = order;
                    Comics = null;
                    await GetComicsPage();
                }
            }
        }

        private async Task NavigateToSeriesCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                {
                    vm.SerieHeader = edition;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        /// <summary>
        /// Returns whether the server answered, which LoadMoreItemsCommandExecute uses to roll back
        /// page. An empty page still updates morePages but adds nothing; if Comics was null, as it
        /// is right after an order change, it stays null.
        /// </summary>
        private async Task<bool> GetComicsPage()
        {
            IEnumerableWithCount<CollectionItem> items = null;
            await ExecuteInternetBoundAsync(async () =>
            {
                items = await WebApiProvider.GetAuthorEditionComicsAsync(header.Id, edition.Id, Order, page);
                if (items != null)
                {
                    morePages = items.MorePages;
                    if (items.Items.Count() > 0)
                    {
                        if (comics == null)
                        {
                            Comics = new RangeEnabledObservableCollection<CollectionItem>(items.Items);
                        }
                        else
                        {
                            Comics.AddRange(items.Items);
                        }
                    }
                }
            });
            return items != null;
        }
    }
}
