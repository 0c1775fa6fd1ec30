/*
 * Builds a settings row in a three-row grid: a title and a switch share the top row, an optional
 * detail label sits below, and a separator is at the bottom. On is a two-way bindable property.
 * The control makes itself its own binding context, which triggers OnBindingContextChanged to bind
 * the switch's IsToggled to On, so toggling the switch updates On and setting On moves the switch.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SettingsSwitchView : Grid
    {
        private Switch check;
        private Label title;
        private Label detail;
        private BoxView separator;
        /// <summary>
        /// Because the default mode is two-way, a page binding to On receives the user's toggles
        /// without naming a mode.
        /// </summary>
        public static readonly BindableProperty OnProperty = BindableProperty.Create(nameof(On), typeof(bool), typeof(SettingsSwitchView), false, BindingMode.TwoWay);

        public SettingsSwitchView()
        {
            check = new Switch
            {
                Margin = new Thickness(0, 0, 16, 0),
                HorizontalOptions = LayoutOptions.End
            };
            title = new Label
            {
                Margin = new Thickness(16, 0),
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["OptionTitle"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            detail = new Label
            {
                Margin = new Thickness(16, 10, 16, 0),
                FontSize = 12,
                TextColor = (Color)Application.Current.Resources["OptionDetail"],
                IsVisible = false
            };
            detail.Effects.Add(new Effects.LabelLineSpacingEffect { LineSpacing = 1.2 });
            separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = (Color)Application.Current.Resources["SettingsSeparator"],
            };
            // Row 0 is fixed at 30 for the title and switch, row 1 sizes itself to the detail
            // label, and row 2 is 11 high with the separator pinned to its bottom. With the
            // 10-unit top padding, a row is at least 10 + 30 + 11 = 51 units high.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition{ Height = 30 },
                new RowDefinition{ Height = GridLength.Auto },
                new RowDefinition{ Height = 11 },
            };
            RowSpacing = 0;
            Padding = new Thickness(0, 10, 0, 0);
            BackgroundColor = Color.White;
            SetRow(title, 0);
            SetRow(check, 0);
            SetRow(detail, 1);
            SetRow(separator, 2);
            Children.Add(title);
            Children.Add(check);
            Children.Add(detail);
            Children.Add(separator);
            // This must come after check is created, because it fires OnBindingContextChanged,
            // which binds check; children also inherit this context.
            BindingContext = this;
        }

        public bool On
        {
            get => (bool) GetValue(OnProperty);
            set => SetValue(OnProperty, value);
        }

        public string Title
        {
            get => title.Text;
            set => title.Text = value;
        }

        public string Detail
        {
            get => detail.Text;
            set 
            {
                detail.Text = value;
                if (!string.IsNullOrEmpty(detail.Text))
                    detail.IsVisible = true;
            }
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            check.SetBinding(Switch.IsToggledProperty, nameof(On), BindingMode.TwoWay);
        }
    }
}
