/*
 * Popup page for AddBoxSeriePopupViewModel that calls the view model's OnClose whenever the user
 * dismisses it with the back button or by tapping outside.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddBoxSeriePopupView : PopupPageBase<AddBoxSeriePopupViewModel>
	{
		public AddBoxSeriePopupView(IViewModel vm)
			: base(vm)
		{
			InitializeComponent();
		}

		protected override bool OnBackButtonPressed()
		{
			// OnClose runs before the base handler, whose return value decides whether the back
			// press is consumed.
			ViewModel.OnClose();
			return base.OnBackButtonPressed();
		}

		protected override bool OnBackgroundClicked()
		{
			ViewModel.OnClose();
			return base.OnBackgroundClicked();
		}
	}
}
