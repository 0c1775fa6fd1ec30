/*
 * A pop-up panel offering play, pause and stop options, each made of a title, a description and an
 * icon button, plus a tap anywhere on the panel to close it. Each bindable property's changed
 * callback copies its value straight into a named child control from the XAML, so the text, images
 * and visibility follow the properties without internal bindings. The three buttons and the tap
 * gesture forward to command properties that the caller supplies. ShowView drives an animated
 * slide-and-fade of the options container when it turns on or off.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SeriesStateChangeView : ContentView
    {
        /// <summary>
        /// Two-way, so a value set on the view itself flows back to a bound source. The changed
        /// callback runs only when the value actually changes, so the default false never triggers
        /// Hide on its own.
        /// </summary>
        public static readonly BindableProperty ShowViewProperty =
            BindableProperty.Create(
                propertyName: nameof(ShowView),
                returnType: typeof(bool),
                declaringType: typeof(SeriesStateChangeView),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnShowViewPropertyChanged);

        /// <summary>
        /// The three Show*Button flags default to true and toggle the whole option row (playOption,
        /// pauseOption, stopOption), not just the button. As with every property here, nothing runs
        /// for the default value, so each row starts with whatever visibility the XAML gives it
        /// until a different value is set.
        /// </summary>
        public static readonly BindableProperty ShowPlayButtonProperty =
            BindableProperty.Create(
                propertyName: nameof(ShowPlayButton),
                returnType: typeof(bool),
                declaringType: typeof(SeriesStateChangeView),
                defaultValue: true,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnShowPlayButtonChanged);

        public static readonly BindableProperty ShowPauseButtonProperty =
             BindableProperty.Create(
                 propertyName: nameof(ShowPauseButton),
                 returnType: typeof(bool),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: true,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnShowPauseButtonChanged);

        public static readonly BindableProperty ShowStopButtonProperty =
             BindableProperty.Create(
                 propertyName: nameof(ShowStopButton),
                 returnType: typeof(bool),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: true,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnShowStopButtonChanged);

        /// <summary>
        /// Titles, descriptions and icons default to null and are pushed into the named child
        /// controls by their changed callbacks rather than by bindings. Setting any of them back
        /// to null clears the matching text or image.
        /// </summary>
        public static readonly BindableProperty PlayTitleProperty =
            BindableProperty.Create(
                propertyName: nameof(PlayTitle),
                returnType: typeof(string),
                declaringType: typeof(SeriesStateChangeView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: OnPlayTitleChanged);

        public static readonly BindableProperty PauseTitleProperty =
             BindableProperty.Create(
                 propertyName: nameof(PauseTitle),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnPauseTitleChanged);

        public static readonly BindableProperty StopTitleProperty =
             BindableProperty.Create(
                 propertyName: nameof(StopTitle),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnStopTitleChanged);

        public static readonly BindableProperty PlayDescriptionProperty =
             BindableProperty.Create(
                 propertyName: nameof(PlayDescription),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnPlayDescriptionChanged);

        public static readonly BindableProperty PauseDescriptionProperty =
             BindableProperty.Create(
                 propertyName: nameof(PauseDescription),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnPauseDescriptionChanged);

        public static readonly BindableProperty StopDescriptionProperty =
             BindableProperty.Create(
                 propertyName: nameof(StopDescription),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnStopDescriptionChanged);

        public static readonly BindableProperty PlayIconProperty =
             BindableProperty.Create(
                 propertyName: nameof(PlayIcon),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnPlayIconChanged);

        public static readonly BindableProperty PauseIconProperty =
             BindableProperty.Create(
                 propertyName: nameof(PauseIcon),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnPauseIconChanged);

        public static readonly BindableProperty StopIconProperty =
             BindableProperty.Create(
                 propertyName: nameof(StopIcon),
                 returnType: typeof(string),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay,
                 propertyChanged: OnStopIconChanged);

        /// <summary>
        /// The command properties have no changed callbacks. The wrapper commands built in the
        /// constructor read them at tap time, so a command replaced later takes effect on the next
        /// tap without any rewiring. If a command is null, its tap does nothing.
        /// </summary>
        public static readonly BindableProperty PlayCommandProperty =
             BindableProperty.Create(
                 propertyName: nameof(PlayCommand),
                 returnType: typeof(ICommand),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty PauseCommandProperty =
             BindableProperty.Create(
                 propertyName: nameof(PauseCommand),
                 returnType: typeof(ICommand),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty StopCommandProperty =
             BindableProperty.Create(
                 propertyName: nameof(StopCommand),
                 returnType: typeof(ICommand),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Run by the tap recognizer attached to the view as a whole, not by any of the three
        /// buttons.
        /// </summary>
        public static readonly BindableProperty CloseCommandProperty =
             BindableProperty.Create(
                 propertyName: nameof(CloseCommand),
                 returnType: typeof(ICommand),
                 declaringType: typeof(SeriesStateChangeView),
                 defaultValue: null,
                 defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Goes through SetValue, so assigning from code fires OnShowViewPropertyChanged and the
        /// animation, just as a binding update would.
        /// </summary>
        public bool ShowView
        {
            get => (bool)GetValue(ShowViewProperty);
            set => SetValue(ShowViewProperty, value);
        }

        public bool ShowPlayButton
        {
            get => (bool)GetValue(ShowPlayButtonProperty);
            set => SetValue(ShowPlayButtonProperty, value);
        }

        public bool ShowPauseButton
        {
            get => (bool)GetValue(ShowPauseButtonProperty);
            set => SetValue(ShowPauseButtonProperty, value);
        }

        public bool ShowStopButton
        {
            get => (bool)GetValue(ShowStopButtonProperty);
            set => SetValue(ShowStopButtonProperty, value);
        }

        public string PlayTitle
        {
            get => (string)GetValue(PlayTitleProperty);
            set => SetValue(PlayTitleProperty, value);
        }

        public string PauseTitle
        {
            get => (string)GetValue(PauseTitleProperty);
            set => SetValue(PauseTitleProperty, value);
        }

        public string StopTitle
        {
            get => (string)GetValue(StopTitleProperty);
            set => SetValue(StopTitleProperty, value);
        }

        public string PlayDescription
        {
            get => (string)GetValue(PlayDescriptionProperty);
            set => SetValue(PlayDescriptionProperty, value);
        }

        public string PauseDescription
        {
            get => (string)GetValue(PauseDescriptionProperty);
            set => SetValue(PauseDescriptionProperty, value);
        }

        public string StopDescription
        {
            get => (string)GetValue(StopDescriptionProperty);
            set => SetValue(StopDescriptionProperty, value);
        }

        public string PlayIcon
        {
            get => (string)GetValue(PlayIconProperty);
            set => SetValue(PlayIconProperty, value);
        }

        public string PauseIcon
        {
            get => (string)GetValue(PauseIconProperty);
            set => SetValue(PauseIconProperty, value);
        }

        public string StopIcon
        {
            get => (string)GetValue(StopIconProperty);
            set => SetValue(StopIconProperty, value);
        }

        public ICommand PlayCommand
        {
            get => (ICommand)GetValue(PlayCommandProperty);
            set => SetValue(PlayCommandProperty, value);
        }

        public ICommand PauseCommand
        {
            get => (ICommand)GetValue(PauseCommandProperty);
            set => SetValue(PauseCommandProperty, value);
        }

        public ICommand StopCommand
        {
            get => (ICommand)GetValue(StopCommandProperty);
            set => SetValue(StopCommandProperty, value);
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public SeriesStateChangeView()
        {
            InitializeComponent();
            // Each button gets its own parameterless Command that looks up the current bindable
            // command and calls Execute(null). As a result, the bound command's CanExecute is
            // never consulted and the buttons stay enabled whatever it returns.
            playButton.Command = new Command(() => PlayCommand?.Execute(null));
            pauseButton.Command = new Command(() => PauseCommand?.Execute(null));
            stopButton.Command = new Command(() => StopCommand?.Execute(null));
            // Attached to this view, so a tap that lands on the panel (for example on a backdrop
            // around the options) runs CloseCommand if one is set.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CloseCommand?.Execute(null)) });
        }

        /// <summary>
        /// The cast holds because the callback is registered only on properties declared for this
        /// type. newValue is already the new bool, so no read of the property is needed.
        /// </summary>
        static void OnShowPlayButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).playOption.IsVisible = (bool)newValue;
        }

        static void OnShowPauseButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).pauseOption.IsVisible = (bool)newValue;
        }

        static void OnShowStopButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).stopOption.IsVisible = (bool)newValue;
        }

        /// <summary>
        /// For a string value, ToString returns the same text, so only the null case needs the
        /// conditional operator.
        /// </summary>
        static void OnPlayTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).playTitle.Text = newValue?.ToString();
        }

        static void OnPauseTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).pauseTitle.Text = newValue?.ToString();
        }

        static void OnStopTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).stopTitle.Text = newValue?.ToString();
        }

        static void OnPlayDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).playDescription.Text = newValue?.ToString();
        }

        static void OnPauseDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).pauseDescription.Text = newValue?.ToString();
        }

        static void OnStopDescriptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).stopDescription.Text = newValue?.ToString();
        }

        /// <summary>
        /// The string's implicit conversion to ImageSource creates a file source, or a URI source
        /// when the text is an absolute non-file URI. Null is handled by its own branch, so a null
        /// icon leaves the button with no image instead of being converted.
        /// </summary>
        static void OnPlayIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).playButton.ImageSource = newValue == null ? null : (ImageSource)newValue.ToString();
        }

        static void OnPauseIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).pauseButton.ImageSource = newValue == null ? null : (ImageSource)newValue.ToString();
        }

        static void OnStopIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SeriesStateChangeView)bindable).stopButton.ImageSource = newValue == null ? null : (ImageSource)newValue.ToString();
        }

        /// <summary>
        /// When this callback runs, the stored value is already newValue, so reading view.ShowView
        /// gives the same result. Show and Hide are async void, so the property set returns before
        /// the animation finishes.
        /// </summary>
        static void OnShowViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (SeriesStateChangeView)bindable;
            if (view.ShowView) view.Show();
            else view.Hide();
        }

        /// <summary>
        /// Three steps of 100 ms each, about 300 ms in all, run strictly in sequence because each
        /// one is awaited. The order gives the slide-up entrance: the options are moved first and
        /// only then is the view made visible and faded in.
        /// </summary>
        async void Show()
        {
            // Moves the states container down by its own height from its layout position. This
            // runs before IsVisible is set, so the user does not see the jump into the start
            // position.
            await states.TranslateTo(x: 0, y: states.Height, length: 100);
            IsVisible = true;
            // Brings the whole view back from the zero opacity that Hide leaves it at. Without
            // this step, a view hidden once would stay transparent after IsVisible became true.
            await this.FadeTo(opacity: 1, length: 100);
            // A translation of zero returns the container to its layout position, so it slides up
            // into place over the now-visible view.
            await states.TranslateTo(x: 0, y: 0, length: 100);
        }

        /// <summary>
        /// Takes about 200 ms: a slide down of 100 ms, then a fade of 100 ms, each awaited before
        /// the next starts.
        /// </summary>
        async void Hide()
        {
            // Uses the same downward offset that Show starts from, so the next Show begins from
            // where this animation leaves the container.
            await states.TranslateTo(x: 0, y: states.Height, length: 100);
            await this.FadeTo(opacity: 0, length: 100);
            // Set only after both animations finish, so the view stays rendered while it slides
            // and fades out. Once it is invisible, it also stops taking taps, so CloseCommand can
            // no longer fire.
            IsVisible = false;
        }
    }
}
