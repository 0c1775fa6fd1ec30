/*
 * Shows a series' comics in a filterable list and connects the list's events and an ordering menu
 * to the page's view model. The constructor builds the filter tabs and selects the one whose Name
 * matches the view model's Mode text. OnAttached and OnDetached add and remove the same three
 * handlers, so any handler added to one must also be added to the other. When the last loaded item
 * appears, the view model is asked to load more. A change to ShowOrderMenu shows or hides an order
 * picker that is built the first time it is needed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.DataTemplateSelectors;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MySerieComicsCollectionView : ContentPageBase<MySerieComicsCollectionViewModel> 
	{
		private SingleSelectionView orderMenu;

		public MySerieComicsCollectionView(IViewModel vm) : base(vm)
		{
			InitializeComponent();

			// This must run after InitializeComponent, because it sets comicList's ItemTemplate
			// and comicList is only created when the XAML loads.
			InitializeTemplateSelector();

			var tabs = new ObservableCollection<TabSetting>
			{
				new TabSetting { Name = CommonEnums.SeriesComics.All.ToString(), Caption = Strings.Strings.AllComics },
				new TabSetting { Name = CommonEnums.SeriesComics.Missing.ToString(), Caption = Strings.Strings.IDontHave },
				new TabSetting { Name = CommonEnums.SeriesComics.Owned.ToString(), Caption = Strings.Strings.IOwn }
			};

			if (ViewModel.CurrentUserLogged.IsUnlimited)
			{
				tabs.Add(new TabSetting { Name = CommonEnums.SeriesComics.Unread.ToString(), Caption = Strings.Strings.Unread });
				tabs.Add(new TabSetting { Name = CommonEnums.SeriesComics.Read.ToString(), Caption = Strings.Strings.ReadedUppercase });
			}

			tabsControl.TabSettings = tabs;
			// Mode's text must equal one of the Name values above, or no tab matches.
			tabsControl.SelectedTabName = ViewModel.Mode.ToString();
		}

		protected override void OnAttached()
		{
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			comicList.ItemAppearing += MyCollectionList_ItemAppearing;
			comicList.ItemTapped += MyCollectionList_ItemTapped;
		}

		protected override void OnDetached()
		{
			ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			comicList.ItemAppearing -= MyCollectionList_ItemAppearing;
			comicList.ItemTapped -= MyCollectionList_ItemTapped;
		}

		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ViewModel.ShowOrderMenu))
			{
				ShowOrderMenu();
			}
		}

		private void MyCollectionList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			// Returning while busy avoids asking for the same page twice, and returning on a null
			// or empty list avoids indexing at Count - 1.
			if (ViewModel.IsBusy || ViewModel.MyCollections == null || !ViewModel.MyCollections.Any())
			{
				return;
			}

			// This compares against the last item, so with 20 items only the item at index 19
			// triggers a load.
			if (e.Item == ViewModel.MyCollections[ViewModel.MyCollections.Count - 1])
			{
				ViewModel.LoadMoreItemCommand.Execute(null);
			}
		}

		private void MyCollectionList_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Clearing the selection keeps the tapped row from staying highlighted.
			comicList.SelectedItem = null;
			ViewModel.ItemSelectedCommand.Execute(e.Item);
		}

		private void InitializeTemplateSelector()
		{
			var ownedTemplate = new DataTemplate(() =>
			{
				var view = new SeriesComicView();

				// The source is the page's BindingContext, not the cell's item, so each cell's tap
				// runs the page-level command.
				view.SetBinding(SeriesComicView.IOwnedTapCommandProperty, new Binding("IOwnedTapCommand", source: BindingContext));

				return new ViewCell { View = view };
			});

			var readTemplate = new DataTemplate(() =>
			{
				var view = new SeriesReadComicViewCell();

				// This template returns its own cell, while the owned template wraps its view in a
				// ViewCell.
				view.SetBinding(SeriesReadComicViewCell.IReadTapCommandProperty, new Binding("IReadTapCommand", source: BindingContext));

				return view;
			});

			comicList.ItemTemplate = new SeriesComicTemplateSelector
			{
				OwnedComicTemplate = ownedTemplate,
				ReadComicTemplate = readTemplate
			};
		}

		private void ShowOrderMenu()
		{
			// The menu is created once and reused, and later calls only toggle ShowView.
			if (orderMenu == null)
			{
				orderMenu = new SingleSelectionView
				{
					Title = Strings.Strings.WhatOrderDoYouPrefer,
					Options = new List<string>
					{
						Strings.Strings.Ascending,
						Strings.Strings.Descending
					},
					SelectedOption = (int)ViewModel.Order,
					ChangeSelectionCommand = ViewModel.ChangeOrderCommand
				};

				Grid.SetRow(orderMenu, 0);
				// Spanning rows 0 to 3 lets the menu overlay that part of contentGrid.
				Grid.SetRowSpan(orderMenu, 4);

				contentGrid.Children.Add(orderMenu);
			}

			orderMenu.ShowView = ViewModel.ShowOrderMenu;
		}
	}
}
