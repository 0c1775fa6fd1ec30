/*
 * Shows a horizontal row of tappable author tags, one per Author in ItemsSource. Each time a
 * different, non-null sequence is assigned, the old tags are removed and a Grid is built per
 * author that stacks a rounded BoxView and a name label in the same cell. Taps land on the BoxView
 * and run ItemTapCommand with that author.
 */
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Selritro.Core.Models;

namespace Selritro.Core.Views.Controls
{
    public class ComicAuthorsStackLayoutView : StackLayout
    {
        public ComicAuthorsStackLayoutView() : base()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }

        /// <summary>
        /// Binds one-way by default, so the view never pushes a sequence back to its source.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable<Author>), typeof(ComicAuthorsStackLayoutView), new ObservableCollection<Author>(),
            propertyChanged: OnItemsSourceChanged, defaultBindingMode: BindingMode.OneWay);

        public IEnumerable<Author> ItemsSource
        {
            get { return (IEnumerable<Author>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create(
            nameof(ItemTapCommand), typeof(Command), typeof(ComicAuthorsStackLayoutView), null, defaultBindingMode: BindingMode.TwoWay);

        public Command ItemTapCommand
        {
            get => (Command)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        /// <summary>
        /// Uses a reference comparison: reassigning the same sequence or null leaves the existing
        /// tags, and an empty sequence just clears them.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var instance = (ComicAuthorsStackLayoutView)bindable;
                if (newValue != null && newValue != oldValue)
                {
                    var list = (IEnumerable<Author>)newValue;

                    instance.Children.Clear();
                    foreach (var item in list)
                    {
                        // The TagBackground resource is looked up in Application.Current.Resources
                        // at build time, so it must exist before the sequence is set. A corner
                        // radius of half the 32-point height gives the tag rounded ends.
                        var boxView = new BoxView
                        {
                            BackgroundColor = (Color)Application.Current.Resources["TagBackground"],
                            HeightRequest = 32,
                            CornerRadius = 16,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    // ItemTapCommand is read when the tap happens, not when the
                                    // tag is built, so the command can be set or replaced after
                                    // ItemsSource; if it is null the tap does nothing. Each
                                    // closure captures its own author, since a foreach variable is
                                    // fresh per iteration.
                                    Command = new Command(() => instance.ItemTapCommand?.Execute(item))
                                }
                            }
                        };

                        var relativeLayout = new Xamarin.Forms.Grid{
                            RowSpacing = 0,
                            ColumnSpacing = 0
                        };

                        // InputTransparent lets taps on the text fall through to the BoxView
                        // underneath, which holds the only gesture recognizer.
                        var label = new Label
                        {
                            Margin = new Thickness(10, 0, 10, 0),
                            TextColor = Color.White,
                            Opacity = 0.87,
                            FontSize = 14,
                            VerticalOptions = LayoutOptions.Center,
                            Text = item.Name,
                            InputTransparent = true
                        };

                        // Children added later draw on top, so the label must be added after the
                        // BoxView to stay visible.
                        relativeLayout.Children.Add(boxView);
                        relativeLayout.Children.Add(label);

                        instance.Children.Add(relativeLayout);
                    }
                }
            }
        }
    }
}
