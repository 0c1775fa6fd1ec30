/*
 * Builds the raffles page in code: a grid whose scroll view stacks a header image,
 * membership-dependent banners, busy indicators and bound lists of active and finished raffles,
 * with a nav bar and floating menu layered on top. InitializeComponent must run first, because the
 * constructor then reads the header image size and adjusts margins per platform. On platforms
 * other than Android the nav bar starts transparent and its opacity follows the scroll offset.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Selritro.Core.Views.Controls;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RafflesView : ContentPageBase<RafflesViewModel>
    {
        #region Constants

        const double HEADER_IMAGE_TOP_MARGIN = 65;

        #endregion

        #region Fields

        readonly double _scrollingSpace;

        RafflesView contentPage;
        ScrollView contentScroll;
        Image headerImage;
        CustomNavBar navBar;

        #endregion

        #region Lifecycle

        public RafflesView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // Read after InitializeComponent sets HeightRequest to 140 and before the margins are
            // changed, so with the default zero margin this is 140.
            _scrollingSpace = headerImage.HeightRequest + headerImage.Margin.Top;

            SetFullHideableNavBar(navBar, contentScroll);

            // Android returns early, so its nav bar stays opaque and no Scrolled handler is
            // attached.
            if (Device.RuntimePlatform == Device.Android)
            {
                headerImage.Margin = new Thickness(0, HEADER_IMAGE_TOP_MARGIN + CommonSettings.TopSafeSpace - CommonSettings.NavigationBarHeight, 0, 0);
                return;
            }

            navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(0);
            headerImage.Margin = new Thickness(0, HEADER_IMAGE_TOP_MARGIN + CommonSettings.TopSafeSpace, 0, 0);

            contentScroll.Margin = new Thickness(0);
            contentScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
            contentScroll.Scrolled += ContentScroll_Scrolled;
        }

        /// <summary>
        /// On Android the handler was never added; removing an unattached handler does nothing.
        /// </summary>
        ~RafflesView()
        {
            contentScroll.Scrolled -= ContentScroll_Scrolled;
        }

        #endregion

        #region Private methods

        void ContentScroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // Opacity grows with the scroll offset. For example, ScrollY 70 over a space of 140
            // gives 0.5, and offsets past 140 pass a ratio above 1.
            navBar.BackgroundColor = navBar.BackgroundColor.SetOpacity(e.ScrollY / _scrollingSpace);
        }

        #endregion

        #region Layout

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
            BindableLayout.SetItemTemplate(activeRafflesLayout, CreateActiveRaffleTemplate());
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
            BindableLayout.SetItemTemplate(finishedRafflesLayout, CreateFinishedRaffleTemplate());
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

        /// <summary>
        /// Each call returns a new indicator, so the two placed in the list run and hide together
        /// on IsBusy.
        /// </summary>
        private ActivityIndicator CreateBusyIndicator()
        {
            var indicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = FindResource<double>("LoaderSize")
            };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            indicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            return indicator;
        }

        /// <summary>
        /// Looks in the page's own resources first, then in the application's. An application
        /// ResourceDictionary indexer throws for a missing key, and the cast throws for a wrong
        /// type.
        /// </summary>
        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (T)value;
            }

            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Runs the translation markup extension directly with no service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static string MediumFontFamily()
        {
            // A null family on other platforms leaves the default font.
            return Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null;
        }

        private static FontAttributes HeadingFontAttributes()
        {
            return Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;
        }
    

        /// <summary>
        /// The command bindings use the page as their source because each cell's BindingContext is
        /// its raffle item, not the view model.
        /// </summary>
        private DataTemplate CreateActiveRaffleTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ActiveRaffleViewCell();
                cell.SetBinding(ActiveRaffleViewCell.ImageTapCommandProperty,
                    new Binding("BindingContext.NavigateToComicInfoCommand", source: contentPage));
                cell.SetBinding(ActiveRaffleViewCell.ButtonCommandProperty,
                    new Binding("BindingContext.ChangeParticipationCommand", source: contentPage));
                return cell;
            });
        }

        private DataTemplate CreateFinishedRaffleTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new FinishedRaffleViewCell();
                cell.SetBinding(FinishedRaffleViewCell.ImageTapCommandProperty,
                    new Binding("BindingContext.NavigateToComicInfoCommand", source: contentPage));
                cell.SetBinding(FinishedRaffleViewCell.NavigateToWinnerProfileCommandProperty,
                    new Binding("BindingContext.NavigateToWinnerProfileCommand", source: contentPage));
                return cell;
            });
        }
    

        #endregion
    }
}
