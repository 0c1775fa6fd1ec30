/*
 * Code-behind for a popup page that hands its view model to the base class and loads compiled
 * XAML.
 */
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxCreatedPopupView : PopupPageBase<ViewModel.BoxCreatedPopupViewModel>
    {
        public BoxCreatedPopupView(ViewModel.Base.IViewModel vm) : base (vm)
        {
            // Runs after the base constructor, so the view model is passed on before the XAML
            // elements are built.
            InitializeComponent();
        }
    }
}
