/*
 * Sets up the collection page. On short screens it switches to a compact layout, and for users
 * without unlimited access it shows the basic filter state and a pro icon. Reaching the last
 * loaded item asks the view model for more, column resizes set a fixed row height, and filter
 * changes switch visual states. OnDestroyed detaches the handlers that the constructor attached.
 */
using System.Linq;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Selritro.Core.Views {
    public partial class ComicMyCollectionView : ContentPageBase<ComicMyCollectionViewModel> {

        readonly static int minFullHeaderHeight = 640;

        public ComicMyCollectionView(IViewModel vm) : base(vm) {
            InitializeComponent();
            InitializeAd(mainGrid);

            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Dividing pixel height by density gives device-independent units. For example, 1280
            // px at density 2 is 640, which is not below the threshold, so the full header stays.
            // On shorter screens the header's title moves to the nav bar and the filter grid's top
            // margin shrinks to 10.
            if (displayInfo.Height / displayInfo.Density < minFullHeaderHeight) {
                navBar.Title = header.Title;
                header.IsVisible = false;
                titleFilterGrid.Margin = new Thickness(titleFilterGrid.Margin.Left, 10, titleFilterGrid.Margin.Right, titleFilterGrid.Margin.Bottom);
            }

            SetFullHideableNavBar(navBar, flowListView);

            flowListView.FlowItemAppearing += FlowListView_FlowItemAppearing;
            flowListView.FlowColumnSizeChanged += FlowListView_FlowColumnSizeChanged;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            if (!ViewModel.CurrentUserLogged.IsUnlimited) {
                VisualStateManager.GoToState(currentTitleFilter, "Basic");
                proIcon.IsVisible = true;
            }
        }

        public override void OnDestroyed(bool clearContext = false) {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            flowListView.FlowItemAppearing -= FlowListView_FlowItemAppearing;
            flowListView.FlowColumnSizeChanged -= FlowListView_FlowColumnSizeChanged;
            base.OnDestroyed(true);
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(ViewModel.CurrentTitleFilter)) {
                UpdateCurrentTitleFilter();
            }
        }

        void FlowListView_FlowColumnSizeChanged(object sender, DLToolkit.Forms.Controls.ColumnsChangedEventArgs e) {
            // Each row's height is derived from the current column width and truncated to an int,
            // so every row has the same height.
            e.FixedHeight = (int)GenericCollectionItemView.CalculateHeight(e.ColumnWidth, false, false, false);
        }

        void FlowListView_FlowItemAppearing(object sender, ItemVisibilityEventArgs e) {
            // Skipping while busy keeps a load already in progress from being requested again, and
            // the emptiness check keeps the last-item index below from going negative.
            if (ViewModel.IsBusy || ViewModel.MyCollection == null || !ViewModel.MyCollection.Any()) {
                return;
            }

            // Only the currently last loaded item triggers paging.
            if (e.Item == ViewModel.MyCollection[ViewModel.MyCollection.Count - 1]) {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        void UpdateCurrentTitleFilter() {
            // Null and empty filters both count as no filter.
            if (!string.IsNullOrEmpty(ViewModel.CurrentTitleFilter)) {
                VisualStateManager.GoToState(currentTitleFilter, "FilterActive");
            }
            else {
                VisualStateManager.GoToState(currentTitleFilter, "NoFilter");
            }
        }
    }
}
