/*
 * Shows a consent popup whose single command asks the consent service for tracking permission and
 * then closes the popup. The service is resolved once in the constructor, and the command is built
 * right after it so it exists before the view binds to it.
 */
using Stripe;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class AdsConsentPopupViewModel : ViewModelBase
    {
        #region Attributes
        private readonly IConsentService adsConsentService;
        #endregion Attributes

        #region Constructors
        public AdsConsentPopupViewModel()
        {
            adsConsentService = DependencyService.Get<IConsentService>();

            InitializeCommands();
        }
        #endregion Constructors

        #region Properties
        public Command RequestConsentCommand { get; private set; }
        #endregion Properties

        #region Private methods
        private void InitializeCommands()
        {
            RequestConsentCommand = new Command(() => RequestConsentCommandExecute());
        }
        #endregion Private methods

        #region Command actions
        /// <summary>
        /// The IsBusy check drops repeated taps while a request runs; the popup is closed as soon
        /// as RequestTracking returns.
        /// </summary>
        private void RequestConsentCommandExecute()
        {
            if (!IsBusy)
            {
                IsBusy = true;

                adsConsentService.RequestTracking();

                NavigationService.PopPopupAsync();

                IsBusy = false;
            }
        }
        #endregion Command actions
    }
}
