/*
 * Shows the view model's categorized lists, asks the view model for the next page when the final
 * list entry appears, and passes tapped entries to its selection command. Both list handlers are
 * hooked in OnAttached and unhooked in OnDetached, so a detached page stops sending commands.
 */
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategorizedListsView : Base.ContentPageBase<CategorizedListsViewModel>
    {
        public CategorizedListsView(IViewModel vm): base(vm)
        {
            InitializeComponent();
            // Runs after InitializeComponent, which creates the navBar and lists fields passed
            // here.
            SetFullHideableNavBar(this.navBar, this.lists);
        }

        protected override void OnAttached()
        {
            this.lists.ItemAppearing += List_ItemAppearing;
            this.lists.ItemTapped += List_ItemTapped;
        }

        protected override void OnDetached()
        {
            this.lists.ItemAppearing -= List_ItemAppearing;
            this.lists.ItemTapped -= List_ItemTapped;
        }
        void List_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while IsBusy keeps another load from being requested while the view model
            // reports it is busy.
            if (this.ViewModel.IsBusy || this.ViewModel.Lists == null || this.ViewModel.Lists.Count == 0)
                return;

            var item = e.Item;
            // Reaching the last element of Lists asks for the next page; an empty Lists returns
            // above before any index is taken.
            var last = this.ViewModel.Lists[this.ViewModel.Lists.Count - 1];
            if (item == last)
            {
                this.ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        private void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight before the tapped item is handed
            // on.
            this.lists.SelectedItem = null;

            this.ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
