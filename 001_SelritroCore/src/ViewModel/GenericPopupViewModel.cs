/*
 * Backs a simple popup that shows a title, a subtitle and an icon, and closes itself through
 * CloseCommand.
 */
using System.Threading.Tasks;
using Selritro.Core.Helpers;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class GenericPopupViewModel : ViewModelBase
    {
        #region - Attributes -

        private string subtitle;
        private string icon;

        #endregion

        #region - Properties -

        public string Subtitle
        {
            get { return this.subtitle; }
            set
            {
                this.subtitle = value;
                RaisePropertyChanged(nameof(Subtitle));
            }
        }

        public string Icon
        {
            get { return this.icon; }
            set
            {
                this.icon = value;
                RaisePropertyChanged(nameof(Icon));
            }
        }

        #endregion

        #region - Commands -

        public Command CloseCommand { get; private set; }

        #endregion

        #region - Constructores y Metodos de Inicializacion -

        public GenericPopupViewModel()
        {
            InitializeCommands();
        }

        /// <summary>
        /// Writes the subtitle and icon to their fields directly, so no change notification is
        /// raised for them. It therefore has to run before the view binds, or the view will not
        /// show the values.
        /// </summary>
        public void Initialize(string title, string subtitle, string icon)
        {
            this.Title = title;
            this.subtitle = subtitle;
            this.icon = icon;
        }

        #endregion

        #region - Metodos Relacionados con Comandos -

        private void InitializeCommands()
        {
            this.CloseCommand = new Command(async () => { await CloseCommandExecute(); });
        }

        /// <summary>
        /// Closes the popup through NavigationService.PopPopupAsync.
        /// </summary>
        private async Task CloseCommandExecute()
        {
            await this.NavigationService.PopPopupAsync();
        }

        #endregion
    }
}
