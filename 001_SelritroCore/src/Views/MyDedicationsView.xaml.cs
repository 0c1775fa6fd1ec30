/*
 * Shows the view model's dedications in a multi-column flow list, sets each row's height from the
 * current column width, and asks the view model for more items when the last loaded item scrolls
 * into view.
 */
using System.Linq;
using DLToolkit.Forms.Controls;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views {
  public partial class MyDedicationsView : Selritro.Core.Views.Base.ContentPageBase<MyDedicationsViewModel> {
    public MyDedicationsView(ViewModel.Base.IViewModel vm) : base(vm) {
      InitializeComponent();
      SetHideableShadowNavBar(navBar, flowListView);
      flowListView.FlowItemAppearing += FlowListView_FlowItemAppearing;
      flowListView.FlowColumnSizeChanged += FlowListView_FlowColumnSizeChanged;
    }

    /// <summary>
    /// Detaches the two handlers that the constructor attached.
    /// </summary>
    ~MyDedicationsView () {
      flowListView.FlowItemAppearing -= FlowListView_FlowItemAppearing;
      flowListView.FlowColumnSizeChanged -= FlowListView_FlowColumnSizeChanged;
    }

    void FlowListView_FlowColumnSizeChanged (object sender, ColumnsChangedEventArgs e) {
      // Height follows the gallery layout for the given column width and is truncated to an int.
      e.FixedHeight = (int)Selritro.Core.Views.Controls.GenericCollectionItemView.CalculateHeight (Selritro.Core.Views.Controls.GenericCollectionItemView.CollectionItemViewType.Gallery, e.ColumnWidth, false, false, false);
    }

    void FlowListView_FlowItemAppearing (object sender, ItemVisibilityEventArgs e) {
      // Skipping while busy keeps loads from overlapping, and the null and empty checks keep
      // Last() below from throwing.
      if (ViewModel.IsBusy || ViewModel.MyDedications == null || !ViewModel.MyDedications.Any<Models.CollectionItem>())
        return;
      // Reference equality with the final loaded item triggers paging.
      if (e.Item == ViewModel.MyDedications.Last())
        ViewModel.LoadMoreItemCommand.Execute (null);
    }
  }
}
