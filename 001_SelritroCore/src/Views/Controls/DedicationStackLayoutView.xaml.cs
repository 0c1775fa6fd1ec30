/*
 * Shows a horizontal row of square dedication thumbnails and, in edit mode, a trailing add tile.
 * The whole row is built inside the ItemsSource change callback. Each dedication becomes an image
 * whose tap runs ItemTapCommand with that dedication, and the add tile runs AddCommand. Width,
 * commands, edit flag and item limit have no change callbacks of their own. They are read only
 * when a new collection is assigned, so they must be set before it to take effect.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class DedicationStackLayoutView : StackLayout
    {
        /// <summary>
        /// Defaults to an empty collection and binds two-way. Adding or removing items in the same
        /// collection raises no property change here, so the row refreshes only when a different
        /// collection instance is assigned.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
          BindableProperty.Create(nameof(ItemsSource),
                                  typeof(ObservableCollection<Dedication>),
                                  typeof(DedicationStackLayoutView),
                                  new ObservableCollection<Dedication>(),
                                  BindingMode.TwoWay,
                                  propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand),
                                    typeof(Command),
                                    typeof(DedicationStackLayoutView));

        public static readonly BindableProperty AddCommandProperty =
            BindableProperty.Create(nameof(AddCommand),
                                    typeof(Command),
                                    typeof(DedicationStackLayoutView));

        /// <summary>
        /// Used as both width and height of every tile, which makes the tiles square. The default
        /// of 0 requests tiles of zero size.
        /// </summary>
        public static readonly BindableProperty ItemWidthRequestProperty =
            BindableProperty.Create(nameof(ItemWidthRequest),
                                    typeof(double),
                                    typeof(DedicationStackLayoutView),
                                    0.0);

        public static readonly BindableProperty EditModeProperty =
            BindableProperty.Create(nameof(EditMode),
                                    typeof(bool),
                                    typeof(DedicationStackLayoutView),
                                    false);

        /// <summary>
        /// The add tile appears only while the item count is below this value, so the default of 0
        /// hides it even in edit mode.
        /// </summary>
        public static readonly BindableProperty EditModeMaxItemsProperty =
         BindableProperty.Create(nameof(EditModeMaxItems),
                                 typeof(int),
                                 typeof(DedicationStackLayoutView),
                                 0);

        /// <summary>
        /// Makes the control a left- and top-aligned horizontal row. These values are set once here
        /// and are not tied to any bindable property.
        /// </summary>
        public DedicationStackLayoutView()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }

        public ObservableCollection<Dedication> ItemsSource
        {
            get => (ObservableCollection<Dedication>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Command ItemTapCommand
        {
            get => (Command)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        public Command AddCommand
        {
            get => (Command)GetValue(AddCommandProperty);
            set => SetValue(AddCommandProperty, value);
        }

        public double ItemWidthRequest
        {
            get => (double)GetValue(ItemWidthRequestProperty);
            set => SetValue(ItemWidthRequestProperty, value);
        }

        public bool EditMode
        {
            get => (bool)GetValue(EditModeProperty);
            set => SetValue(EditModeProperty, value);
        }

        public int EditModeMaxItems
        {
            get => (int)GetValue(EditModeMaxItemsProperty);
            set => SetValue(EditModeMaxItemsProperty, value);
        }

        /// <summary>
        /// Clears every existing child, creates one image per dedication in collection order, then
        /// adds the optional add tile. A null new value, or the same instance again, leaves the
        /// current children unchanged.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var itemsStackLayout = (DedicationStackLayoutView)bindable;
                if (newValue != null && newValue != oldValue)
                {
                    ObservableCollection<Dedication> dedications = (ObservableCollection<Dedication>)newValue;
                    itemsStackLayout.Children.Clear();
                    foreach (var item in dedications)
                    {
                        // Equal width and height with AspectFill crop each photo to fill a square
                        // of ItemWidthRequest.
                        var image = new Image
                        {
                            Source = ImageHelper.ToAbsoluteImage(item.Photo, CommonEnums.ImageType.GalleryThumb, item.Pegi),
                            HeightRequest = itemsStackLayout.ItemWidthRequest,
                            WidthRequest = itemsStackLayout.ItemWidthRequest,
                            Aspect = Aspect.AspectFill
                        };

                        // Each image gets its own recognizer so the tapped dedication is passed as
                        // the parameter. The command is captured here, so a later change to
                        // ItemTapCommand does not reach existing images.
                        var tapGestureRecognizer = new TapGestureRecognizer
                        {
                            Command = itemsStackLayout.ItemTapCommand,
                            CommandParameter = item
                        };
                        image.GestureRecognizers.Add(tapGestureRecognizer);

                        itemsStackLayout.Children.Add(image);
                    }

                    if (itemsStackLayout.EditMode)
                    {
                        // Example: with EditModeMaxItems 3, two dedications give two images plus
                        // the add tile, while three give only the three images.
                        if (dedications.Count < itemsStackLayout.EditModeMaxItems)
                        {
                            // Reads the IHaveItGray color from application resources, so that key
                            // must exist there. The 2-unit padding leaves the gray background
                            // showing around the white box.
                            var grid = new Grid
                            {
                                RowSpacing = 0,
                                ColumnSpacing = 0,
                                HeightRequest = itemsStackLayout.ItemWidthRequest,
                                WidthRequest = itemsStackLayout.ItemWidthRequest,
                                BackgroundColor = (Color)Application.Current.Resources["IHaveItGray"],
                                Padding = new Thickness(2, 2, 2, 2),
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalOptions = LayoutOptions.StartAndExpand
                            };
                            var boxView = new BoxView
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                HeightRequest = itemsStackLayout.ItemWidthRequest,
                                WidthRequest = itemsStackLayout.ItemWidthRequest,
                                BackgroundColor = Color.White,
                            };
                            var plusImage = new Image
                            {
                                Source = "ic_add_gray.png",
                                HeightRequest = 17,
                                WidthRequest = 17,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center
                            };
                            // One recognizer is shared by the box and the plus icon, so a tap on
                            // either runs AddCommand with no parameter.
                            var tapGestureRecognizer = new TapGestureRecognizer
                            {
                                Command = itemsStackLayout.AddCommand
                            };
                            boxView.GestureRecognizers.Add(tapGestureRecognizer);
                            plusImage.GestureRecognizers.Add(tapGestureRecognizer);

                            grid.Children.Add(boxView);
                            grid.Children.Add(plusImage);

                            // Added after all the images, so the add tile sits at the end of the
                            // row.
                            itemsStackLayout.Children.Add(grid);
                        }
                    }
                }
            }
        }
    }
}
