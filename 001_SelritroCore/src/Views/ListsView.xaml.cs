/*
 * Shows the view model's lists and categories in a Xamarin.Forms page, asks the view model for
 * more entries when the last list item scrolls into view, and passes taps on to it. Item sources
 * are assigned when the view model reports it has loaded.
 */
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListsView : Base.ContentPageBase<ListsViewModel>
    {
        public ListsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            SetFullHideableNavBar(navBar, lists);
            lists.ItemAppearing += List_ItemAppearing;
            lists.ItemTapped += List_ItemTapped;
        }

        ~ListsView()
        {
            lists.ItemAppearing -= List_ItemAppearing;
            lists.ItemTapped -= List_ItemTapped;
        }

        protected override void OnViewModelLoaded(bool isRefresh)
        {
            lists.ItemsSource = ViewModel.Lists;
            categories.ItemsSource = ViewModel.Categories;
        }

        void List_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Returning while IsBusy is set keeps a second load from starting during one in
            // progress.
            if (ViewModel.IsBusy || ViewModel.Lists == null)
            {
                return;
            }
            // Compares by reference with the last element: with 20 items, only the item at index
            // 19 triggers a load.
            if (e.Item == ViewModel.Lists[ViewModel.Lists.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void List_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight.
            lists.SelectedItem = null;
            ViewModel.ItemSelectedCommand.Execute(e.Item);
        }
    }
}
