/*
 * Builds the slide template for a carousel: each slide is a centered stack holding an image bound
 * to "Image" and a label bound to "Message". The label's color comes from FindColor, which
 * searches resource dictionaries from the carousel upward and then the application's, falling back
 * to Color.Default.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateBoxLandingControlView : ScrollView
    {
        ScrollView contentPage;
        StackLayout contentStack;
        CarouselView carousel;
        IndicatorView carouselIndicator;
        ButtonGroupView buttons;

        public CreateBoxLandingControlView()
        {
            // InitializeComponent builds the layout and gives the carousel its slide template;
            // FindColor starts its walk from the carousel field, which exists from then on.
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once per slide, so each item gets its own stack, image and
        /// label, and the bindings resolve against that item's Image and Message properties.
        /// </summary>
        DataTemplate CreateSlideTemplate()
        {
            return new DataTemplate(() =>
            {
                var slide = new StackLayout
                {
                    WidthRequest = 400,
                    Spacing = 24,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0, 0, 0, 36)
                };

                var image = new Image
                {
                    HeightRequest = 200
                };
                image.SetBinding(Image.SourceProperty, "Image");
                slide.Children.Add(image);

                var message = new Label
                {
                    FontSize = 24,
                    WidthRequest = 320,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(16, 0),
                    TextColor = FindColor("Title"),
                    FontFamily = Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null,
                    FontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None
                };
                message.SetBinding(Label.TextProperty, "Message");
                slide.Children.Add(message);

                return slide;
            });
        }

        /// <summary>
        /// The nearest definition wins: a key on the carousel or an ancestor beats the
        /// application's. If carousel is null, the loop is skipped.
        /// </summary>
        Color FindColor(string key)
        {
            Element element = carousel;
            while (element != null)
            {
                if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                    return (Color)value;
                element = element.Parent;
            }

            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return (Color)appValue;

            // Returned when no dictionary has the key.
            return Color.Default;
        }
    }
}
