/*
 * Builds the view by handing the view model to the base constructor, then loading its compiled
 * XAML.
 */
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScaAuthenticationView
    {
        public ScaAuthenticationView(IViewModel vm) : base(vm)
        {
            // Runs only after the base constructor has received the view model.
            InitializeComponent();
        }
    }
}
