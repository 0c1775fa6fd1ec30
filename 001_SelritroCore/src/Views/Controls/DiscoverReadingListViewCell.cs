/*
 * Builds one discover section for a reading list. It has a header with the group name and a more
 * button, a horizontally scrolling row of items, and an empty-state panel shown in place of the
 * row when there are no items. The binding context is expected to be a CollectionHeader, and the
 * cell subscribes to its PropertyChanged. Whenever SummaryItems changes, the cell refreshes the
 * row and swaps between the row and the empty panel, with optional fades. The header, the more
 * button, the start button and the cell itself all run NavigateToReadingListCommand with a null
 * parameter. Taps inside the row are forwarded to ItemTapCommand and CoverTapCommand.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Xamarin.Essentials;
using Selritro.Core.Common;

namespace Selritro.Core.Views.Controls
{
    public class DiscoverReadingListViewCell : AbsoluteLayout
    {
        /// <summary>
        /// When true, switching between the row and the empty panel fades over 200 ms, and the
        /// value is also passed to the row's SetItems. When false, the opacity changes happen at
        /// once.
        /// </summary>
        public static readonly BindableProperty AnimateProperty =
            BindableProperty.Create(nameof(Animate),
                                    typeof(bool),
                                    typeof(DiscoverReadingListViewCell),
                                    true,
                                    BindingMode.OneWay);

        public static readonly BindableProperty NavigateToReadingListCommandProperty =
          BindableProperty.Create(nameof(NavigateToReadingListCommand),
                                  typeof(ICommand),
                                  typeof(DiscoverReadingListViewCell));

        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand),
                                    typeof(ICommand),
                                    typeof(DiscoverReadingListViewCell));

        public static readonly BindableProperty CoverTapCommandProperty =
            BindableProperty.Create(nameof(CoverTapCommand),
                                    typeof(ICommand),
                                    typeof(DiscoverReadingListViewCell));

        private readonly Label groupName;
        private readonly Button seeMore;
        private readonly ScrollView scrollView;
        private readonly ReadingListStackLayoutView collection;
        private readonly Grid collectionContainer;

        /// <summary>
        /// The empty panel starts hidden with opacity 0. SetCollectionItems changes IsVisible and
        /// Opacity together so the two stay in step.
        /// </summary>
        private readonly Frame emptyStateFrame;
        private readonly Grid emptyInfoGrid;
        private readonly Image emptyStateImage;
        private readonly Label emptyStateTitle;
        private readonly Label emptyStateDescription;
        private readonly Button startReadingList;
        /// <summary>
        /// Holds the CollectionHeader whose PropertyChanged handler is attached, so the handler can
        /// be detached when the binding context changes.
        /// </summary>
        private CollectionHeader boundGroup;

        public DiscoverReadingListViewCell()
        {
            groupName = new Label
            {
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                GestureRecognizers = {
                    new TapGestureRecognizer {
                        Command = new Command(() => NavigateToReadingListCommand?.Execute(null))
                    }
                }
            };
            // Starts 16 units from the left, spans the full width and has a fixed height of 25.
            // The more button is laid over its right end.
            AbsoluteLayout.SetLayoutBounds(groupName, new Rectangle(16, 0, 1, 25));
            AbsoluteLayout.SetLayoutFlags(groupName, AbsoluteLayoutFlags.WidthProportional);
            seeMore = new Button
            {
                TextColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                FontSize = 14,
                Padding = new Thickness(16, 0),
                Text = Strings.Strings.MoreButton,
                HeightRequest = 25,
                Command = new Command(() => NavigateToReadingListCommand?.Execute(null)),
                Effects = { new ButtonContentEffect() },
            };

            // Only iOS and Android get a weight adjustment. On other platforms the button keeps
            // its default font settings.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    seeMore.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    seeMore.FontFamily = "sans-serif-medium";
                    break;
            }

            // X proportional 1 pins the button to the right edge, while its width follows its
            // content.
            AbsoluteLayout.SetLayoutBounds(seeMore, new Rectangle(1, 0, AbsoluteLayout.AutoSize, 25));
            AbsoluteLayout.SetLayoutFlags(seeMore, AbsoluteLayoutFlags.XProportional);

            scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                GestureRecognizers =
                {
                    new TapGestureRecognizer()
                }
            };

            // The no-nested-scrolling effect is attached only on Android.
            if (Device.RuntimePlatform == Device.Android)
            {
                scrollView.Effects.Add(new ScrollViewNoNestedScrollingEffect());
            }

            // The lambdas read ItemTapCommand and CoverTapCommand when a tap happens, not when the
            // row is built. A command bound later still receives the selected item, and a null
            // command ignores the tap.
            collection = new ReadingListStackLayoutView
            {
                Padding = new Thickness(16, 0),
                Spacing = 10,
                ItemTapCommand = new Command<object>((object selectedItem) =>
                {
                    ItemTapCommand?.Execute(selectedItem);
                }),
                CoverTapCommand = new Command<object>((object selectedItem) =>
                {
                    CoverTapCommand?.Execute(selectedItem);
                })
            };
            scrollView.Content = collection;

            // A single auto-height row holds the scroll view. It is placed 35 units down so it
            // sits below the 25-unit header.
            collectionContainer = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                BackgroundColor = Color.Transparent
            };
            collectionContainer.Children.Add(scrollView, 0, 0);

            AbsoluteLayout.SetLayoutBounds(collectionContainer, new Rectangle(0, 35, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(collectionContainer, AbsoluteLayoutFlags.WidthProportional);

            // In the empty panel, a 36-wide column holds this 32-unit icon across all three rows.
            // The second column stacks the title (20 high), the description (the remaining height)
            // and the 36-high start button.
            emptyStateImage = new Image
            {
                Source = "por_leer.png",
                WidthRequest = 32,
                HeightRequest = 32,
                Margin = new Thickness(0, 4, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(emptyStateImage, 0);
            Grid.SetRowSpan(emptyStateImage, 3);
            Grid.SetColumn(emptyStateImage, 0);

            emptyStateTitle = new Label
            {
                FontSize = 17,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Text = Strings.Strings.EmptyDiscoverReadingListTitle
            };
            Grid.SetRow(emptyStateTitle, 0);
            Grid.SetColumn(emptyStateTitle, 1);

            emptyStateDescription = new Label
            {
                FontSize = 15,
                TextColor = Color.White,
                Text = Strings.Strings.EmptyDiscoverReadingListDescription,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(emptyStateDescription, 1);
            Grid.SetColumn(emptyStateDescription, 1);

            startReadingList = new Button
            {
                HeightRequest = 36,
                Padding = new Thickness(16, 0),
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                BorderWidth = 1,
                CornerRadius = 2,
                Text = Strings.Strings.Start,
                HorizontalOptions = LayoutOptions.Start,
                Command = new Command(() => NavigateToReadingListCommand?.Execute(null))
            };

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    startReadingList.FontSize = 15;
                    startReadingList.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    startReadingList.FontSize = 14;
                    startReadingList.FontFamily = "sans-serif-medium";

                    break;
            }

            Grid.SetRow(startReadingList, 2);
            Grid.SetColumn(startReadingList, 1);

            emptyInfoGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 36 },
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 36 },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowSpacing = 0,
                ColumnSpacing = 20,
            };
            emptyInfoGrid.Children.Add(emptyStateImage);
            emptyInfoGrid.Children.Add(emptyStateTitle);
            emptyInfoGrid.Children.Add(emptyStateDescription);
            emptyInfoGrid.Children.Add(startReadingList);

            // Uses the same 147-unit band as the cell, starting at the top, and is added to
            // Children last. When visible, it covers both the header and the row area.
            emptyStateFrame = new Frame
            {
                HeightRequest = 135,
                HasShadow = false,
                CornerRadius = 2,
                BackgroundColor = (Color)Application.Current.Resources["HighlightPurple"],
                Padding = new Thickness(20, 16),
                Margin = new Thickness(16, 0),
                Opacity = 0,
                IsVisible = false,
                Content = emptyInfoGrid
            };
            AbsoluteLayout.SetLayoutBounds(emptyStateFrame, new Rectangle(0, 0, 1, 147));
            AbsoluteLayout.SetLayoutFlags(emptyStateFrame, AbsoluteLayoutFlags.WidthProportional);

            // The fixed height of 147 matches the empty panel's bounds.
            Padding = new Thickness(0, 10);
            HeightRequest = 147;
            // Tapping the cell navigates only while the empty panel is hidden. While the panel is
            // shown, navigation comes from its start button instead.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!emptyStateFrame.IsVisible)
                    {
                        NavigateToReadingListCommand?.Execute(null);
                    }
                })
            });
            Children.Add(groupName);
            Children.Add(seeMore);
            Children.Add(collectionContainer);
            Children.Add(emptyStateFrame);
        }

        public bool Animate
        {
            get => (bool)GetValue(AnimateProperty);
            set => SetValue(AnimateProperty, value);
        }

        public ICommand NavigateToReadingListCommand
        {
            get => (ICommand)GetValue(NavigateToReadingListCommandProperty);
            set => SetValue(NavigateToReadingListCommandProperty, value);
        }

        public ICommand ItemTapCommand
        {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        public ICommand CoverTapCommand
        {
            get => (ICommand)GetValue(CoverTapCommandProperty);
            set => SetValue(CoverTapCommandProperty, value);
        }

        /// <summary>
        /// Detaches from the previous header first so that header can no longer refresh this cell.
        /// If the new context is not a CollectionHeader, boundGroup becomes null and the label and
        /// row keep their old content. Removing the handler before adding it keeps a single
        /// subscription even when the same header is bound again.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            if (boundGroup != null)
            {
                boundGroup.PropertyChanged -= Group_PropertyChanged;
            }
            var group = BindingContext as CollectionHeader;
            boundGroup = group;
            if (group != null)
            {
                group.PropertyChanged -= Group_PropertyChanged;
                group.PropertyChanged += Group_PropertyChanged;

                groupName.Text = group.Name;
                await SetCollectionItems();
            }
        }

        /// <summary>
        /// Only SummaryItems changes rebuild the row. Other changes, Name included, are ignored, so
        /// the label keeps the name read at binding time.
        /// </summary>
        private async void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CollectionHeader.SummaryItems))
            {
                await SetCollectionItems();
            }
        }

        /// <summary>
        /// Requires a CollectionHeader context with a non-null SummaryItems list. The panel is
        /// hidden before the row is filled and shown only after the row is emptied, so the two
        /// never fade together. Example with Animate true: going from 0 to 3 items fades the panel
        /// out over 200 ms, hides it, then fills the row. Going from 3 to 0 empties the row first,
        /// then shows the panel and fades it in.
        /// </summary>
        private async Task SetCollectionItems()
        {
            List<CollectionItem> summaryItems = ((CollectionHeader)BindingContext).SummaryItems;
            if (summaryItems.Count > 0 && emptyStateFrame.IsVisible)
            {
                if (Animate)
                {
                    await emptyStateFrame.FadeTo(0, 200, Easing.CubicInOut);
                }
                else
                {
                    emptyStateFrame.Opacity = 0;
                }
                // IsVisible is cleared after the fade so the fade can be seen and the cell tap
                // navigates again.
                emptyStateFrame.IsVisible = false;
            }

            await collection.SetItems(summaryItems, Animate);

            if (summaryItems.Count == 0 && !emptyStateFrame.IsVisible)
            {
                // Made visible before the fade in, since a hidden element would not show the
                // animation.
                emptyStateFrame.IsVisible = true;
                if (Animate)
                {
                    await emptyStateFrame.FadeTo(1, 200, Easing.CubicInOut);
                }
                else
                {
                    emptyStateFrame.Opacity = 1;
                }
            }
        }
    }
}
