/*
 * Shows a full-width horizontal list of square DedicationItemView tiles placed 35 units from the
 * top. Each tile is itemsWidth on each side, 125 by default. Binding a CollectionHeader with
 * summary items sets the tile template and source. Tiles hide user info and get this view's
 * CornerRadius and ItemTapCommand.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Xamarin.Forms;
using CommonSettings = Selritro.Core.Common.CommonSettings;
using ImageHelper = Selritro.Core.Helpers.ImageHelper;

namespace Selritro.Core.Views.Controls {
    public class
        HorizontalDedicationListView : HorizontalListBaseView {
        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(HorizontalDedicationListView));

        private readonly CollectionView comicList;

        public HorizontalDedicationListView() : this(125) { }

        /// <summary>
        /// This default is overwritten by the constructor, which every construction path reaches.
        /// </summary>
        private readonly double itemsWidth = 125;

        /// <summary>
        /// The radius is read as each tile is created, so a change reaches only tiles made
        /// afterwards.
        /// </summary>
        public int CornerRadius { get; set; } = 8;

        public HorizontalDedicationListView(double itemsWidth) {
            this.itemsWidth = itemsWidth;

            // The list is as tall as a tile is wide, which fits the square tiles; 16-wide header
            // and footer boxes pad both ends.
            comicList =
                new CollectionView {
                    Header = new BoxView {
                        WidthRequest = 16
                    },

                    Footer = new BoxView {
                        WidthRequest = 16
                    },

                    ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                    HeightRequest = itemsWidth,
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 6 },
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never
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

            // A null or empty item list leaves the previous template and items in place.
            if (BindingContext is CollectionHeader collectionHeader &&
                collectionHeader.SummaryItems != null &&
                collectionHeader.SummaryItems.Count > 0) {
                // The tile's command is captured at creation, so an ItemTapCommand bound after
                // tiles exist does not reach them.
                comicList.ItemTemplate =
                    new DataTemplate(() => new DedicationItemView {
                            HeightRequest = itemsWidth,
                            WidthRequest = itemsWidth,
                            CornerRadius = CornerRadius,
                            ShowUserInfo = false,
                            Command = ItemTapCommand
                        }
                    );

                comicList.ItemsSource = collectionHeader.SummaryItems;
            }
        }
    }
}
