/*
 * Builds a Xamarin.Forms raffle row with a comic cover on the left and, beside it, a title above
 * an overlaid group of a participation button and two status labels. The constructor only creates
 * and positions the controls. OnBindingContextChanged fills them from a Raffle and chooses which
 * status controls show, based on the logged-in user's IsUnlimited flag and the raffle's
 * AlreadyHasIt and IsParticipating. A button tap restyles the button at once, runs ButtonCommand
 * and then stores the flipped flag. ChangeButtonState is the styling step shared by both paths.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Selritro.Core.Models;
using Selritro.Core.Helpers;
using Selritro.Core.Common;
using Selritro.Core.Strings;

namespace Selritro.Core.Views.Controls
{
    public class ActiveRaffleViewCell : AbsoluteLayout
    {
        readonly StackLayout raffleInfoLayout;
        readonly AbsoluteLayout buttonLayout;
        readonly Image image;
        readonly Label title;
        readonly Button wantButton;
        readonly Label gotItText;
        readonly Label goodLuckText;

        public ActiveRaffleViewCell()
        {
            // Sizes are in device-independent units. The info stack's left margin is imageWidth +
            // whiteBorder = 60 + 16 = 76, so the text starts just past the cover.
            int imageWidth = 60;
            int imageHeight = 91;
            int whiteBorder = 16;
            int buttonWidth = 110;
            int buttonHeight = 36;

            image = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Passes the BindingContext cast to Raffle, which is null if the context
                        // is something else. The ?. skips the call when no ImageTapCommand is
                        // bound.
                        Command = new Command(() => ImageTapCommand?.Execute(BindingContext as Raffle))
                    }
                }
            };
            // With only YProportional set, y = 0.5 centres the cover vertically, while x = 0 and
            // the 60x91 size stay absolute.
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0d, 0.5d, imageWidth, imageHeight));
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            wantButton = new Button
            {
                Text = Strings.Strings.RaffleEnterButtonText,
                BackgroundColor = Color.White,
                BorderColor = (Color)Application.Current.Resources["RaffleDisabledBorder"],
                FontSize = 14,
                CornerRadius = 2,
                BorderWidth = 1,
                FontAttributes = FontAttributes.Bold,
                Padding = 0,
                Command = new Command(() => {
                    // The handler assumes BindingContext is a Raffle and ButtonCommand is set,
                    // since neither is null-checked. ButtonCommand receives the raffle before
                    // IsParticipating is updated, so it still sees the old value.
                    Raffle raffle = BindingContext as Raffle;
                    bool desiredState = !raffle.IsParticipating;
                    ChangeButtonState(desiredState);
                    // The label's visibility is toggled, not set from desiredState. It matches the
                    // new state only when its visibility already equalled the old IsParticipating,
                    // which OnBindingContextChanged sets on the unlimited, not-owned path.
                    goodLuckText.IsVisible = !goodLuckText.IsVisible;
                    ButtonCommand.Execute(raffle);
                    raffle.IsParticipating = desiredState;
                })
            };
            // Only ChangeButtonState enables the button, and nothing in this class disables it
            // again.
            wantButton.IsEnabled = false;
            // With no layout flags, these bounds are absolute: a 110x36 button at the top-left of
            // buttonLayout.
            AbsoluteLayout.SetLayoutBounds(wantButton, new Rectangle(0, 0, buttonWidth, buttonHeight));

            gotItText = new Label
            {
                Text = Strings.Strings.YouAlreadyHaveIt.ToUpper(),
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["RaffleGotItMessage"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            // Gives the label platform-specific emphasis. Other platforms keep the default font.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    gotItText.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    gotItText.FontFamily = "sans-serif-medium";
                    break;
            }
            // gotItText shares the button's origin. OnBindingContextChanged keeps only one of the
            // two visible.
            AbsoluteLayout.SetLayoutBounds(gotItText, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            goodLuckText = new Label
            {
                Text = Strings.Strings.GoodLuck,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["RaffleGoodLuckLabel"]
            };
            // x = buttonWidth + 16 = 126, which puts the label just right of the button.
            // YProportional with y = 0.5 centres it vertically.
            AbsoluteLayout.SetLayoutBounds(goodLuckText, new Rectangle(buttonWidth + 16, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(goodLuckText, AbsoluteLayoutFlags.YProportional);

            buttonLayout = new AbsoluteLayout { HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true) };
            buttonLayout.Children.Add(wantButton);
            buttonLayout.Children.Add(gotItText);
            buttonLayout.Children.Add(goodLuckText);

            raffleInfoLayout = new StackLayout
            {
                Spacing = 20,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    title,
                    buttonLayout
                },
                Margin = new Thickness(imageWidth + whiteBorder, 0, 0, 0)
            };
            // SizeProportional with width and height of 1 stretches the stack over the whole cell,
            // with x and y absolute at 0.
            AbsoluteLayout.SetLayoutBounds(raffleInfoLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(raffleInfoLayout, AbsoluteLayoutFlags.SizeProportional);

            // View Setup
            BackgroundColor = Color.White;
            Margin = new Thickness(10, 5, 10, 5);
            Padding = new Thickness(10);
            Children.Add(image);
            Children.Add(raffleInfoLayout);
        }

        public static readonly BindableProperty ImageTapCommandProperty =
            BindableProperty.Create(nameof(ImageTapCommand), typeof(ICommand), typeof(ActiveRaffleViewCell), null);

        public static readonly BindableProperty ButtonCommandProperty =
            BindableProperty.Create(nameof(ButtonCommand), typeof(ICommand), typeof(ActiveRaffleViewCell), null);

        public ICommand ImageTapCommand
        {
            get => (ICommand)GetValue(ImageTapCommandProperty);
            set => SetValue(ImageTapCommandProperty, value);
        }

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is Raffle raffle)
            {
                image.Source = null; // Fix Android issue where wrong image may load
                image.Source = ImageHelper.ToAbsoluteImage(raffle.Comic.Image, CommonEnums.ImageType.Small);
                title.Text = raffle.Comic.Title;

                // Appends the issue when present; a title "X" with issue 12 becomes "X #12".
                if (raffle.Comic.IssueNumber != null)
                {
                    title.Text += $" #{raffle.Comic.IssueNumber}";
                }

                // Reads the logged-in user from CommonSettings, which must be non-null here. Every
                // visibility setter below runs only when the value actually changes.
                if (CommonSettings.CurrentUserLogged.IsUnlimited)
                {
                    // A raffle the user already owns shows only the "already have it" text.
                    if (raffle.AlreadyHasIt)
                    {
                        if (!gotItText.IsVisible)
                        {
                            gotItText.IsVisible = true;
                        }

                        if (wantButton.IsVisible)
                        {
                            wantButton.IsVisible = false;
                        }

                        if (goodLuckText.IsVisible)
                        {
                            goodLuckText.IsVisible = false;
                        }
                    }
                    else
                    {
                        if (gotItText.IsVisible)
                        {
                            gotItText.IsVisible = false;
                        }

                        if (!wantButton.IsVisible)
                        {
                            wantButton.IsVisible = true;
                        }

                        // Restores the label and button styling from the stored flag. This is the
                        // state the tap handler later flips.
                        goodLuckText.IsVisible = raffle.IsParticipating;
                        ChangeButtonState(raffle.IsParticipating);
                    }
                }
                else // Limited user
                {
                    // A limited user sees the button without the good-luck label.
                    // ChangeButtonState is not called, so the button keeps the colours and enabled
                    // state it already had, which is disabled with the construction styling unless
                    // an earlier binding enabled it.
                    if (gotItText.IsVisible)
                    {
                        gotItText.IsVisible = false;
                    }

                    if (!wantButton.IsVisible)
                    {
                        wantButton.IsVisible = true;
                    }

                    if (goodLuckText.IsVisible)
                    {
                        goodLuckText.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Participating gives a button filled with RaffleHeaderBackgroundColor with white text;
        /// otherwise it is white with text in that colour. In both cases the border switches from
        /// RaffleDisabledBorder to that colour and the button is enabled. Each property is assigned
        /// only when it differs from its current value.
        /// </summary>
        private void ChangeButtonState(bool isParticipating)
        {
            if (isParticipating)
            {
                if (wantButton.BackgroundColor != (Color)Application.Current.Resources["RaffleHeaderBackgroundColor"])
                {
                    wantButton.BackgroundColor = (Color)Application.Current.Resources["RaffleHeaderBackgroundColor"];
                }

                if (wantButton.TextColor != Color.White)
                {
                    wantButton.TextColor = Color.White;
                }
            }
            else
            {
                if (wantButton.BackgroundColor != Color.White)
                {
                    wantButton.BackgroundColor = Color.White;
                }

                if (wantButton.TextColor != (Color)Application.Current.Resources["RaffleHeaderBackgroundColor"])
                {
                    wantButton.TextColor = (Color)Application.Current.Resources["RaffleHeaderBackgroundColor"];
                }
            }

            if (wantButton.BorderColor != (Color)Application.Current.Resources["RaffleHeaderBackgroundColor"])
            {
                wantButton.BorderColor = (Color)Application.Current.Resources["RaffleHeaderBackgroundColor"];
            }

            // Enables the button on its first styling, undoing the disabled state from the
            // constructor.
            if (!wantButton.IsEnabled)
            {
                wantButton.IsEnabled = true;
            }
        }
    }
}
