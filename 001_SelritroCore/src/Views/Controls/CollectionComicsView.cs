/*
 * Builds a two-row strip of comic tiles for one series category: a header row with a tappable
 * title and a More button, and a row of tiles below that scrolls sideways. Setting ItemsSource
 * runs OnItemsSourceChanged, which clears the tile stack and rebuilds it according to Category.
 * The All category gets a total-count tile from BuildTotalIssuesView followed by small covers.
 * Other categories get taller tiles from BuildComicView, each with an owned toggle or a release
 * date. Category and TotalIssues are read only during that rebuild, so they must be set before
 * ItemsSource. Taps leave the view through ItemTapCommand, IOwnedTapCommand and
 * SeeMoreComicsCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views.Controls
{
    public class CollectionComicsView : Grid
    {
        /// <summary>
        /// The default is null and binding is one-way; each change to a new non-null value goes to
        /// OnItemsSourceChanged, which rebuilds all tiles.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
           BindableProperty.Create(nameof(ItemsSource),
                                typeof(IEnumerable<CollectionItem>),
                                typeof(CollectionComicsView),
                                null,
                                BindingMode.OneWay,
                                null,
                                OnItemsSourceChanged);

        public IEnumerable<CollectionItem> ItemsSource
        {
            get { return (IEnumerable<CollectionItem>)GetValue(ItemsSourceProperty); }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Shared by the All category's covers and its total-count tile, so the count tile lines up
        /// with the covers.
        /// </summary>
        const double ALL_COMICS_CAT_ITEM_WIDTH = 88;
        const double ALL_COMICS_CAT_ITEM_HEIGHT = 134;

        /// <summary>
        /// Created once in the constructor and later updated by the static change handler through
        /// the instance it receives.
        /// </summary>
        Label title;
        Button seeMoreButton;
        StackLayout comicStack;


        /// <summary>
        /// Receives the tapped CollectionItem from any cover, in both the All layout and the
        /// BuildComicView layout.
        /// </summary>
        public ICommand ItemTapCommand { get; set; }
        /// <summary>
        /// Receives the CollectionItem after its owned button has already swapped its own look.
        /// </summary>
        public ICommand IOwnedTapCommand { get; set; }
        /// <summary>
        /// Receives a SeriesComics value: Owned or Missing from the title and More button, and All
        /// from the count tile.
        /// </summary>
        public ICommand SeeMoreComicsCommand { get; set; }
        /// <summary>
        /// Read only when ItemsSource changes, so changing it alone does not rebuild the tiles; set
        /// it before ItemsSource.
        /// </summary>
        public SeriesSampleComics Category { get; set; }
        /// <summary>
        /// Used by the count tile; a value of 0 or less makes the number fall back to the item
        /// count.
        /// </summary>
        public int TotalIssues { get; set; }

        public CollectionComicsView()
        {
            // Row 0 is a fixed 36-unit header that matches the More button's HeightRequest, and
            // row 1 sizes itself to the tiles.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = 36 },
                new RowDefinition { Height = GridLength.Auto }
            };
            RowSpacing = 4;



            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(16, 3, 0, 0) : new Thickness(16, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                GestureRecognizers = { new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            // All opens the owned list and Missing opens the missing list.
                            // ComingSoon has no list to open, so the tap is ignored.
                            if (Category != SeriesSampleComics.ComingSoon)
                            {
                                SeeMoreComicsCommand?.Execute(
                                    Category == SeriesSampleComics.All ? SeriesComics.Owned : SeriesComics.Missing
                                );
                            }
                        })
                    }
                }
            };
            // The title and the More button share row 0; the button's End alignment keeps it at
            // the right while the title starts at the left margin.
            Grid.SetRow(title, 0);


            seeMoreButton = new Button
            {
                HeightRequest = 36,
                Padding = new Thickness(12, 0),
                FontSize = 14,
                Text = Strings.Strings.MoreButton,
                TextColor = (Color)Application.Current.Resources["MoreButtonBlue"],
                Margin = Device.RuntimePlatform == Device.Android ? new Thickness(0, 1, 4, 0) : new Thickness(0, 0, 4, 0),
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = Device.RuntimePlatform == Device.Android ? FontAttributes.None : FontAttributes.Bold,
                Command = new Command(() =>
                {
                    // Mirrors the title's tap handler, so any change to the category mapping has
                    // to be made in both places.
                    if (Category != SeriesSampleComics.ComingSoon)
                    {
                        SeeMoreComicsCommand?.Execute(
                            Category == SeriesSampleComics.All ? SeriesComics.Owned : SeriesComics.Missing
                        );
                    }
                })
            };
            seeMoreButton.Effects.Add(new ButtonContentEffect());

            if (Device.RuntimePlatform == Device.Android)
            {
                seeMoreButton.FontFamily = "sans-serif-medium";
            }

            Grid.SetRow(seeMoreButton, 0);

            // Holds every tile; OnItemsSourceChanged clears and refills it and switches its
            // Spacing between 4 and 6 by category.
            comicStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 4
            };

            // Wraps the stack so that a long row scrolls sideways inside the grid's width.
            var cover = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Effects = { new ScrollViewNoNestedScrollingEffect(), new ScrollViewNoOverScrollEffect() },
                Content = comicStack
            };

            Grid.SetRow(cover, 1);

            Children.Add(title);
            Children.Add(seeMoreButton);
            Children.Add(cover);
        }

        /// <summary>
        /// Runs after the new value is stored, so ItemsSource already returns the new list when
        /// BuildTotalIssuesView reads it during the rebuild.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var instance = (CollectionComicsView)bindable;
                // A null value skips the rebuild and leaves the previous tiles and title on
                // screen.
                if (newValue != null && newValue != oldValue)
                {
                    // The bound value must be a List<CollectionItem>, because it is cast to one
                    // directly.
                    var comics = (List<CollectionItem>)newValue;
                    instance.comicStack.Children.Clear();

                    // All shows a total-count tile followed by plain covers. Missing and
                    // ComingSoon use the taller tiles from BuildComicView instead.
                    if (instance.Category == SeriesSampleComics.All)
                    {
                        instance.title.Text = Strings.Strings.ComicInThisSerie;

                        // The stack is reused across categories, so the spacing of 6 set by the
                        // other branch has to be put back to 4.
                        if (instance.comicStack.Spacing != 4)
                        {
                            instance.comicStack.Spacing = 4;
                        }

                        // The count tile goes first and carries the row's 16-unit left margin, and
                        // the covers follow it.
                        instance.comicStack.Children.Add(instance.BuildTotalIssuesView());

                        // cont starts at 1, so the cover where cont equals the count gets the
                        // 16-unit right margin; with 3 items only the third does. An empty list
                        // leaves just the count tile.
                        int cont = 1;
                        foreach (var item in comics)
                        {
                            var image = new Image
                            {
                                Source = ImageHelper.ToAbsoluteImage(item.Image, ImageType.Small, item.Pegi),
                                WidthRequest = ALL_COMICS_CAT_ITEM_WIDTH,
                                HeightRequest = ALL_COMICS_CAT_ITEM_HEIGHT,
                                Margin = cont == comics.Count() ? new Thickness(0, 0, 16, 0) : new Thickness(0),
                                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                                GestureRecognizers = { new TapGestureRecognizer
                                    {
                                        Command = new Command(() =>
                                        {
                                            // Each foreach iteration has its own item variable, so
                                            // every lambda passes its own cover.
                                            instance.ItemTapCommand?.Execute(item);
                                        })
                                    }
                                }
                            };

                            instance.comicStack.Children.Add(image);
                            cont++;
                        }
                    }
                    else
                    {
                        if (instance.comicStack.Spacing != 6)
                        {
                            instance.comicStack.Spacing = 6;
                        }

                        int cont = 1;
                        foreach (CollectionItem item in comics)
                        {
                            // With a single item, cont == 1 is both first and last, and
                            // BuildComicView's margin test checks first, so that tile gets only
                            // the left margin.
                            instance.comicStack.Children.Add(instance.BuildComicView(item, cont == 1, cont == comics.Count()));
                            cont++;
                        }

                        // Every category other than Missing reaching this branch shows the
                        // ComingSoon text.
                        instance.title.Text = instance.Category == SeriesSampleComics.Missing ? Strings.Strings.YouAreMissingMany : Strings.Strings.ComingSoon;
                        // ComingSoon hides More, since the title and button taps do nothing for
                        // that category. The All branch never changes IsVisible, so a view that
                        // once showed ComingSoon keeps the button hidden.
                        instance.seeMoreButton.IsVisible = instance.Category == SeriesSampleComics.ComingSoon ? false : true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the first tile of the All row, a large number over a label; tapping it sends
        /// SeriesComics.All to SeeMoreComicsCommand.
        /// </summary>
        ContentView BuildTotalIssuesView()
        {
            // TotalIssues is used when positive; otherwise the current ItemsSource count is shown,
            // so TotalIssues 0 with a 5-item list shows 5.
            var text = new Label
            {
                Text = TotalIssues > 0 ? TotalIssues.ToString() : ItemsSource != null ? ItemsSource.Count().ToString() : "0",
                FontSize = 36,
                TextColor = (Color)Application.Current.Resources["Title"],
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = Device.RuntimePlatform == Device.Android ? "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular" : "RobotoCondensed-Regular",
            };

            // Chosen from TotalIssues alone, not from the number shown: 0 gives the
            // to-be-published text even when the number comes from the list, 1 gives the singular,
            // and anything else, negatives included, gives the plural.
            var subtitle = new Label
            {
                Text = TotalIssues == 0 ? Strings.Strings.ToBePublished.ToUpper() : TotalIssues == 1 ? Strings.Strings.Comic.ToUpper() : Strings.Strings.ComicsUppercase,
                FontSize = 12,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                HorizontalOptions = LayoutOptions.Center
            };

            var totalIssuesStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = Device.RuntimePlatform == Device.Android ? 0 : 3
            };

            totalIssuesStack.Children.Add(text);
            totalIssuesStack.Children.Add(subtitle);

            // Same 88x134 size as the covers, so the count tile sits in line with them.
            return new ContentView
            {
                WidthRequest = ALL_COMICS_CAT_ITEM_WIDTH,
                HeightRequest = ALL_COMICS_CAT_ITEM_HEIGHT,
                Margin = new Thickness(16, 0, 0, 0),
                Content = totalIssuesStack,
                GestureRecognizers = { new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            SeeMoreComicsCommand?.Execute(SeriesComics.All);
                        })
                    }
                }
            };
        }

        /// <summary>
        /// Builds a 125x230 tile with the cover on top, the issue number bubble over its top-left
        /// corner, and at the bottom either an owned toggle or the release date.
        /// </summary>
        AbsoluteLayout BuildComicView(CollectionItem comic, bool isFirst, bool isLast)
        {
            var width = 125;
            var view = new AbsoluteLayout
            {
                WidthRequest = width,
                HeightRequest = 230,
                Margin = isFirst ? new Thickness(16, 0, 0, 0) : isLast ? new Thickness(0, 0, 16, 0) : new Thickness(0)
            };

            var gestureView = new Image
            {
                Source = ImageHelper.ToAbsoluteImage(comic.Image, ImageType.Small, comic.Pegi),
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                WidthRequest = width,
                HeightRequest = 190,
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => {
                            this.ItemTapCommand?.Execute(comic);
                        })
                    },
                }
            };
            // A proportional width of 1 stretches the cover across the full 125 units, while the
            // 190 height stays absolute and leaves 40 units below it.
            AbsoluteLayout.SetLayoutBounds(gestureView, new Rectangle(0, 0, 1, 190));
            AbsoluteLayout.SetLayoutFlags(gestureView, AbsoluteLayoutFlags.WidthProportional);
            view.Children.Add(gestureView);

            var issue = new Label
            {
                Text = comic.IssueNumber,
                FontSize = 14,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center
            };

            // InputTransparent lets taps on the bubble reach the cover underneath, so they still
            // fire ItemTapCommand.
            var numberBubbleRed = new ContentView
            {
                HeightRequest = 30,
                BackgroundColor = (Color)Application.Current.Resources["IssueNumberRed"],
                Padding = new Thickness(10, 0),
                InputTransparent = true,
                Content = issue
            };
            // An AutoSize width lets the bubble grow with the length of the issue number text.
            AbsoluteLayout.SetLayoutBounds(numberBubbleRed, new Rectangle(0, 0, AbsoluteLayout.AutoSize, 30));
            view.Children.Add(numberBubbleRed);

            // Published issues get the owned toggle, and unpublished ones get the release date in
            // the same bottom band.
            if (comic.IsPublished)
            {
                var owned = new ImageButton
                {
                    HeightRequest = 36,
                    Padding = new Thickness(0, 9),
                    Source = comic.Owned ? "comic_owned_on.png" : "comic_owned_off_dark.png",
                    BackgroundColor = comic.Owned ? (Color)Application.Current.Resources["Owned"] : Color.White,
                    BorderColor = (Color)Application.Current.Resources["Owned"],
                    BorderWidth = 1,
                    CornerRadius = 2,
                    BindingContext = comic
                };

                // Swaps the look from the current Owned value only. model.Owned is not changed
                // here, so the next tap repeats the same swap unless IOwnedTapCommand updates it.
                owned.Command = new Command(() =>
                {
                    var model = owned.BindingContext as CollectionItem;
                    if (model.Owned)
                    {
                        owned.BackgroundColor = Color.White;
                        owned.Source = "comic_owned_off_dark.png";
                    }
                    else
                    {
                        owned.BackgroundColor = (Color)Application.Current.Resources["Owned"];
                        owned.Source = "comic_owned_on.png";
                    }

                    // Runs after the visual swap and passes the same CollectionItem that was set
                    // as BindingContext.
                    IOwnedTapCommand?.Execute(model);
                });
                // With YProportional and y of 1, the button's bottom sits at the tile's bottom:
                // its top is (230 - 36) * 1 = 194, which is 4 units below the cover. Its width
                // stays an absolute 125.
                AbsoluteLayout.SetLayoutBounds(owned, new Rectangle(0, 1, width, 36));
                AbsoluteLayout.SetLayoutFlags(owned, AbsoluteLayoutFlags.YProportional);
                view.Children.Add(owned);
            }
            else
            {
                // PubDate is nullable. A null date leaves the label empty; otherwise its value is
                // cast to int for DateHelper.FriendlyReleaseDate.
                var releaseLabel = new Label
                {
                    Text = comic.PubDate != null ? DateHelper.FriendlyReleaseDate((int)comic.PubDate) : string.Empty,
                    FontSize = 15,
                    TextColor = (Color)Application.Current.Resources["IssueNumberRed"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Spans the full tile width in the same bottom 36-unit band that the owned button
                // uses on published tiles.
                AbsoluteLayout.SetLayoutBounds(releaseLabel, new Rectangle(0, 1, 1, 36));
                AbsoluteLayout.SetLayoutFlags(releaseLabel, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
                view.Children.Add(releaseLabel);
            }

            return view;
        }
    }
}
