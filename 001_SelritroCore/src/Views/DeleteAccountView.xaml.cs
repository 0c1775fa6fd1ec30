/*
 * Code-behind for a compiled-XAML page that passes the view model it receives to its generic page
 * base.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountView : ContentPageBase<DeleteAccountViewModel>
    {
        public DeleteAccountView(IViewModel vm) : base(vm)
        {
            // Builds the controls declared in the matching XAML file.
            InitializeComponent();
        }
    }
}
