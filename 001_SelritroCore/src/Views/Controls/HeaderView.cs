/*
 * Builds a header from a large, tappable title label stacked above an optional subtitle label that
 * starts hidden, with spacing that depends on the platform. Title and Subtitle are bindable
 * properties whose change callbacks copy the text into the private labels, and the subtitle is
 * shown only while its text is non-empty. Tapping the title runs whatever TitleCommand holds at
 * that moment. Alignment, subtitle font size and line spacing are plain properties that write
 * straight to the labels, so they cannot be bound.
 */
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Selritro.Core.Effects;

namespace Selritro.Core.Views.Controls
{
	public class HeaderView : StackLayout
    {
        /// <summary>
        /// The title label is never bound; OnTitlePropertyChanged pushes each new value into it.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(HeaderView), default(string), propertyChanged: OnTitlePropertyChanged);
        /// <summary>
        /// OnSubtitlePropertyChanged copies the text and also toggles the subtitle's visibility.
        /// </summary>
        public static readonly BindableProperty SubtitleProperty = BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(HeaderView), default(string), propertyChanged: OnSubtitlePropertyChanged);
        /// <summary>
        /// There is no change callback, because the tap handler reads this value only when the
        /// title is tapped.
        /// </summary>
        public static readonly BindableProperty TitleCommandProperty = BindableProperty.Create(nameof(TitleCommand), typeof(ICommand), typeof(HeaderView), default(ICommand));

		private readonly Label title;
		private readonly Label subtitle;

        public HeaderView()
        {
            title = new Label
            {
                FontSize = 28,
                TextColor = (Color)Application.Current.Resources["Title"],
                GestureRecognizers = { new TapGestureRecognizer
                {
                    // The command is read on each tap, so one set after construction is used, and
                    // a null command makes the tap do nothing. CanExecute is not consulted and the
                    // parameter is always null.
                    Command = new Command(() => TitleCommand?.Execute(null))
                }}
            };
            // Android gets its medium weight from a font family, while the other platforms use the
            // bold attribute.
            if (Device.RuntimePlatform == Device.Android) title.FontFamily = "sans-serif-medium";
            else title.FontAttributes = FontAttributes.Bold;

			subtitle = new Label
			{
				FontSize = 18,
				TextColor = (Color)Application.Current.Resources["Subtitle"],
				IsVisible = false,
			};

			Spacing = Device.RuntimePlatform == Device.Android ? 6 : 10;
            Padding = new Thickness(16, 16, 16, 20);
            Children.Add(title);
            Children.Add(subtitle);
        }

		public string Title
        {
            set => SetValue(TitleProperty, value);
            get => (string)GetValue(TitleProperty);
        }

        public string Subtitle
        {
            set => SetValue(SubtitleProperty, value);
            get => (string)GetValue(SubtitleProperty);
        }

        public ICommand TitleCommand
        {
            set => SetValue(TitleCommandProperty, value);
            get => (ICommand)GetValue(TitleCommandProperty);
        }

        public TextAlignment HorizontalTextAlignment
        {
            set
            {
                title.HorizontalTextAlignment = value;
                // A hidden subtitle is skipped here; it picks up the title's alignment when it
                // becomes visible.
                if (subtitle.IsVisible) subtitle.HorizontalTextAlignment = value;
            }
            get => title.HorizontalTextAlignment;
		}

        public double SubtitleFontSize
        {
            set => subtitle.FontSize = value;
            get => subtitle.FontSize;
        }

		public double SubtitleLineSpacing
        {
            set 
            {
                // The spacing effect is replaced rather than changed in place, and only when the
                // value differs. Other effect types on the label are left alone.
                if (subtitle.Effects.Count > 0)
                {
                    var effect = subtitle.Effects.FirstOrDefault(e => e is LabelLineSpacingEffect);
                    if (effect != null)
                    {
                        if (((LabelLineSpacingEffect)effect).LineSpacing != value)
                        {
                            subtitle.Effects.Remove(effect);
                            subtitle.Effects.Add(new LabelLineSpacingEffect { LineSpacing = value });
                        }
                    }
                    else subtitle.Effects.Add(new LabelLineSpacingEffect { LineSpacing = value });
                }
                else subtitle.Effects.Add(new LabelLineSpacingEffect { LineSpacing = value });
            }
			get
            {
				var effect = subtitle.Effects.FirstOrDefault(e => e is LabelLineSpacingEffect);
				// When no spacing effect is attached, 1 is reported.
				return effect == null ? 1 : ((LabelLineSpacingEffect)effect).LineSpacing;
			}
        }

        static void OnTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value clears the title text.
            if (bindable is HeaderView instance) instance.title.Text = (string)newValue;
        }

        static void OnSubtitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is HeaderView instance)
            {
                instance.subtitle.Text = (string)newValue;

                // The label's text after assignment is tested, so both null and "" hide the
                // subtitle.
                if (!string.IsNullOrEmpty(instance.subtitle.Text))
                {
                    // The alignment is copied from the title, because the alignment setter skips
                    // the subtitle while it is hidden.
                    instance.subtitle.HorizontalTextAlignment = instance.HorizontalTextAlignment;
                    if (!instance.subtitle.IsVisible) instance.subtitle.IsVisible = true;
                }
                else if (instance.subtitle.IsVisible) instance.subtitle.IsVisible = false;
            }
        }
    }
}
