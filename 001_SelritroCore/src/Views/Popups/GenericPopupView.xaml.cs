/*
 * Popup view code-behind that hands its view model to the base constructor, then builds its
 * compiled XAML layout.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericPopupView
    {
        public GenericPopupView(IViewModel vm) : base(vm)
        {
            // Builds the controls declared in the XAML, which are compiled ahead of time.
            InitializeComponent();
        }
    }
}
