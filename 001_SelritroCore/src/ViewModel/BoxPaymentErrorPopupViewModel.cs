using System;
using System.Threading.Tasks;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    /// <summary>
    /// Popup shown when a box payment fails; its only action closes it.
    /// </summary>
    public class BoxPaymentErrorPopupViewModel : ViewModelBase
    {
        public BoxPaymentErrorPopupViewModel()
        {
            InitializeCommands();
        }

        public Command CloseCommand { get; set; }

        void InitializeCommands()
        {
            // Closing pops the topmost popup, so this must be shown as a popup.
            CloseCommand = new Command(async () => await CloseCommandExecute());
        }

        async Task CloseCommandExecute()
        {
            await NavigationService.PopPopupAsync();
        }
    }
}
