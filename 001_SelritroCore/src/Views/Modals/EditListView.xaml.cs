/*
 * Modal page for editing a list: hands the given view model to the base page, then turns on full
 * keyboard assistance for the title entry.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditListView : Base.ContentPageBase<EditListViewModel>
    {
        public EditListView(IViewModel vm)
            : base(vm)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates titleEntry from the XAML; All turns
            // on capitalization, spellcheck and suggestions.
            titleEntry.Keyboard = Keyboard.Create(KeyboardFlags.All);
        }
    }
}
