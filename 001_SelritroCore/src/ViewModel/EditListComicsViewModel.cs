/*
 * Loads a list's comics from the web API one page at a time, lets the user remove or reorder them,
 * and saves the whole list when the user leaves. Preload fetches the first page into preloadData,
 * and Load moves it into ListIssues. LoadMoreItemCommand appends later pages while morePages is
 * set and no fetch is running. Removing and reordering only set hasUnsavedChanges. CanGoBack then
 * sends the list through UpdateListComics and allows leaving only if that save returns an id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class EditListComicsViewModel : ViewModelBase
    {
        readonly IDialogService dialogService;
        readonly IMailboxService mailboxService;
        readonly IFirebaseAnalyticService firebaseAnalyticsService;

        public EditListComicsViewModel()
        {
            // Services are resolved once here and used by the save and remove paths.
            dialogService = DependencyService.Get<IDialogService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            InitializeCommands();
        }

        public const string ShowDescriptionEditViewPropertyName = "ShowDescriptionEditView";

        /// <summary>
        /// Pages start at 1; each successful LoadMoreItem advances this after fetching.
        /// </summary>
        int pageNumber = 1;
        /// <summary>
        /// Set by the caller before Preload; every web request in this class sends it.
        /// </summary>
        public int ListId;

        /// <summary>
        /// Holds the first page only between Preload and Load, and Load clears it again.
        /// </summary>
        IEnumerableWithCount<ListCollectionItem> preloadData;
        public IEnumerableWithCount<ListCollectionItem> PreloadData
        {
            get { return preloadData; }
            set
            {
                preloadData = value;
                RaisePropertyChanged("PreloadData");
            }
        }

        RangeEnabledObservableCollection<ListCollectionItem> listIssues;
        public RangeEnabledObservableCollection<ListCollectionItem> ListIssues
        {
            get { return listIssues; }
            set
            {
                listIssues = value;
                RaisePropertyChanged("ListIssues");
            }
        }

        /// <summary>
        /// Copied from the last successful response's MorePages flag; when false,
        /// LoadMoreItemCommand does nothing.
        /// </summary>
        bool morePages;
        /// <summary>
        /// Set by a removal or a reorder, and cleared only by a successful save or by
        /// ClearBindingContext.
        /// </summary>
        bool hasUnsavedChanges = false;

        /// <summary>
        /// True from the start of Preload until Load, and during each extra page fetch, so a second
        /// load-more request made during a fetch is ignored.
        /// </summary>
        bool isBusyPaging = false;
        public bool IsBusyPaging
        {
            get { return isBusyPaging; }
            set
            {
                isBusyPaging = value;
                RaisePropertyChanged("IsBusyPaging");
            }
        }

        Command loadMoreItemCommand;
        Command reorderListCommand;
        Command<ListCollectionItem> removeFromListCommand;

        public Command LoadMoreItemCommand
        {
            get { return loadMoreItemCommand; }
        }

        public Command ReorderListCommand
        {
            get { return reorderListCommand; }
        }

        public Command<ListCollectionItem> RemoveFromListCommand
        {
            get { return removeFromListCommand; }
        }

        void InitializeCommands()
        {
            loadMoreItemCommand = new Command(async () => { await LoadMoreItemCommandExecute(); });
            // Reordering does not touch ListIssues here; the command only records that there is
            // something to save.
            reorderListCommand = new Command(() => { ReorderListCommandExecute(); });
            removeFromListCommand = new Command<ListCollectionItem>(async (ListCollectionItem i) => { await RemoveFromListCommandExecute(i); });
        }

        public override void ClearBindingContext()
        {
            ListIssues = null;
            preloadData = null;
            // Resetting to 1 makes the next Preload start again from the first page.
            pageNumber = 1;
            morePages = false;
            hasUnsavedChanges = false;
        }

        public override async Task<bool> Preload(bool refresh)
        {
            IsBusyPaging = true;

            // Requests the page in pageNumber, which is 1 on a fresh or cleared view; the result
            // is false if the call left preloadData null.
            await ExecuteAndWaitForLoad(async () => { preloadData = await WebApiProvider.GetListIssuesAsync(ListId, 0, pageNumber); });

            return preloadData != null;
        }

        /// <summary>
        /// Carga esta view.
        /// </summary>
        public override void Load()
        {
            // Reads preloadData without a null check, so it relies on Preload having returned
            // true.
            ListIssues = new RangeEnabledObservableCollection<ListCollectionItem>(preloadData.Items);
            IsBusyPaging = false;
            morePages = preloadData.MorePages;
            preloadData = null;
        }

        public override async Task<bool> CanGoBack()
        {
            if (hasUnsavedChanges)
            {
                // Leaving waits on the save; a failed save shows an error and returns false, so
                // the page stays.
                return await UpdateListComics();
            }

            return await Task.FromResult(true);
        }

        #region Commands Implementations

        private async Task LoadMoreItemCommandExecute()
        {
            if (morePages && !IsBusyPaging)
            {
                IsBusyPaging = true;

                IEnumerableWithCount<ListCollectionItem> collectionWithCount = null;
                // Incremented only after a successful request, so a failed fetch retries the same
                // page.
                int nextPage = pageNumber + 1;
                await ExecuteInternetBoundWithoutIsBusyAsync(async () => { collectionWithCount = await WebApiProvider.GetListIssuesAsync(ListId, 0, nextPage); });

                // A null result leaves pageNumber and morePages unchanged. A non-null result with
                // no items still advances the page, so page 3 returning no items with MorePages
                // false stops paging.
                if (collectionWithCount != null)
                {
                    pageNumber = nextPage;
                    if (collectionWithCount.Items != null && collectionWithCount.Items.Any())
                    {
                        // The observable collection is changed on the main thread even though the
                        // fetch ran asynchronously.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ListIssues.AddRange(collectionWithCount.Items);
                        });
                    }

                    morePages = collectionWithCount.MorePages;
                }

                IsBusyPaging = false;
            }
        }

        private async Task RemoveFromListCommandExecute(ListCollectionItem li)
        {
            // When only one comic is left, a dialog refuses the removal, so this command can never
            // empty the list.
            if (listIssues.Count == 1)
            {
                await dialogService.ShowDialogAsync(Strings.Strings.RemoveFromListOnlyComicTitle, Strings.Strings.RemoveFromListOnlyComicAlert, Strings.Strings.Ok);
            }
            else
            {
                var result = await dialogService.ShowExtendedDialogAsync(Strings.Strings.RemoveComic, Strings.Strings.RemoveFromListAlert, MessageBoxButton.OKCancel, Strings.Strings.RemoveFromListOkButton, "Yes", "No", Strings.Strings.RemoveFromListCancelButton);
                if (result == MessageBoxResult.OK)
                {
                    // Only the local collection changes here; the server sees the removal at the
                    // next save.
                    ListIssues.Remove(li);

                    if (!hasUnsavedChanges)
                    {
                        hasUnsavedChanges = true;
                    }
                }
            }
        }

        private void ReorderListCommandExecute()
        {
            if (!hasUnsavedChanges)
            {
                hasUnsavedChanges = true;
            }
        }

        private async Task<bool> UpdateListComics()
        {
            int? updatedListId = null;
            // Sends a copy of ListIssues in its current order, together with pageNumber; a null id
            // means the save failed.
            await ExecuteInternetBoundAsync(async () => { updatedListId = await WebApiProvider.UpdateListComicsAsync(ListId, pageNumber, new List<ListCollectionItem>(ListIssues)); });

            if (updatedListId != null)
            {
                hasUnsavedChanges = false;
                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.UpdateListComics, null);
                // Leaves a flag under REFRESH_LIST_COMICS for code that reads the mailbox service.
                mailboxService.Add("REFRESH_LIST_COMICS", true);
            }
            else
            {
                await dialogService.ShowDialogAsync(Strings.Strings.NewList, Strings.Strings.ApiResultErrorDefault, Strings.Strings.Ok);
            }

            return updatedListId != null;
        }

        #endregion
    }
}
