/*
 * Drives an editions list with incremental loading: a tap clears the row selection and passes the
 * item to the view model's selection command, and when the last loaded edition scrolls into view
 * the load-more command runs.
 */
using System.Linq;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class AuthorEditionsView
    {
        public AuthorEditionsView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            InitializeAd(contentGrid);
            SetFullHideableNavBar(navBar, editions);
            editions.ItemAppearing += Editions_ItemAppearing;
            editions.ItemTapped += Editions_ItemTapped;
        }
        ~AuthorEditionsView()
        {
            editions.ItemAppearing -= Editions_ItemAppearing;
            editions.ItemTapped -= Editions_ItemTapped;
        }

        private void Editions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            editions.SelectedItem = null;
            ((Command)ViewModel.SelectedItemCommand)?.Execute(e.Item);
        }

        private void Editions_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // The busy check stops a second load from starting while one is running, and the empty
            // check protects the Count - 1 index below.
            if (ViewModel.IsBusy || ViewModel.Editions == null || !ViewModel.Editions.Any())
            {
                return;
            }

            // With 20 editions loaded, only the item at index 19 triggers loading more.
            if (e.Item == ViewModel.Editions[ViewModel.Editions.Count - 1])
            {
                ViewModel.LoadMoreItemsCommand.Execute(null);
            }
        }
    }
}
