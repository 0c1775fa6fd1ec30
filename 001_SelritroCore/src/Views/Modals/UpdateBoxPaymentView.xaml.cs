/*
 * Shows a modal page that collects payment card details for a box, either straight away or after
 * the user picks a payment method. The constructor builds all layouts in code. When SelectedMethod
 * is Stripe, only the card form is built, and it is visible from the start. Otherwise a
 * method-selection grid is built, and the card form is placed off-screen to the right in the same
 * grid row. Between OnAppearing and OnDisappearing, view model changes drive the page: CurrentStep
 * slides the form in, ShowPaymentSuccessView fades in a success overlay, and IsBusy retints the
 * iOS status bar.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Services;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;

namespace Selritro.Core.Views.Modals
{
    public partial class UpdateBoxPaymentView : ContentPageBase<UpdateBoxPaymentViewModel>
    {
        /// <summary>
        /// Resolved once in the constructor and used only by UpdateStatusBarForegroundColor, which
        /// calls it only on iOS.
        /// </summary>
        IStatusBarService statusBarService;

        /// <summary>
        /// These four entries are assigned in CreateInsertCardLayout, where each one also gets its
        /// Unfocused validation handler and its one-way-to-source binding.
        /// </summary>
        Entry cardName;
        Entry cardNumber;
        Entry cardExpiryDate;
        Entry cardCvc;

        /// <summary>
        /// Assigned only by CreateMethodSelectionLayout, so it stays null when the page opens in
        /// Stripe mode.
        /// </summary>
        Grid methodSelectionGrid;
        StackLayout insertCardStack;
        /// <summary>
        /// Created on the first call to ShowPaymentSuccessView and reused after that.
        /// </summary>
        BoxPaymentSuccessView paymentSuccessView;

        public UpdateBoxPaymentView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            statusBarService = DependencyService.Get<IStatusBarService>();

            // This must run before the layout builders, because they add children to contentGrid,
            // and SetHideableShadowNavBar uses navBar and contentScroll, which all come from the
            // XAML.
            InitializeComponent();
            SetHideableShadowNavBar(navBar, contentScroll);

            switch (ViewModel.SelectedMethod)
            {
                case CommonEnums.PaymentMode.Stripe:
                    CreateInsertCardLayout(startVisible: true);
                    break;
                default:
                    // Both layouts go into row 0 of contentGrid. The card form is added second, so
                    // it sits above the selection grid, but it starts translated off-screen, which
                    // leaves the selection grid showing.
                    CreateMethodSelectionLayout();
                    CreateInsertCardLayout();
                    break;
            }
        }

        protected override void OnAppearing()
        {
            // Subscribing here and unsubscribing in OnDisappearing keeps the handler attached only
            // while the page is on screen, and stops a second subscription from piling up each
            // time the page reappears.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The card form was parked using CommonSettings.Screenwidth, which may not match the
            // width the page actually gets. While the form is still parked (TranslationX > 0), it
            // is moved to exactly the new width. For example, parked at 375 with a new width of
            // 667, it becomes 667. Once ShowInsertCard has slid it to 0, the check fails, so a
            // form that is showing is never pushed away.
            if (ViewModel.SelectedMethod != CommonEnums.PaymentMode.Stripe &&
                insertCardStack.TranslationX > 0 && 
                insertCardStack.TranslationX != width)
            {
                insertCardStack.TranslationX = width;
            }
        }

        async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This check is separate from the if/else below, so an IsBusy change can never stop
            // step or success changes from being handled.
            if (e.PropertyName == nameof(ViewModel.IsBusy))
            {
                UpdateStatusBarForegroundColor();
            }

            // Any change to CurrentStep slides the card form in; the new value is not inspected
            // here.
            if (e.PropertyName == nameof(ViewModel.CurrentStep))
            {
                await ShowInsertCard();
            }
            else if (e.PropertyName == nameof(ViewModel.ShowPaymentSuccessView))
            {
                await ShowPaymentSuccessView();
            }
        }

        void Name_Unfocused(object sender, FocusEventArgs e)
        {
            // Errors are shown as soon as the user leaves a field, not only when paying; an empty
            // field is flagged only when paying. The other three Unfocused handlers follow the
            // same rule.
            ViewModel.ValidateCardName(showEmptyError: false);
        }

        void CardNumber_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateCardNumber(showEmptyError: false);
        }

        void ExpirationDate_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateCardExpiry(showEmptyError: false);
        }

        void Cvc_Unfocused(object sender, FocusEventArgs e)
        {
            ViewModel.ValidateCardCvc(showEmptyError: false);
        }

        /// <summary>
        /// The background always comes from the DefaultStatusBarBackground resource. Only the
        /// foreground changes: Light while the view model is busy, Dark otherwise.
        /// </summary>
        void UpdateStatusBarForegroundColor()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                statusBarService.SetColor(
                    (Color)Application.Current.Resources["DefaultStatusBarBackground"],
                    foreground: ViewModel.IsBusy ? CommonEnums.StatusBarForegroundMode.Light : CommonEnums.StatusBarForegroundMode.Dark);
            }
        }

        async Task ShowInsertCard()
        {
            // The form is made visible before the animation starts, so the slide itself can be
            // seen.
            insertCardStack.IsVisible = true;
            // Moves the form from its parked X to 0 over 200 ms. The selection grid is hidden only
            // after the await, so it stays behind the form for the whole slide.
            await insertCardStack.TranslateTo(0, insertCardStack.Y, 200, Easing.CubicInOut);
            methodSelectionGrid.IsVisible = false;
        }

        void CreateMethodSelectionLayout()
        {
            // The grid has up to three rows: this title in row 0, the 90-high card choice in row
            // 1, and, for PayPal users only, a warning frame in row 2 whose height is sized to
            // fit.
            var howDoYouWantToPay = new Label
            {
                TextColor = (Color)Application.Current.Resources["Title"],
                Text = Strings.Strings.HowDoYouWantToPay,
                FontSize = 28,
                Margin = new Thickness(16, 14, 16, -2),
            };
            howDoYouWantToPay.Effects.Add(new LabelLineSpacingEffect() { LineSpacing = 1.2 });
            // This platform split repeats for every bold heading and button on the page: Android
            // gets the sans-serif-medium family, and every other platform gets bold attributes.
            if (Device.RuntimePlatform == Device.Android)
            {
                howDoYouWantToPay.FontFamily = "sans-serif-medium";
            }
            else
            {
                howDoYouWantToPay.FontAttributes = FontAttributes.Bold;
            }
            Grid.SetRow(howDoYouWantToPay, 0);

            // This text-less button fills row 1 and handles the tap. The label, logo, arrow and
            // separator are layered on top of it.
            var cardMethodContainer = new Button
            {
                Command = ViewModel.SelectStripeCommand
            };
            Grid.SetRow(cardMethodContainer, 1);

            var cardMethodLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["DefaultText"],
                Text = Strings.Strings.Card,
                FontSize = 16,
                Margin = new Thickness(16, 20, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                InputTransparent = true
            };
            Grid.SetRow(cardMethodLabel, 1);

            var cardMethodLogo = new Image
            {
                HeightRequest = 20,
                WidthRequest = 140,
                Source = "pay_with_card.png",
                Margin = new Thickness(16, 0, 0, 10),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                InputTransparent = true
            };
            Grid.SetRow(cardMethodLogo, 1);

            var forwardArrow = new Image
            {
                HeightRequest = 12,
                WidthRequest = 7,
                Source = "forwardArrow.png",
                Margin = new Thickness(0, 0, 16, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true
            };
            Grid.SetRow(forwardArrow, 1);

            var cardMethodSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["Separator"],
                VerticalOptions = LayoutOptions.End,
                InputTransparent = true
            };
            Grid.SetRow(cardMethodSeparator, 1);

            Frame paypalMethodContainer = null;

            // The PayPal row is built only when the current method is PayPal. In every other case
            // paypalMethodContainer stays null and is skipped when the grid is filled.
            if (ViewModel.ActualMethod == CommonEnums.PaymentMode.Paypal)
            {
                var paypalMethodInfo = new Image
                {
                    HeightRequest = 20,
                    WidthRequest = 20,
                    Source = "info.png",
                    VerticalOptions = LayoutOptions.Start
                };

                var paypalMethodLabel = new Label
                {
                    TextColor = (Color)Application.Current.Resources["SaveBoxPayment"],
                    Text = string.Format(Strings.Strings.PaypalBoxWarning,
                                         string.IsNullOrEmpty(ViewModel.CurrentUserLogged.Name)
                                            ? ViewModel.CurrentUserLogged.NickName
                                            : ViewModel.CurrentUserLogged.Name),
                    FontSize = 15,
                    Margin = new Thickness(0, 0, 16, 0)
                };
                if (Device.RuntimePlatform == Device.Android)
                {
                    paypalMethodLabel.FontFamily = "sans-serif-medium";
                }
                else
                {
                    paypalMethodLabel.FontAttributes = FontAttributes.Bold;
                }

                var paypalMethodArrow = new Image
                {
                    HeightRequest = 12,
                    WidthRequest = 9,
                    Source = "arrow_right_blue.png",
                    VerticalOptions = LayoutOptions.Center
                };

                var paypalMethodStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 16,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
                        {
                            Command = ViewModel.SelectPaypalCommand
                        }
                    }
                };
                paypalMethodStack.Children.Add(paypalMethodInfo);
                paypalMethodStack.Children.Add(paypalMethodLabel);
                paypalMethodStack.Children.Add(paypalMethodArrow);

                paypalMethodContainer = new Frame
                {
                    HasShadow = false,
                    CornerRadius = 2,
                    BorderColor = (Color)Application.Current.Resources["SaveBoxPayment"],
                    Margin = new Thickness(16, 0),
                    Padding = new Thickness(16, 16, 12, 16),
                    Content = paypalMethodStack,
                };
                Grid.SetRow(paypalMethodContainer, 2);
            }

            methodSelectionGrid = new Grid
            {
                RowSpacing = 16,
                RowDefinitions =
                {
                    new RowDefinition{ Height = GridLength.Auto },
                    new RowDefinition{ Height = 90 },
                    new RowDefinition{ Height = GridLength.Auto },
                }
            };
            methodSelectionGrid.Children.Add(howDoYouWantToPay);
            methodSelectionGrid.Children.Add(cardMethodContainer);
            methodSelectionGrid.Children.Add(cardMethodLabel);
            methodSelectionGrid.Children.Add(cardMethodLogo);
            methodSelectionGrid.Children.Add(forwardArrow);
            methodSelectionGrid.Children.Add(cardMethodSeparator);
            if (paypalMethodContainer != null)
            {
                methodSelectionGrid.Children.Add(paypalMethodContainer);
            }

            // Row 0 of contentGrid is shared with insertCardStack; see the constructor for the
            // order in which the two are added.
            Grid.SetRow(methodSelectionGrid, 0);
            contentGrid.Children.Add(methodSelectionGrid);
        }

        /// <summary>
        /// Builds the card form: a title, then label, entry and error label for each field in turn,
        /// then the pay or save button. startVisible is true only in Stripe mode; otherwise the
        /// form begins hidden and off-screen.
        /// </summary>
        void CreateInsertCardLayout(bool startVisible = false)
        {
            var addCard = new Label
            {
                TextColor = (Color)Application.Current.Resources["Title"],
                Text = Strings.Strings.InsertCardInfo,
                FontSize = 28,
                Margin = new Thickness(0, 14, 0, 22),
            };
            addCard.Effects.Add(new LabelLineSpacingEffect() { LineSpacing = 1.2 });
            if (Device.RuntimePlatform == Device.Android)
            {
                addCard.FontFamily = "sans-serif-medium";
            }
            else
            {
                addCard.FontAttributes = FontAttributes.Bold;
            }

            var nameLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                Text = Strings.Strings.Name,
                FontSize = 14
            };
            // This extra gap under each field caption applies only on iOS.
            if (Device.RuntimePlatform == Device.iOS)
            {
                nameLabel.Margin = new Thickness(0, 0, 0, 6);
            }

            cardName = new Entry
            {
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeWord),
                Margin = new Thickness(0, 0, 0, 26),
                Placeholder = Strings.Strings.CardNamePlaceholder,
                TextColor = (Color)Application.Current.Resources["DefaultText"]
            };
            cardName.Effects.Add(new EntryFormEffect());
            cardName.Unfocused += Name_Unfocused;
            // OneWayToSource only pushes the typed text into the view model's Name property;
            // nothing from the view model is written back into the entry. The path is a plain
            // string rather than nameof, so a renamed property would not be caught when compiling.
            // Source is the BindingContext as it is at this moment.
            cardName.SetBinding(Entry.TextProperty, new Binding("Name", BindingMode.OneWayToSource) { Source = BindingContext });

            // The -20 top margin cancels most of the entry's 26 bottom margin, which leaves a
            // 6-unit gap between the entry and its error text.
            var nameError = new Label
            {
                Margin = new Thickness(0, -20, 0, 26),
                TextColor = (Color)Application.Current.Resources["ValidationError"],
                FontSize = 14
            };
            nameError.SetBinding(Label.TextProperty, new Binding($"{nameof(ViewModel.NameError)}", BindingMode.OneWay) { Source = BindingContext });
            // Visibility comes from the same NameError text, passed through
            // NullStringEmptyToBooleanConverter. The other three error labels follow the same
            // pattern with their own error properties.
            nameError.SetBinding(Label.IsVisibleProperty, new Binding($"{nameof(ViewModel.NameError)}", BindingMode.OneWay, new Converters.NullStringEmptyToBooleanConverter()) { Source = BindingContext });

            var cardNumberLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                Text = Strings.Strings.CardNumber,
                FontSize = 14
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                cardNumberLabel.Margin = new Thickness(0, 0, 0, 6);
            }

            cardNumber = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 0, 0, 26),
                Placeholder = Strings.Strings.CardNumberPlaceholder,
                TextColor = (Color)Application.Current.Resources["DefaultText"],
                Behaviors =
                {
                    new Behaviors.CardNumberBehavior()
                }
            };
            cardNumber.Effects.Add(new EntryFormEffect());
            cardNumber.Unfocused += CardNumber_Unfocused;
            // Bound to the view model's CardNumber property, one way to source, like the name
            // entry. The expiry and CVC entries bind ExpirationDate and Cvc in the same way.
            cardNumber.SetBinding(Entry.TextProperty, new Binding("CardNumber", BindingMode.OneWayToSource) { Source = BindingContext });

            var cardNumberError = new Label
            {
                Margin = new Thickness(0, -20, 0, 26),
                TextColor = (Color)Application.Current.Resources["ValidationError"],
                FontSize = 14
            };
            cardNumberError.SetBinding(Label.TextProperty, new Binding($"{nameof(ViewModel.CardNumberError)}", BindingMode.OneWay) { Source = BindingContext });
            cardNumberError.SetBinding(Label.IsVisibleProperty, new Binding($"{nameof(ViewModel.CardNumberError)}", BindingMode.OneWay, new Converters.NullStringEmptyToBooleanConverter()) { Source = BindingContext });

            var expirationDateLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                Text = Strings.Strings.ExpiryDate,
                FontSize = 14
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                expirationDateLabel.Margin = new Thickness(0, 0, 0, 6);
            }

            cardExpiryDate = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 0, 0, 26),
                Placeholder = Strings.Strings.ExpiryDatePlaceholder,
                TextColor = (Color)Application.Current.Resources["DefaultText"],
                Behaviors =
                {
                    new Behaviors.ExpirationDateBehavior()
                }
            };
            cardExpiryDate.Effects.Add(new EntryFormEffect());
            cardExpiryDate.Unfocused += ExpirationDate_Unfocused;
            cardExpiryDate.SetBinding(Entry.TextProperty, new Binding("ExpirationDate", BindingMode.OneWayToSource) { Source = BindingContext });

            var expirationDateError = new Label
            {
                Margin = new Thickness(0, -20, 0, 26),
                TextColor = (Color)Application.Current.Resources["ValidationError"],
                FontSize = 14
            };
            expirationDateError.SetBinding(Label.TextProperty, new Binding($"{nameof(ViewModel.ExpiryError)}", BindingMode.OneWay) { Source = BindingContext });
            expirationDateError.SetBinding(Label.IsVisibleProperty, new Binding($"{nameof(ViewModel.ExpiryError)}", BindingMode.OneWay, new Converters.NullStringEmptyToBooleanConverter()) { Source = BindingContext });

            var cvcLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                Text = Strings.Strings.CardCvc,
                FontSize = 14
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                cvcLabel.Margin = new Thickness(0, 0, 0, 6);
            }

            // The bottom margin is 10 here instead of 26, because cvcDescription comes next and
            // carries the larger gap. cvcError's negative margin then pulls it up under that
            // description.
            cardCvc = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 0, 0, 10),
                Placeholder = Strings.Strings.CvcPlaceholder,
                TextColor = (Color)Application.Current.Resources["DefaultText"],
                Behaviors =
                {
                    new Behaviors.MaskedBehavior {
                        // MaskedBehavior is set with a three-character mask and OnlyNumbers on.
                        Mask = "XXX",
                        OnlyNumbers = true,
                    }
                }
            };
            cardCvc.Effects.Add(new EntryFormEffect());
            cardCvc.Unfocused += Cvc_Unfocused;
            cardCvc.SetBinding(Entry.TextProperty, new Binding("Cvc", BindingMode.OneWayToSource) { Source = BindingContext });

            var cvcDescription = new Label
            {
                Text = Strings.Strings.CvcDescription,
                Margin = new Thickness(0, 0, 0, 26),
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                FontSize = 12
            };

            var cvcError = new Label
            {
                Margin = new Thickness(0, -20, 0, 26),
                TextColor = (Color)Application.Current.Resources["ValidationError"],
                FontSize = 14
            };
            cvcError.SetBinding(Label.TextProperty, new Binding($"{nameof(ViewModel.CvcError)}", BindingMode.OneWay) { Source = BindingContext });
            cvcError.SetBinding(Label.IsVisibleProperty, new Binding($"{nameof(ViewModel.CvcError)}", BindingMode.OneWay, new Converters.NullStringEmptyToBooleanConverter()) { Source = BindingContext });

            var addCardButton = new Button
            {
                HeightRequest = 48,
                Margin = new Thickness(0, 16),
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["SaveBoxPayment"],
                Text = ViewModel.TryPayment ? Strings.Strings.PayNow : Strings.Strings.SaveLowercase,
                Command = ViewModel.PayCommand
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                addCardButton.FontFamily = "sans-serif-medium";
            }
            else
            {
                addCardButton.FontAttributes = FontAttributes.Bold;
            }

            insertCardStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(16, 0),
                BackgroundColor = Color.White,
                IsVisible = startVisible,
            };
            insertCardStack.Children.Add(addCard);
            insertCardStack.Children.Add(nameLabel);
            insertCardStack.Children.Add(cardName);
            insertCardStack.Children.Add(nameError);
            insertCardStack.Children.Add(cardNumberLabel);
            insertCardStack.Children.Add(cardNumber);
            insertCardStack.Children.Add(cardNumberError);
            insertCardStack.Children.Add(expirationDateLabel);
            insertCardStack.Children.Add(cardExpiryDate);
            insertCardStack.Children.Add(expirationDateError);
            insertCardStack.Children.Add(cvcLabel);
            insertCardStack.Children.Add(cardCvc);
            insertCardStack.Children.Add(cvcDescription);
            insertCardStack.Children.Add(cvcError);
            insertCardStack.Children.Add(addCardButton);

            Grid.SetRow(insertCardStack, 0);
            if (!startVisible)
            {
                // A 0 ms duration parks the form at once, one full screen width to the right.
                // OnSizeAllocated later corrects this to the page's real width.
                insertCardStack.TranslateTo(CommonSettings.Screenwidth, insertCardStack.Y, 0);
            }
            contentGrid.Children.Add(insertCardStack);
        }

        /// <summary>
        /// Overlays a success view across two rows of mainGrid, starting at row 0. The view is
        /// created the first time at opacity 0 and hidden. Its Done action runs GoBackCommand.
        /// </summary>
        async Task ShowPaymentSuccessView()
        {
            if (paymentSuccessView == null)
            {
                paymentSuccessView = new BoxPaymentSuccessView
                {
                    DoneCommand = ViewModel.GoBackCommand,
                    Opacity = 0,
                    IsVisible = false
                };
            }
            Grid.SetRow(paymentSuccessView, 0);
            Grid.SetRowSpan(paymentSuccessView, 2);

            mainGrid.Children.Add(paymentSuccessView);
            // The view is made visible before the fade, so the change from 0 to 1 opacity over 150
            // ms can be seen.
            paymentSuccessView.IsVisible = true;
            await paymentSuccessView.FadeTo(1, 150);
        }
    }
}
