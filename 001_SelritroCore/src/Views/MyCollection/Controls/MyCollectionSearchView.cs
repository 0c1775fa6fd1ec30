/*
 * Builds a fixed-height collection widget that stacks three grid rows: a round icon badge, a
 * centered title, and a pill-shaped search button. The button forwards taps to the inherited
 * ViewMoreCommand, so the widget holds no state of its own.
 */
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Strings;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;

namespace Selritro.Core.Views.MyCollection.Controls
{
    public class MyCollectionSearchView : MyCollectionWidgetBaseView
    {
        public MyCollectionSearchView() : base()
        {
            // The one size sets the first row's height, the frame's width and height, and a corner
            // radius of 36 / 2 = 18, which makes the frame a circle.
            var circleSize = 36;

            // The numbers fit exactly: 184 minus 1 + 1 outer padding leaves 182; minus 26 + 20
            // content padding leaves 136; minus the 36 and 50 fixed rows leaves a star row of 50,
            // the button's height.
            HeightRequest = 184;
            Padding = new Thickness(1);
            BorderColor = ColorHelper.Theme("CollectionLight");

            Content.Padding = new Thickness(16, 26, 16, 20);
            Content.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition { Height = circleSize },
                new RowDefinition { Height = 50 },
                new RowDefinition { Height = GridLength.Star }};
            // Zero spacing keeps the rows summing to the height worked out above.
            Content.RowSpacing = 0;

            var circle = new Frame
            {
                WidthRequest = circleSize,
                HeightRequest = circleSize,
                CornerRadius = circleSize / 2,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = ColorHelper.Theme("Collection"),
                HasShadow = false,
                Content = new Image
                {
                    WidthRequest = 18,
                    HeightRequest = 18,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = "comic_owned_on.png"
                }
            };

            Grid.SetRow(circle, 0);
            Content.Children.Add(circle);

            var infolabel = new Label
            {
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ColorHelper.Theme("Title"),
                Text = Strings.Strings.MyCollectionSearchComicsTitle
            };
            infolabel.SetFontWeightMedium();

            Grid.SetRow(infolabel, 1);
            Content.Children.Add(infolabel);

            var browseButton = new Button
            {
                HeightRequest = 50,
                CornerRadius = 25,
                Padding = new Thickness(20, 0),
                BackgroundColor = ColorHelper.Theme("WidgetBackground"),
                BorderColor = ColorHelper.Theme("Collection"),
                BorderWidth = 1,
                FontSize = 16,
                TextColor = ColorHelper.Theme("DefaultTextAltLight"),
                Text = Strings.Strings.SearchComics,
                ImageSource = "search.png",
                Command = new Command(() =>
                {
                    // If no ViewMoreCommand is set, a tap does nothing; the command gets a null
                    // parameter.
                    ViewMoreCommand?.Execute(null);
                })
            };

            // Puts the icon and text at the start with 16 units between them, and keeps the text's
            // casing.
            browseButton.Effects.Add(new ButtonContentEffect
            {
                ContentAlignment = LayoutAlignment.Start,
                Spacing = 16,
                AllCaps = false,
            });

            Grid.SetRow(browseButton, 2);
            Content.Children.Add(browseButton);
        }
    }
}
