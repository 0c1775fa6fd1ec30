using System;
using System.Linq;

using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class SearchResultView : ContentPageBase<SearchResultViewModel>
    {
        public SearchResultView(IViewModel vm) : base(vm)
        {
            InitializeComponent();
        }


        protected override void OnAttached()
        {
            // Handlers added here are removed in OnDetached, so they are not attached twice.
            ViewModel.ModelLoaded += Vm_ModelLoaded;
            myCollectionList.ItemTapped += MyCollectionList_ItemTapped;
            myCollectionList.ItemAppearing += MyCollectionList_ItemAppearing;
        }

        protected override void OnDetached()
        {
            ViewModel.ModelLoaded -= Vm_ModelLoaded;
            myCollectionList.ItemTapped -= MyCollectionList_ItemTapped;
            myCollectionList.ItemAppearing -= MyCollectionList_ItemAppearing;
        }

        void Vm_ModelLoaded(object sender, EventArgs e)
        {
            // Comic searches never show the empty message (their collaborative info takes its
            // place); other categories show it only when there is info to display.
            if (ViewModel.SearchCategory == CommonEnums.SearchCategories.Comics)
                emptyMessage.IsVisible = false;
            else
                emptyMessage.IsVisible = ViewModel.EmptyInfoToShow != null;
        }

        void Vm_SearchResultsLoaded(object sender, EventArgs e)
        {
        }


        void MyCollectionList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again and keeps it from staying
            // highlighted.
            myCollectionList.SelectedItem = null;
            ((Command)ViewModel.ItemSelectedCommand).Execute(e.Item);
        }


        void MyCollectionList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Paging is skipped while a load is running, when there are no results yet, and for
            // comic searches past page 3, which caps them at a few pages.
            if (ViewModel.IsBusy || ViewModel.MySearch == null || !ViewModel.MySearch.Any() ||
                   (ViewModel.SearchCategory == CommonEnums.SearchCategories.Comics && ViewModel.CurrentPage > 3))
                return;

            // Load more only when the item coming into view is the last one in the current
            // results, so scrolling through the middle of the list never triggers a fetch.
            if (e.Item == (object)ViewModel.MySearch[ViewModel.MySearch.Count - 1])
                ViewModel.LoadMoreItemCommand.Execute(null);
        }
    }
}
