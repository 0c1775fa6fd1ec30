/*
 * Renders a horizontally scrolling strip of author cards from ItemsSource, capped at
 * AuthorsToShow. An extra "N more" card is added when the source holds more authors than the cap.
 * Cards are rebuilt only in the ItemsSource change callback, so AuthorsToShow must be set before
 * ItemsSource is assigned. A later change to AuthorsToShow shows only when a new source arrives.
 * Tapping an author card passes that Author to ItemTapCommand, and tapping the see-more card
 * passes the whole ItemsSource to SeeMoreCommand. Both commands are read at tap time, so they can
 * be bound after the cards exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Selritro.Core.Models;
using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AuthorsCollectionView : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource),
            typeof(IEnumerable<Author>),
            typeof(AuthorsCollectionView),
            defaultValue: default(IEnumerable<Author>),
            propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(AuthorsCollectionView));

        public static readonly BindableProperty SeeMoreCommandProperty =
            BindableProperty.Create(nameof(SeeMoreCommand), typeof(ICommand), typeof(AuthorsCollectionView));

        private readonly StackLayout container;

        public AuthorsCollectionView()
        {
            // The 78-high horizontal container is created once, and each rebuild only replaces its
            // children.
            container = new StackLayout
            {
                HeightRequest = 78,
                Padding = new Thickness(16, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 10
            };

            Orientation = ScrollOrientation.Horizontal;
            // The scroll bar is hidden while horizontal scrolling still works.
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            Effects.Add(new ScrollViewNoNestedScrollingEffect());
            Effects.Add(new ScrollViewNoOverScrollEffect());

            Content = container;
        }

        public IEnumerable<Author> ItemsSource
        {
            get { return (IEnumerable<Author>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ICommand ItemTapCommand
        {
            get { return (ICommand)GetValue(ItemTapCommandProperty); }
            set { SetValue(ItemTapCommandProperty, value); }
        }

        public ICommand SeeMoreCommand
        {
            get { return (ICommand)GetValue(SeeMoreCommandProperty); }
            set { SetValue(SeeMoreCommandProperty, value); }
        }

        /// <summary>
        /// Sets the maximum number of author cards. A value of 0 or below never equals the child
        /// count, which is at least 1 after an add, so every author gets a card and no see-more
        /// card appears.
        /// </summary>
        public int AuthorsToShow { get; set; } = 3;

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var view = (AuthorsCollectionView)bindable;
                // A null new value leaves the existing cards in place. Assigning the same
                // reference again rebuilds nothing.
                if (newValue != null && newValue != oldValue)
                {
                    var collections = (IEnumerable<Author>)newValue;
                    view.container.Children.Clear();
                    // Adds cards until the count reaches AuthorsToShow. For example, 5 authors
                    // with a cap of 3 add three cards, then break.
                    foreach (var collection in collections)
                    {
                        view.container.Children.Add(view.BuildAuthorCard(collection));

                        if (view.container.Children.Count == view.AuthorsToShow)
                        {
                            break;
                        }
                    }

                    // Count() walks the source again, so a lazily built sequence is evaluated
                    // twice. Continuing the example, 5 > 3 adds the see-more card, and a source of
                    // 3 or fewer adds none.
                    if (collections.Count() > view.container.Children.Count)
                    {
                        view.container.Children.Add(view.BuildSeeMoreCard());
                    }
                }
            }
        }

        /// <summary>
        /// Builds a 154-wide card with a border box under an inset white box. The author's name is
        /// pinned to the top and the work line to the bottom.
        /// </summary>
        private AbsoluteLayout BuildAuthorCard(Author author)
        {
            BoxView border = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["AuthorCardBorder"],
                CornerRadius = 2
            };
            AbsoluteLayout.SetLayoutBounds(border, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(border, AbsoluteLayoutFlags.All);

            // The 1-unit margin leaves the border box visible as a 1-unit outline around the white
            // fill.
            BoxView background = new BoxView
            {
                BackgroundColor = Color.White,
                CornerRadius = 2,
                Margin = new Thickness(1)
            };
            AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.All);

            var name = new Label
            {
                Text = author.Name,
                TextColor = (Color)Application.Current.Resources["Title"],
                FontSize = 15,
                Margin = new Thickness(10, 16, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Android gets a medium-weight font family, and other platforms use bold instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                name.FontFamily = "sans-serif-medium";
            }
            else
            {
                name.FontAttributes = FontAttributes.Bold;
            }

            AbsoluteLayout.SetLayoutBounds(name, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(name, AbsoluteLayoutFlags.WidthProportional);

            var work = new Label
            {
                Text = author.Work,
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                FontSize = 15,
                Margin = new Thickness(10, 0, 10, 16),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // A proportional Y of 1 pins the work label to the bottom edge. Its 16 bottom margin
            // mirrors the name's 16 top margin.
            AbsoluteLayout.SetLayoutBounds(work, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(work, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

            var card = new AbsoluteLayout
            {
                WidthRequest = 154,
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        // The lambda captures this card's author and reads ItemTapCommand when
                        // tapped. A null command makes the tap do nothing.
                        Command = new Command(() => ItemTapCommand?.Execute(author))
                    }
                }
            };
            card.Children.Add(border);
            card.Children.Add(background);
            card.Children.Add(name);
            card.Children.Add(work);

            return card;
        }

        /// <summary>
        /// Builds the see-more tile, with a circle and centred icon in row 0 and the remaining
        /// count in row 1.
        /// </summary>
        private Grid BuildSeeMoreCard()
        {
            // A CornerRadius of 18 is half the 36 width, which makes the box a circle. Its height
            // comes from the 36-high grid row.
            var circle = new BoxView
            {
                WidthRequest = 36,
                CornerRadius = 18,
                BackgroundColor = (Color)Application.Current.Resources["SeeMoreAuthor"],
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(circle, 0);

            var icon = new Image
            {
                WidthRequest = 18,
                HeightRequest = 18,
                Source = "see_all.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(icon, 0);

            // The remaining count is the source count minus AuthorsToShow, so 5 − 3 = 2 shows "2"
            // followed by the localized more word in lower case. This enumerates ItemsSource yet
            // again.
            var moreLabel = new Label
            {
                Text = $"{ ItemsSource.Count() - AuthorsToShow } {Strings.Strings.MoreButton.ToLower()}",
                TextColor = (Color)Application.Current.Resources["DefaultText"],
                FontSize = 13,
                Margin = new Thickness(6, 0),
                HorizontalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(moreLabel, 1);

            // HeightRequest of 78 matches the container's height, so the tile lines up with the
            // author cards.
            var card = new Grid
            {
                HeightRequest = 78,
                Padding = new Thickness(0, 8, 0, 0),
                RowSpacing = 8,
                RowDefinitions = {
                    new RowDefinition { Height = 36 },
                    new RowDefinition { Height = 34 }
                },
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        // Passes the full ItemsSource, not only the authors left off the strip.
                        Command = new Command(() => SeeMoreCommand?.Execute(ItemsSource))
                    }
                }
            };
            card.Children.Add(circle);
            card.Children.Add(icon);
            card.Children.Add(moreLabel);

            return card;
        }
    }
}
