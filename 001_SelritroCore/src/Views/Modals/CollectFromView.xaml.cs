/*
 * Code-behind for a modal page bound to CollectFromViewModel: it gives its number entry a numeric
 * keyboard and, while the page is attached, replaces cleared entry text with null.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollectFromView : Base.ContentPageBase<CollectFromViewModel> {
        public CollectFromView(IViewModel vm) : base(vm) {
            InitializeComponent();
            // The entry control exists only after InitializeComponent, so the keyboard is set
            // after that call.
            numberEntry.Keyboard = Keyboard.Numeric;
        }

        protected override void OnAttached() {
            numberEntry.TextChanged += NumberEntry_TextChanged;
        }

        protected override void OnDetached() {
            // Removes the handler added in OnAttached, so each attachment leaves at most one
            // subscription.
            numberEntry.TextChanged -= NumberEntry_TextChanged;
        }

        private void NumberEntry_TextChanged(object sender, TextChangedEventArgs e) {
            // Clearing the field leaves an empty string, which is normalized to null here.
            if(string.IsNullOrEmpty(numberEntry.Text)) {
                numberEntry.Text = null;
            }
        }
    }
}
