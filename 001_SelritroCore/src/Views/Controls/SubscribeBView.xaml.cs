/*
 * Builds a subscription offer panel entirely in code. It stacks a header, a monthly and a yearly
 * plan row, a list of feature entries, and a footer with an info text and two link buttons that is
 * shown only on iOS. The plan and link buttons bind their commands to the SubscriptionViewModel
 * held in BindingContext. The price labels get no text while the panel is built and are filled
 * only when RefreshPrices is called. Colors are read from Application.Current.Resources while the
 * panel is built, so the named keys must exist by then.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscribeBView : StackLayout
    {
        private SubscribeBView contentPage;
        private StackLayout headerStack;
        private Label headerLabel;
        private Label monthPrice;
        private Label yearPrice;

        public SubscribeBView(SubscriptionViewModel viewModel)
        {
            // The plan and link buttons bind through BindingContext, so it is set before they are
            // built.
            BindingContext = viewModel;
            // Calls the hand-written method below, which builds the whole tree without XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Copies the store prices from the view model into the two plan labels.
        /// </summary>
        public void RefreshPrices()
        {
            // If BindingContext is anything other than a SubscriptionViewModel, both labels keep
            // their current text.
            if (BindingContext is SubscriptionViewModel viewModel)
            {
                monthPrice.Text = viewModel.MonthPrice;
                yearPrice.Text = viewModel.YearPrice;
            }
        }

        /// <summary>
        /// Children are added in display order, because the StackLayout stacks them top to bottom;
        /// moving an Add call moves that block on screen.
        /// </summary>
        private void InitializeComponent()
        {
            contentPage = this;
            Spacing = 10;
            BackgroundColor = Color.White;

            headerStack = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 16)
            };
            headerLabel = new Label
            {
                Text = "¡Mejora tu cuenta!",
                TextColor = GetResourceColor("Title"),
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            headerStack.Children.Add(headerLabel);
            var headerSubtitle = new Label
            {
                Text = "Hazte PRO y disfruta de todas las funciones de Selritro",
                TextColor = GetResourceColor("Subtitle"),
                FontSize = 18,
                WidthRequest = 272,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            headerSubtitle.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            headerStack.Children.Add(headerSubtitle);
            Children.Add(headerStack);

            var monthlyGrid = CreatePlanGrid(new Thickness(16, 0, 16, 6));
            monthlyGrid.Children.Add(CreatePlanButton("MENSUAL", Color.FromHex("#29B6F6"), "BindingContext.SubscribeMonthlyCommand"));
            monthPrice = CreatePriceLabel();
            monthlyGrid.Children.Add(monthPrice);
            Children.Add(monthlyGrid);

            var yearlyGrid = CreatePlanGrid(new Thickness(16, 0, 16, 16));
            yearlyGrid.Children.Add(CreatePlanButton("ANUAL", Color.FromHex("#EC407A"), "BindingContext.SubscribeYearlyCommand"));
            yearlyGrid.Children.Add(new Label
            {
                Text = "Ahorra 19%",
                TextColor = Color.FromHex("#FFE082"),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(87, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            });
            yearPrice = CreatePriceLabel();
            yearlyGrid.Children.Add(yearPrice);
            Children.Add(yearlyGrid);

            var featureMargin = new Thickness(40, 0, 40, 24);
            AddFeature("pro_f_to_read.png", "Lista de lectura",
                "Ordena tus cómics pendientes de leer y no vuelvas a olvidarte por qué número vas leyendo cada colección",
                350, featureMargin);
            AddFeature("pro_f_reading_date.png", "Marca tus cómics leídos",
                "Registra tus lecturas y lleva la cuenta de cuántos cómics lees al mes",
                350, featureMargin);
            AddFeature("pro_f_stats.png", "Estadísticas de lectura",
                "Obtén estadísticas mensuales y consulta qué cómics has leído cada mes",
                350, featureMargin);
            AddFeature("pro_f_add_all.png", "Añade colecciones enteras",
                "Usa el botón \"Los tengo todos\" para añadir colecciones enteras y organizarte más rápido",
                350, featureMargin);
            AddFeature("pro_f_raffle.png", "¡Gana cómics!",
                "Participa en sorteos mensuales de cómics exclusivos para PRO (solo España)",
                350, featureMargin);
            AddFeature("pro_f_bagde.png", "Insignia PRO en tu perfil",
                "La insignia PRO aparecerá en tu perfil para que toda la comunidad sepa que eres un coleccionista profesional ;)",
                350, featureMargin);
            AddFeature("pro_f_ads.png", "¡Sin publicidad!",
                "Quítate los anuncios y disfruta de Selritro sin distracciones",
                320, featureMargin);
            AddFeature("pro_f_mycomic.png", "Notas, lugares y estado de conservación",
                "Pon en orden tus cómics añadiendo datos extra que te ayudarán a organizarte aún mejor",
                350, featureMargin);

            Thickness lastFeatureMargin;
            if (Device.RuntimePlatform == Device.iOS)
                lastFeatureMargin = new Thickness(40, 0, 40, 32);
            else if (Device.RuntimePlatform == Device.Android)
                lastFeatureMargin = new Thickness(40, 0, 40, 80);
            else
                lastFeatureMargin = new Thickness();
            AddFeature("pro_f_signatures.png", "Sube tus firmas",
                "Sube fotos de tus dedicatorias y originales para que aparezcan en tu perfil y en las fichas de cómics",
                320, lastFeatureMargin);

            var footerStack = new StackLayout
            {
                Margin = new Thickness(10, 15, 10, 80),
                IsVisible = Device.RuntimePlatform == Device.iOS
            };
            Grid.SetRow(footerStack, 24);
            Grid.SetColumnSpan(footerStack, 2);

            var infoLabel = new Label
            {
                TextColor = GetResourceColor("DefaultTextAlt"),
                FontSize = 15,
                Text = Translate("Subscription_iOS_Info")
            };
            infoLabel.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            footerStack.Children.Add(infoLabel);

            footerStack.Children.Add(CreateLinkButton("TermsOfUse", CommonSettings.SELRITRO_WEB_TERMSOFUSE));
            footerStack.Children.Add(CreateLinkButton("PrivacyPolicy", CommonSettings.SELRITRO_WEB_PRIVACY));

            Children.Add(footerStack);
        }

        /// <summary>
        /// On Android these two properties give a medium sans-serif family with no attributes; on
        /// iOS they give bold with the default family; other platforms get both defaults.
        /// </summary>
        private static string PlatformFontFamily =>
            Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null;

        private static FontAttributes PlatformFontAttributes =>
            Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;

        private static Color GetResourceColor(string key)
        {
            // The cast throws unless the resource stored under the key is a Color.
            return (Color)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Uses TranslateExtension outside XAML by calling ProvideValue directly with no
            // service provider, and casts its result to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Grid CreatePlanGrid(Thickness margin)
        {
            // Children added without a row or column all share cell 0,0, so the plan button and
            // its labels overlap inside this 48-high box.
            return new Grid
            {
                HeightRequest = 48,
                Margin = margin,
                WidthRequest = 400,
                HorizontalOptions = LayoutOptions.Center
            };
        }

        private Button CreatePlanButton(string text, Color backgroundColor, string commandPath)
        {
            var button = new Button
            {
                Padding = new Thickness(16, 0),
                Text = text,
                TextColor = Color.White,
                BackgroundColor = backgroundColor,
                FontFamily = PlatformFontFamily,
                FontAttributes = PlatformFontAttributes
            };
            // The binding source is the view itself and the path goes through its BindingContext,
            // so the command follows whichever view model is set on this view.
            button.SetBinding(Button.CommandProperty, new Binding(commandPath, source: this));
            button.Effects.Add(new ButtonContentEffect { ContentAlignment = LayoutAlignment.Start });
            return button;
        }

        private static Label CreatePriceLabel()
        {
            // InputTransparent lets taps on the label fall through to the plan button beneath it
            // in the same cell.
            return new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                Margin = new Thickness(0, 0, 16, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                InputTransparent = true,
                FontFamily = PlatformFontFamily,
                FontAttributes = PlatformFontAttributes
            };
        }

        private Button CreateLinkButton(string textKey, string url)
        {
            var button = new Button
            {
                HeightRequest = 42,
                Padding = new Thickness(16, 0),
                Text = Translate(textKey)
            };
            button.SetBinding(Button.CommandProperty, new Binding("BindingContext.NavigateToUrlCommand", source: this));
            // The URL is passed as the CommandParameter, so the same NavigateToUrlCommand binding
            // serves both links.
            button.CommandParameter = url;
            return button;
        }

        /// <summary>
        /// Adds three children in order: an icon, a bold title and a description. The caller
        /// supplies the description's width and margin, which lets the last feature take a bottom
        /// margin that depends on the platform.
        /// </summary>
        private void AddFeature(string image, string title, string description, double descriptionWidth, Thickness descriptionMargin)
        {
            Children.Add(new Image
            {
                Source = image,
                HeightRequest = 36,
                WidthRequest = 36,
                Margin = new Thickness(0, 0, 0, 6)
            });

            Children.Add(new Label
            {
                Text = title,
                TextColor = GetResourceColor("Title"),
                FontSize = 16,
                Margin = new Thickness(16, 0, 16, 0),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            });

            var descriptionLabel = new Label
            {
                Text = description,
                TextColor = GetResourceColor("Subtitle"),
                FontSize = 16,
                WidthRequest = descriptionWidth,
                Margin = descriptionMargin,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            descriptionLabel.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            Children.Add(descriptionLabel);
        }
    }
}
