/*
 * Shows a box that holds no editions. OnMyBoxChanged reads the assigned MyBox model and copies its
 * paused count, previous order and suggestions into bindable properties. Its two commands work
 * through the shared MyBoxViewModel from ViewModelLocator: the menu command opens the parent's
 * default dialog menu, and the option command closes that menu and runs the navigation command
 * that matches the chosen option string.
 */
using System.Collections.ObjectModel;
using Selritro.Core.Models;
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class EmptyBoxViewModel : BoxViewModelBase
    {
        private int pausedCollectionsCount;
        private BoxOrder previousBoxOrder;
        private ObservableCollection<BoxEdition> suggestions;

        public EmptyBoxViewModel()
        {
            InitializeCommands();
        }

        #region Properties
        public int PausedCollectionsCount
        {
            get { return pausedCollectionsCount; }
            set { pausedCollectionsCount = value; RaisePropertyChanged("PausedCollectionsCount"); }
        }

        public BoxOrder PreviousBoxOrder
        {
            get { return previousBoxOrder; }
            set { previousBoxOrder = value; RaisePropertyChanged("PreviousBoxOrder"); }
        }

        public ObservableCollection<BoxEdition> Suggestions
        {
            get { return suggestions; }
            set { suggestions = value; RaisePropertyChanged("Suggestions"); }
        }

        public void InitializeCommands()
        {
            ShowDialogMenuCommand = new Command(() => ShowDialogMenuCommandExecute());
            OptionSelectedCommand = new Command<string>((option) => OptionSelectedCommandExecute(option));
        }
        #endregion

        #region Events
        /// <summary>
        /// Update view model from MyBox model
        /// </summary>
        public override void OnMyBoxChanged()
        {
            PausedCollectionsCount = MyBox.Properties.PausedEditionsCount;
            PreviousBoxOrder = MyBox.PreviousBoxOrder;
            // Suggestions go into a new ObservableCollection, so the view binds to its own copy of
            // the list; a null model list stays null and does not become an empty collection.
            Suggestions = MyBox.Suggestions != null ? new ObservableCollection<BoxEdition>(MyBox.Suggestions) : null;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Show the More options menu
        /// </summary>
        private void ShowDialogMenuCommandExecute()
        {
            // A request made while IsSilentlyBusy is set is ignored; the flag is raised and
            // cleared within this one synchronous call.
            if (IsSilentlyBusy) return;

            IsSilentlyBusy = true;
            var parentVm = ViewModelLocator.Instance.MyBoxViewModel;
            // MenuToShow raises no change notification, so it is set before ShowDialogMenu; views
            // that react to ShowDialogMenu then find the default menu already chosen.
            parentVm.MenuToShow = CommonEnums.BoxDialogMenu.Default;
            parentVm.ShowDialogMenu = true;
            IsSilentlyBusy = false;
        }

        private void OptionSelectedCommandExecute(string option)
        {
            // The menu closes for every option, so an unrecognised option string only closes it.
            ViewModelLocator.Instance.MyBoxViewModel.ShowDialogMenu = false;

            if (option == ADD_COLLECTIONS_MENU_OPTION)
            {
                // The navigation commands may be unset, and each is checked for null before it
                // runs.
                if (NavigateToBoxEditionsCommand != null)
                    NavigateToBoxEditionsCommand.Execute(null);
            }
            else if (option == MANAGE_BOX_MENU_OPTION)
            {
                if (NavigateToBoxSettingsCommand != null)
                    NavigateToBoxSettingsCommand.Execute(null);
            }
        }
        #endregion
    }
}
