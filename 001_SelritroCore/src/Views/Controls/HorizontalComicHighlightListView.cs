/*
 * Shows a horizontally scrolling strip of comic tiles laid over a highlight image in one grid
 * cell, with a 180-wide empty list header that leaves the image uncovered at rest. When the
 * binding context is a CollectionHeader with summary items, it builds 110-wide
 * HorizontalComicListItemView tiles and loads the highlight's image and background color. As the
 * list scrolls, the scroll handler fades the image and slides it left. Once the offset passes the
 * header width, the image holds at 0.25 opacity and -20 translation.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls {
    public class HorizontalComicHighlightListView : HorizontalListBaseView {
        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(HorizontalComicHighlightListView));

        private readonly Image image;
        private readonly Grid collectionContainer;
        private readonly CollectionView comicList;

        public bool ShowCollectionIssues { get; set; } = true;

        public HorizontalComicHighlightListView() {
            image = new Image {
                WidthRequest = 300,
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.Start
            };

            // The height is 110 * CoverRatio, which matches the height of the 110-wide tiles the
            // item template creates, since tiles are width * CoverRatio tall.
            comicList =
                new CollectionView {
                    Header = new BoxView {
                        WidthRequest = 180
                    },

                    Footer = new BoxView {
                        WidthRequest = 16
                    },

                    ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                    HeightRequest = 110 * CommonSettings.CoverRatio,
                    ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 14 },
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                    Margin = new Thickness(0, 16, 0, 16),
                    GestureRecognizers = { new TapGestureRecognizer() }
                };

            comicList.Scrolled += ComicList_Scrolled;

            if (Device.RuntimePlatform == Device.iOS) {
                comicList.HeightRequest += 1;
            }

            collectionContainer = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The image and the list share row 0, column 0; the list is added second, so it draws
            // over the image.
            collectionContainer.Children.Add(image, 0, 0);

            collectionContainer.Children.Add(comicList, 0, 0);

            // Only the width is proportional, so the container spans the parent's full width while
            // Y = 35 stays an absolute offset and the height sizes to content.
            AbsoluteLayout.SetLayoutBounds(collectionContainer, new Rectangle(0, 35, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(collectionContainer, AbsoluteLayoutFlags.WidthProportional);

            Children.Add(collectionContainer);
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
                // ItemTapCommand is read when each tile is created, so a command bound later does
                // not reach tiles that already exist. A null or empty item list leaves the
                // previous template and source in place.
                comicList.ItemTemplate =
                    new DataTemplate(() => new HorizontalComicListItemView(false, 110) { Command = ItemTapCommand });

                comicList.ItemsSource = collectionHeader.SummaryItems;

                if (collectionHeader.HighLightContent != null) {
                    // An empty color string keeps whatever background the container already had.
                    if (!string.IsNullOrEmpty(collectionHeader.HighLightContent.BackgroundColor)) {
                        collectionContainer.BackgroundColor = Color.FromHex(collectionHeader.HighLightContent.BackgroundColor);
                    }

                    //Clean because on recicled view could have info of other featured
                    image.Source = null;
                    // The Uri constructor throws on a null or malformed image string.
                    image.Source = new UriImageSource {
                        Uri = new Uri(collectionHeader.HighLightContent.Image)
                    };

                    // An offset of 0 gives opacity 1 and translation 0, the resting state for
                    // newly bound content.
                    TransformHighlightImage(0);
                }
            }
        }

        void ComicList_Scrolled(object sender, ItemsViewScrolledEventArgs e) {
            if (image.IsVisible) {
                if (e.HorizontalOffset < (comicList.Header as View).WidthRequest) {
                    if (e.HorizontalOffset <= 0) {
                        // These equality checks skip redundant property writes on the many scroll
                        // events that arrive while the list is at or past the edges.
                        if (image.Opacity != 1) {
                            image.Opacity = 1;
                        }

                        if (image.TranslationX != 0) {
                            image.TranslationX = 0;
                        }
                    } else {
                        TransformHighlightImage(e.HorizontalOffset);
                    }
                } else {
                    if (image.Opacity != 0.25) {
                        image.Opacity = 0.25;
                    }

                    if (image.TranslationX != -20) {
                        image.TranslationX = -20;
                    }
                }
            }
        }

        /// <summary>
        /// Worked example with the 180 header: scrollX 90 gives opacity (180 - 67.5) / 180 = 0.625
        /// and translation -(90 / 9) = -10. At scrollX 180 it reaches 0.25 and -20, matching the
        /// clamped values in the scroll handler, so the effect has no jump.
        /// </summary>
        void TransformHighlightImage(double scrollX) {
            image.Opacity = ((comicList.Header as View).WidthRequest - (scrollX * 0.75)) /
                            (comicList.Header as View).WidthRequest;

            image.TranslationX = -(scrollX / ((comicList.Header as View).WidthRequest / 20));
        }
    }
}
