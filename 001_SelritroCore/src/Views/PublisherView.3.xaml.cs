using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.InAppBilling;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.Helpers;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublisherView : ContentPageBase<PublisherViewModel> {
        public PublisherView() {
            InitializeComponent();
        }

        private DataTemplate CreateCoverImageTemplate() {
            // The factory runs once per realized item, so each cell gets its own Image, and
            // resources are resolved when the cell is created, not when the template is made.
            return new DataTemplate(() => {
                // AspectFill crops the cover to fill the cell instead of letterboxing it.
                var image = new Image { Aspect = Aspect.AspectFill };
                // The grey shows behind the cover while it loads or when there is no image.
                image.BackgroundColor = (Color)FindStaticResource("CoverBackGrey");
                image.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                    converter: (IValueConverter)FindStaticResource("ImageStringToUrlConverter"),
                    converterParameter: "0"));
                return image;
            });
        }

        private DataTemplate CreateItemCoverImageTemplate() {
            return new DataTemplate(() => {
                var image = new Image { Aspect = Aspect.AspectFill };
                image.BackgroundColor = (Color)FindStaticResource("CoverBackGrey");
                image.SetBinding(Image.SourceProperty, new Binding("SafeImage",
                    converter: (IValueConverter)FindStaticResource("ImageStringToUrlConverter"),
                    converterParameter: "0"));
                return image;
            });
        }

        /// <summary>
        /// Looks up the page's own resources before the application's, so a page-level key shadows
        /// an app-wide one of the same name. A key found in neither throws rather than returning
        /// null.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new XamlParseException($"StaticResource not found for key {key}");
        }
    }
}
