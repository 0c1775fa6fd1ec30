/*
 * Popup page code-behind that hands its view model to the base page and stops background clicks
 * from closing it.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Popups
{
    public partial class AdsConsentPopupView : Base.PopupPageBase<AdsConsentPopupViewModel>
    {
        public AdsConsentPopupView(IViewModel vm) : base(vm)
        {
            // Set before InitializeComponent, so a value given in the XAML would override it.
            CloseWhenBackgroundIsClicked = false;
            InitializeComponent();
        }
    }
}
