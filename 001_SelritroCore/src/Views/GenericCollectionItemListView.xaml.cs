/*
 * Shows a collection's items as a grid in a flow list, with a navigation bar that hides on scroll,
 * an optional large header and more items loaded as the user scrolls. The constructor reads the
 * view model's CollectionHeader and CollectionSource to set up the header and bar, then subscribes
 * two list events, which the finalizer unsubscribes. One handler sets each tile's height from its
 * column width; the other asks the view model for more items when the last one appears.
 */
using System.CodeDom.Compiler;
using System.Linq;
using DLToolkit.Forms.Controls;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericCollectionItemListView : Base.ContentPageBase<GenericCollectionItemListViewModel>
    {
        public GenericCollectionItemListView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            var navThreshold = 5.0;
            // With the extended header, the title moves from the bar into the list header and the
            // scroll threshold comes from app resources; otherwise it stays 5.0.
            if (ViewModel.CollectionHeader.ShowExtendedHeader)
            {
                // Hide standard bar

                navBar.Title = null;
                flowListView.Header = new Controls.HeaderView
                {
                    Title = ViewModel.CollectionHeader.Name,
                    Subtitle = ViewModel.CollectionHeader.Description
                };

                navThreshold = (double)Application.Current.Resources["DefaultNavBarScrollThreshold"];
            }

            SetFullHideableNavBar(navBar, flowListView, 0d, navThreshold);

            // Only the ReadComics source gets the share action.
            if (ViewModel.CollectionSource == Common.CommonEnums.TypeGenericCollectionSource.ReadComics)
            {
                navBar.FirstActionIcon = "share_gray.png";
                navBar.FirstActionCommand = ViewModel.NavBarActionCommand;
            }

            // Loading more items event
            flowListView.FlowItemAppearing += FlowListView_FlowItemAppearing;

            // Square images
            flowListView.FlowColumnSizeChanged += FlowListView_FlowColumnSizeChanged;
        }

        ~GenericCollectionItemListView()
        {
            // Loading more items event
            flowListView.FlowItemAppearing -= FlowListView_FlowItemAppearing;

            // Square images
            flowListView.FlowColumnSizeChanged -= FlowListView_FlowColumnSizeChanged;
        }

        #region Event Handlers

        private void FlowListView_FlowColumnSizeChanged(object sender, ColumnsChangedEventArgs e)
        {
            // The row height comes from the column width and the parts the header says to show;
            // the int cast drops any fraction.
            e.FixedHeight = (int)Controls.GenericCollectionItemView.CalculateHeight(e.ColumnWidth,
                ViewModel.CollectionHeader.ShowTitle, ViewModel.CollectionHeader.ShowRate, ViewModel.CollectionHeader.ShowAddButton);
        }

        private void FlowListView_FlowItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while busy stops repeat load requests, and the empty check keeps the Count
            // - 1 index below from being -1.
            if (ViewModel.IsBusy || ViewModel.CollectionItemList == null || !ViewModel.CollectionItemList.Any())
            {
                return;
            }

            // Loading more items
            if (e.Item == (object)ViewModel.CollectionItemList[ViewModel.CollectionItemList.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        #endregion
    }
}
