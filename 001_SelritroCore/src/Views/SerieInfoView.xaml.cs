/*
 * XAML page code-behind for SerieInfoViewModel; the constructor passes the view model to the base
 * page, then builds the XAML layout.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerieInfoView : Selritro.Core.Views.Base.ContentPageBase<SerieInfoViewModel>
    {
        public SerieInfoView(IViewModel vm):base(vm)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which is where navBar and contentScroll get
            // assigned.
            SetHideableShadowNavBar(navBar, contentScroll);
        }
    }
}
