/*
 * Backs a page that lists comics pending for the reading list, fetched from the web API one page
 * at a time. Preload fetches the current page into preloadData, Load then turns it into the bound
 * collection, and LoadMoreItemCommand appends further pages while the server reports more.
 * Selecting items keeps their edition ids in comicsToAdd, and the ComicSelected and
 * SelectionCleared events fire when that list goes from empty to non-empty and back. The add and
 * mark-read commands send those ids to the server, check IsSilentlyBusy before starting, and post
 * REFRESH_READING_LIST to the mailbox service.
 */
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class ReadingListPendingViewModel : ViewModelBase
    {
        private readonly IMailboxService mailboxService;
        private readonly IDialogService dialogService;
        private readonly IFirebaseAnalyticService firebaseAnalyticsService;

        /// <summary>
        /// Holds the result of Preload until Load consumes it; Load sets it back to null after
        /// copying the items.
        /// </summary>
        private IEnumerableWithCount<ReadingListComic> preloadData;
        /// <summary>
        /// Last MorePages flag from the server; LoadMoreItemCommand does nothing while it is false.
        /// </summary>
        private bool morePages;
        /// <summary>
        /// Edition ids of the selected comics, appended in selection order; ClearBindingContext
        /// creates a fresh list.
        /// </summary>
        private List<int> comicsToAdd;
        /// <summary>
        /// One-based page to request; raised by LoadMoreItemCommandExecute and reset to 1 by
        /// ClearBindingContext.
        /// </summary>
        private int pageNumber = 1;

        #region events

        /// <summary>
        /// Raised when the selection goes from empty to at least one comic, not on every further
        /// selection.
        /// </summary>
        public EventHandler ComicSelected;
        /// <summary>
        /// Raised when the selection becomes empty, whether by deselecting, by the clear command,
        /// or after comics are marked read.
        /// </summary>
        public EventHandler SelectionCleared;

        #endregion

        public ReadingListPendingViewModel()
        {
            // The three services are resolved as global instances from DependencyService.
            mailboxService = DependencyService.Get<IMailboxService>(DependencyFetchTarget.GlobalInstance);
            dialogService = DependencyService.Get<IDialogService>(DependencyFetchTarget.GlobalInstance);
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>(DependencyFetchTarget.GlobalInstance);
            InitializeCommands();
        }

        #region properties

        private RangeEnabledObservableCollection<ReadingListComic> pendingComicsList;
        public RangeEnabledObservableCollection<ReadingListComic> PendingComicsList
        {
            get => pendingComicsList;
            set
            {
                pendingComicsList = value;
                RaisePropertyChanged(nameof(PendingComicsList));
            }
        }

        private string selectedItemsText;
        public string SelectedItemsText
        {
            get => selectedItemsText;
            set
            {
                selectedItemsText = value;
                RaisePropertyChanged(nameof(SelectedItemsText));
            }
        }

        private bool isComicSelected;
        public bool IsComicSelected
        {
            get => isComicSelected;
            set
            {
                isComicSelected = value;
                RaisePropertyChanged(nameof(IsComicSelected));
            }
        }

        public string AddButtonText => Strings.Strings.Add.ToUpper();

        private bool emptyMessage;
        public bool EmptyMessage
        {
            get => emptyMessage;
            set
            {
                emptyMessage = value;
                RaisePropertyChanged(nameof(EmptyMessage));
            }
        }

        private bool showLoader;
        public bool ShowLoader
        {
            get => showLoader;
            set
            {
                showLoader = value;
                RaisePropertyChanged(nameof(ShowLoader));
            }
        }
        #endregion

        #region commands

        public Command LoadMoreItemCommand { get; private set; }
        public Command<ReadingListComic> SelectItemCommand { get; private set; }
        public Command ClearSelectionCommand { get; private set; }
        public Command AddToReadingListCommand { get; private set; }
        public Command SetAsReadCommand { get; private set; }

        private void InitializeCommands()
        {
            LoadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            SelectItemCommand = new Command<ReadingListComic>(i => SelectItemCommandExecute(i));
            ClearSelectionCommand = new Command(() => ClearSelectionCommandExecute());
            AddToReadingListCommand = new Command(async () => await AddToReadingListCommandExecute());
            SetAsReadCommand = new Command(async () => await SetAsReadCommandExecute());
        }
        #endregion

        #region public override methods

        /// <summary>
        /// Resets selection and paging so the page starts again at page 1 with nothing selected,
        /// and the next Preload fetches the first page.
        /// </summary>
        public override void ClearBindingContext()
        {
            PendingComicsList = null;
            SelectedItemsText = string.Empty;
            IsComicSelected = false;
            comicsToAdd = new List<int>();
            pageNumber = 1;
        }

        /// <summary>
        /// Reports that a refresh is needed on every call.
        /// </summary>
        public override bool NeedRefresh() => true;

        /// <summary>
        /// IsBusy is set on the main thread here and cleared only by Load; the result is false when
        /// the fetch left preloadData null.
        /// </summary>
        public override async Task<bool> Preload(bool refresh)
        {
            Device.BeginInvokeOnMainThread(() => IsBusy = true);
            await ExecuteAndWaitForLoad(async () =>
            {
                preloadData = await WebApiProvider.GetReadingListPendingAsync(pageNumber);
            });

            return preloadData != null;
        }

        public override void Load() //update UI
        {
            // The whole collection is replaced rather than added to, so items from earlier pages
            // are dropped; EmptyMessage turns on when this page has no items.
            if (preloadData.Items != null)
            {
                PendingComicsList = new RangeEnabledObservableCollection<ReadingListComic>(preloadData.Items);
                EmptyMessage = PendingComicsList.Count == 0;
                morePages = preloadData.MorePages;
                preloadData = null;
            }
            IsBusy = false;
        }

        public override void Refresh()
        {
            Load();
        }

        #endregion

        #region private methods

        private async Task LoadMoreItemCommandExecute()
        {
            IEnumerableWithCount<ReadingListComic> collectionWithCount = null;

            // The guard on IsBusy keeps a second load from starting while a page is loading. The
            // page number is raised before the request and lowered again if the request fails.
            if (morePages && !IsBusy)
            {
                // For example, after the first page pageNumber is 1; this request asks for page 2,
                // and if it returns null pageNumber goes back to 1 so the next attempt asks for
                // page 2 again.
                pageNumber = pageNumber + 1;

                await ExecuteInternetBoundAsync(async () =>
                {
                    collectionWithCount = await WebApiProvider.GetReadingListPendingAsync(pageNumber);
                });

                if (collectionWithCount != null)
                {
                    // morePages takes the server's flag even when the page has no items, so an
                    // empty last page still stops further loads.
                    morePages = collectionWithCount.MorePages;

                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        // Items are appended on the main thread because the collection is bound to
                        // the UI.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            PendingComicsList.AddRange(collectionWithCount.Items);
                        });
                    }
                }
                else
                {
                    pageNumber--;
                }
            }
        }

        private void SelectItemCommandExecute(ReadingListComic c)
        {
            // The comic's own IsSelected flag, not this command, decides whether its id is added
            // or removed.
            if (c.IsSelected)
            {
                comicsToAdd.Add(c.IdEdition);
            }
            else
            {
                comicsToAdd.Remove(c.IdEdition);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (comicsToAdd.Count > 0)
                {
                    if (!IsComicSelected)
                    {
                        IsComicSelected = true;
                        ComicSelected?.Invoke(this, EventArgs.Empty);
                    }

                    // One selection uses the singular text; two or more format the count into
                    // SelectedItems, so three selections insert 3.
                    if (comicsToAdd.Count == 1)
                    {
                        SelectedItemsText = Strings.Strings.SelectedItem;
                    }
                    else
                    {
                        SelectedItemsText = string.Format(Strings.Strings.SelectedItems, comicsToAdd.Count);
                    }
                }
                else
                {
                    IsComicSelected = false;
                    SelectionCleared?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        private void ClearSelectionCommandExecute()
        {
            // Ignored while an add or mark-read action is running, so the ids those actions send
            // are not cleared during the request.
            if (!IsSilentlyBusy)
            {
                // Unsetting IsSelected here does not go through SelectItemCommand, which is why
                // comicsToAdd is cleared separately below.
                foreach (ReadingListComic comic in PendingComicsList)
                {
                    if (comic.IsSelected)
                    {
                        comic.IsSelected = false;
                    }
                }
                comicsToAdd.Clear();
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsComicSelected = false;
                    SelectionCleared?.Invoke(this, EventArgs.Empty);
                });
            }
        }

        private async Task AddToReadingListCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;
                // we are only going to add the comics from the server side
                // no need to reload the list, as the items are already in loaded in the previous reading list view

                if (comicsToAdd.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() => ShowLoader = true);
                    // More than one id goes through the batch call; exactly one uses the
                    // single-item call with comicsToAdd[0].
                    if (comicsToAdd.Count > 1)
                    {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                            await WebApiProvider.AddToReadingListBatch(comicsToAdd));

                    }
                    else
                    {
                        await ExecuteInternetBoundWithoutIsBusyAsync(async () =>
                            await WebApiProvider.AddToReadingList(comicsToAdd[0]));
                    }

                    // The count for the second mailbox entry is read before comicsToAdd is cleared
                    // two lines below.
                    mailboxService.Add("REFRESH_READING_LIST", true);
                    mailboxService.Add("ADDED_COMICS_TO_READING_LIST_TEMPORARY", comicsToAdd.Count);
                    comicsToAdd.Clear();

                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.AddToReadingList, null);

                    // Released before navigating back; the reset after this block also covers the
                    // case where nothing was selected.
                    IsSilentlyBusy = false;
                    await GoBack();
                    Device.BeginInvokeOnMainThread(() => ShowLoader = false);
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task SetAsReadCommandExecute()
        {
            // Does nothing when another action is running or no comic is selected.
            if (!IsSilentlyBusy && comicsToAdd.Count > 0)
            {
                IsSilentlyBusy = true;

                // The loader is shown before the dialog and hidden at the end of the block
                // whatever the user answers.
                Device.BeginInvokeOnMainThread(() => ShowLoader = true);

                MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(string.Empty,
                    string.Format(Strings.Strings.BatchSeriesAsReadConfirmation, comicsToAdd.Count),
                    MessageBoxButton.YesNo,
                    "OK", Strings.Strings.BatchSeriesAsReadConfirmationOk, Strings.Strings.BatchSeriesAsReadConfirmationCancel, "Cancel");

                // Any result other than No counts as confirmation.
                if (!result.Equals(MessageBoxResult.No))
                {
                    // The batch carries the selected edition ids as EditionsId.
                    ReadOwnedComicsBatch editionList = new ReadOwnedComicsBatch() { EditionsId = comicsToAdd };

                    bool success = false;
                    await ExecuteInternetBoundWithoutIsBusyAsync(
                        async () => success = await WebApiProvider.ReadSeriesOwnedComicsAsync(editionList));

                    // On failure the selection and the list stay as they were.
                    if (success)
                    {
                        // The reading list counts the comics left out of it, so it must reload.
                        mailboxService.Add("REFRESH_READING_LIST", true);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Removes the marked comics from the visible list by edition id; the
                            // matches are copied to a list first so the collection is not
                            // enumerated while it changes.
                            pendingComicsList.RemoveRange(
                                 pendingComicsList.Where(x => comicsToAdd.Contains(x.IdEdition)).ToList()
                               );

                            comicsToAdd.Clear();
                            IsComicSelected = false;
                            SelectionCleared?.Invoke(this, EventArgs.Empty);
                        });
                    }
                }

                Device.BeginInvokeOnMainThread(() => ShowLoader = false);
                IsSilentlyBusy = false;
            }
        }
        #endregion
    }
}
