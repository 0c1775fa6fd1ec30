using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class SettingsView : ContentPageBase<SettingsViewModel>
    {
		public SettingsView(IViewModel vm) : base(vm)
		{
			InitializeComponent();

			// The background is chosen once here, so changing CurrentSection after construction
			// leaves the page colour unchanged.
			if (ViewModel.CurrentSection == CommonEnums.SettingsSection.Privacy)
			{
				BackgroundColor = (Color)Application.Current.Resources["PageBackgroundLight"];
			}

			// Device.iOS covers both iPhone and iPad; every other platform hides the
			// delete-account option.
			deleteAccount.IsVisible = Device.RuntimePlatform == Device.iOS;
		}
	}
}
