/*
 * Builds a fixed promotional reading-list card on a "Read"-coloured background: a pro badge and a
 * white message on the left, and a 148-wide illustration on the right. It uses the bare widget
 * base instead of the titled widget view, and adds its two columns directly to the base's Content
 * grid.
 */
using Xamarin.Forms;

using Selritro.Core.Common;
using Selritro.Core.Strings;
using Selritro.Core.Helpers;
using Selritro.Core.Extensions;
using Selritro.Core.Effects;

namespace Selritro.Core.Views.Controls
{
    public class MyCollectionReadingListBasicView : MyCollectionWidgetBaseView
    {
        #region Constructors

        public MyCollectionReadingListBasicView()
        {
            const double TEXT_MARGIN = 10;
            const int IMAGE_WIDTH = 148;

            HeightRequest = 118;
            Content.BackgroundColor = ColorHelper.Theme("Read");
            Content.Padding = new Thickness(16, 0, 0, 0);
            Content.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            Content.ColumnDefinitions.Add(new ColumnDefinition() { Width = IMAGE_WIDTH });
            Content.ColumnSpacing = 10;

            var goProImage = new Image
            {
                WidthRequest = 33,
                HeightRequest = 18,
                Margin = new Thickness(0, TEXT_MARGIN, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Source = (FileImageSource)"pro_light.png"
            };
            // The badge and the label share column 0 and no row is defined, so they overlap in the
            // same cell. The label's top margin is what moves it below the badge.
            Grid.SetColumn(goProImage, 0);
            Content.Children.Add(goProImage);

            var label = new Label
            {
                FontSize = 16,
                TextColor = Color.White,
                Text = Strings.Strings.MyCollectionReadingListBasicTitle
            };
            label.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            label.SetFontWeightMedium();
            // The top offset starts at 10 + 18 + 10 = 38, which is the badge's top margin, its
            // height and a gap. It is then adjusted for the 16-point font's line height.
            label.Margin = new Thickness(
                0,
                FontHelper.CompensateLineHeight(goProImage.Margin.Top + goProImage.HeightRequest + TEXT_MARGIN, label.FontSize),
                0,
                TEXT_MARGIN);
            Grid.SetColumn(label, 0);
            Content.Children.Add(label);

            var image = new Image
            {
                WidthRequest = IMAGE_WIDTH,
                HeightRequest = 117,
                VerticalOptions = LayoutOptions.Center,
                Source = (FileImageSource)"toread_basic.png"
            };
            // Column 1 is exactly IMAGE_WIDTH wide, so the 148-unit image fills it. The image is
            // centred vertically in the 118-unit-high card.
            Grid.SetColumn(image, 1);
            Content.Children.Add(image);
        }

        #endregion
    }
}
