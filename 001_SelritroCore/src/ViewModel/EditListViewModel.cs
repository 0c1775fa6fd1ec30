/*
 * Edits a user list's title, type, description, privacy and ranking, then saves or deletes it
 * through the web API. Setting UpdatedList snapshots its fields into initialList and selects the
 * matching ListTypes entry. HasUnsavedChanges compares the current values against that snapshot,
 * so CanGoBack can ask before discarding edits. The description is edited on a modal
 * EditLargeTextViewModel whose result arrives through MessagingCenter. A successful save posts the
 * updated list under REFRESH_LIST_INFO in the mailbox and goes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class EditListViewModel : ViewModelBase
    {
        readonly IMailboxService mailboxService;
        readonly IDialogService dialogService;
        readonly IFirebaseAnalyticService firebaseAnalyticsService;

        public EditListViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            mailboxService = DependencyService.Get<IMailboxService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            List<ListTypeItem> typeItems = new List<ListTypeItem>();
            // Builds one entry for each ListType value and uses an empty name where
            // GetListTypeName returns null.
            foreach (ListType type in Enum.GetValues(typeof(ListType)))
            {
                typeItems.Add(new ListTypeItem() { Type = type, Name = CommonFunctions.GetListTypeName(type) ?? "" });
            }

            ListTypes = typeItems;

            InitializeCommands();
        }

        /// <summary>
        /// A separate copy of the values UpdatedList had when it was assigned, so later edits to
        /// updatedList leave it unchanged.
        /// </summary>
        UpdatedUserList initialList;

        UpdatedUserList updatedList;
        public UpdatedUserList UpdatedList
        {
            get
            {
                return updatedList;
            }

            set
            {
                updatedList = value;
                initialList = new UpdatedUserList() { Id = updatedList.Id, Title = updatedList.Title, Type = updatedList.Type, Description = updatedList.Description, IsPrivate = updatedList.IsPrivate, IsRanked = updatedList.IsRanked };

                // If no entry's Type matches updatedList.Type, SelectedType becomes null.
                SelectedType = ListTypes.Where(t => (int)t.Type == updatedList.Type).FirstOrDefault();

                RaisePropertyChanged("UpdatedList");
            }
        }

        ListTypeItem selectedType;
        public ListTypeItem SelectedType
        {
            get { return selectedType; }
            set
            {
                selectedType = value;
                RaisePropertyChanged("SelectedType");
            }
        }

        /// <summary>
        /// Non-null only after a successful save; together with deletedList it turns off the
        /// unsaved-changes prompt once the list is saved or deleted.
        /// </summary>
        int? updatedListId;
        bool deletedList;

        List<ListTypeItem> listTypes;
        public List<ListTypeItem> ListTypes
        {
            get { return listTypes; }
            set
            {
                listTypes = value;
                RaisePropertyChanged("ListTypes");
            }
        }

        public Command ShowDescriptionEditViewCommand { get; private set; }

        public Command UpdateListCommand { get; private set; }

        public Command DeleteListCommand { get; private set; }

        private void InitializeCommands()
        {
            ShowDescriptionEditViewCommand = new Command(async () => { await ShowDescriptionEditViewcommandExecute(); });
            UpdateListCommand = new Command(async () => { await UpdateListCommandExecute(); });
            DeleteListCommand = new Command(async () => { await DeleteListCommandExecute(); });
        }

        public override void ClearBindingContext()
        {
            initialList = null;
            updatedList = null;
            selectedType = null;
            updatedListId = null;
            deletedList = false;
        }
        
        public override async Task<bool> Preload(bool refresh)
        {
            // No data is fetched here, because the list arrives through UpdatedList.
            ForceLoad = false;

            return await Task.FromResult(false);
        }

        public override async Task<bool> CanGoBack()
        {
            if (HasUnsavedChanges())
            {
                // Choosing OK discards the edits and allows leaving, while cancel keeps the user
                // on the page.
                return await dialogService.ShowExtendedDialogAsync(Strings.Strings.EditList, Strings.Strings.LoseChangesWarning, MessageBoxButton.OKCancel, Strings.Strings.LoseChangesOk, "Yes", "No", Strings.Strings.LoseChangesCancel) == MessageBoxResult.OK;
            }

            return await Task.FromResult(true);
        }

        #region Commands Implementations

        private async Task UpdateListCommandExecute()
        {
            if (!IsBusy)
            {
                // A null or empty title stops here with a dialog, before any request is sent.
                if (string.IsNullOrEmpty(updatedList.Title))
                {
                    await dialogService.ShowDialogAsync(Strings.Strings.NewList, Strings.Strings.NewListNoTitleError, Strings.Strings.Ok);

                    return;
                }

                // Each tab, newline or carriage return becomes a space, so "My\r\nList" becomes
                // "My  List" with two spaces.
                updatedList.Title = Regex.Replace(updatedList.Title, "\\t|\\n|\\r", " ");
                // The picker's choice is copied into the outgoing object only at save time; before
                // that, HasUnsavedChanges reads selectedType directly.
                updatedList.Type = (int)selectedType.Type;

                await ExecuteInternetBoundAsync(async () => { updatedListId = await WebApiProvider.UpdateListInfoAsync(updatedList); });

                if (updatedListId != null)
                {
                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.UpdateListInfo, null);
                    mailboxService.Add("REFRESH_LIST_INFO", updatedList);
                    // updatedListId is already set by this point, so HasUnsavedChanges reports
                    // false while navigating away.
                    await GoBack();
                }
                else
                {
                    await dialogService.ShowDialogAsync(Strings.Strings.NewList, Strings.Strings.ApiResultErrorDefault, Strings.Strings.Ok);
                }
            }
        }

        private async Task DeleteListCommandExecute()
        {
            if (!IsBusy)
            {
                if (await dialogService.ShowExtendedDialogAsync(Strings.Strings.DeleteList, Strings.Strings.DeleteListConfirmation, MessageBoxButton.OKCancel, Strings.Strings.Remove, "Yes", "No", Strings.Strings.Cancel) == MessageBoxResult.OK)
                {
                    bool deleteSucceeded = false;
                    // deleteSucceeded stays false if the request does not complete, which leads to
                    // the error dialog below.
                    await ExecuteInternetBoundAsync(async () => { deleteSucceeded = await WebApiProvider.DeleteListAsync(updatedList.Id); });

                    if (!deleteSucceeded)
                    {
                        await dialogService.ShowDialogAsync(Strings.Strings.DeleteList, Strings.Strings.ApiResultErrorDefault, Strings.Strings.Ok);

                        return;
                    }

                    firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.DeleteList, null);

                    // Set before popping so that HasUnsavedChanges reports no pending edits for
                    // the deleted list.
                    deletedList = true;
                    await NavigationService.PopAsync(1);
                }
            }
        }

        private async Task ShowDescriptionEditViewcommandExecute()
        {
            // The flag stops a second tap from subscribing twice and pushing a second editor.
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The handler is subscribed before the push so the editor's reply is not missed.
                // It unsubscribes after the first message, so each push takes exactly one reply. A
                // null reply from going back keeps the current description.
                MessagingCenter.Subscribe(this, EditLargeTextViewModel.EDIT_LARGE_TEXT_MESSAGE, (EditLargeTextViewModel sender, string description) =>
                {
                    if (description != null)
                    {
                        UpdatedList.Description = description;
                    }

                    MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, EditLargeTextViewModel.EDIT_LARGE_TEXT_MESSAGE);
                });

                await NavigationService.PushModalAsync<EditLargeTextViewModel>(vm =>
                {
                    vm.Title = Strings.Strings.ListDescriptionTitle;
                    vm.Placeholder = Strings.Strings.ListDescriptionPlaceholder;
                    // The editor opens with the current description and keeps its default
                    // MaxLength of 1000.
                    vm.DefaultText = UpdatedList.Description;
                });

                // Cleared once PushModalAsync returns.
                IsSilentlyBusy = false;
            }
        }

        #endregion

        private bool HasUnsavedChanges()
        {
            // False once the list is saved or deleted. Otherwise true if any of the five fields
            // differs from the snapshot; changing only IsPrivate from false to true is enough.
            return updatedListId == null && !deletedList && (
                updatedList.Title != initialList.Title ||
                (int)selectedType.Type != initialList.Type ||
                updatedList.Description != initialList.Description ||
                updatedList.IsPrivate != initialList.IsPrivate ||
                updatedList.IsRanked != initialList.IsRanked);
        }
    }
}
