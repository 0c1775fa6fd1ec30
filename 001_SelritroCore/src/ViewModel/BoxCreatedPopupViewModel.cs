/*
 * Backs the popup shown after a box is created. Its only behavior is CloseCommand, which pops the
 * popup through the navigation service.
 */
using System;
using System.Threading.Tasks;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class BoxCreatedPopupViewModel : ViewModelBase
    {     
        public BoxCreatedPopupViewModel() {
            InitializeCommands();
        }

        public Command CloseCommand { get; set; }

        void InitializeCommands()
        {
            CloseCommand = new Command(async() => await CloseCommandExecute());
        }

        async Task CloseCommandExecute()
        {
            await NavigationService.PopPopupAsync();
        }
    }
}
