/*
 * Builds a horizontal row of tappable cards, one per Edition, each time the bindable ItemsSource
 * is set to a new non-null list. Each card is a white 300x152 Grid with a 100-wide cover image in
 * column 0 and a column of text labels from AddSerieInfo in column 1. Tapping a card runs
 * ItemTapCommand with that card's Edition as the parameter. The command is read while the cards
 * are built, so it must be set before ItemsSource for the cards to carry it.
 */
using Selritro.Core.Helpers;
using System.Collections.Generic;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SerieOtherEditionsStackLayoutView : StackLayout
    {
        /// <summary>
        /// Horizontal orientation with start alignment places the cards left to right and keeps the
        /// row at its content size instead of stretching it.
        /// </summary>
        public SerieOtherEditionsStackLayoutView()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }

        /// <summary>
        /// OnItemsSourceChanged is not raised for the default empty list, so the row stays empty
        /// until a list is assigned.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
          BindableProperty.Create(
            propertyName: "ItemsSource",
            returnType: typeof(List<Edition>),
            declaringType: typeof(SerieOtherEditionsStackLayoutView),
            defaultValue: new List<Edition>(),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnItemsSourceChanged);

        public List<Edition> ItemsSource
        {
            get { return (List<Edition>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// With no default value this is null until set, so cards built before then get a tap
        /// recognizer with no command.
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty =
          BindableProperty.Create(
            propertyName: "ItemTapCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(SerieOtherEditionsStackLayoutView),
            defaultBindingMode: BindingMode.OneWay);

        public ICommand ItemTapCommand
        {
            get { return (ICommand)GetValue(ItemTapCommandProperty); }
            set { SetValue(ItemTapCommandProperty, value); }
        }

        public static readonly BindableProperty ItemWidthRequestProperty =
          BindableProperty.Create(
            propertyName: "ItemWidthRequest",
            returnType: typeof(double),
            declaringType: typeof(SerieOtherEditionsStackLayoutView),
            defaultValue: 0d,
            defaultBindingMode: BindingMode.OneWay);

        public double ItemWidthRequest
        {
            get { return (double)GetValue(ItemWidthRequestProperty); }
            set { SetValue(ItemWidthRequestProperty, value); }
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SerieOtherEditionsStackLayoutView)bindable;
            // The check compares references, so assigning the same list instance again after
            // changing its contents does not rebuild the cards. Assigning null leaves the current
            // cards in place.
            if (newValue != null && newValue != oldValue)
            {
                var valuList = (List<Edition>)newValue;
                // Clearing first stops the cards from an earlier list from piling up ahead of the
                // new ones.
                view.Children.Clear();
                foreach (var item in valuList)
                {
                    var mainGrid = new Grid { ColumnSpacing = 0, BackgroundColor = Color.White, HeightRequest = 152, WidthRequest = 300 };
                    // Both columns are Auto, so column 0 takes the image's 100 width and column 1
                    // takes what the text stack asks for, inside the card's fixed 300 width.
                    var col1 = new ColumnDefinition() { Width = GridLength.Auto };
                    var col2 = new ColumnDefinition() { Width = GridLength.Auto };
                    mainGrid.ColumnDefinitions.Add(col1);
                    mainGrid.ColumnDefinitions.Add(col2);
                    var image = new Image
                    {
                        Source = ImageHelper.ToAbsoluteImage(item.Image, CommonEnums.ImageType.Small, item.Pegi),
                        WidthRequest = 100,
                        HeightRequest = 152,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                    };
                    var rightLayout = AddSerieInfo(item);
                    Grid.SetColumn(image, 0);
                    Grid.SetColumn(rightLayout, 1);
                    mainGrid.Children.Add(image);
                    mainGrid.Children.Add(rightLayout);
                    // The command and parameter are copied into the recognizer here, so a later
                    // change to ItemTapCommand does not reach cards that already exist.
                    mainGrid.GestureRecognizers.Add(new TapGestureRecognizer { Command = view.ItemTapCommand, CommandParameter = item });
                    view.Children.Add(mainGrid);
                }
            }
        }

        /// <summary>
        /// Always adds the title, up to two lines and truncated at the end. SerieSummary,
        /// PublishingFormat and Publisher are each added in that order as one-line labels, but only
        /// when non-empty, so a card shows one to four labels. For example, an edition with only
        /// Publisher set shows the title and then the publisher.
        /// </summary>
        private static StackLayout AddSerieInfo(Edition item)
        {
            var rightLayout = new StackLayout
            {
                Margin = new Thickness(16, 13, 16, 10),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            var title = new Label
            {
                Text = item.Title,
                TextColor = (Color)Application.Current.Resources["Title"],
                FontSize = 18,
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            rightLayout.Children.Add(title);
            if (!string.IsNullOrEmpty(item.SerieSummary))
            {
                var subtitle = new Label
                {
                    Text = item.SerieSummary,
                    TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                    FontSize = 13,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                rightLayout.Children.Add(subtitle);
            }
            if (!string.IsNullOrEmpty(item.PublishingFormat))
            {
                var author = new Label
                {
                    Text = item.PublishingFormat,
                    TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                    FontSize = 13,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                rightLayout.Children.Add(author);
            }
            if (!string.IsNullOrEmpty(item.Publisher))
            {
                var publisher = new Label
                {
                    Text = item.Publisher,
                    TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                    FontSize = 13,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                rightLayout.Children.Add(publisher);
            }
            return rightLayout;
        }
    }
}
