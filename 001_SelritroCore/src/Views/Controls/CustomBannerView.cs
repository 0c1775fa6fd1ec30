/*
 * Shows a banner with an image at the top-right, a title and outlined button on the left half, and
 * a small spacer below. Content comes from a CustomBanner assigned to BannerContent, which the
 * change callback copies into the child views. A tap on the button runs ActionCommand with a null
 * parameter.
 */
using System.Windows.Input;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class CustomBannerView : StackLayout
    {
        /// <summary>
        /// Banner view model data.
        /// </summary>
        public static readonly BindableProperty BannerContentProperty = BindableProperty.Create(
            "BannerContentProperty",
            typeof(CustomBanner),
            typeof(CustomBannerView),
            propertyChanged: OnBannerContentChanged,
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Action for the button.
        /// </summary>
        public static readonly BindableProperty ActionCommandProperty = BindableProperty.Create(
            "ActionCommand",
            typeof(ICommand),
            typeof(CustomBannerView),
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Holds the image and the text column laid over the same area.
        /// </summary>
        private readonly AbsoluteLayout container;
        private readonly StackLayout info;
        private readonly Xamarin.Forms.Image image;
        private readonly Label title;
        private readonly Button button;
        private readonly BoxView bottomSpacing;

        public CustomBannerView()
        {
            // Banner view layout.
            image = new Xamarin.Forms.Image();
            // X of 1 with PositionProportional pins the image to the right edge at the top, while
            // its size stays fixed at 180 by 120 units.
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(1, 0, 180, 120));
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.PositionProportional);

            title = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(16, 0, 0, 0),
            };

            title.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });

            button = new Button
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 30,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.White,
                TextColor = Color.White,
                FontSize = 12,
                BorderWidth = 1,
                CornerRadius = 2,
                Padding = new Thickness(30, 0),
                Margin = new Thickness(16, 5, 0, 0)
            };

            // The command is read when the button is tapped, so binding ActionCommand later still
            // takes effect.
            button.Command = new Command(() => { ActionCommand?.Execute(null); });
            // Android gets a medium-weight font family rather than bold; other platforms use bold.
            if (Device.RuntimePlatform == Device.Android)
            {
                button.FontFamily = "sans-serif-medium";
                button.FontAttributes = FontAttributes.None;
            }
            else
            {
                button.FontAttributes = FontAttributes.Bold;
            }

            info = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };

            info.Children.Add(title);
            info.Children.Add(button);

            // Width and height are proportional, so the text column takes the left half at full
            // height.
            AbsoluteLayout.SetLayoutBounds(info, new Rectangle(0, 0, 0.5, 1));
            AbsoluteLayout.SetLayoutFlags(info, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
            container = new AbsoluteLayout();
            container.Children.Add(image);
            container.Children.Add(info);
            // Transparent spacer that leaves a 6-unit gap under the banner.
            bottomSpacing = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 6
            };

            Spacing = 0;
            Children.Add(container);
            Children.Add(bottomSpacing);
        }

        /// <summary>
        /// Info to be displayed.
        /// </summary>
        public CustomBanner BannerContent
        {
            get
            {
                return (CustomBanner)GetValue(BannerContentProperty);
            }

            set
            {
                SetValue(BannerContentProperty, value);
            }
        }

        /// <summary>
        /// Action for the button.
        /// </summary>
        public ICommand ActionCommand
        {
            get
            {
                return (ICommand)GetValue(ActionCommandProperty);
            }

            set
            {
                SetValue(ActionCommandProperty, value);
            }
        }

        protected override void OnBindingContextChanged()
        {
            // Ignores the new binding context and always takes the banner from the locator's
            // discover view model, so a changed context reloads that banner.
            BannerContent = ViewModelLocator.Instance.DiscoverViewModel.Banner;
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Set the view contents based on view model data.
        /// </summary>
        private static void OnBannerContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value leaves the previous content on screen.
            if (newValue != null)
            {
                var customBannerView = (CustomBannerView)bindable;
                var bannerView = (CustomBanner)newValue;
                // An empty or missing color string gives a transparent background; otherwise it is
                // parsed as hex.
                customBannerView.container.BackgroundColor = string.IsNullOrEmpty(bannerView.BackgroundColor) ? Color.Transparent : Color.FromHex(bannerView.BackgroundColor);
                customBannerView.image.Source = bannerView.Image;
                customBannerView.title.Text = bannerView.Title;
                customBannerView.button.Text = bannerView.Action;
            }
        }
    }
}
