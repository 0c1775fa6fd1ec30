/*
 * Edits a private copy of a collection filter for a parent list view model. Initialize must run
 * first: it stores the parent, notes whether that parent is the comic list, and clones the filter.
 * Edits stay local until SearchCommand hands the copy to the parent through ReplaceFilter and pops
 * the page. Tapping a filter index opens an options list, a selector or a free-text editor. The
 * option and selector pages receive this instance and the parent, and the text editor replies
 * through the editLargeText message.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Models;
using Selritro.Core.Models.Enums;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class MyCollectionFilterViewModel : Base.ViewModelBase, IMyCollectionUpdateFilter
    {
        #region Attributes

        private IMyCollectionReplaceFilter parentViewModel;

        #endregion

        #region Public

        public bool IsComicFilter { get; private set; }

        public IMyCollectionFilter CurrentFilter { get; private set; }

        public MyCollectionFilterViewModel()
        {
            InitializeCommands();
        }

        /// <summary>
        /// The results bar height is 80 plus the device's bottom safe space, for example 80 + 34 =
        /// 114.
        /// </summary>
        public GridLength ViewResultsHeight => new GridLength(80 + CommonSettings.BottomSafeSpace);

        #region Commands

        public Command<int> FilterSelectedCommand { get; private set; }

        public Command SearchCommand { get; private set; }

        public Command ClearCommand { get; private set; }

        public void Initialize(IMyCollectionReplaceFilter parent, IMyCollectionFilter filter)
        {
            parentViewModel = parent;
            IsComicFilter = parent is ComicMyCollectionViewModel;
            // The clone keeps Clear and value edits off the parent's filter until Search is
            // pressed.
            CurrentFilter = (IMyCollectionFilter)filter.Clone();
        }

        public void UpdateFilterValue(MyCollectionFilterType filterType, SuggestSearch value)
        {
            CurrentFilter.SetValueFromSuggestSearch(filterType, value);
            // Notifies CurrentFilter as a whole, because the object is changed in place rather
            // than replaced.
            RaisePropertyChanged(() => CurrentFilter);
        }

        private void InitializeCommands()
        {
            SearchCommand = new Command(async () => await SearchCommandExecute());
            ClearCommand = new Command(ClearCommandExecute);
            FilterSelectedCommand = new Command<int>(async (i) => await SelectedFilterSelectedCommand(i));
        }

        #endregion

        #endregion

        #region Private

        private void ClearCommandExecute()
        {
            CurrentFilter.Clear();
            RaisePropertyChanged(() => CurrentFilter);
        }

        private async Task SearchCommandExecute()
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                parentViewModel.ReplaceFilter(CurrentFilter);
                await NavigationService.PopAsync();

                IsSilentlyBusy = false;
            }
        }

        private async Task SelectedFilterSelectedCommand(int selectedFilter)
        {
            if (!IsSilentlyBusy)
            {
                IsSilentlyBusy = true;

                // The index is cast to MyCollectionFilterType. 0, 4, 5 and 7 to 11 open the
                // options list, 2 and 3 open the selector, 6 opens the text editor, and any other
                // index, such as 1, does nothing.
                switch (selectedFilter)
                {
                    case 0:
                    case 4:
                    case 5:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                        await NavigationService.PushAsync<MyCollectionSearchOptionsViewModel>(vm => vm.Initialize((MyCollectionFilterType)selectedFilter, CurrentFilter, this, parentViewModel));
                        break;
                    case 2:
                    case 3:
                        await NavigationService.PushAsync<MyCollectionSearchSelectorViewModel>(vm => vm.Initialize((MyCollectionFilterType)selectedFilter, CurrentFilter, this, parentViewModel));
                        break;
                    case 6:
                        await PushEditText((MyCollectionFilterType)selectedFilter);
                        break;
                }

                IsSilentlyBusy = false;
            }
        }

        private async Task PushEditText(MyCollectionFilterType filter)
        {
            // Subscribes before pushing the editor so its reply is not missed. The handler
            // unsubscribes on the first message, and a null comment leaves the filter unchanged.
            MessagingCenter.Subscribe<EditLargeTextViewModel, string>(this, "editLargeText", (sender, comment) =>
            {

                MessagingCenter.Unsubscribe<EditLargeTextViewModel, string>(this, "editLargeText");

                if (comment != null)
                {
                    CurrentFilter.SetValueFromSuggestSearch(filter, new SuggestSearch() { Value = comment });
                    RaisePropertyChanged(() => CurrentFilter);
                }
            });

            await NavigationService.PushModalAsync<EditLargeTextViewModel>((vm) =>
            {
                vm.Title = Strings.Strings.FindNote;
                vm.Placeholder = Strings.Strings.WriteYourNotesSearch;
                // The editor opens with the filter's current text for this field.
                vm.DefaultText = CurrentFilter.GetValueAsString(filter);
            });
        }

        #endregion
    }
}
