/*
 * Shows the view model's editions in a list, with an ad and a hideable navigation bar tied to that
 * list. Tapping a row passes the tapped item to the view model's selection command. When the last
 * edition appears, the view model is asked to load more. The finalizer detaches the handlers that
 * the constructor attached.
 */
using System.Linq;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorPublisherEditionsView : ContentPageBase<AuthorPublisherEditionsViewModel>
    {
        public AuthorPublisherEditionsView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
            InitializeAd(contentGrid);
            SetFullHideableNavBar(navBar, editions);
            editions.ItemAppearing += Editions_ItemAppearing;
            editions.ItemTapped += Editions_ItemTapped;
        }

        ~AuthorPublisherEditionsView()
        {
            editions.ItemAppearing -= Editions_ItemAppearing;
            editions.ItemTapped -= Editions_ItemTapped;
        }

        #region Events

        private void Editions_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            editions.SelectedItem = null;
            ViewModel.SelectedItemCommand?.Execute(e.Item);
        }

        private void Editions_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips paging while a load is running or the list is empty, so repeated appearances
            // can't queue overlapping loads and Count - 1 never becomes -1.
            if (ViewModel.IsBusy || ViewModel.Editions == null || !ViewModel.Editions.Any()) return;
            if (e.Item == ViewModel.Editions[ViewModel.Editions.Count - 1]) ViewModel.LoadMoreItemsCommand.Execute(null);
        }

        #endregion
    }
}
