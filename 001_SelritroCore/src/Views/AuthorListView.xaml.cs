/*
 * Shows the view model's author groups in a list, places an ad in the content grid, and passes
 * each tapped author to the view model's selection command.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
	public partial class AuthorListView : ContentPageBase<AuthorListViewModel>
	{
		public AuthorListView(ViewModel.Base.IViewModel vm) : base(vm)
		{
			InitializeComponent();
			InitializeAd(contentGrid);

			authors.ItemsSource = ViewModel.AuthorGroups;
			authors.ItemTapped += Authors_ItemTapped;
		}

		~AuthorListView()
		{
			authors.ItemTapped -= Authors_ItemTapped;
		}

		void Authors_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection keeps the tapped row from staying highlighted.
			authors.SelectedItem = null;
			ViewModel.SelectedAuthorCommand?.Execute(e.Item);
		}
	}
}
