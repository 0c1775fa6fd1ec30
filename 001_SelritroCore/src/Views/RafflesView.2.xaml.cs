using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RafflesView : ContentPageBase<RafflesViewModel>
    {
        /// <summary>
        /// Builds the page in code: a scroll of header, membership banners and two raffle lists,
        /// with the nav bar and floating menu layered over it in the same grid row, added last so
        /// they draw on top.
        /// </summary>
        private void InitializeComponent()
        {
            var mainGrid = new Grid();
            contentScroll = new ScrollView();
            headerImage = new Image();
            navBar = new CustomNavBar();
            contentPage = this;

            BackgroundColor = FindResource<Color>("RaffleHeaderBackgroundColor");
            StatusBarBackground = FindResource<Color>("RafflesStatusBarBackground");
            StatusBarForeground = CommonEnums.StatusBarForegroundMode.Light;

            mainGrid.RowSpacing = 0;
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(contentScroll, 0);

            var contentLayout = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = FindResource<Color>("PageBackgroundDark")
            };

            headerImage.Source = ImageSource.FromFile("header_raffle.png");
            headerImage.WidthRequest = 290;
            headerImage.HeightRequest = 140;
            headerImage.HorizontalOptions = LayoutOptions.Center;
            var headerView = new ContentView
            {
                BackgroundColor = FindResource<Color>("RaffleHeaderBackgroundColor"),
                Content = headerImage
            };
            contentLayout.Children.Add(headerView);

            var shippingWarningLabel = new Label
            {
                Text = Translate("RaffleShippingWarning"),
                TextColor = FindResource<Color>("DefaultTextAlt"),
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = FindResource<Color>("RaffleShippingWarningBackgroundColor"),
                Padding = new Thickness(15)
            };
            shippingWarningLabel.SetBinding(VisualElement.IsVisibleProperty, "CurrentUserLogged.IsUnlimited");
            contentLayout.Children.Add(shippingWarningLabel);

            var proBannerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 25, 15, 25),
                Spacing = 12,
                BackgroundColor = FindResource<Color>("RaffleShippingWarningBackgroundColor")
            };
            proBannerLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CurrentUserLogged.IsUnlimited", converter: FindResource<IValueConverter>("InvertBoolConverter")));

            var proTitleLabel = new Label
            {
                Text = Translate("RaffleBasicWarningTitle"),
                FontSize = 16,
                TextColor = FindResource<Color>("CoverTitleGrey"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = MediumFontFamily(),
                FontAttributes = HeadingFontAttributes()
            };
            proBannerLayout.Children.Add(proTitleLabel);

            var proTextLabel = new Label
            {
                Text = Translate("RaffleBasicWarningText"),
                FontSize = 14,
                TextColor = FindResource<Color>("DefaultTextAlt"),
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 5)
            };
            proTextLabel.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            proBannerLayout.Children.Add(proTextLabel);

            var proButton = new Button
            {
                HeightRequest = 32,
                WidthRequest = 136,
                BackgroundColor = FindResource<Color>("ComicReviewProBannerButton"),
                Text = Translate("BePro"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 2
            };
            proButton.SetBinding(Button.CommandProperty, "NavigateToSubscriptionCommand");
            proButton.Effects.Add(new ButtonContentEffect());
            proButton.FontFamily = MediumFontFamily();
            proButton.FontAttributes = HeadingFontAttributes();
            proBannerLayout.Children.Add(proButton);
            contentLayout.Children.Add(proBannerLayout);

            var currentRafflesLabel = new Label
            {
                Text = Translate("CurrentRaffles"),
                FontSize = 18,
                TextColor = FindResource<Color>("RaffleHeaderBackgroundColor"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(18, 18, 18, 13),
                FontFamily = MediumFontFamily(),
                FontAttributes = HeadingFontAttributes()
            };
            contentLayout.Children.Add(currentRafflesLabel);

            contentLayout.Children.Add(CreateBusyIndicator());

            var activeRafflesLayout = new StackLayout();
            activeRafflesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Raffles.ActiveRaffles");
            var activeRafflesTemplate = new DataTemplate();
            var activeRafflesLoader = new blo
            {
                parentValues = new object[] { activeRafflesTemplate, activeRafflesLayout, contentLayout, contentScroll, mainGrid, this },
                root = this
            };
            ((IDataTemplate)activeRafflesTemplate).LoadTemplate = activeRafflesLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(activeRafflesLayout, activeRafflesTemplate);
            contentLayout.Children.Add(activeRafflesLayout);

            var finishedRafflesLabel = new Label
            {
                Text = Translate("FinishedRaffles"),
                FontSize = 18,
                TextColor = FindResource<Color>("DefaultTextAlt"),
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(18, 13, 18, 13)
            };
            finishedRafflesLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Raffles.LastMonthRaffles.Count",
                    converter: FindResource<IValueConverter>("NullZeroToBooleanConverter"),
                    converterParameter: "false"));
            finishedRafflesLabel.FontFamily = MediumFontFamily();
            finishedRafflesLabel.FontAttributes = HeadingFontAttributes();
            contentLayout.Children.Add(finishedRafflesLabel);

            contentLayout.Children.Add(CreateBusyIndicator());

            var finishedRafflesLayout = new StackLayout();
            finishedRafflesLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Raffles.LastMonthRaffles",
                    converter: FindResource<IValueConverter>("NullToBooleanConverter"),
                    converterParameter: "false"));
            finishedRafflesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Raffles.LastMonthRaffles");
            var finishedRafflesTemplate = new DataTemplate();
            var finishedRafflesLoader = new blp
            {
                parentValues = new object[] { finishedRafflesTemplate, finishedRafflesLayout, contentLayout, contentScroll, mainGrid, this },
                root = this
            };
            ((IDataTemplate)finishedRafflesTemplate).LoadTemplate = finishedRafflesLoader.LoadDataTemplate;
            BindableLayout.SetItemTemplate(finishedRafflesLayout, finishedRafflesTemplate);
            contentLayout.Children.Add(finishedRafflesLayout);

            var iosInfoLabel = new Label
            {
                Margin = new Thickness(10, 30, 10, 0),
                TextColor = FindResource<Color>("DefaultTextAlt"),
                FontSize = 15,
                Text = Translate("Raffles_iOS_Info"),
                IsVisible = Device.RuntimePlatform == Device.iOS
            };
            Grid.SetRow(iosInfoLabel, 21);
            Grid.SetColumnSpan(iosInfoLabel, 2);
            iosInfoLabel.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            contentLayout.Children.Add(iosInfoLabel);

            var bottomSpacer = new BoxView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50
            };
            contentLayout.Children.Add(bottomSpacer);

            contentScroll.Content = contentLayout;
            mainGrid.Children.Add(contentScroll);

            Grid.SetRow(navBar, 0);
            navBar.Title = Translate("Raffles");
            navBar.SetValue(CustomNavBar.ColorModeProperty, CommonEnums.ColorMode.Dark);
            navBar.SetValue(CustomNavBar.ShowShadowProperty, false);
            navBar.BackgroundColor = FindResource<Color>("RaffleHeaderBackgroundColor");
            navBar.SetValue(CustomNavBar.FirstActionIconProperty, "share.png");
            navBar.SetValue(CustomNavBar.SecondActionIconProperty, "nav_options.png");
            navBar.SetBinding(CustomNavBar.FirstActionCommandProperty, "ShareRafflesCommand");
            navBar.SetBinding(CustomNavBar.SecondActionCommandProperty, "ShowDialogMenuCommand");
            navBar.SetBinding(CustomNavBar.NavigationCommandProperty, new Binding("BindingContext.GoBackCommand", source: this));
            mainGrid.Children.Add(navBar);

            var floatingMenu = new FloatingMenuView();
            Grid.SetRow(floatingMenu, 0);
            floatingMenu.SetBinding(FloatingMenuView.ShowMenuProperty, new Binding("BindingContext.ShowDialogMenu", source: this));
            floatingMenu.SetBinding(FloatingMenuView.SelectedOptionCommandProperty, new Binding("BindingContext.OptionSelectedCommand", source: this));

            var helpOption = new MenuOption();
            helpOption.SetValue(MenuOption.NameProperty, "Help");
            helpOption.Icon = "mopt_help.png";
            helpOption.Caption = Translate("Help");
            floatingMenu.Items.Add(helpOption);

            var termsOption = new MenuOption();
            termsOption.SetValue(MenuOption.NameProperty, "Terms");
            termsOption.Icon = "legal_terms.png";
            termsOption.Caption = Translate("RaffleTerms");
            floatingMenu.Items.Add(termsOption);

            mainGrid.Children.Add(floatingMenu);

            Content = mainGrid;
        }

        private ActivityIndicator CreateBusyIndicator()
        {
            var indicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = FindResource<double>("LoaderSize")
            };
            // Spinning and visibility share IsBusy, so the indicator takes no space while idle.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            indicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            return indicator;
        }

        private T FindResource<T>(string key)
        {
            // Page resources win over application resources; a key found in neither throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static string MediumFontFamily()
        {
            // Android gets the medium font family; other platforms keep the default and use bold
            // via HeadingFontAttributes.
            return Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null;
        }

        private static FontAttributes HeadingFontAttributes()
        {
            return Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;
        }
    }
}
