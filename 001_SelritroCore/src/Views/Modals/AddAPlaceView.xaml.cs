/*
 * A Xamarin.Forms page whose layout comes from compiled XAML and whose view model the caller
 * supplies.
 */
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddAPlaceView : ContentPageBase<EditMyComicViewModel>
	{
		public AddAPlaceView (IViewModel vm) : base(vm)
		{
			// This runs after the base constructor has received the view model.
			InitializeComponent ();		
		}
    }
}
