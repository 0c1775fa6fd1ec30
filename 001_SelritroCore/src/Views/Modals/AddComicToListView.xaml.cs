/*
 * Modal page that lists the user's lists, pages in more as the last one scrolls into view, and
 * passes a tapped list to the view model's add command. Handlers are hooked when the page attaches
 * and removed when it detaches.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Modals
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddComicToListView : ContentPageBase<AddComicToListViewModel>
    {
        public AddComicToListView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }

        protected override void OnAttached()
        {
            userLists.ItemAppearing += UserLists_ItemAppearing;
            userLists.ItemTapped += UserLists_ItemTapped;
        }

        protected override void OnDetached()
        {
            // Removing exactly what OnAttached added keeps a later re-attach from subscribing each
            // handler twice.
            userLists.ItemAppearing -= UserLists_ItemAppearing;
            userLists.ItemTapped -= UserLists_ItemTapped;
        }

        private void UserLists_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ViewModel != null)
            {
                // Skipping while busy or empty stops one scroll from queuing repeated loads.
                if (ViewModel.IsBusy || ViewModel.Lists == null || ViewModel.Lists.Count == 0) return;

                // With 20 lists, only the item at index 19 triggers loading more.
                if (e.Item == ViewModel.Lists[ViewModel.Lists.Count - 1])
                {
                    ViewModel.LoadMoreItemCommand.Execute(null);
                }
            }
        }

        private void UserLists_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection keeps the tapped row from staying highlighted.
            userLists.SelectedItem = null;

            ViewModel.AddComicToListCommand.Execute(e.Item);
        }
    }
}
