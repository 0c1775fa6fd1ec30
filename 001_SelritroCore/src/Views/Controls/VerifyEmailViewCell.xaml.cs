/*
 * Builds a bordered banner that asks the user to verify their email address. It holds an icon, a
 * warning text and two buttons, and each button passes its tap on to a bindable command. The
 * constructor assembles the whole layout once. On desktop the two buttons sit side by side in a
 * horizontal stack; on other idioms both share one grid cell and are kept apart by Start and End
 * alignment. Setting CanHide to true fades the banner out, collapses it, then clears this
 * control's two-way IsVisible so the binding source sees the change.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Selritro.Core.Effects;
using Selritro.Core.Models;
using Selritro.Core.Strings;

using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class VerifyEmailViewCell : ContentView
    {
        readonly Image image;
        readonly Label warning;
        readonly Button verifyEmail;
        readonly Button changeEmail;

        /// <summary>
        /// Assigned only on desktop and left null otherwise, so it is read only behind the same
        /// idiom check.
        /// </summary>
        readonly StackLayout buttonContainer;

        public VerifyEmailViewCell ()
        {
            image = new Image {
                Source = "mail_verification.png",
                WidthRequest = 36.0,
                HeightRequest = 36.0,
                VerticalOptions = LayoutOptions.Start
            };

            warning = new Label {
                FontSize = 14.0,
                TextColor = (Color)Application.Current.Resources["DefaultText"]
            };
            warning.Effects.Add (new LabelLineSpacingEffect () {
                LineSpacing = 1.2
            });

            // The command property is read when the button is tapped, not when it is built, so a
            // command bound later is still used; while it is null, a tap does nothing.
            verifyEmail = new Button {
                HeightRequest = 36.0,
                Padding = new Thickness (16.0, 0.0),
                FontSize = 14.0,
                TextColor = (Color)Application.Current.Resources["VerifyEmail"],
                BackgroundColor = Color.White,
                BorderColor = (Color)Application.Current.Resources["VerifyEmail"],
                BorderWidth = 1.0,
                Text = Strings.Strings.Verify,
                HorizontalOptions = LayoutOptions.Start,
                Command = new Command (() => SendVerificationEmailCommand?.Execute (null))
            };
            verifyEmail.Effects.Add (new ButtonContentEffect ());

            changeEmail = new Button {
                HeightRequest = 36.0,
                Padding = new Thickness (8.0, 0.0),
                FontSize = 14.0,
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                Text = Strings.Strings.ChangeEmail,
                HorizontalOptions = LayoutOptions.End,
                Command = new Command (() => ChangeMailCommand?.Execute (null))
            };
            changeEmail.Effects.Add (new ButtonContentEffect () {
                AllCaps = false
            });

            if (Device.Idiom == TargetIdiom.Desktop) {
                buttonContainer = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Spacing = 10.0
                };
                buttonContainer.Children.Add (verifyEmail);
                buttonContainer.Children.Add (changeEmail);
            }

            // Column 0 is 36 wide to match the icon, and column 1 takes the remaining width. Row 0
            // grows with the warning text, and row 1 is fixed at 36 to match the button height.
            var container = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 36.0 }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = 36.0 },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowSpacing = 16.0,
                ColumnSpacing = 16.0
            };

            // The arguments are left, right, top and bottom bounds, so (0, 1, 0, 1) places the
            // icon in column 0, row 0.
            container.Children.Add (image, 0, 1, 0, 1);
            container.Children.Add (warning, 1, 2, 0, 1);

            if (Device.Idiom == TargetIdiom.Desktop) {
                container.Children.Add (buttonContainer, 1, 2, 1, 2);
            } else {
                // Both buttons occupy cell (1, 1): verify aligns to its left edge and change
                // aligns to its right edge.
                container.Children.Add (verifyEmail, 1, 2, 1, 2);
                container.Children.Add (changeEmail, 1, 2, 1, 2);
            }

            var firstFrame = new Frame {
                HasShadow = false,
                BackgroundColor = Color.White,
                Padding = new Thickness (16.0),
                Content = container
            };

            // The tinted outer frame has a padding of 1 around the white inner frame, so its
            // colour shows as a one-unit border.
            var secondFrame = new Frame {
                HasShadow = false,
                BackgroundColor = (Color)Application.Current.Resources["VerifyEmailView"],
                Padding = new Thickness (1.0),
                Margin = new Thickness (16.0, 16.0, 16.0, 10.0),
                Content = firstFrame
            };

            Content = secondFrame;
        }

        /// <summary>
        /// Declared by this class with a default of false. Hide writes false to it once the
        /// animation has finished.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create ("IsVisible", typeof(bool), typeof(VerifyEmailViewCell), false, BindingMode.TwoWay);

        public bool IsVisible {
            get { return (bool)GetValue (IsVisibleProperty); }
            set { SetValue (IsVisibleProperty, value); }
        }

        public static readonly BindableProperty CanHideProperty = BindableProperty.Create ("CanHide", typeof(bool), typeof(VerifyEmailViewCell), false, BindingMode.TwoWay, propertyChanged: OnCanHidePropertyChanged);

        public bool CanHide {
            get { return (bool)GetValue (CanHideProperty); }
            set { SetValue (CanHideProperty, value); }
        }

        public static readonly BindableProperty SendVerificationEmailCommandProperty = BindableProperty.Create ("SendVerificationEmailCommand", typeof(ICommand), typeof(VerifyEmailViewCell), null, BindingMode.OneWay);

        public ICommand SendVerificationEmailCommand {
            get { return (ICommand)GetValue (SendVerificationEmailCommandProperty); }
            set { SetValue (SendVerificationEmailCommandProperty, value); }
        }

        public static readonly BindableProperty ChangeMailCommandProperty = BindableProperty.Create (nameof(ChangeMailCommand), typeof(ICommand), typeof(VerifyEmailViewCell), null, BindingMode.OneWay);

        public ICommand ChangeMailCommand {
            get { return (ICommand)GetValue (ChangeMailCommandProperty); }
            set { SetValue (ChangeMailCommandProperty, value); }
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged ();

            // The text changes only when the context is a CollectionHeader, giving the warning, a
            // space, then the header's Name. Any other context leaves the previous text in place.
            if (BindingContext is CollectionHeader header) {
                warning.Text = Strings.Strings.EmailActivationWarning + " " + header.Name;
            }
        }

        static void OnCanHidePropertyChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var viewCell = (VerifyEmailViewCell)bindable;
            // Only a change to true triggers the hide; setting CanHide back to false does not show
            // the banner again.
            if (viewCell.CanHide) {
                viewCell.Hide ();
            }
        }

        /// <summary>
        /// Called without awaiting from the property-changed callback, so the caller returns at
        /// once. The awaits inside still run the steps in order.
        /// </summary>
        async void Hide ()
        {
            await Content.FadeTo (0.0);

            // On iOS the height is animated down to zero over 200 ms. Other platforms wait the
            // same 200 ms without animating, so the timing before collapse is the same on all of
            // them.
            if (Device.RuntimePlatform == Device.iOS) {
                await Content.LayoutTo (new Rectangle (Content.X, Content.Y, Content.Width, 0.0), 200, Easing.CubicInOut);
            } else {
                await Task.Delay (200);
            }

            // Removes the already transparent content from layout, so the space it held is freed.
            Content.IsVisible = false;

            IsVisible = false;
        }
    }
}
