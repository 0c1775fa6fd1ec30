/*
 * Builds, in code, a two-row grid for a closed box. The top row scrolls through a status header,
 * the box's comic covers, a payment breakdown, and payment, address and shipping rows. The bottom
 * row is a pay-now bar. Most content is bound by path to the inherited binding context. The
 * constructor lays everything out, then binds Status and builds the header; each later Status
 * change rebuilds only the header.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class ClosedBoxControlView : Grid
    {
        /// <summary>
        /// Defaults to ReadyForPayment, so with no binding context the header shows the ready
        /// state.
        /// </summary>
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create("Status", typeof(CommonEnums.BoxStatus), typeof(ClosedBoxControlView),
                CommonEnums.BoxStatus.ReadyForPayment, BindingMode.TwoWay, null,
                OnStatusChanged);

        /// <summary>
        /// Holds this grid, so cover templates can reach the page's binding context instead of each
        /// item's.
        /// </summary>
        Grid contentPage;
        /// <summary>
        /// Created in InitializeComponent; SetHeader swaps its Content, so it must exist before any
        /// header build.
        /// </summary>
        ContentView header;
        AbsoluteLayout payNow;

        public ClosedBoxControlView()
        {
            // Must run first: applying the binding can fire OnStatusChanged, and SetHeader writes
            // into the header.
            InitializeComponent();

            // The header follows the closed box's Status from the inherited binding context.
            SetBinding(StatusProperty, new Binding(nameof(ClosedBoxViewModel.Status)));
            // Covers the case where Status keeps its default and no change callback fires.
            SetHeader();
        }

        public CommonEnums.BoxStatus Status
        {
            get => (CommonEnums.BoxStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        static void OnStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ClosedBoxControlView)bindable).SetHeader();
        }

        /// <summary>
        /// A failed charge, missing stock or a discarded box shows the problem header; any other
        /// status shows the box as ready, with its shipping date when the box is known.
        /// </summary>
        private void SetHeader()
        {
            string icon, title, description;
            switch (Status)
            {
                case CommonEnums.BoxStatus.ErrorPayment:
                case CommonEnums.BoxStatus.ErrorStock:
                case CommonEnums.BoxStatus.Discarted:
                    icon = "box_w_payment_error.png";
                    title = Strings.Strings.BoxSomethingWrong;
                    description = Strings.Strings.ProblemWithPayment;
                    break;
                default:
                    // Read only when the header is rebuilt, so a new shipping date shows only
                    // after a Status change.
                    var currentBox = (BindingContext as ClosedBoxViewModel)?.MyBox?.CurrentBox;
                    icon = "box_w_ready_to_ship.png";
                    title = Strings.Strings.BoxIsReady;
                    // With a current box, the result is the ready text, a space, then the
                    // formatted shipping date; otherwise it is the ready text alone.
                    description = currentBox != null
                        ? $"{Strings.Strings.BoxIsReadyDescription} {currentBox.FormattedShippingDate(false)}"
                        : Strings.Strings.BoxIsReadyDescription;
                    break;
            }

            var headerLayout = new StackLayout
            {
                Spacing = 8,
                Padding = new Thickness(16, 24)
            };
            headerLayout.Children.Add(new Image
            {
                Source = icon,
                WidthRequest = 48,
                HeightRequest = 48,
                HorizontalOptions = LayoutOptions.Center
            });
            headerLayout.Children.Add(new Label
            {
                Text = title,
                TextColor = GetResource<Color>("Title"),
                FontSize = 22,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null,
                FontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None
            });
            headerLayout.Children.Add(new Label
            {
                Text = description,
                TextColor = GetResource<Color>("Subtitle"),
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center
            });

            // Replacing Content drops the previous header, so repeated rebuilds do not stack.
            header.Content = headerLayout;
        }

        /// <summary>
        /// The empty-box frame and the cover strip bind BoxItemCount through the same converter
        /// with opposite parameters. Row 0 takes the remaining height for the scroll, and row 1
        /// sizes to the pay-now bar.
        /// </summary>
        private void InitializeComponent()
        {
            var buttonFontFamily = Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null;
            var buttonFontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;

            contentPage = this;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            RowSpacing = 0;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var mainScroll = new ScrollView();
            Grid.SetRow(mainScroll, 0);

            var mainLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 60),
                Spacing = 0
            };

            header = new ContentView();
            mainLayout.Children.Add(header);
            mainLayout.Children.Add(CreateDivider());

            var boxContent = new AbsoluteLayout
            {
                BackgroundColor = GetResource<Color>("BoxHighlightedBackground"),
                Padding = new Thickness(0, 10, 0, 14)
            };

            var comicsInBoxLabel = new Label
            {
                TextColor = GetResource<Color>("DefaultText"),
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            comicsInBoxLabel.SetBinding(Label.TextProperty, "ComicsInBox");
            AbsoluteLayout.SetLayoutBounds(comicsInBoxLabel, new Rectangle(16, 0, 1, 25));
            AbsoluteLayout.SetLayoutFlags(comicsInBoxLabel, AbsoluteLayoutFlags.WidthProportional);
            boxContent.Children.Add(comicsInBoxLabel);

            var editButton = new Button
            {
                Text = Translate("EditUpperCase"),
                TextColor = GetResource<Color>("MoreButtonBlue"),
                HeightRequest = 25,
                FontSize = 14,
                Padding = new Thickness(16, 0),
                FontFamily = buttonFontFamily,
                FontAttributes = buttonFontAttributes
            };
            editButton.SetBinding(Button.CommandProperty, "NavigateToOrderDetailCommand");
            AbsoluteLayout.SetLayoutBounds(editButton, new Rectangle(1, 0, -1, 25));
            AbsoluteLayout.SetLayoutFlags(editButton, AbsoluteLayoutFlags.XProportional);
            editButton.Effects.Add(new ButtonContentEffect());
            boxContent.Children.Add(editButton);

            var emptyBoxFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 0f,
                Padding = new Thickness(0),
                Margin = new Thickness(16, 0),
                BorderColor = GetResource<Color>("IHaveItOff"),
                BackgroundColor = GetResource<Color>("BackgroundGrey")
            };
            emptyBoxFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("BoxItemCount",
                converter: GetResource<IValueConverter>("IntUpperZeroToIsVisibilityConverter"),
                converterParameter: "false"));
            AbsoluteLayout.SetLayoutBounds(emptyBoxFrame, new Rectangle(0, 40, 1, 45));
            AbsoluteLayout.SetLayoutFlags(emptyBoxFrame, AbsoluteLayoutFlags.WidthProportional);

            var emptyBoxLabel = new Label
            {
                Text = Translate("ClosedBoxEmptyMessage"),
                TextColor = GetResource<Color>("TextLightGray"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontFamily = Device.RuntimePlatform == Device.iOS
                    ? "RobotoCondensed-Regular"
                    : Device.RuntimePlatform == Device.Android
                        ? "RobotoCondensed-Regular.ttf#RobotoCondensed-Regular"
                        : null
            };
            emptyBoxFrame.Content = emptyBoxLabel;
            boxContent.Children.Add(emptyBoxFrame);

            var boxItemsScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            boxItemsScroll.SetBinding(VisualElement.IsVisibleProperty, new Binding("BoxItemCount",
                converter: GetResource<IValueConverter>("IntUpperZeroToIsVisibilityConverter"),
                converterParameter: "true"));
            AbsoluteLayout.SetLayoutBounds(boxItemsScroll, new Rectangle(0, 40, 1, -1));
            AbsoluteLayout.SetLayoutFlags(boxItemsScroll, AbsoluteLayoutFlags.WidthProportional);
            boxItemsScroll.Effects.Add(new ScrollViewNoNestedScrollingEffect());

            var boxItemsLayout = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(16, 0),
                Orientation = StackOrientation.Horizontal
            };
            boxItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "BoxItems");

            BindableLayout.SetItemTemplate(boxItemsLayout, CreateCoverTemplate());

            boxItemsScroll.Content = boxItemsLayout;
            boxContent.Children.Add(boxItemsScroll);
            mainLayout.Children.Add(boxContent);

            mainLayout.Children.Add(CreateDivider());

            var paymentBreakdown = new PaymentBreakdownView
            {
                Margin = new Thickness(16, 18)
            };
            paymentBreakdown.SetBinding(PaymentBreakdownView.ProductAmountProperty, "Subtotal");
            paymentBreakdown.SetBinding(PaymentBreakdownView.ShippingAmountProperty, "ShippingCost");
            paymentBreakdown.SetBinding(PaymentBreakdownView.TotalAmountProperty, "Total");
            mainLayout.Children.Add(paymentBreakdown);

            mainLayout.Children.Add(CreateDivider());

            var paymentView = new TitleDescriptionView
            {
                Padding = new Thickness(16, 0),
                Title = Translate("PaymentForm"),
                TitleColor = GetResource<Color>("DefaultTextAlt"),
                DescriptionColor = GetResource<Color>("DefaultText")
            };
            paymentView.SetBinding(TitleDescriptionView.DescriptionProperty, "PaymentMethod.FormattedDescription");
            paymentView.SetBinding(TitleDescriptionView.CommandProperty, "UpdatePaymentCommand");
            paymentView.SetBinding(TitleDescriptionView.CommandParameterProperty, "PaymentMethod");
            mainLayout.Children.Add(paymentView);

            mainLayout.Children.Add(CreateDivider());

            var addressView = new TitleDescriptionView
            {
                Padding = new Thickness(16, 0),
                Title = Translate("Address"),
                TitleColor = GetResource<Color>("DefaultTextAlt"),
                DescriptionColor = GetResource<Color>("DefaultText")
            };
            addressView.SetBinding(TitleDescriptionView.DescriptionProperty, "Address.FullAddress");
            addressView.SetBinding(TitleDescriptionView.CommandProperty, "UpdateAddressCommand");
            addressView.SetBinding(TitleDescriptionView.CommandParameterProperty, "Address");
            mainLayout.Children.Add(addressView);

            mainLayout.Children.Add(CreateDivider());

            var shippingView = new TitleDescriptionView
            {
                Padding = new Thickness(16, 0),
                Title = Translate("Shipping"),
                TitleColor = GetResource<Color>("DefaultTextAlt"),
                DescriptionColor = GetResource<Color>("DefaultText")
            };
            shippingView.SetBinding(TitleDescriptionView.DescriptionProperty, new Binding("IdShippingMethod",
                converter: GetResource<IValueConverter>("ShippingModeToStringConverter")));
            shippingView.SetBinding(TitleDescriptionView.CommandProperty, "UpdateShippingCommand");
            shippingView.SetBinding(TitleDescriptionView.CommandParameterProperty, "IdShippingMethod");
            mainLayout.Children.Add(shippingView);

            mainLayout.Children.Add(CreateDivider());

            mainScroll.Content = mainLayout;
            Children.Add(mainScroll);

            payNow = new AbsoluteLayout
            {
                HeightRequest = 82
            };
            Grid.SetRow(payNow, 1);
            payNow.SetBinding(VisualElement.IsVisibleProperty, "ShowPayNowZone");

            var payNowDivider = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = GetResource<Color>("BoxDividerDark")
            };
            AbsoluteLayout.SetLayoutBounds(payNowDivider, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(payNowDivider, AbsoluteLayoutFlags.WidthProportional);
            payNow.Children.Add(payNowDivider);

            var totalsLayout = new StackLayout
            {
                Spacing = Device.RuntimePlatform == Device.iOS
                    ? 4
                    : Device.RuntimePlatform == Device.Android ? 2 : 0
            };
            AbsoluteLayout.SetLayoutBounds(totalsLayout, new Rectangle(16, 0.5, 0.5, -1));
            AbsoluteLayout.SetLayoutFlags(totalsLayout, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            var totalText = new FormattedString();
            totalText.Spans.Add(new Span
            {
                Text = Translate("Total"),
                FontSize = 16,
                ForegroundColor = GetResource<Color>("DefaultText")
            });
            totalText.Spans.Add(new Span
            {
                Text = "  ",
                FontSize = 16
            });
            var totalValueSpan = new Span
            {
                FontSize = 16,
                ForegroundColor = GetResource<Color>("DefaultText"),
                FontAttributes = FontAttributes.Bold
            };
            totalValueSpan.SetBinding(Span.TextProperty, "FormattedTotal");
            totalText.Spans.Add(totalValueSpan);
            totalsLayout.Children.Add(new Label { FormattedText = totalText });

            var itemCountText = new FormattedString();
            var itemCountSpan = new Span
            {
                FontSize = 14,
                ForegroundColor = GetResource<Color>("TextLightGray")
            };
            itemCountSpan.SetBinding(Span.TextProperty, "FormattedBoxItemCount");
            itemCountText.Spans.Add(itemCountSpan);
            itemCountText.Spans.Add(new Span
            {
                Text = "  ",
                FontSize = 14
            });
            var detailsSpan = new Span
            {
                Text = Translate("Details"),
                FontSize = 14,
                ForegroundColor = GetResource<Color>("MoreButtonBlue")
            };
            var detailsTap = new TapGestureRecognizer();
            detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToOrderDetailCommand");
            detailsSpan.GestureRecognizers.Add(detailsTap);
            itemCountText.Spans.Add(detailsSpan);
            totalsLayout.Children.Add(new Label { FormattedText = itemCountText });

            payNow.Children.Add(totalsLayout);

            var payButton = new Button
            {
                BackgroundColor = GetResource<Color>("HighlightRed"),
                TextColor = Color.White,
                HeightRequest = 50,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(10, 0),
                Margin = new Thickness(0, 0, 16, 0),
                Text = Translate("PayNowEmphasize"),
                FontFamily = buttonFontFamily,
                FontAttributes = buttonFontAttributes
            };
            payButton.SetBinding(Button.CommandProperty, "PayCommand");
            AbsoluteLayout.SetLayoutBounds(payButton, new Rectangle(1, 0.5, 0.5, 50));
            AbsoluteLayout.SetLayoutFlags(payButton, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            payButton.Effects.Add(new ButtonContentEffect());
            payNow.Children.Add(payButton);

            Children.Add(payNow);
        }

        private DataTemplate CreateCoverTemplate()
        {
            // The factory runs once per entry in BoxItems, making a fresh cover each time.
            return new DataTemplate(() =>
            {
                var cover = new Image
                {
                    WidthRequest = 90d,
                    HeightRequest = 140d,
                    BackgroundColor = GetResource<Color>("CoverBackGrey"),
                    Aspect = Aspect.AspectFill
                };
                cover.SetBinding(Image.SourceProperty, new Binding("Image",
                    converter: GetResource<IValueConverter>("ImageStringToUrlConverter"),
                    converterParameter: "0"));

                var tap = new TapGestureRecognizer();
                // The item's own context is a box item, so the command is taken from the page's
                // binding context.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.NavigateToComicDetailCommand", source: contentPage));
                // Passes the whole box item to the command.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                cover.GestureRecognizers.Add(tap);

                return cover;
            });
        }

        private static BoxView CreateDivider()
        {
            return new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = GetResource<Color>("BoxDividerDark")
            };
        }

        private static T GetResource<T>(string key)
        {
            // A value of another type throws an invalid cast.
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Calls ProvideValue directly with no service provider, so translated text is
            // available outside XAML.
            return (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
