/*
 * Shows one cover image by URL with an info overlay that ShowHideInfoCommand toggles.
 * ClearBindingContext resets the URL, shows the overlay and sets IsBusy, which stays true until
 * FinishedLoading is called.
 */
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class CoverFullScreenViewModel : ViewModelBase
    {
        string imageUrl;
        bool showInfo = true;
              
        public CoverFullScreenViewModel()
        {
            InitializeCommands();
        }

        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                imageUrl = value;
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        public bool ShowInfo
        {
            get => showInfo;
            set
            {
                showInfo = value;
                RaisePropertyChanged(nameof(ShowInfo));
            }
        }

        public Command ShowHideInfoCommand { get; private set; }

        void InitializeCommands()
        {
            ShowHideInfoCommand = new Command(ShowHideInfoCommandExecute);
        }

        public override void ClearBindingContext()
        {
            ImageUrl = null;
            ShowInfo = true;

            IsBusy = true;
        }

        public void FinishedLoading()
        {
            // Clears IsBusy only when it is set, so repeated calls change nothing.
            if (IsBusy)
                IsBusy = false;
        }

        #region COMMANDS EXECUTION

        void ShowHideInfoCommandExecute()
        {
            ShowInfo = !ShowInfo;
        }

        #endregion
    }
}
