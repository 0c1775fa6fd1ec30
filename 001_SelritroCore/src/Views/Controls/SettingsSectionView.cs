/*
 * Builds a settings section header: a bold title label above a one-pixel separator, stacked with
 * no spacing. Title writes straight to the label and is not a bindable property.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SettingsSectionView : StackLayout
    {
        private Label title;
        private BoxView separator;

        public SettingsSectionView()
        {
            // The 10-unit top margin plus the 50-unit height gives each header 60 units above its
            // separator.
            title = new Label
            {
                HeightRequest = 50,
                Margin = new Thickness(16, 10, 16, 0),
                FontSize = 17,
                TextColor = (Color)Application.Current.Resources["SectionTitle"],
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SettingsSeparator"]
            };
            Spacing = 0;
            Children.Add(title);
            Children.Add(separator);
        }

        public string Title
        {
            get => title.Text;
            set => title.Text = value;
        }
    }
}
