/*
 * Creates a page typed to its payment method view model; the constructor hands that view model to
 * the base page, then builds the XAML-declared controls.
 */
namespace Selritro.Core.Views
{
    using Selritro.Core.ViewModel;
    using Selritro.Core.ViewModel.Base;
    using Selritro.Core.Views.Base;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class BoxPaymentMethodView : ContentPageBase<BoxPaymentMethodViewModel>
    {
        public BoxPaymentMethodView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }
    }
}
