/*
 * Provides a grid overlay where the user writes text up to a length limit and then submits it
 * through a bound command. The constructor binds the view to itself, wires the navigation bar to
 * Hide, and subscribes the editor and send-button handlers. MyEditor_TextChanged keeps the
 * remaining-character count, the send button's opacity and the count colour in step with the text.
 * It flashes a warning once when the limit is first exceeded. Show prefills the editor from
 * DefaultText and fades the view in, and SendReview_Clicked hands the trimmed text to DoneCommand
 * before calling Hide.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Selritro.Core.Common;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentView : Grid
    {
        public static BindableProperty TitleProperty =
            BindableProperty.Create(
           propertyName: "Title",
           returnType: typeof(string),
           declaringType: typeof(CommentView),
           defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty DefaultTextProperty =
            BindableProperty.Create(
           propertyName: "DefaultText",
           returnType: typeof(string),
           declaringType: typeof(CommentView),
           defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty DoneCommandProperty =
            BindableProperty.Create(
            propertyName: "DoneCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(CommentView),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Backing value for MaxLength; its setter, not this field, keeps the count label current.
        /// </summary>
        int maxLength = 1000;
        /// <summary>
        /// Set once the warning flash has run during the current over-limit stretch, so further
        /// typing past the limit does not replay it; cleared when the text returns within the
        /// limit.
        /// </summary>
        bool warningAnimationPlayed;

        public CommentView()
        {
            InitializeComponent();
            // Binding the view to itself lets its XAML bind directly to the control's own
            // properties.
            BindingContext = this;

            RowDefinitions[0].Height = new GridLength(CommonSettings.NavigationBarHeight);
            navBar.NavigationCommand = new Command(() =>
            {
                Hide();
            });

            // The label shows remaining characters, so with an empty editor it starts at the full
            // limit.
            reviewCharCountLabel.Text = maxLength.ToString();

            myEditor.TextChanged += MyEditor_TextChanged;
            sendReview.Clicked += SendReview_Clicked;
        }

        public string DefaultText
        {
            get => (string)GetValue(DefaultTextProperty);
            set
            {
                SetValue(DefaultTextProperty, value);
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set
            {
                SetValue(DoneCommandProperty, value);
            }
        }

        public int MaxLength
        {
            get => maxLength;
            set
            {
                // Recomputes the remaining count against the current text; for example, a limit of
                // 500 with 120 characters typed shows 380.
                if (maxLength != value)
                {
                    maxLength = value;

                    if (myEditor.Text != null)
                    {
                        reviewCharCountLabel.Text = (maxLength - myEditor.Text.Length).ToString();
                    }
                    else
                    {
                        reviewCharCountLabel.Text = maxLength.ToString();
                    }
                }
            }
        }
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // DefaultText is copied into the editor only when non-empty, so setting it to null or
            // empty leaves the editor text untouched.
            if (propertyName == DefaultTextProperty.PropertyName)
            {
                if (!string.IsNullOrEmpty(DefaultText))
                {
                    myEditor.Text = DefaultText;
                }
            }

            else if (propertyName == TitleProperty.PropertyName)
            {
                title.Text = Title;
            }
        }

        private async void MyEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (myEditor.Text != null)
            {
                reviewCharCountLabel.Text = (MaxLength - myEditor.Text.Length).ToString();

                // The send button looks enabled when there is text, or a default text, and the
                // length is within the limit; otherwise it dims to 0.6. This is only a visual cue,
                // since SendReview_Clicked repeats its own checks.
                sendReview.Opacity = ((myEditor.Text.Length > 0 || !string.IsNullOrEmpty(DefaultText)) && myEditor.Text.Length <= MaxLength) ? 1 : 0.6;

                // With the default limit of 1000, typing the 1001st character shows -1, plays the
                // flash once and then turns the count red.
                if (myEditor.Text.Length > MaxLength)
                {
                    if (!warningAnimationPlayed)
                    {
                        warningAnimationPlayed = true;
                        await PlayWarningAnimation();
                    }

                    // Applied after the awaited flash so the label finishes red whatever colour
                    // the flash left it in.
                    if (reviewCharCountLabel.TextColor != (Xamarin.Forms.Color)Application.Current.Resources["HighlightRed"])
                    {
                        reviewCharCountLabel.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["HighlightRed"];
                    }
                }
                else
                {
                    if (reviewCharCountLabel.TextColor != (Xamarin.Forms.Color)Application.Current.Resources["DefaultTextAlt"])
                    {
                        reviewCharCountLabel.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["DefaultTextAlt"];
                    }

                    if (warningAnimationPlayed)
                    {
                        warningAnimationPlayed = false;
                    }
                }
            }
            else
            {
                reviewCharCountLabel.Text = MaxLength.ToString();

                // When a default text exists the button is left as it was rather than dimmed.
                if (string.IsNullOrEmpty(DefaultText))
                {
                    sendReview.Opacity = 0.6;
                }

                if (reviewCharCountLabel.TextColor != (Xamarin.Forms.Color)Application.Current.Resources["DefaultTextAlt"])
                {
                    reviewCharCountLabel.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["DefaultTextAlt"];
                }
            }
        }

        private async void SendReview_Clicked(object sender, EventArgs e)
        {
            if (myEditor.Text != null)
            {
                // Whitespace-only input without a default text is cleared and not submitted; with
                // a default text set, it is submitted as an empty trimmed string.
                if (string.IsNullOrEmpty(DefaultText) && string.IsNullOrWhiteSpace(myEditor.Text))
                {
                    myEditor.Text = string.Empty;
                }
                else if (myEditor.Text.Length > MaxLength)
                {
                    // Over the limit nothing is submitted, and the flash replays on every tap
                    // regardless of warningAnimationPlayed.
                    await PlayWarningAnimation();
                }
                else
                {
                    DoneCommand?.Execute(myEditor.Text.Trim());
                    // Clearing to null raises TextChanged, whose null branch resets the count to
                    // the full limit and its colour.
                    myEditor.Text = null;
                    Hide();
                }
            }
        }

        private async Task PlayWarningAnimation()
        {
            // Six toggles 100 ms apart, about 600 ms in total; the even count returns a label that
            // started in either theme colour to that colour.
            for (int i = 0; i < 6; i++)
            {
                if (reviewCharCountLabel.TextColor == (Xamarin.Forms.Color)Application.Current.Resources["DefaultTextAlt"])
                {
                    reviewCharCountLabel.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["HighlightRed"];
                }
                else
                {
                    reviewCharCountLabel.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["DefaultTextAlt"];
                }

                await Task.Delay(100);
            }
        }

        public void Show()
        {
            if (!string.IsNullOrEmpty(DefaultText))
            {
                // The comparison avoids raising TextChanged when the editor already holds the
                // default text.
                if (myEditor.Text != DefaultText)
                {
                    myEditor.Text = DefaultText;
                }
            }

            try
            {
                // On iOS the bar text turns black while the overlay shows and back to white in
                // Hide. The casts expect a MasterDetailPage whose Detail is a NavigationPage, and
                // any exception is swallowed so the overlay still appears.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var currentNavigationPage = (((App.Current.MainPage as MasterDetailPage).Detail) as NavigationPage);
                    currentNavigationPage.BarTextColor = Color.Black;
                }
            }
            catch { }


            // Opacity is zeroed before the view is made visible so the fade starts from
            // transparent; FadeTo is not awaited, so focus is requested straight away.
            Opacity = 0;
            IsVisible = true;
            this.FadeTo(1, 100);
            myEditor.Focus();
        }

        public void Hide()
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var currentNavigationPage = (((App.Current.MainPage as MasterDetailPage).Detail) as NavigationPage);
                    currentNavigationPage.BarTextColor = Color.White;
                }
            }
            catch { }


            myEditor.Unfocus();
            // The fade is not awaited and IsVisible is cleared at once, so the view disappears
            // immediately rather than visibly fading.
            this.FadeTo(0, 100);
            IsVisible = false;
        }
    }
}
