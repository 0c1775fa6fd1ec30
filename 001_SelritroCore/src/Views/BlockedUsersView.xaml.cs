/*
 * Shows the blocked-users list: the constructor hooks the list's appearing and tapped events,
 * which ask the view model for the next page once the last row appears and pass tapped rows to its
 * selection command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockedUsersView : Base.ContentPageBase<BlockedUsersViewModel>
    {
        /// <summary>
        /// InitializeComponent must run first because it creates the blockedUsers list that the
        /// handlers attach to.
        /// </summary>
        public BlockedUsersView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            blockedUsers.ItemAppearing += BlockedUsers_ItemAppearing;
            blockedUsers.ItemTapped += BlockedUsers_ItemTapped;
        }

        ~BlockedUsersView()
        {
            blockedUsers.ItemAppearing -= BlockedUsers_ItemAppearing;
            blockedUsers.ItemTapped -= BlockedUsers_ItemTapped;
        }

        void BlockedUsers_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while IsBusy stops repeated appearance events from starting overlapping
            // loads.
            if (ViewModel.IsBusy || ViewModel.BlockedUsers == null)
            {
                return;
            }

            // Reference match against the final element: with 20 rows loaded, only the row at
            // index 19 asks for more.
            if (e.Item == ViewModel.BlockedUsers[ViewModel.BlockedUsers.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void BlockedUsers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight, so the row doesn't stay selected after
            // the tap.
            blockedUsers.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
