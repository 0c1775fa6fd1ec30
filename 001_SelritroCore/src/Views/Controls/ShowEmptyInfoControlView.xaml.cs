/*
 * Displays an empty-state panel with an optional image, a title, a message and an action button.
 * The constructor binds the markup to the control's own bindable properties and resolves a
 * navigation service from the DependencyService. Setting Image runs a change callback that picks
 * the image source and shows or hides the image control. Clicking the button opens the
 * subscription screen as a modal.
 */
using System;
using Selritro.Core.Models;
using Selritro.Core.Services;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowEmptyInfoControlView : StackLayout
    {
        public static BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(string), typeof(ShowEmptyInfoControlView), string.Empty, BindingMode.OneWay, null, OnEmptyImageChanged);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ShowEmptyInfoControlView), string.Empty, BindingMode.OneWay);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(ShowEmptyInfoControlView), string.Empty, BindingMode.OneWay);

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static BindableProperty ButtonActionProperty = BindableProperty.Create(nameof(ButtonAction), typeof(ButtonAction), typeof(ShowEmptyInfoControlView), null, BindingMode.OneWay);

        public ButtonAction ButtonAction
        {
            get { return (ButtonAction)GetValue(ButtonActionProperty); }
            set { SetValue(ButtonActionProperty, value); }
        }

        private readonly INavigationService navigationService;

        public ShowEmptyInfoControlView()
        {
            InitializeComponent();
            // Markup bindings resolve against this control's own properties, not against the
            // page's view model.
            BindingContext = this;

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Center;
            Spacing = 10;
            Margin = new Thickness(16, 0);

            // Resolved once here and reused by every button click.
            navigationService = DependencyService.Get<INavigationService>();
            actionButton.Clicked += ActionButton_Clicked;
        }

        /// <summary>
        /// Runs only when Image changes, so the image control keeps its markup state until Image is
        /// first set.
        /// </summary>
        private static void OnEmptyImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable != null)
            {
                var checkInfoControlView = bindable as ShowEmptyInfoControlView;
                if (!string.IsNullOrWhiteSpace(checkInfoControlView.Image))
                {
                    if (checkInfoControlView.Image.ToLower().StartsWith("http"))
                    {
                        checkInfoControlView.emptyImageControl.Source = new UriImageSource()
                        {
                            Uri = new Uri(checkInfoControlView.Image, UriKind.Absolute)
                        };
                    }
                    else
                    {
                        // Other values go through the implicit string-to-ImageSource conversion
                        // with a width of 328; the web branch leaves the width at whatever it was
                        // before.
                        checkInfoControlView.emptyImageControl.WidthRequest = 328;
                        checkInfoControlView.emptyImageControl.Source = (string)checkInfoControlView.Image;
                    }

                    checkInfoControlView.emptyImageControl.IsVisible = true;
                }
                else
                {
                    // Null, empty or whitespace-only values clear the source and hide the image,
                    // so no stale picture stays on screen.
                    checkInfoControlView.emptyImageControl.Source = null;
                    checkInfoControlView.emptyImageControl.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Always pushes the subscription modal; ButtonAction is not consulted here.
        /// </summary>
        private async void ActionButton_Clicked(object sender, EventArgs e)
        {
            await navigationService.PushModalAsync<SubscriptionViewModel>();
        }
    }
}
