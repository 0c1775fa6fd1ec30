using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserListsView : ContentPageBase<UserListsViewModel>
	{
		public UserListsView(IViewModel vm) : base(vm)
		{
			this.InitializeComponent();

			// Tab names come from the UserListsViewModel tab constants in the XAML, which spell the
			// UserLists members, so the mode's enum name selects the matching tab.
			this.tabsControl.SelectedTabName = this.ViewModel.Mode.ToString();

            this.myLists.ItemAppearing += UserList_ItemAppearing;
            this.myLists.ItemTapped += UserList_ItemTapped;
        }

        ~UserListsView()
        {
            this.myLists.ItemAppearing -= UserList_ItemAppearing;
            this.myLists.ItemTapped -= UserList_ItemTapped;
        }

        private void UserList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            //If the bind is busy or the content is null we will return
            if (this.ViewModel.IsBusy || this.ViewModel.List == null)
            {
                // While busy, no further page is requested, so a load already running is not
                // triggered again as more rows appear.
                return;
            }

            //Check if the item shows in the list are the last and we will load more items
            if (e.Item == this.ViewModel.List[this.ViewModel.List.Count - 1])
            {
                // Only the last row appearing asks for the next page.
                this.ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        private void UserList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight and lets the same row be tapped again.
            this.myLists.SelectedItem = null;
            this.ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
	}
}
