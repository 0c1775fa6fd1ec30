#region

using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#endregion

namespace Selritro.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterView : ContentPage
	{
		public MasterView()
		{
			var xVm = DependencyService.Get<MasterViewModel>();
			// The view model comes from DependencyService and is bound before InitializeComponent,
			// so XAML bindings resolve against it as the page is built.
			BindingContext = xVm;

			InitializeComponent();

			if (Device.RuntimePlatform == Device.iOS)
			{
				BackgroundColor = Color.White;
				// On iOS the scroll view is pushed below the top safe area.
				UpdateTopSafeSpace();
			}
			else
			{
				BackgroundColor = (Color) Application.Current.Resources["DefaultStatusBarBackground"];
			}
		}

		public void UpdateTopSafeSpace()
		{
			// For example, a TopSafeSpace of 20 gives a top margin of 22.
			scrollView.Margin = new Thickness(0, CommonSettings.TopSafeSpace + 2, 0, 0);
		}
	}
}
