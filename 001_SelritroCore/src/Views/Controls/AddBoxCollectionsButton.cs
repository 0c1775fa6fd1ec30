/*
 * Builds a fixed-size, 36 by 400, add-collections button by stacking a real Button and a centred
 * icon-and-label row in the same Grid cell. The row ignores input, so every tap lands on the
 * Button, which forwards it to the bindable Command. The bindable BackgroundColor is pushed onto
 * the inner Button through a property-changed callback. The caption is upper-cased with a medium
 * font on Android and bold elsewhere.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AddBoxCollectionsButton : Grid
    {
        StackLayout contents;
        Button button;
        Label text;
        Image icon;

        public AddBoxCollectionsButton()
        {
            // Reads the bindable BackgroundColor here because the change callback does not fire
            // for the default value, so without this the button would not start with the resource
            // colour.
            button = new Button
            {
                CornerRadius = 2,
                BackgroundColor = BackgroundColor,
                Command = new Command(() => Command?.Execute(null))
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                button.FontFamily = "sans-serif-medium";
            }
            else
            {
                button.FontAttributes = FontAttributes.Bold;
            }

            icon = new Image
            {
                Source = "box_add_series_filled.png",
                WidthRequest = 18,
                HeightRequest = 18,
                VerticalOptions = LayoutOptions.Center
            };

            text = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                text.Text = Strings.Strings.YouAddCollections.ToUpperInvariant();
                text.FontFamily = "sans-serif-medium";
            }
            else
            {
                text.Text = Strings.Strings.YouAddCollections;
                text.FontAttributes = FontAttributes.Bold;
            }

            // InputTransparent lets taps on the icon or label pass through to the button
            // underneath, which was added to the Grid first.
            contents = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true
            };

            contents.Children.Add(icon);
            contents.Children.Add(text);

            HeightRequest = 36;
            WidthRequest = 400;

            Children.Add(button);
            Children.Add(contents);
        }

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        /// <summary>
        /// The default is read from Application.Current.Resources when the type is first
        /// initialised, so the HighlightRed resource must already be loaded by then.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color),
                typeof(AddBoxCollectionsButton), (Color)Application.Current.Resources["HighlightRed"], BindingMode.TwoWay,
                propertyChanged: OnBackgroundColorChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(AddBoxCollectionsButton), null, BindingMode.TwoWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Only the inner button is recoloured; the Grid's own background is left unchanged.
        /// </summary>
        static void OnBackgroundColorChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            ((AddBoxCollectionsButton)bindable).button.BackgroundColor = (Color)newValue;
        }
    }
}
