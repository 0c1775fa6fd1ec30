/*
 * Code-behind for a page that shows wanted items in a multi-column flow list. The constructor sets
 * up the hideable nav bar and attaches handlers, which the finalizer detaches again. Column size
 * changes set a fixed row height, and an appearing last item asks the view model for the next
 * page. When the view model's ShowOrderMenu changes, the order menu is created once and then only
 * shown or hidden.
 */
using System.Linq;
using System.Collections.Generic;
using DLToolkit.Forms.Controls;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.Views.Controls;
using Selritro.Core.Views.Base;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    public partial class WantedView : ContentPageBase<WantedViewModel>
    {
        /// <summary>
        /// Stays null until ShowOrderMenu first changes, then is reused for the life of the page.
        /// </summary>
        private SingleSelectionView orderMenu;
        public WantedView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            SetFullHideableNavBar(navBar, flowListView);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            flowListView.FlowItemAppearing += FlowListView_FlowItemAppearing;
            flowListView.FlowColumnSizeChanged += FlowListView_FlowColumnSizeChanged;
        }

        ~WantedView()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            flowListView.FlowItemAppearing -= FlowListView_FlowItemAppearing;
            flowListView.FlowColumnSizeChanged -= FlowListView_FlowColumnSizeChanged;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WantedViewModel.ShowOrderMenu))
            {
                BuildOrderMenu();
            }
        }

        private void FlowListView_FlowColumnSizeChanged(object sender, ColumnsChangedEventArgs e)
        {
            // Row height follows the column width, so every cell gets the same height, truncated
            // to whole units.
            e.FixedHeight = (int)GenericCollectionItemView.CalculateHeight(e.ColumnWidth, ViewModel.IsSelf, ViewModel.IsSelf, false);
        }

        private void FlowListView_FlowItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips paging while a load is running or when there is nothing yet to compare
            // against.
            if (ViewModel.IsBusy || ViewModel.CollectionItemList == null || !ViewModel.CollectionItemList.Any())
            {
                return;
            }

            // Reference match on the last loaded item is what triggers the next page.
            if (e.Item == ViewModel.CollectionItemList[ViewModel.CollectionItemList.Count - 1])
            {
                ViewModel.LoadMoreItemCommand.Execute(null);
            }
        }

        private void BuildOrderMenu()
        {
            if (orderMenu == null)
            {
                orderMenu = new SingleSelectionView
                {
                    Title = Strings.Strings.WhatOrderDoYouPrefer,
                    Options = new List<string> { Strings.Strings.Chronological, Strings.Strings.Alphabetical },
                    SelectedOption = (int)ViewModel.CurrentUserLogged.WishlistOrder,
                    ChangeSelectionCommand = ViewModel.ChangeOrderCommand
                };

                // Spanning rows 0 and 1 lays the menu over the grid's content.
                Grid.SetRow(orderMenu, 0);
                Grid.SetRowSpan(orderMenu, 2);
                contentGrid.Children.Add(orderMenu);
            }

            // Runs on every change, so later toggles only flip visibility.
            orderMenu.ShowView = ViewModel.ShowOrderMenu;
        }
    }
}
