/*
 * Code-behind for a popup page typed to BoxPaymentErrorPopupViewModel; it only passes the view
 * model to its base and loads its XAML.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;

namespace Selritro.Core.Views.Popups
{
    public partial class BoxPaymentErrorPopupView : PopupPageBase<BoxPaymentErrorPopupViewModel>
    {
        /// <summary>
        /// The base constructor receives vm before InitializeComponent builds the XAML-defined
        /// content.
        /// </summary>
        public BoxPaymentErrorPopupView(IViewModel vm) : base(vm) => InitializeComponent();
    }
}
