/*
 * Builds a new user list that holds one comic, ComicId, and sends it to the API. The constructor
 * builds ListTypes from every ListType value. ClearBindingContext resets NewList and selects the
 * Personal type. CreateNewListCommand checks and cleans the title, posts the list, and on success
 * stores the returned Id, shows a toast, logs an analytics event and goes back. CanGoBack asks
 * before leaving while HasUnsavedChanges is true, and the stored Id makes that false.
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
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    using Strings = Selritro.Core.Strings.Strings;

    public class CreateNewListViewModel : ViewModelBase
    {
        /// <summary>
        /// Placed as the only entry of the list's Comics array when the list is created, so it must
        /// be set before the command runs.
        /// </summary>
        public int ComicId;

        readonly IDialogService dialogService;
        readonly IToastService toastService;
        readonly IFirebaseAnalyticService firebaseAnalyticsService;

        NewUserList newList;
        ListTypeItem selectedType;
        List<ListTypeItem> listTypes;

        public CreateNewListViewModel()
        {
            dialogService = DependencyService.Get<IDialogService>();
            toastService = DependencyService.Get<IToastService>();
            firebaseAnalyticsService = DependencyService.Get<IFirebaseAnalyticService>();

            var types = new List<ListTypeItem>();

            foreach (var item in Enum.GetValues(typeof(ListType)))
            {
                var type = (ListType)item;

                // A null name becomes an empty string, so every type still has text to show.
                types.Add(new ListTypeItem { Type = type, Name = CommonFunctions.GetListTypeName(type) ?? "" });
            }

            ListTypes = types;
            InitializeCommands();
        }

        #region PROPERTIES

        public NewUserList NewList
        {
            get => newList;
            set
            {
                newList = value;
                RaisePropertyChanged(nameof(NewList));
            }
        }

        public List<ListTypeItem> ListTypes
        {
            get => listTypes;
            set
            {
                listTypes = value;
                RaisePropertyChanged(nameof(ListTypes));
            }
        }

        public ListTypeItem SelectedType
        {
            get => selectedType;
            set
            {
                selectedType = value;
                RaisePropertyChanged(nameof(SelectedType));
            }
        }
        #endregion

        #region COMMANDS
        public Command CreateNewListCommand { get; private set; }

        void InitializeCommands()
        {
            CreateNewListCommand = new Command(async () => await CreateNewListCommandExecute());
        }
        #endregion

        #region OVERRIDE
        public override void ClearBindingContext()
        {
            ForceLoad = true;

            NewList = new NewUserList();
            // Personal is the reset type; HasUnsavedChanges counts any other choice as a change.
            SelectedType = ListTypes.Where(t => t.Type == ListType.Personal).FirstOrDefault();
        }

        public override async Task<bool> CanGoBack()
        {
            if (HasUnsavedChanges())
                return await dialogService.ShowExtendedDialogAsync(Strings.NewList, Strings.LoseChangesWarning, MessageBoxButton.OKCancel, Strings.LoseChangesOk, "Yes", "No", Strings.LoseChangesCancel) == MessageBoxResult.OK;

            // Wraps true in a completed task to match the async signature.
            return await Task.FromResult(true);
        }
        #endregion

        #region COMMANDS EXECUTION

        async Task CreateNewListCommandExecute()
        {
            if (IsBusy)
                return;

            // A null or empty title stops before any request; a title of only spaces passes this
            // check.
            if (string.IsNullOrEmpty(newList.Title))
            {
                await dialogService.ShowDialogAsync(Strings.NewList, Strings.NewListNoTitleError, Strings.Ok);
                return;
            }

            ApiResult<int?> result = null;
            // Each tab, newline or carriage return becomes one space, so "Best\r\nof" becomes
            // "Best  of" with two spaces.
            newList.Title = Regex.Replace(newList.Title, @"\t|\n|\r", " ");
            // Relies on selectedType being set, as ClearBindingContext does.
            newList.Type = (int)selectedType.Type;
            newList.Comics = new int[] { ComicId };

            await ExecuteInternetBoundAsync(async () => result = await WebApiProvider.CreateNewListAsync(newList));

            // Null means ExecuteInternetBoundAsync never assigned a result, so a generic error is
            // shown.
            if (result == null)
            {
                await dialogService.ShowDialogAsync(Strings.NewList, Strings.ApiResultErrorDefault, Strings.Ok);
                return;
            }

            if (result.Success)
            {
                // With Id set, HasUnsavedChanges returns false, so a later CanGoBack does not
                // prompt.
                newList.Id = result.Data;
                toastService.ShowToast(string.Format(Strings.ComicAddedToList, newList.Title), false);

                firebaseAnalyticsService.LogEvent(FirebaseAnalyticsEvents.CreateList, null);

                await GoBackAndCloseModals();
                return;
            }

            // Only the "list_invalid_title" error code gets its own message; every other failure
            // shares the default one.
            if (result.Error == "list_invalid_title")
                await dialogService.ShowDialogAsync(Strings.NewList, Strings.NewListTitleError, Strings.Ok);
            else
                await dialogService.ShowDialogAsync(Strings.NewList, Strings.ApiResultErrorDefault, Strings.Ok);
        }

        /// <summary>
        /// Counts changes only while the list is unsaved (Id null): any title, a type other than
        /// Personal, or either flag set.
        /// </summary>
        bool HasUnsavedChanges()
            => newList.Id == null
               && (
                (!string.IsNullOrEmpty(newList.Title))
                || (selectedType != null && selectedType.Type != ListType.Personal)
                || newList.IsPrivate
                || newList.IsRanked
            );

        #endregion
    }
}
