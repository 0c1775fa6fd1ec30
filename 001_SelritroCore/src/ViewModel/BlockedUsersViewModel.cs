/*
 * Lists the users the current user has blocked, loaded page by page from the web API. The user can
 * open a blocked user's profile or unblock them after confirming. Preload fetches the page in
 * pageNumber, and Load shows it, or shows the server's empty-state info when the page has no
 * users. LoadMoreItemCommand appends later pages on the main thread while the server reports more,
 * and it creates the collection if the first page was empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class BlockedUsersViewModel : ViewModelBase
    {
        #region Private members
        private readonly IDialogService dialogService;

        /// <summary>
        /// The next page to request. LoadMoreItemCommand raises it and lowers it again when a
        /// request fails. Preload does not reset it.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Holds the first page between Preload and Load. Load dereferences it, so Load must run
        /// only after Preload returned true.
        /// </summary>
        private IEnumerableWithCount<UserBlocked> preloadData;

        private RangeEnabledObservableCollection<UserBlocked> blockedUsers;

        private bool morePages;

        /// <summary>
        /// Empty-state content shown when the first page has no users.
        /// </summary>
        private EmptyInfo emptyInfoToShow;

        private Command loadMoreItemCommand;
        private Command<UserBlocked> itemSelectedCommand;
        private Command<UserBlocked> unblockCommand;
        #endregion

        #region Public properties

        public RangeEnabledObservableCollection<UserBlocked> BlockedUsers
        {
            get => blockedUsers;
            set
            {
                blockedUsers = value;
                RaisePropertyChanged(nameof(BlockedUsers));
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
        /// The commands are exposed as read-only properties over fields that InitializeCommands
        /// sets once.
        /// </summary>
        public Command LoadMoreItemCommand
        {
            get
            {
                return loadMoreItemCommand;
            }
        }

        public Command ItemSelectedCommand
        {
            get
            {
                return itemSelectedCommand;
            }
        }

        public Command UnblockCommand
        {
            get
            {
                return unblockCommand;
            }
        }
        #endregion

        #region Constructor
        public BlockedUsersViewModel()
        {
            InitializeCommands();
            dialogService = DependencyService.Get<IDialogService>();
        }
        #endregion

        #region Private methods
        private void InitializeCommands()
        {
            loadMoreItemCommand = new Command(async () => await LoadMoreItemCommandExecute());
            itemSelectedCommand = new Command<UserBlocked>(async selectedItem => await ItemSelectedCommandExecute(selectedItem));
            unblockCommand = new Command<UserBlocked>(async user => await UnblockCommandExecute(user));
        }

        public override async Task<bool> Preload(bool refresh)
        {
            await ExecuteAndWaitForLoad(async () => preloadData = await WebApiProvider.GetBlockedUsersAsync(pageNumber));

            return preloadData != null;
        }

        public override void Load()
        {
            // A page with a null or empty Items list falls through to the empty-state check. If
            // EmptyInfo is also null, neither property changes.
            if (preloadData.Items != null && preloadData.Items.Any())
            {
                BlockedUsers = new RangeEnabledObservableCollection<UserBlocked>(preloadData.Items);
            }
            else if (preloadData.EmptyInfo != null)
            {
                // A new EmptyInfo is built from the response's title, image and message rather
                // than reusing that object.
                EmptyInfoToShow = new EmptyInfo
                {
                    Title = preloadData.EmptyInfo.Title,
                    Image = preloadData.EmptyInfo.Image,
                    Message = preloadData.EmptyInfo.Message,
                };
            }

            morePages = preloadData.MorePages;

            IsBusy = false;

            preloadData = null;
        }

        private async Task LoadMoreItemCommandExecute()
        {
            if (morePages && !IsBusy)
            {
                // Raised before the request and rolled back if the request fails.
                pageNumber++;

                IEnumerableWithCount<UserBlocked> collectionWithCount = null;

                await ExecuteInternetBoundAsync(async () => { collectionWithCount = await WebApiProvider.GetBlockedUsersAsync(pageNumber); });

                // Rolls back the page number so the same page is requested on the next scroll. For
                // example, if page 2 fails, pageNumber returns to 1 and the next call asks for 2
                // again.
                if (collectionWithCount == null)
                {
                    pageNumber--;
                }

                if (collectionWithCount != null)
                {
                    morePages = collectionWithCount.MorePages;

                    if (collectionWithCount.Items != null)
                    {

                        // blockedUsers is null when the first page had no users, so the collection
                        // is created from this page instead of being appended to.
                        if (blockedUsers != null)
                        {
                            // Collection changes are posted to the main thread, where bound UI
                            // collections are updated.
                            Device.BeginInvokeOnMainThread(() => blockedUsers.AddRange(collectionWithCount.Items));
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                BlockedUsers = new RangeEnabledObservableCollection<UserBlocked>(collectionWithCount.Items);
                            });
                        }
                    }
                }
            }
        }

        private async Task ItemSelectedCommandExecute(UserBlocked selectedItem)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                await NavigationService.PushAsync<UserProfileViewModel>(vm =>
                {
                    vm.UserId = selectedItem.Id;
                    vm.ForceLoad = true;
                });

                IsSilentlyBusy = false;
            }
        }

        private async Task UnblockCommandExecute(UserBlocked user)
        {
            if (!IsSilentlyBusy)
            {
                // The confirmation dialog is shown before IsSilentlyBusy is set, so the flag only
                // covers the unblock request itself.
                CommonEnums.MessageBoxResult result = await dialogService.ShowExtendedDialogAsync(
                    Strings.Strings.Unblock,
                    string.Format(Strings.Strings.UnblockConfirmation, user.NickName),
                    CommonEnums.MessageBoxButton.OKCancel,
                    Strings.Strings.Unblock,
                    "Yes",
                    "No",
                    Strings.Strings.Cancel);

                if (result == CommonEnums.MessageBoxResult.OK)
                {
                    IsSilentlyBusy = true;
                    // The user is marked as unblocked locally before the request is sent.
                    user.IsBlocked = false;
                    await ExecuteInternetBoundWithoutIsBusyAsync(async () => await WebApiProvider.UnblockUserAsync(user.Id));
                    IsSilentlyBusy = false;
                }
            }
        }
        #endregion
    }
}
