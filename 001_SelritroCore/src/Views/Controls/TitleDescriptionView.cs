/*
 * Builds a tappable row that shows a one-line title above a one-line description, vertically
 * centered, with a forward arrow pinned to the right edge. Each bindable property has a change
 * callback that copies the new value onto the matching inner label. The constructor seeds the
 * labels from the property defaults because those callbacks fire only on a change, not for a
 * default. Tapping anywhere on the row executes Command with CommandParameter. The color defaults
 * are read from Application.Current.Resources when the type is first used, so the application and
 * its "Title" and "Subtitle" resources must exist by then.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class TitleDescriptionView : AbsoluteLayout
    {
        /// <summary>
        /// The constructor builds these inner views once, and the change callbacks below write
        /// straight into them, so they must exist before any property changes.
        /// </summary>
        readonly Label title;
        readonly Label description;
        readonly StackLayout container;
        readonly Image arrow;

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: nameof(Title),
                returnType: typeof(string),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnTitleChanged);

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create(
                propertyName: nameof(Description),
                returnType: typeof(string),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnDescriptionChanged);

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(
                propertyName: nameof(TitleColor),
                returnType: typeof(Color),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: (Color)Application.Current.Resources["Title"],
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnTitleColorChanged);

        public static readonly BindableProperty DescriptionColorProperty =
            BindableProperty.Create(
                propertyName: nameof(DescriptionColor),
                returnType: typeof(Color),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: (Color)Application.Current.Resources["Subtitle"],
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnDescriptionColorChanged);

        /// <summary>
        /// Sizes are ints, so the labels only get whole font sizes. The defaults are 14 for the
        /// title and 16 for the description, which makes the description the larger line unless
        /// changed.
        /// </summary>
        public static readonly BindableProperty TitleSizeProperty =
             BindableProperty.Create(
                propertyName: nameof(TitleSize),
                returnType: typeof(int),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: 14,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnTitleSizeChanged);

        public static readonly BindableProperty DescriptionSizeProperty =
            BindableProperty.Create(
                propertyName: nameof(DescriptionSize),
                returnType: typeof(int),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: 16,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnDescriptionSizeChanged);

        /// <summary>
        /// Emphasis is applied per platform in OnEmphasizeTitleChanged. The false default matches
        /// the unstyled title the constructor creates, so nothing needs applying at start.
        /// </summary>
        public static readonly BindableProperty EmphasizeTitleProperty =
            BindableProperty.Create(
                propertyName: nameof(EmphasizeTitle),
                returnType: typeof(bool),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay,
                validateValue: null,
                propertyChanged: OnEmphasizeTitleChanged);

        /// <summary>
        /// There is no change callback, because the tap handler reads Command and CommandParameter
        /// at tap time, so rebinding them needs no extra wiring.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                propertyName: nameof(Command),
                returnType: typeof(ICommand),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                propertyName: nameof(CommandParameter),
                returnType: typeof(object),
                declaringType: typeof(TitleDescriptionView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public TitleDescriptionView()
        {
            // Both labels are capped at one line and cut overflow with a trailing ellipsis, so
            // long text never changes the row height.
            title = new Label
            {
                FontSize = TitleSize,
                TextColor = TitleColor,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            description = new Label
            {
                FontSize = DescriptionSize,
                TextColor = DescriptionColor,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The 20-unit right margin keeps text clear of the 7-unit-wide arrow. Spacing between
            // title and description is 6 on Android and 8 elsewhere.
            container = new StackLayout
            {
                Margin = new Thickness(0, 0, 20, 0),
                Spacing = Device.RuntimePlatform == Device.Android ? 6 : 8
            };

            container.Children.Add(title);
            container.Children.Add(description);

            // X 0 is absolute while Y 0.5 and width 1 are proportional, so the stack starts at the
            // left padding, spans the full width and is vertically centered. Its height comes from
            // the labels through AutoSize.
            AbsoluteLayout.SetLayoutBounds(container, new Rectangle(0, 0.5, 1, AutoSize));
            AbsoluteLayout.SetLayoutFlags(container, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            arrow = new Image
            {
                Source = "forwardArrow.png"
            };

            // PositionProportional with X 1 and Y 0.5 puts the arrow flush right and vertically
            // centered, while width 7 and height 12 stay absolute units.
            AbsoluteLayout.SetLayoutBounds(arrow, new Rectangle(1, 0.5, 7, 12));
            AbsoluteLayout.SetLayoutFlags(arrow, AbsoluteLayoutFlags.PositionProportional);

            // The row has a fixed height of 76. The 16 left and 10 right padding inset both the
            // text stack and the arrow.
            HeightRequest = 76;
            Padding = new Thickness(16, 0, 10, 0);

            // The gesture's own Command wraps a lambda that looks up the bindable Command on each
            // tap, and a null Command makes the tap do nothing.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Command?.Execute(CommandParameter)) });

            Children.Add(container);
            Children.Add(arrow);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set => SetValue(TitleColorProperty, value);
        }

        public Color DescriptionColor
        {
            get => (Color)GetValue(DescriptionColorProperty);
            set => SetValue(DescriptionColorProperty, value);
        }

        public int TitleSize
        {
            get => (int)GetValue(TitleSizeProperty);
            set => SetValue(TitleSizeProperty, value);
        }

        public int DescriptionSize
        {
            get => (int)GetValue(DescriptionSizeProperty);
            set => SetValue(DescriptionSizeProperty, value);
        }

        public bool EmphasizeTitle
        {
            get => (bool)GetValue(EmphasizeTitleProperty);
            set => SetValue(EmphasizeTitleProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            // The null-conditional ToString lets a null Title clear the label instead of throwing.
            control.title.Text = newValue?.ToString();
        }

        static void OnDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            control.description.Text = newValue?.ToString();
        }

        static void OnTitleColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            // The direct cast holds because BindableProperty rejects values that cannot be turned
            // into the declared Color return type.
            control.title.TextColor = (Color)newValue;
        }

        static void OnDescriptionColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            control.description.TextColor = (Color)newValue;
        }

        static void OnTitleSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            control.title.FontSize = (int)newValue;
        }

        static void OnDescriptionSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            control.description.FontSize = (int)newValue;
        }

        static void OnEmphasizeTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (TitleDescriptionView)bindable;
            var emphasize = (bool)newValue;

            if (Device.RuntimePlatform == Device.Android)
            {
                // Android gets the medium-weight system font family rather than bold. Setting
                // FontFamily back to null returns the title to the default font when emphasis is
                // turned off.
                control.title.FontFamily = emphasize ? "sans-serif-medium" : null;
            } else {
                // Other platforms toggle bold through FontAttributes.
                control.title.FontAttributes = emphasize ? FontAttributes.Bold : FontAttributes.None;
            }
        }
    }
}
