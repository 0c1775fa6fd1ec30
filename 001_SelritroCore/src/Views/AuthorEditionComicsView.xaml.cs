/*
 * A Xamarin.Forms page that lists the view model's comics, asks it for more items when the last
 * one scrolls into view, passes tapped items to its selection command, and lazily adds an
 * ascending/descending order picker to the content grid. The picker is built or updated whenever
 * the view model raises a change for ShowOrderMenu. Handlers attached in the constructor are
 * detached in the finalizer.
 */
using System.ComponentModel;
using System.Linq;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorEditionComicsView : ContentPageBase<ViewModel.AuthorEditionComicsViewModel>
    {
        /// <summary>
        /// Created on the first ShowOrderMenu change and reused after that.
        /// </summary>
        private SingleSelectionView orderMenu;

        public AuthorEditionComicsView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            InitializeAd(contentGrid);

            SetFullHideableNavBar(navBar, comics);

            comics.ItemAppearing += Comics_ItemAppearing;
            comics.ItemTapped += Comics_ItemTapped;

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        ~AuthorEditionComicsView()
        {
            comics.ItemAppearing -= Comics_ItemAppearing;
            comics.ItemTapped -= Comics_ItemTapped;

            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ShowOrderMenu))
            {
                BuildOrderMenu();
            }
        }

        private void Comics_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skipping while busy stops repeated page loads during a load in progress.
            if (ViewModel.IsBusy || ViewModel.Comics == null || !ViewModel.Comics.Any())
            {
                return;
            }

            // Only the last item triggers paging: with 20 comics, that is the item at index 19.
            if (e.Item == (object)ViewModel.Comics[ViewModel.Comics.Count - 1])
            {
                ViewModel.LoadMoreItemsCommand.Execute(null);
            }
        }

        private void Comics_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same item be tapped again.
            comics.SelectedItem = null;

            ((Command)ViewModel.SelectedItemCommand)?.Execute(e.Item);
        }

        private void BuildOrderMenu()
        {
            if (orderMenu == null)
            {
                // SelectedOption is the cast value of Order, so that value must match the option's
                // index: Ascending is 0, Descending is 1.
                orderMenu = new SingleSelectionView
                {
                    Title = Strings.Strings.WhatOrderDoYouPrefer,
                    Options = new System.Collections.Generic.List<string>
                    {
                        Strings.Strings.Ascending,
                        Strings.Strings.Descending,
                    },
                    SelectedOption = (int)ViewModel.Order,
                    ChangeSelectionCommand = ViewModel.ChangeOrderCommand
                };
                // Spans the grid's first two rows.
                Grid.SetRow(orderMenu, 0);
                Grid.SetRowSpan(orderMenu, 2);

                contentGrid.Children.Add(orderMenu);
            }

            // Runs on every ShowOrderMenu change, so the menu's visibility follows that property.
            orderMenu.ShowView = ViewModel.ShowOrderMenu;
        }
    }
}
