/*
 * Code-behind for an owners list that asks the view model for more items when the last loaded
 * entry scrolls into view, and passes taps on to its selection command.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OwnersListView
    {
        public OwnersListView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            ownersList.ItemAppearing += OwnersList_ItemAppearing;
            ownersList.ItemTapped += OwnersList_ItemTapped;
        }

        ~OwnersListView()
        {
            ownersList.ItemAppearing -= OwnersList_ItemAppearing;
            ownersList.ItemTapped -= OwnersList_ItemTapped;
        }

        private void OwnersList_ItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            // Returning while busy keeps a load that is already running from being started a
            // second time.
            if (ViewModel.IsBusy || ViewModel.UserList == null)
            {
                return;
            }

            // Only the final entry of UserList triggers loading, so reaching the end requests the
            // next batch.
            if (e.Item == ViewModel.UserList[ViewModel.UserList.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        private void OwnersList_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row's highlight before the tapped item is handed
            // on.
            ownersList.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
