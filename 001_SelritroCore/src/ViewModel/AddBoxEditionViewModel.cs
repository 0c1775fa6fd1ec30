/*
 * Lists box editions for one tab at a time (Mode), page by page, and lets the user add an edition
 * to the box or open its detail page. Preload fetches page 1 into preloadData, and Load then moves
 * it into Editions or into an empty-state message, so Load follows a successful Preload.
 * LoadMoreItemsCommandExecute appends further pages using pageNumber and morePages, while a tab
 * change or new search text goes through ReloadEditions, which starts again from page 1. Changes
 * to the search text go through two CancellationTokenSources: the first keystroke after a clear
 * reloads at once, and later ones reload after typing pauses for
 * CommonSettings.MILISECONDS_TO_WAIT_SEARCH.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AddBoxEditionViewModel : ViewModelBase
    {
        private readonly IMailboxService mailboxService;

        /// <summary>
        /// Holds the first page between Preload and Load; Load sets it back to null.
        /// </summary>
        private IEnumerableWithCount<BoxEdition> preloadData;

        private RangeEnabledObservableCollection<BoxEdition> editions;
        private EmptyInfo emptyInfoToShow;

        /// <summary>
        /// Last page requested. It is 1 after Preload or a reload and goes up by one on each
        /// LoadMoreItemsCommandExecute.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// When false, LoadMoreItemsCommandExecute requests nothing. It is set from each page
        /// response, and ClearBindingContext sets it to true.
        /// </summary>
        private bool morePages;
        private string searchText;

        /// <summary>
        /// Epoch milliseconds of the latest search keystroke. A value of 0 makes the next keystroke
        /// reload at once; it is updated on every keystroke and reset only by ClearBindingContext.
        /// </summary>
        private long lastPress = 0;
        /// <summary>
        /// Token source for the pending reload; a debounce wait that finishes cancels it and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Token source for the current debounce wait; each later keystroke cancels the previous
        /// wait before starting a new one.
        /// </summary>
        private CancellationTokenSource cancellationTokenSourceForAwait;

        /// <summary>
        /// Selected tab. It defaults to Owned and is sent with every editions request.
        /// </summary>
        public CommonEnums.BoxEditions Mode { get; private set; } = CommonEnums.BoxEditions.Owned;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddBoxEditionViewModel" /> class.
        /// </summary>
        public AddBoxEditionViewModel()
        {
            this.mailboxService = DependencyService.Get<IMailboxService>();

            this.InitializeCommands();
        }

        #region Properties

        public RangeEnabledObservableCollection<BoxEdition> Editions
        {
            get => this.editions;

            set
            {
                this.editions = value;
                this.RaisePropertyChanged("Editions");
            }
        }

        public EmptyInfo EmptyInfoToShow
        {
            get => this.emptyInfoToShow;

            set
            {
                this.emptyInfoToShow = value;
                this.RaisePropertyChanged("EmptyInfoToShow");
            }
        }

        public string SearchText
        {
            get => this.searchText;

            set
            {
                // Only a real change starts a search, so assigning the same text again does
                // nothing; PropertyChanged is raised after the search has been started.
                if (!(this.searchText == value))
                {
                    this.searchText = value;
                    try
                    {
                        this.SearchEditionCall();
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception)
                    {
                    }

                    this.RaisePropertyChanged("SearchText");
                }
            }
        }

        #endregion //! Properties

        #region Commands

        public Command LoadMoreItemsCommand { get; private set; }
        public Command<BoxEdition> AddEditionCommand { get; private set; }
        public Command<BoxEdition> NavigateToEditionCommand { get; private set; }
        public Command<string> SelectedTabCommand { get; private set; }

        #endregion //! Commands

        #region Initialize Methods

        private void InitializeCommands()
        {
            this.LoadMoreItemsCommand = new Command(async () => await this.LoadMoreItemsCommandExecute());

            this.AddEditionCommand = new Command<BoxEdition>(async (BoxEdition edition) => await this.AddEditionCommandExecute(edition));
            this.NavigateToEditionCommand = new Command<BoxEdition>(async (BoxEdition edition) => await this.NavigateToEditionCommandExecute(edition));

            this.SelectedTabCommand = new Command<string>(async tabName => await this.SelectedTabCommandExecute(tabName));
        }

        #endregion //! Initialize Methods

        /// <summary>
        /// Clears the binding context.
        /// </summary>
        public override void ClearBindingContext()
        {
            // Backing fields are reset directly, so no change notifications are raised. The next
            // visit starts again on page 1 of the Owned tab, with ForceLoad set.
            this.editions = null;
            this.emptyInfoToShow = null;

            this.pageNumber = 1;
            this.morePages = true;

            this.searchText = null;

            this.lastPress = 0;
            this.cancellationTokenSource = null;
            this.cancellationTokenSourceForAwait = null;

            this.Mode = CommonEnums.BoxEditions.Owned;

            this.ForceLoad = true;
        }

        public override Task<bool> CanGoBack()
        {
            return base.CanGoBack();
        }

        public void Initialize(CommonEnums.BoxEditions startTab)
        {
            // Sets the tab before Preload runs, since Preload sends Mode with its request.
            this.Mode = startTab;
        }

        public async override Task<bool> Preload(bool refresh)
        {
            // Starts from page 1 whatever the refresh argument is, and that argument is not read
            // here. IsBusy is left set for Load to clear, and the result is false when the request
            // gave no data.
            this.preloadData = null;
            this.pageNumber = 1;

            this.IsBusy = true;

            await this.ExecuteAndWaitForLoad(async () =>
                    this.preloadData = await this.WebApiProvider.GetBoxEditionsAsync(this.Mode, this.pageNumber)
                );

            return this.preloadData != null;
        }

        public override void Load()
        {
            // Reads preloadData.Items without a null check, so it depends on Preload having
            // returned true. A non-empty first page fills Editions; otherwise the empty-state
            // message for the current tab is shown and morePages is left as it was.
            if (this.preloadData.Items != null && this.preloadData.Items.Any())
            {
                this.Editions = new RangeEnabledObservableCollection<BoxEdition>(this.preloadData.Items);
                this.morePages = this.preloadData.MorePages;
            }
            else
            {
                this.EmptyInfoToShow = this.BuildEmptyInfoMessage();
            }

            this.IsBusy = false;

            this.preloadData = null;
        }

        private async Task AddEditionCommandExecute(BoxEdition edition)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                // The handler is subscribed before the popup opens and removes itself on the first
                // message, whether or not that message carries an edition. A non-null result marks
                // the matching edition in the list as added and posts REFRESH_MY_BOX to the
                // mailbox service.
                MessagingCenter.Subscribe<AddBoxSeriePopupViewModel, MyBoxEdition>(this, "addBoxSerie", (sender, response) =>
                {
                    if (response != null)
                    {
                        var boxEditionFound = this.editions.FirstOrDefault(e => e.Id == response.Id);
                        if (boxEditionFound != null)
                        {
                            boxEditionFound.AddedToBox = true;
                        }

                        this.mailboxService.Add("REFRESH_MY_BOX", true);
                    }

                    MessagingCenter.Unsubscribe<AddBoxSeriePopupViewModel, MyBoxEdition>(this, "addBoxSerie");
                });

                await this.NavigationService.PushPopupAsync<AddBoxSeriePopupViewModel>((vm) =>
                {
                    vm.Initialize(edition);
                });

               // The flag is cleared once PushPopupAsync returns, while the subscription above
               // stays active until the popup sends its message.
               this.IsSilentlyBusy = false;
            }
        }

        private async Task NavigateToEditionCommandExecute(BoxEdition edition)
        {
            if (!this.IsSilentlyBusy)
            {
                this.IsSilentlyBusy = true;

                await this.NavigationService.PushAsync<SerieDetailViewModel>((vm) =>
                {
                    // The detail page's header is built from the edition's id, cover and title
                    // with TypeId 0, and ForceLoad is set on the detail view model.
                    vm.SerieHeader = new CollectionItem { Id = edition.Id, Image = edition.Cover, Title = edition.Title, TypeId = 0 };
                    vm.ForceLoad = true;
                });

                this.IsSilentlyBusy = false;
            }
        }

        private async Task LoadMoreItemsCommandExecute()
        {
            // Starts null; a failed request leaves it null, which the check below covers.
            IEnumerableWithCount<BoxEdition> collectionWithCount = null;

            if (this.morePages && !this.IsBusy)
            {
                // The page number is raised before the request and lowered again if it fails, so
                // that page is requested again on the next call.
                this.pageNumber++;

                await this.ExecuteInternetBoundAsync(async () =>
                    collectionWithCount = await this.WebApiProvider.GetBoxEditionsAsync(this.Mode, this.pageNumber, this.searchText?.Trim())
                    );

                if (collectionWithCount != null)
                {
                    // morePages comes from the response even when that page has no items, and any
                    // items are appended to Editions in one AddRange call.
                    this.morePages = collectionWithCount.MorePages;
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        this.Editions.AddRange(collectionWithCount.Items);
                    }
                }
                else
                {
                    this.pageNumber--;
                }
            }
        }

        private async Task SelectedTabCommandExecute(string tabName)
        {
            // A tab name that does not parse to a BoxEditions value is ignored. A valid one
            // switches Mode and reloads from page 1, keeping the current search text.
            if (Enum.TryParse(tabName, out CommonEnums.BoxEditions boxEditionsTab))
            {
                this.Mode = boxEditionsTab;
                await this.ReloadEditions(this.searchText);
            }
        }

        private async Task ReloadEditions(string search = null)
        {
            // Skipped entirely while IsBusy is set. Editions and EmptyInfoToShow are cleared
            // first, so a null response leaves the screen empty.
            if (!this.IsBusy)
            {
                this.Editions = null;
                this.EmptyInfoToShow = null;

                this.pageNumber = 1;

                // The search is trimmed before the request, so "  bat " is sent as "bat"; a search
                // that is still non-empty makes an empty result show the generic message.
                search = search?.Trim();

                await this.ExecuteInternetBoundAsync(async () =>
                {
                    var response = await this.WebApiProvider.GetBoxEditionsAsync(this.Mode, this.pageNumber, search);

                    if (response != null)
                    {
                        this.morePages = response.MorePages;
                        if (response.Items != null && response.Items.Any())
                        {
                            this.Editions = new RangeEnabledObservableCollection<BoxEdition>(response.Items);
                        }
                        else
                        {
                            this.EmptyInfoToShow = this.BuildEmptyInfoMessage(search);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// A non-empty search always gives the generic message. Otherwise the message depends on
        /// Mode, and only Owned comes with an image; for example, no search with Mode Wanted gives
        /// the wanted-collections texts.
        /// </summary>
        private EmptyInfo BuildEmptyInfoMessage(string search = null)
        {
            EmptyInfo info = null;

            if (!string.IsNullOrEmpty(search))
            {
                info = new EmptyInfo { Title = Strings.Strings.EmptyTitleDefault, Message = Strings.Strings.EmptyMessageDefault, Image = null };
            }
            else
            {
                switch (Mode)
                {
                    case CommonEnums.BoxEditions.Owned:
                        info = new EmptyInfo { Title = Strings.Strings.BoxAllCollectionsAdded, Message = Strings.Strings.BoxAllCollectionsAddedDescription, Image = "box_all_series_added.png" };
                        break;

                    case CommonEnums.BoxEditions.Wanted:
                        info = new EmptyInfo { Title = Strings.Strings.BoxWantedCollectionsEmptyTitle, Message = Strings.Strings.BoxWantedCollectionsEmptyDescription, Image = null };
                        break;

                    case CommonEnums.BoxEditions.New:
                        info = new EmptyInfo { Title = Strings.Strings.BoxNewCollectionsEmptyTitle, Message = Strings.Strings.BoxNewCollectionsEmptyDescription, Image = null };
                        break;

                    default:
                        info = new EmptyInfo { Title = Strings.Strings.EmptyTitleDefault, Message = Strings.Strings.EmptyMessageDefault, Image = null };
                        break;
                }
            }

            return info;
        }

        #region Search Methods

        private async void SearchEditionCall()
        {
            // ct keeps its default value on the later-keystroke path, and
            // SearchEditionWaitingToken replaces the token it receives there.
            var ct = new CancellationToken();

            try
            {
                // The first keystroke since the last clear posts a reload to the main thread
                // straight away. Each later one cancels the previous wait and starts a new wait on
                // a worker thread.
                if (this.lastPress == 0)
                {
                    this.cancellationTokenSource = new CancellationTokenSource();
                    ct = this.cancellationTokenSource.Token;

                    this.lastPress = CommonFunctions.GetEpochDateMiliSeconds(DateTime.Now);

                    Device.BeginInvokeOnMainThread(() => this.SearchEditionCallToken(ct));
                }
                else
                {
                    this.lastPress = CommonFunctions.GetEpochDateMiliSeconds(DateTime.Now);

                    // Cancel the last Task to wait for a new last one
                    if (this.cancellationTokenSourceForAwait != null)
                    {
                        this.cancellationTokenSourceForAwait.Cancel();
                    }

                    this.cancellationTokenSourceForAwait = new CancellationTokenSource();
                    var ctForAwait = this.cancellationTokenSourceForAwait.Token;

                    // Task.Run also gets ctForAwait, so a wait that is cancelled before it starts
                    // never runs and the await throws into the catch below.
                    await Task.Run(() => this.SearchEditionWaitingToken(ctForAwait, ct), ctForAwait);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Cancelling the wait makes Task.Delay throw, which ends this call in the catch without a
        /// reload. A wait that completes replaces the reload token source and posts the reload with
        /// the new token.
        /// </summary>
        private async void SearchEditionWaitingToken(CancellationToken ctForAwait, CancellationToken ctForCall)
        {
            try
            {
                // Check for cancellation token
                ctForAwait.ThrowIfCancellationRequested();

                // Wait until no other task cancels this last task
                if (!ctForAwait.IsCancellationRequested)
                {
                    // The time that the user is asked to wait if he don't add a new letter
                    await Task.Delay(CommonSettings.MILISECONDS_TO_WAIT_SEARCH, ctForAwait);
                }

                // Cancel the last task to execute the query
                if (this.cancellationTokenSource != null)
                {
                    this.cancellationTokenSource.Cancel();
                }

                // New task that execute the query and cancel it if the word is not the last one
                this.cancellationTokenSource = new CancellationTokenSource();
                ctForCall = this.cancellationTokenSource.Token;

                // If no cancellation is requested for the task to await, I will execute the query task until it doesn't have anoher task to cancel him
                if (!this.cancellationTokenSourceForAwait.IsCancellationRequested && !this.cancellationTokenSource.IsCancellationRequested)
                {
                    Device.BeginInvokeOnMainThread(() => this.SearchEditionCallToken(ctForCall));
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// The reload is awaited in full before the token is checked, so a cancellation only takes
        /// effect after ReloadEditions returns; ReloadEditions itself does nothing while IsBusy is
        /// set.
        /// </summary>
        private async void SearchEditionCallToken(CancellationToken ct)
        {
            try
            {
                await this.ReloadEditions(this.searchText);

                // Check for cancellation token -> If is request will pass direct to catch block.
                ct.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
            }
        }

        #endregion //! Search Methods
    }
}
