/*
 * Scrollable view bound to the locator's shared empty-box view model before its XAML layout loads.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class EmptyBoxControlView : ScrollView {
        public EmptyBoxControlView() {
            BindingContext = ViewModelLocator.Instance.EmptyBoxViewModel;

            this.InitializeComponent();
        }
    }
}
