/*
 * Builds a fixed "reading list all read" card inside the standard widget frame: a title and
 * subtitle on the left and a 148-wide illustration on the right. Everything is set in the
 * constructor and nothing depends on a binding context. The rounded look comes from a bordered
 * Frame wrapped around a grid that is clipped to the same corner radius.
 */
using Xamarin.Forms;

using Selritro.Core.Common;
using Selritro.Core.Strings;
using Selritro.Core.Helpers;
using Selritro.Core.Effects;

namespace Selritro.Core.Views.Controls
{
    public class MyCollectionReadingListAllReadView : MyCollectionWidgetView
    {
        #region Constructors

        public MyCollectionReadingListAllReadView()
        {
            HeightRequest = 180;
            BorderColor = ColorHelper.Theme("ReadLighter");
            Title = Strings.Strings.ReadingList;

            var titleLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = ColorHelper.Theme("Title"),
                Text = Strings.Strings.MyCollectionReadingListAllReadTitle
            };

            var subtitleLabel = new Label
            {
                FontSize = 16,
                TextColor = ColorHelper.Theme("Subtitle"),
                Text = Strings.Strings.MyCollectionReadingListAllReadSubtitle
            };
            subtitleLabel.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });

            // The top margin and the gap between the title and subtitle are both derived from 14
            // units and the 20-point title font, so the visible spacing matches around the title.
            var textWrapper = new StackLayout
            {
                Margin = new Thickness(16, FontHelper.CompensateLineHeight(14, titleLabel.FontSize), 0, 14),
                Spacing = FontHelper.CompensateLineHeight(14, titleLabel.FontSize),
                Children =
                {
                    titleLabel,
                    subtitleLabel
                }
            };
            Grid.SetColumn(textWrapper, 0);

            const int IMAGE_WIDTH = 148;
            var image = new Image
            {
                WidthRequest = IMAGE_WIDTH,
                HeightRequest = 117,
                VerticalOptions = LayoutOptions.Center,
                Source = (FileImageSource)"toread_empty.png"
            };
            Grid.SetColumn(image, 1);

            // The star column takes whatever width the fixed 148-unit image column leaves, minus
            // the 10-unit column spacing.
            var content = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = GridLength.Star },
                    new ColumnDefinition() { Width = IMAGE_WIDTH }
                },
                ColumnSpacing = 10,
                BackgroundColor = ColorHelper.Theme("WidgetBackground"),
                Effects =
                {
                    new RoundCornersEffect { CornerRadius = cornerRadius }
                },
                Children =
                {
                    textWrapper,
                    image
                }
            };

            // The negative 6-unit horizontal margin widens the card beyond the widget's content
            // area. The 1-unit padding, together with BorderColor, leaves a thin border ring
            // around the inner grid.
            var frame = new Frame
            {
                Margin = new Thickness(-6, 0),
                Padding = new Thickness(1),
                CornerRadius = cornerRadius,
                BorderColor = ColorHelper.Theme("ReadLighter"),
                HasShadow = false,
                Content = content
            };
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(frame, Content.RowDefinitions.Count - 1);
            Content.Children.Add(frame);
        }

        #endregion

        #region Constants

        /// <summary>
        /// Shared by the frame and the inner grid's rounding effect. Both must use the same value
        /// for their corners to line up.
        /// </summary>
        private static readonly float cornerRadius = 10f;

        #endregion
    }
}
