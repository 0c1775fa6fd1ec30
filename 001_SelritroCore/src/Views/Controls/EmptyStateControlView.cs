/*
 * Shows an empty-state message: an optional image, a title and a body text stacked in a centered
 * 500-wide column inside a scroll view. The inner controls are built once in the constructor.
 * After that, each bindable property's change callback copies the new value onto the matching
 * inner Image or Label. The two color defaults are read from application resources when the type
 * is first used, so those keys have to exist before then. Title styling differs by platform:
 * Android uses a medium sans-serif family, and other platforms use bold.
 */
using Selritro.Core.Effects;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class EmptyStateControlView : ScrollView
	{
		private StackLayout container;
		private Image image;
		private Label title;
		private Label message;

		/// <summary>
		/// The 200 default reaches the image only through the constructor, which reads ImageHeight.
		/// Later values arrive through OnImageHeightChanged.
		/// </summary>
		public static readonly BindableProperty ImageHeightProperty =
			BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(EmptyStateControlView), 200d, BindingMode.OneWay, propertyChanged: OnImageHeightChanged);

		public static readonly BindableProperty ImageProperty =
			BindableProperty.Create(nameof(Image), typeof(string), typeof(EmptyStateControlView), string.Empty, BindingMode.OneWay, propertyChanged: OnImageChanged);

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create(nameof(Title), typeof(string), typeof(EmptyStateControlView), string.Empty, BindingMode.OneWay, propertyChanged: OnTitleChanged);

		public static readonly BindableProperty MessageProperty =
			BindableProperty.Create(nameof(Message), typeof(string), typeof(EmptyStateControlView), string.Empty, BindingMode.OneWay, propertyChanged: OnMessageChanged);

		/// <summary>
		/// This default is looked up in Application.Current.Resources by the static initializer.
		/// The lookup fails if the key is missing, and the value stays fixed for the life of the
		/// type.
		/// </summary>
		public static readonly BindableProperty TitleColorProperty =
			BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(EmptyStateControlView), (Color)Application.Current.Resources["EmptyMessageTitle"], BindingMode.OneWay, propertyChanged: OnTitleColorChanged);

		public static readonly BindableProperty MessageColorProperty =
			BindableProperty.Create(nameof(MessageColor), typeof(Color), typeof(EmptyStateControlView), (Color)Application.Current.Resources["EmptyMessageSubtitle"], BindingMode.OneWay, propertyChanged: OnMessageColorChanged);

		public static readonly BindableProperty TitleAttributesProperty =
			BindableProperty.Create(nameof(TitleAttributes), typeof(FontAttributes), typeof(EmptyStateControlView), FontAttributes.None, BindingMode.OneWay, propertyChanged: OnTitleAttributesChanged);

		public EmptyStateControlView()
		{
			image = new Image
			{
				HeightRequest = ImageHeight,
				Margin = new Thickness(0, 0, 0, 12)
			};

			title = new Label
			{
				Margin = new Thickness(16, 0),
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 18,
				TextColor = (Color)Application.Current.Resources["EmptyMessageTitle"]
			};

			// On Android the medium family gives the title weight without FontAttributes. Other
			// platforms use Bold. Setting TitleAttributes later overrides this through
			// OnTitleAttributesChanged.
			if (Device.RuntimePlatform == Device.Android)
			{
				title.FontFamily = "sans-serif-medium";
				title.FontAttributes = FontAttributes.None;
			}
			else
			{
				title.FontAttributes = FontAttributes.Bold;
			}

			message = new Label
			{
				Margin = new Thickness(16, 0),
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 16,
				TextColor = (Color)Application.Current.Resources["EmptyMessageSubtitle"]
			};
			message.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });

			// The stack requests a width of 500 and is centered in the scroll view. The labels'
			// 16-unit side margins keep the text off its edges.
			container = new StackLayout
			{
				Spacing = 14,
				WidthRequest = 500,
				HorizontalOptions = LayoutOptions.Center
			};

			container.Children.Add(image);
			container.Children.Add(title);
			container.Children.Add(message);
			Content = container;
		}

		public string Image
		{
			get => (string)GetValue(ImageProperty);
			set => SetValue(ImageProperty, value);
		}

		public double ImageHeight
		{
			get => (double)GetValue(ImageHeightProperty);
			set => SetValue(ImageHeightProperty, value);
		}

		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public string Message
		{
			get => (string)GetValue(MessageProperty);
			set => SetValue(MessageProperty, value);
		}

		public Color TitleColor
		{
			get => (Color)GetValue(TitleColorProperty);
			set => SetValue(TitleColorProperty, value);
		}

		public Color MessageColor
		{
			get => (Color)GetValue(MessageColorProperty);
			set => SetValue(MessageColorProperty, value);
		}

		public FontAttributes TitleAttributes
		{
			get => (FontAttributes)GetValue(TitleAttributesProperty);
			set => SetValue(TitleAttributesProperty, value);
		}

		private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				var imageName = (string)newValue;
				var control = (EmptyStateControlView)bindable;

				// A null, empty or whitespace-only name counts as no image. The source is cleared
				// and the image is hidden, so its reserved height no longer takes space in the
				// stack.
				if (!string.IsNullOrWhiteSpace(imageName))
				{
					control.image.Source = imageName;
					control.image.IsVisible = true;
				}
				else
				{
					control.image.Source = null;
					control.image.IsVisible = false;
				}
			}
		}

		private static void OnImageHeightChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				((EmptyStateControlView)bindable).image.HeightRequest = (double)newValue;
			}
		}

		private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				((EmptyStateControlView)bindable).title.Text = (string)newValue;
			}
		}

		private static void OnMessageChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				((EmptyStateControlView)bindable).message.Text = (string)newValue;
			}
		}

		private static void OnTitleColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				((EmptyStateControlView)bindable).title.TextColor = (Color)newValue;
			}
		}

		private static void OnMessageColorChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				((EmptyStateControlView)bindable).message.TextColor = (Color)newValue;
			}
		}

		private static void OnTitleAttributesChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (bindable != null)
			{
				var control = (EmptyStateControlView)bindable;
				var attribute = (FontAttributes)newValue;

				// None restores the medium family on Android so the title keeps its weight. Bold
				// clears the family so the platform bold font applies. Any other value, such as
				// Italic, keeps the current family. The attribute itself is then applied on every
				// platform.
				switch (attribute)
				{
					case FontAttributes.None:
						if (Device.RuntimePlatform == Device.Android)
						{
							control.title.FontFamily = "sans-serif-medium";
						}
						break;
					case FontAttributes.Bold:
						control.title.FontFamily = null;
						break;
				}

				control.title.FontAttributes = attribute;
			}
		}
	}
}
