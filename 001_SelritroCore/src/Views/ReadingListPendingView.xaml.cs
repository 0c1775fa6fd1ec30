using System;
using System.Linq;
using DLToolkit.Forms.Controls;
using Selritro.Core.Models;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    /// <summary>
    /// Grid of the comics that can join the reading list. Tapping covers selects them, and a bar
    /// slides in from the bottom to add the selection to the list or mark it read.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadingListPendingView : Base.ContentPageBase<ReadingListPendingViewModel>
    {
        /// <summary>
        /// Covers keep the 2:3 comic proportion of the column width.
        /// </summary>
        private const double COVER_RATIO = 1.52;

        public ReadingListPendingView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            SetHideableShadowNavBar(navBar, flowListView);
        }

        protected override void OnAttached()
        {
            ViewModel.ComicSelected += ViewModel_ComicSelected;
            ViewModel.SelectionCleared += ViewModel_SelectionCleared;
            flowListView.FlowItemAppearing += FlowListView_FlowItemAppearing;
            flowListView.FlowColumnSizeChanged += FlowListView_FlowColumnSizeChanged;

            // A page shown again starts with no selection, as the view model's cleared state.
            if (!ViewModel.IsComicSelected)
            {
                selectionBar.IsVisible = false;
            }
        }

        protected override void OnDetached()
        {
            ViewModel.ComicSelected -= ViewModel_ComicSelected;
            ViewModel.SelectionCleared -= ViewModel_SelectionCleared;
            flowListView.FlowItemAppearing -= FlowListView_FlowItemAppearing;
            flowListView.FlowColumnSizeChanged -= FlowListView_FlowColumnSizeChanged;
        }

        /// <summary>
        /// The first selected cover brings the bar up from below the page edge.
        /// </summary>
        private async void ViewModel_ComicSelected(object sender, EventArgs e)
        {
            selectionBar.TranslationY = Math.Max(selectionBar.Height, 60);
            selectionBar.IsVisible = true;
            await selectionBar.TranslateTo(0, 0, 200, Easing.CubicOut);
        }

        /// <summary>
        /// The bar slides back down and is hidden once the selection is empty again.
        /// </summary>
        private async void ViewModel_SelectionCleared(object sender, EventArgs e)
        {
            if (selectionBar.IsVisible)
            {
                await selectionBar.TranslateTo(0, selectionBar.Height, 200, Easing.CubicIn);
                selectionBar.IsVisible = ViewModel.IsComicSelected;
                selectionBar.TranslationY = 0;
            }
        }

        private void FlowListView_FlowColumnSizeChanged(object sender, ColumnsChangedEventArgs e)
        {
            e.FixedHeight = (int)(e.ColumnWidth * COVER_RATIO);
        }

        /// <summary>
        /// The next page is asked for when the last loaded comic scrolls into view; the view model
        /// ignores the request while a page is loading or when no page is left.
        /// </summary>
        private void FlowListView_FlowItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (ViewModel.PendingComicsList == null || !ViewModel.PendingComicsList.Any())
                return;

            if (e.Item == ViewModel.PendingComicsList.Last())
                ViewModel.LoadMoreItemCommand.Execute(null);
        }
    }
}
