/*
 * Shows dedications in a flow list with square cells and asks the view model for more items when
 * the last loaded item scrolls into view.
 */
using DLToolkit.Forms.Controls;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class AuthorDedicationsView : ContentPageBase<AuthorDedicationsViewModel>
    {
        public AuthorDedicationsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            InitializeAd(contentGrid);

            SetFullHideableNavBar(navBar, dedications);

            dedications.FlowItemAppearing += Dedications_ItemAppearing;
            dedications.FlowColumnSizeChanged += Dedications_FlowColumnSizeChanged;
        }

        ~AuthorDedicationsView()
        {
            dedications.FlowItemAppearing -= Dedications_ItemAppearing;
            dedications.FlowColumnSizeChanged -= Dedications_FlowColumnSizeChanged;
        }

        private void Dedications_FlowColumnSizeChanged(object sender, ColumnsChangedEventArgs e)
        {
            // Sets each cell's height to its column width, so a 120-wide column gives 120-high
            // square cells.
            e.FixedHeight = e.ColumnWidth;
        }

        private void Dedications_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips paging while a load is running, so repeated scroll events don't queue
            // duplicate loads, and on an empty list, where Count - 1 would be -1.
            if (ViewModel.IsBusy || ViewModel.Dedications == null || !ViewModel.Dedications.Any())
            {
                return;
            }

            // Compares the appearing item by reference with the last loaded item.
            if (e.Item == ViewModel.Dedications[ViewModel.Dedications.Count - 1])
            {
                ViewModel.LoadMoreItemsCommand.Execute(null);
            }
        }
    }
}
