/*
 * A StackLayout control bound either to the locator's active box view model or to a
 * caller-supplied context.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls {
  public partial class CurrentBoxControlView : StackLayout {
    public CurrentBoxControlView() {
      BindingContext = ViewModelLocator.Instance.ActiveBoxViewModel;
      InitializeComponent();
    }

    /// <summary>
    /// Any object is accepted here, so the locator's instance is bypassed entirely.
    /// </summary>
    public CurrentBoxControlView(object bindingContext) {
      BindingContext = bindingContext;
      InitializeComponent();
    }
  }
}
