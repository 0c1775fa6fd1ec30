using System;
using System.Collections.Generic;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class CategoriesControl : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(List<Category>), typeof(CategoriesControl), null, BindingMode.OneWay, null, OnItemsSourceChanged);

        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create("ItemTapCommand", typeof(Command), typeof(CategoriesControl));

        private Xamarin.Forms.StackLayout categoriesContainer;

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

        public double FontSize { get; set; }

        public Thickness CategoryPadding { get; set; }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var instance = (CategoriesControl)bindable;

                // A null list or the same list instance leaves the current chips untouched; a new
                // list replaces them all.
                if (newValue != null && newValue != oldValue)
                {
                    instance.categoriesContainer.Children.Clear();

                    foreach (var category in (List<Category>)newValue)
                    {
                        // FontSize, TextColor, CategoryPadding and CategoryBackgroundColor are
                        // read only here, so changing them later doesn't restyle chips that
                        // already exist.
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
                        if (Device.RuntimePlatform == Device.iOS) { button.FontAttributes = FontAttributes.Bold; } else { button.FontFamily = "sans-serif-medium"; }

                        instance.categoriesContainer.Children.Add(button);
                    }
                }
            }
        }
    }
}
