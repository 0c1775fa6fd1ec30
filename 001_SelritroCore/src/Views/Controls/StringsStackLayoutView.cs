/*
 * Builds a horizontal row of rounded, tappable tags, one for each string in ItemsSource. Assigning
 * a new collection clears the existing children and rebuilds all of them. Each tag is a grid that
 * stacks a rounded BoxView with a centred label on top. Tapping the box runs ItemTapCommand with
 * that tag's string.
 */
using System.Collections.ObjectModel;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class StringsStackLayoutView : StackLayout
    {
        public StringsStackLayoutView()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;

        }

        public static readonly BindableProperty ItemsSourceProperty
            = BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<string>), typeof(StringsStackLayoutView), new ObservableCollection<string>(), BindingMode.TwoWay, propertyChanged: OnItemsSourceChanged);

        public ObservableCollection<string> ItemsSource
        {
            get => (ObservableCollection<string>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public static readonly BindableProperty ItemTapCommandProperty
          = BindableProperty.Create(nameof(ItemTapCommand), typeof(Command), typeof(StringsStackLayoutView));

        public Command ItemTapCommand
        {
            get => (Command)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is StringsStackLayoutView instance)
            {
                // A null collection leaves the current tags in place. Only a different collection
                // rebuilds them, and the collection's own change events are not observed here.
                if (newValue != null && newValue != oldValue)
                {
                    var itemCollection = (ObservableCollection<string>)newValue;
                    instance.Children.Clear();
                    foreach (var item in itemCollection)
                    {
                        var colorLabel = new BoxView
                        {
                            BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["TagBackground"],
                            HeightRequest = 32,
                            CornerRadius = 16,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer()
                                {
                                    // ItemTapCommand is read at tap time, so a command bound after
                                    // the tags are built still runs. Each lambda captures its own
                                    // item, so every tag passes its own string.
                                    Command = new Command(() => instance.ItemTapCommand?.Execute(item))
                                }
                            }
                        };
                        var labelItem = new Label
                        {
                            Margin = new Thickness(10, 0, 10, 0),
                            TextColor = Color.White,
                            Opacity = 0.87,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center,
                            Text = item,
                            InputTransparent = true
                        };
                        var grid = new Grid
                        {
                            RowSpacing = 0,
                            ColumnSpacing = 0
                        };
                        // The box is added before the label, so the label is drawn on top of it
                        // within the shared single cell.
                        grid.Children.Add(colorLabel);
                        grid.Children.Add(labelItem);
                        instance.Children.Add(grid);

                    }
                }
            }
        }
    }
}
