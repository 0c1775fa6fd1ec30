/*
 * Shows a full-width horizontal list of comic tiles placed 35 units from the top. Each tile is
 * itemsWidth wide, 125 by default, and the list is itemsWidth * 1.52 tall. Binding a
 * CollectionHeader with summary items sets the tile template and source. The first item decides
 * the tile layout for the whole list.
 */
using System.Windows.Input;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls {
    public class HorizontalComicListView : HorizontalListBaseView {
        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(HorizontalComicListView));

        private readonly CollectionView comicList;

        public HorizontalComicListView() : this(125) { }

        /// <summary>
        /// The initializers run first, and the constructor then overwrites both values; 125 * 1.52
        /// = 190, so the defaults agree.
        /// </summary>
        private readonly double itemsWidth = 125;
        private readonly double itemsHeight = 190;

        public HorizontalComicListView(double itemsWidth) {
            this.itemsWidth = itemsWidth;
            itemsHeight = itemsWidth * 1.52;

            comicList =
                new CollectionView {
                    Header = new BoxView {
                        WidthRequest = 16
                    },

                    Footer = new BoxView {
                        WidthRequest = 16
                    },

                    ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                    HeightRequest = itemsHeight,
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 6 },
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    GestureRecognizers = { new TapGestureRecognizer() }
                };

            if (Device.RuntimePlatform == Device.iOS) {
                comicList.HeightRequest += 1;
            }

            AbsoluteLayout.SetLayoutBounds(comicList, new Rectangle(0, 35, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(comicList, AbsoluteLayoutFlags.WidthProportional);

            Children.Add(comicList);
        }

        public ICommand ItemTapCommand {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            if (BindingContext is CollectionHeader collectionHeader &&
                collectionHeader.SummaryItems != null &&
                collectionHeader.SummaryItems.Count > 0) {
                // Example: a first item with TypeId 3 and issue number "Tomo 2" uppercases to
                // "TOMO 2" and counts as a collection. Every tile then takes this layout, whatever
                // the later items hold.
                var isCollection = collectionHeader.SummaryItems[0].TypeId == 0 ||
                                   (collectionHeader.SummaryItems[0].IssueNumber != null &&
                                    collectionHeader.SummaryItems[0].IssueNumber.ToUpper().Contains("TOMO"));

                // ItemTapCommand and isCollection are captured when each tile is created, so a
                // command bound afterwards does not reach existing tiles.
                comicList.ItemTemplate = new DataTemplate(() =>
                    new HorizontalComicListItemView(isCollection, itemsWidth) { Command = ItemTapCommand });

                comicList.ItemsSource = collectionHeader.SummaryItems;
            }
        }
    }
}
