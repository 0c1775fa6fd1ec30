/*
 * Builds a white subscription panel: a heading, a monthly and a yearly plan card, a subscribe
 * button, a payment note and an iOS-only footer with the store text and two link buttons. Tapping
 * a card passes its mode (0 or 1) to the view model's ChangeSubscrModeCommand. The cards are
 * recoloured by SetSelectedPlan from IsYearSelected, once at construction and again on each
 * ModelLoaded event. The price labels stay blank until the owner calls RefreshPrices, so that call
 * has to come after the view model holds the store prices. Every command is bound by a
 * "BindingContext." path with the view itself as source, so it follows whatever BindingContext is
 * current.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Plan panel of the A variant: the user picks the monthly or the yearly plan (yearly is
    /// preselected) and then confirms with a single subscribe button. The B variant
    /// (SubscribeBView) starts the purchase from each plan button instead.
    /// </summary>
    public class SubscribeAView : StackLayout
    {
        /// <summary>
        /// These are the CommandParameter values the plan cards send to ChangeSubscrModeCommand:
        /// monthly sends 0 and yearly sends 1.
        /// </summary>
        private const int MONTHLY_MODE = 0;
        private const int YEARLY_MODE = 1;

        /// <summary>
        /// Kept as a field and not only read from BindingContext, so prices, selection colours and
        /// the ModelLoaded subscription all stay tied to this one instance even if BindingContext
        /// is replaced later.
        /// </summary>
        private readonly SubscriptionViewModel viewModel;

        /// <summary>
        /// CreatePlan sets the frames and circles once through its out parameters, and
        /// SetSelectedPlan later recolours them in place.
        /// </summary>
        private Frame monthlyPlan;
        private Frame yearlyPlan;
        private BoxView monthlyCircle;
        private BoxView yearlyCircle;
        /// <summary>
        /// Created with no text; RefreshPrices fills both once the store prices are loaded.
        /// </summary>
        private Label monthPrice;
        private Label yearPrice;

        public SubscribeAView(SubscriptionViewModel viewModel)
        {
            this.viewModel = viewModel;

            // The buttons bind through BindingContext, so it is set before they are built.
            BindingContext = viewModel;

            Spacing = 10;
            BackgroundColor = Color.White;

            Children.Add(new Label
            {
                Text = Translate("BePro"),
                TextColor = GetResourceColor("Title"),
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(16, 0, 16, 16)
            });

            // Monthly passes a null highlight, so its card shows only the caption. The yearly card
            // below also gets the discount line in red.
            monthlyPlan = CreatePlan(Translate("MonthlySubscriptionPricing"), null, MONTHLY_MODE, out monthlyCircle, out monthPrice);
            Children.Add(monthlyPlan);

            yearlyPlan = CreatePlan(Translate("YearSubscriptionPricing"), Translate("YearSubscriptionDiscount"), YEARLY_MODE, out yearlyCircle, out yearPrice);
            Children.Add(yearlyPlan);

            var subscribeButton = new Button
            {
                HeightRequest = 48,
                WidthRequest = 400,
                Margin = new Thickness(16, 10, 16, 0),
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("Subscribe"),
                TextColor = Color.White,
                BackgroundColor = GetResourceColor("HighlightRed"),
                FontFamily = PlatformFontFamily,
                FontAttributes = PlatformFontAttributes
            };
            // Because the path starts at BindingContext with this view as source, the button picks
            // up SubscribeCommand from whichever view model is set, including one set after
            // construction.
            subscribeButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.SubscribeCommand", source: this));
            Children.Add(subscribeButton);

            Children.Add(new Label
            {
                Text = Translate("PaymentWarning"),
                TextColor = GetResourceColor("DefaultTextAlt"),
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(16, 0, 16, 20)
            });

            // The store's terms are only shown on iOS, as in the B variant.
            var footerStack = new StackLayout
            {
                Margin = new Thickness(10, 15, 10, 80),
                IsVisible = Device.RuntimePlatform == Device.iOS
            };

            var infoLabel = new Label
            {
                TextColor = GetResourceColor("DefaultTextAlt"),
                FontSize = 15,
                Text = Translate("Subscription_iOS_Info")
            };
            infoLabel.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            footerStack.Children.Add(infoLabel);

            // Both links sit inside the iOS-only footer, so on other platforms neither link nor
            // the info text is shown.
            footerStack.Children.Add(CreateLinkButton("TermsOfUse", CommonSettings.SELRITRO_WEB_TERMSOFUSE));
            footerStack.Children.Add(CreateLinkButton("PrivacyPolicy", CommonSettings.SELRITRO_WEB_PRIVACY));
            Children.Add(footerStack);

            // ChangeSubscrModeCommand raises ModelLoaded once the selected plan has changed.
            viewModel.ModelLoaded += ViewModel_ModelLoaded;
            // Runs once here so the starting colours match IsYearSelected before any ModelLoaded
            // event. Without it both cards would keep the grey border and white circle from
            // CreatePlan, and neither would look selected.
            SetSelectedPlan();
        }

        ~SubscribeAView()
        {
            viewModel.ModelLoaded -= ViewModel_ModelLoaded;
        }

        /// <summary>
        /// Copies the store prices from the view model into the two plan labels.
        /// </summary>
        public void RefreshPrices()
        {
            // Each call overwrites both labels with the view model's current strings, so it can be
            // repeated after the prices reload.
            monthPrice.Text = viewModel.MonthPrice;
            yearPrice.Text = viewModel.YearPrice;
        }

        private void ViewModel_ModelLoaded(object sender, EventArgs e)
        {
            SetSelectedPlan();
        }

        /// <summary>
        /// The selected plan gets a red border and a red filled circle; the other a grey border
        /// and an empty circle.
        /// </summary>
        private void SetSelectedPlan()
        {
            var selectedColor = GetResourceColor("HighlightRed");
            var unselectedColor = GetResourceColor("IHaveItOff");

            // All four lines depend only on IsYearSelected, so exactly one card looks selected.
            // When it is true, the yearly border and circle are red and the monthly ones are grey
            // and white; when it is false, the reverse.
            yearlyPlan.BorderColor = viewModel.IsYearSelected ? selectedColor : unselectedColor;
            yearlyCircle.Color = viewModel.IsYearSelected ? selectedColor : Color.White;
            monthlyPlan.BorderColor = viewModel.IsYearSelected ? unselectedColor : selectedColor;
            monthlyCircle.Color = viewModel.IsYearSelected ? Color.White : selectedColor;
        }

        /// <summary>
        /// A tappable card with a selection circle, the plan caption, an optional highlight below
        /// it, and the price on the right.
        /// </summary>
        private Frame CreatePlan(string caption, string highlight, int mode, out BoxView circle, out Label price)
        {
            // The 22-unit grey disc and the 20-unit circle share column 0. With its 1-unit margin
            // the circle sits centred on the disc, leaving a 1-unit grey ring: a white fill reads
            // as an empty radio and red as a filled one.
            var border = new BoxView
            {
                WidthRequest = 22,
                HeightRequest = 22,
                CornerRadius = 11,
                Color = GetResourceColor("IHaveItOff"),
                VerticalOptions = LayoutOptions.Center
            };
            circle = new BoxView
            {
                WidthRequest = 20,
                HeightRequest = 20,
                CornerRadius = 10,
                Margin = new Thickness(1),
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var captionStack = new StackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center
            };
            captionStack.Children.Add(new Label
            {
                Text = caption,
                TextColor = GetResourceColor("Title"),
                FontSize = 16,
                FontFamily = PlatformFontFamily,
                FontAttributes = PlatformFontAttributes
            });
            // Only the yearly card passes a highlight, so only it gets this second, red line.
            if (highlight != null)
            {
                captionStack.Children.Add(new Label
                {
                    Text = highlight,
                    TextColor = GetResourceColor("RedPublisher"),
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold
                });
            }

            price = new Label
            {
                TextColor = GetResourceColor("Title"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontFamily = PlatformFontFamily,
                FontAttributes = PlatformFontAttributes
            };

            // The radio column is fixed at 22 to match the disc, and the price column sizes to its
            // text. The caption column takes whatever width is left.
            var content = new Grid
            {
                ColumnSpacing = 12,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 22 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            content.Children.Add(border, 0, 0);
            content.Children.Add(circle, 0, 0);
            content.Children.Add(captionStack, 1, 0);
            content.Children.Add(price, 2, 0);

            var plan = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Padding = new Thickness(16, 14),
                Margin = new Thickness(16, 0),
                WidthRequest = 400,
                HorizontalOptions = LayoutOptions.Center,
                BorderColor = GetResourceColor("IHaveItOff"),
                BackgroundColor = Color.White,
                Content = content
            };
            // The mode is fixed per card when it is built. The command is resolved from
            // BindingContext the same way as the subscribe button, so both cards share one command
            // and differ only in this parameter.
            var tap = new TapGestureRecognizer { CommandParameter = mode };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ChangeSubscrModeCommand", source: this));
            plan.GestureRecognizers.Add(tap);

            return plan;
        }

        private Button CreateLinkButton(string textKey, string url)
        {
            var button = new Button
            {
                HeightRequest = 42,
                Padding = new Thickness(16, 0),
                Text = Translate(textKey)
            };
            // Every link button uses one command; the URL passed as the parameter is what tells
            // them apart.
            button.SetBinding(Button.CommandProperty, new Binding("BindingContext.NavigateToUrlCommand", source: this));
            button.CommandParameter = url;
            return button;
        }

        /// <summary>
        /// Android gets a medium-weight sans-serif family. Other platforms get null, which leaves
        /// the default font.
        /// </summary>
        private static string PlatformFontFamily =>
            Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null;

        /// <summary>
        /// Works together with PlatformFontFamily for the emphasised texts: iOS gets the bold
        /// attribute, Android gets the medium family, and any other platform keeps the default font
        /// with no attribute.
        /// </summary>
        private static FontAttributes PlatformFontAttributes =>
            Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;

        /// <summary>
        /// The resource dictionary indexer throws if the key is missing, and the cast fails if the
        /// resource is not a Color.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Runs the XAML TranslateExtension from code with a null service provider, so the key
            // is resolved from Text alone and the result is cast to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
