/*
 * Builds a tappable settings row from three stacked parts with no spacing between them: a
 * left-aligned button that shows the title, a small detail label that appears once it is given
 * text, and a one-pixel separator. Title is a bindable property whose change callback copies it
 * onto the button. Taps are forwarded to whatever Command holds at that moment, along with
 * CommandParameter.
 */
using System.Windows.Input;
using Selritro.Core.Helpers;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class SettingsButtonView : StackLayout
    {
        private Button button;
        private Label detail;
        private BoxView separator;
        /// <summary>
        /// Title changes, including those that arrive through bindings, reach the button only
        /// through OnTitlePropertyChanged.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SettingsButtonView), null, propertyChanged: OnTitlePropertyChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SettingsButtonView));

        public SettingsButtonView()
        {
            // Colors come from application resources, so these keys must already exist when a row
            // is constructed.
            button = new Button
            {
                HeightRequest = 50,
                Padding = new Thickness(16, 0),
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["OptionTitle"],
                Command = new Command(() => Command?.Execute(CommandParameter))
            };
            button.Effects.Add(new Effects.ButtonContentEffect { ContentAlignment = LayoutAlignment.Start, AllCaps = false });
            detail = new Label
            {
                FontSize = 12,
                Margin = new Thickness(16, 0, 16, 10),
                TextColor = (Color)Application.Current.Resources["OptionDetail"],
                IsVisible = false
            };
            detail.Effects.Add(new Effects.LabelLineSpacingEffect { LineSpacing = 1.2 });
            separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["SettingsSeparator"],
            };
            Spacing = 0;
            BackgroundColor = Color.White;
            Children.Add(button);
            Children.Add(detail);
            Children.Add(separator);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Detail
        {
            get => detail.Text;
            // Only a non-empty value makes the label visible, so a row that never gets detail text
            // shows only the title and the separator.
            set
            {
                detail.Text = value;
                if (!string.IsNullOrEmpty(detail.Text))
                    detail.IsVisible = true;
            }
        }

        public Color TitleColor
        {
            get => button.TextColor;
            set => button.TextColor = value;
        }

        public object CommandParameter { get; set; }

        private static void OnTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var settingsButtonView = (SettingsButtonView)bindable;
            settingsButtonView.button.Text = settingsButtonView.Title;
        }
    }
}
