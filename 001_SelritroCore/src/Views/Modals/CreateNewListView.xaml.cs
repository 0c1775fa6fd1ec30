/*
 * Page bound to CreateNewListViewModel that enables all keyboard flags on titleEntry when built,
 * then focuses that entry after the page animation finishes.
 */
using System;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Views.Base;

namespace Selritro.Core.Views.Modals
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateNewListView : ContentPageBase<CreateNewListViewModel>
	{
		public CreateNewListView(ViewModel.Base.IViewModel vm) : base(vm)
		{
			InitializeComponent();
			titleEntry.Keyboard = Keyboard.Create(KeyboardFlags.All);
		}

		protected override async void OnAttached()
		{
			// Focus waits until WaitForPageAnimation completes, not during the animation.
			await WaitForPageAnimation();
			titleEntry.Focus();
		}
	}
}
