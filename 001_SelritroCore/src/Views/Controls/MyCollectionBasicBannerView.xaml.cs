/*
 * Builds a fixed promotional card: a swipeable carousel of five hard-coded slides, each showing an
 * image over a separator line over a centered title, with a dot indicator, a corner badge and a
 * button below. The carousel, indicator and badge are stacked in one grid row whose height matches
 * the carousel, and the button gets a star-sized row underneath. Tapping the button runs the
 * inherited ViewMoreCommandExecute handler. Nothing here is bound from outside; the slide data and
 * colors are all set when the view is built.
 */
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    public class MyCollectionBasicBannerView : MyCollectionWidgetBaseView
    {
        public MyCollectionBasicBannerView() : base(false)
        {
            HeightRequest = 292;
            BorderColor = ColorHelper.Theme("WidgetBorder");
            Padding = new Thickness(1);
            // Zero row spacing keeps the button row flush against the carousel row, so the only
            // gap between them comes from the controls' own margins and heights.
            Content.RowSpacing = 0;

            // The dots are drawn over the bottom of each slide: the indicator shares the
            // carousel's row, aligns to the row's end and sits 16 units above the bottom edge.
            var indicatorView = new IndicatorView()
            {
                Margin = new Thickness(0, 0, 0, 16),
                VerticalOptions = LayoutOptions.End,
                IndicatorColor = ColorHelper.Theme("CarouselIndicator"),
                SelectedIndicatorColor = ColorHelper.Theme("Accent"),
                IndicatorSize = 8,
            };

            // Linking the indicator through the IndicatorView property lets the carousel set the
            // dot count and the selected dot itself, with no scroll handling here.
            var basicBannersCarousel = new CarouselView
            {
                HeightRequest = 238,
                IndicatorView = indicatorView,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                IsSwipeEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each slide stacks 140 (image) + 1 (separator) + 74 (title) units, plus the
                    // title's 24-unit bottom margin, which keeps the text clear of the 8-unit dots
                    // drawn 16 units above the bottom.
                    var stackLayout = new StackLayout()
                    {
                        Spacing = 0,
                    };

                    var image = new Image()
                    {
                        HeightRequest = 140,
                        Aspect = Aspect.AspectFit,
                    };
                    // The binding paths "Image", "ImageBackgroundColor" and "Title" must match the
                    // Slide properties filled in below, or the template renders blank.
                    image.SetBinding(Image.SourceProperty, "Image");
                    image.SetBinding(BackgroundColorProperty, "ImageBackgroundColor");
                    stackLayout.Children.Add(image);

                    var line = new BoxView()
                    {
                        HeightRequest = 1,
                        BackgroundColor = ColorHelper.Theme("Separator"),
                    };
                    stackLayout.Children.Add(line);

                    var titleLabel = new Label()
                    {
                        HeightRequest = 74,
                        Margin = new Thickness(16, 0, 16, 24),
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 18,
                        TextColor = ColorHelper.Theme("Title"),
                    };
                    titleLabel.SetFontWeightMedium();
                    titleLabel.SetBinding(Label.TextProperty, "Title");
                    stackLayout.Children.Add(titleLabel);

                    return stackLayout;
                }),
                ItemsSource = new List<Slide>
                {
                    new Slide
                    {
                        // The five slides are fixed; their order here is the swipe order and the
                        // order of the indicator dots.
                        Image = "pro_ad_upgrade_s.png",
                        ImageBackgroundColor = ColorHelper.Theme("MyCollectionBasicBannerUpgrade"),
                        Title = Strings.Strings.MyCollectionBasicBannersUpgrade
                    },
                    new Slide
                    {
                        Image = "pro_ad_mycomic_s.png",
                        ImageBackgroundColor = ColorHelper.Theme("MyCollectionBasicBannerMyComic"),
                        Title = Strings.Strings.MyCollectionBasicBannersMyComic
                    },
                    new Slide
                    {
                        Image = "pro_ad_noads_s.png",
                        ImageBackgroundColor = ColorHelper.Theme("MyCollectionBasicBannerNoAds"),
                        Title = Strings.Strings.MyCollectionBasicBannersNoAds
                    },
                    new Slide
                    {
                        Image = "pro_ad_toread_s.png",
                        ImageBackgroundColor = ColorHelper.Theme("MyCollectionBasicBannerRead"),
                        Title = Strings.Strings.MyCollectionBasicBannersRead
                    },
                    new Slide
                    {
                        Image = "pro_ad_addall_s.png",
                        ImageBackgroundColor = ColorHelper.Theme("MyCollectionBasicBannerAddAll"),
                        Title = Strings.Strings.MyCollectionBasicBannersAddAll
                    }
                },
            };
            // The row index is taken right after the row is added, as RowDefinitions.Count - 1, so
            // the controls land in the new row even if the base grid already defines rows.
            Content.RowDefinitions.Add(new RowDefinition { Height = basicBannersCarousel.HeightRequest });
            Grid.SetRow(basicBannersCarousel, Content.RowDefinitions.Count - 1);
            // Placing the indicator in the same row as the carousel, and adding it to Children
            // after the carousel, draws it on top of the slides instead of below them.
            Grid.SetRow(indicatorView, Content.RowDefinitions.Count - 1);
            Content.Children.Add(basicBannersCarousel);
            Content.Children.Add(indicatorView);

            // InputTransparent lets touches on the badge reach the carousel underneath, so a swipe
            // that starts on the badge still moves the slides.
            var iconImage = new Image
            {
                WidthRequest = 33,
                HeightRequest = 18,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 16, 16, 0),
                InputTransparent = true,
                Source = "pro.png",
            };
            Grid.SetRow(iconImage, Content.RowDefinitions.Count - 1);
            Content.Children.Add(iconImage);

            var button = new Button
            {
                HeightRequest = 38,
                Padding = new Thickness(16, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 4,
                BackgroundColor = ColorHelper.Theme("Accent"),
                TextColor = Color.White,
                Text = Strings.Strings.BePro,
                Command = new Command(() => ViewMoreCommandExecute()),
            };
            button.SetFontWeightMedium();
            // The star row takes whatever height the earlier rows leave. If the base grid adds no
            // other rows, that is 292 − 2 (padding) − 238 = 52 units for the 38-unit button.
            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(button, Content.RowDefinitions.Count - 1);
            Content.Children.Add(button);
        }
    }
}
