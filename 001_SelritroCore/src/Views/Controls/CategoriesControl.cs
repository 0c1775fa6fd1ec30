/*
 * Shows a horizontally scrolling row of rounded category chips built from a list of Category
 * items, and tapping a chip executes ItemTapCommand with that Category. Chips are rebuilt only
 * when a different, non-null list is assigned to ItemsSource. FontSize, CategoryPadding, TextColor
 * and CategoryBackgroundColor are read at that moment.
 */
using System;
using System.Collections.Generic;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class CategoriesControl : ScrollView
    {
        /// <summary>
        /// This is a plain List, not an observable one, so adding to or removing from the assigned
        /// list does not update the chips.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(List<Category>), typeof(CategoriesControl), null, BindingMode.OneWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create("ItemTapCommand", typeof(Command), typeof(CategoriesControl));

        private Xamarin.Forms.StackLayout categoriesContainer;

        /// <summary>
        /// Chips scroll sideways in one row; their colors start from the App.xaml category colors.
        /// </summary>
        public CategoriesControl()
        {
            Orientation = ScrollOrientation.Horizontal;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            FontSize = 14;
            CategoryPadding = new Thickness(16, 0);
            TextColor = (Color)Application.Current.Resources["CategoryText"];
            CategoryBackgroundColor = (Color)Application.Current.Resources["CategoryBackground"];

            categoriesContainer = new Xamarin.Forms.StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Padding = new Thickness(16, 0)
            };
            Content = categoriesContainer;
        }

        public List<Category> ItemsSource
        {
            get => (List<Category>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Command ItemTapCommand
        {
            get => (Command)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        /// <summary>
        /// These are ordinary properties read only while chips are built; changing them afterwards
        /// does not restyle existing chips.
        /// </summary>
        public double FontSize { get; set; }

        public Thickness CategoryPadding { get; set; }

        public Color TextColor { get; set; }

        public Color CategoryBackgroundColor { get; set; }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var instance = (CategoriesControl)bindable;

                // This is a reference comparison: assigning the same list instance again skips the
                // rebuild, and null leaves the current chips in place.
                if (newValue != null && newValue != oldValue)
                {
                    instance.categoriesContainer.Children.Clear();

                    // The foreach variable is fresh on each iteration, so each chip's command
                    // lambda captures the category it displays.
                    foreach (var category in (List<Category>)newValue)
                    {
                        // HeightRequest 32 with CornerRadius 16 makes each chip a pill with fully
                        // rounded ends.
                        var button = new Button
                        {
                            Text = category.Name.ToUpper(),
                            FontSize = instance.FontSize,
                            TextColor = instance.TextColor,
                            Padding = instance.CategoryPadding,
                            BackgroundColor = instance.CategoryBackgroundColor,
                            HeightRequest = 32,
                            CornerRadius = 16,
                            Command = new Command(() => instance.ItemTapCommand?.Execute(category)),
                        };

                        button.Effects.Add(new Effects.ButtonContentEffect());
                        // Emphasis uses bold on iOS and the medium sans-serif family on other
                        // platforms.
                        if (Device.RuntimePlatform == Device.iOS) { button.FontAttributes = FontAttributes.Bold; } else { button.FontFamily = "sans-serif-medium"; }

                        instance.categoriesContainer.Children.Add(button);
                    }
                }
            }
        }
    }
}
