/*
 * Shows a box order's items in a modal page, with an optional undo strip in the list header and a
 * floating menu offering a single remove option. The undo strip is added once at construction,
 * bound to the ignored-items count. Handlers are hooked in OnAttached and unhooked in OnDetached.
 * Each ShowDialogMenu change builds the menu on first use and then sets its visibility.
 */
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Strings;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;

namespace Selritro.Core.Views.Modals
{
    public partial class BoxOrderDetailView : ContentPageBase<ViewModel.BoxOrderDetailViewModel>
    {
        /// <summary>
        /// Created on the first ShowDialogMenu change and reused afterwards, so the grid holds at
        /// most one menu.
        /// </summary>
        FloatingMenuView menu;

        public BoxOrderDetailView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();
            // ShowUndoZone is read only here, so a later change neither adds nor removes the undo
            // view.
            if (ViewModel.ShowUndoZone)
            {
                var undoView = new BoxRemovedItemsView { UndoCommand = ViewModel.UndoRemovedComicsCommand };
                undoView.SetBinding(BoxRemovedItemsView.IgnoredItemsCountProperty, new Binding(nameof(ViewModel.IgnoredItemsCount), source: BindingContext));
                listHeader.Children.Add(undoView);
            }
        }

        protected override void OnAttached()
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            boxItems.ItemSelected += BoxItems_ItemSelected;
        }

        protected override void OnDetached()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            boxItems.ItemSelected -= BoxItems_ItemSelected;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ShowDialogMenu))
            {
                BuildMenu();
            }
        }

        void BoxItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right away keeps rows from staying highlighted, so tapping
            // the same row again is reported again.
            boxItems.SelectedItem = null;
        }

        void BuildMenu()
        {
            if (menu == null)
            {
                var options = new List<MenuOption>();
                var option = new MenuOption
                {
                    Icon = "mopt_delete.png",
                    Name = Selritro.Core.ViewModel.BoxOrderDetailViewModel.REMOVE_COMIC_MENU_OPTION,
                    Caption = Strings.Strings.RemoveComic
                };
                options.Add(option);

                menu = new FloatingMenuView
                {
                    Items = options,
                    SelectedOptionCommand = ViewModel.OptionSelectedCommand,
                };
                Grid.SetRow(menu, 0);
                // Spanning both rows, and being added last, places the menu over the grid's other
                // content.
                Grid.SetRowSpan(menu, 2);
                contentGrid.Children.Add(menu);
            }
            // Runs on every change, both right after the first build and for each later toggle.
            menu.ShowMenu = ViewModel.ShowDialogMenu;
        }
    }
}
