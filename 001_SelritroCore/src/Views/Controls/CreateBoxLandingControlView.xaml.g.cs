namespace Selritro.Core.Views.Controls {
    using Xamarin.Forms;
    using Selritro.Core.Effects;


    public partial class CreateBoxLandingControlView : ScrollView {
        private void InitializeComponent() {
            string mediumFontFamily = Device.RuntimePlatform == Device.Android ? "sans-serif-medium" : null;
            FontAttributes mediumFontAttributes = Device.RuntimePlatform == Device.iOS ? FontAttributes.Bold : FontAttributes.None;
            Thickness featureMargin = Device.RuntimePlatform == Device.iOS
                ? new Thickness(0, -3, 0, 8)
                : Device.RuntimePlatform == Device.Android
                    ? new Thickness(0, -5, 0, 8)
                    : default(Thickness);

            object Resource(string key) {
                object value;
                if (Resources.TryGetValue(key, out value)) {
                    return value;
                }
                return Application.Current.Resources[key];
            }

            string Translate(string key) {
                return (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
            }

            contentPage = this;
            contentStack = new StackLayout { Spacing = 0 };

            // Intro slides
            var slidesGrid = new Grid {
                HeightRequest = 350,
                Margin = new Thickness(0, 26, 0, 0)
            };
            slidesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            carousel = new CarouselView {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                IsSwipeEnabled = true
            };
            Grid.SetRow(carousel, 0);
            carousel.SetBinding(ItemsView.ItemsSourceProperty, new Binding("LandingSlides", BindingMode.OneTime));

            carouselIndicator = new IndicatorView();
            carousel.IndicatorView = carouselIndicator;

            carousel.ItemTemplate = CreateSlideTemplate();
            slidesGrid.Children.Add(carousel);

            Grid.SetRow(carouselIndicator, 0);
            carouselIndicator.Margin = new Thickness(0, 0, 0, 14);
            carouselIndicator.VerticalOptions = LayoutOptions.End;
            carouselIndicator.IndicatorSize = 10;
            carouselIndicator.IndicatorColor = (Color)Resource("EmptyReadingListStepIndicator");
            carouselIndicator.SelectedIndicatorColor = (Color)Resource("EmptyReadingListSelectedStepIndicator");
            slidesGrid.Children.Add(carouselIndicator);
            contentStack.Children.Add(slidesGrid);

            // Create box button
            var createBoxButton = new Button {
                HeightRequest = 48,
                WidthRequest = 400,
                Margin = new Thickness(16, 16, 16, 0),
                Text = Translate("CreateYourBox"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = (Color)Resource("HighlightRed")
            };
            createBoxButton.SetBinding(Button.CommandProperty, "NextStepCommand");
            createBoxButton.FontFamily = mediumFontFamily;
            createBoxButton.FontAttributes = mediumFontAttributes;
            contentStack.Children.Add(createBoxButton);

            var cancelSoothingLabel = new Label {
                Text = Translate("CancelBoxSoothing"),
                TextColor = (Color)Resource("BoxCancelSoothing"),
                FontSize = 13,
                Margin = new Thickness(16, 14, 16, 26),
                HorizontalTextAlignment = TextAlignment.Center
            };
            contentStack.Children.Add(cancelSoothingLabel);

            var topDivider = new BoxView {
                HeightRequest = 1,
                BackgroundColor = (Color)Resource("BoxDividerDark")
            };
            contentStack.Children.Add(topDivider);

            // Publishers
            var publishersView = new ContentView {
                BackgroundColor = (Color)Resource("BoxPublishers")
            };
            var publishersGrid = new Grid {
                WidthRequest = 330,
                HeightRequest = 102,
                Padding = new Thickness(16, 0),
                HorizontalOptions = LayoutOptions.Center
            };
            publishersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            publishersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            publishersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var pubEcc = new Image {
                WidthRequest = 76,
                HeightRequest = 31,
                Source = "publisher_ecc.png",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(pubEcc, 0);
            publishersGrid.Children.Add(pubEcc);

            var pubMangaPanini = new Image {
                WidthRequest = 50,
                HeightRequest = 50,
                Source = "publisher_panini_manga.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(pubMangaPanini, 1);
            publishersGrid.Children.Add(pubMangaPanini);

            var pubPanini = new Image {
                WidthRequest = 108,
                HeightRequest = 26,
                Source = "publisher_panini.png",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(pubPanini, 2);
            publishersGrid.Children.Add(pubPanini);

            publishersView.Content = publishersGrid;
            contentStack.Children.Add(publishersView);

            var bottomDivider = new BoxView {
                HeightRequest = 1,
                BackgroundColor = (Color)Resource("BoxDividerDark"),
                Margin = new Thickness(0, 0, 0, 34)
            };
            contentStack.Children.Add(bottomDivider);

            // Features
            var featuresGrid = new Grid {
                WidthRequest = 500,
                Padding = new Thickness(16, 0, 20, 0),
                Margin = new Thickness(0, 0, 0, 42),
                HorizontalOptions = LayoutOptions.Center,
                ColumnSpacing = 12,
                RowSpacing = 16
            };
            for (int i = 0; i < 6; i++) {
                featuresGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            featuresGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            featuresGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var featuresTitle = new Label {
                Text = Translate("BoxFeaturesTitle"),
                TextColor = (Color)Resource("Title"),
                FontSize = 28,
                Margin = new Thickness(0, 0, 0, 8)
            };
            Grid.SetRow(featuresTitle, 0);
            Grid.SetColumn(featuresTitle, 0);
            Grid.SetColumnSpan(featuresTitle, 2);
            featuresTitle.FontFamily = mediumFontFamily;
            featuresTitle.FontAttributes = mediumFontAttributes;
            featuresGrid.Children.Add(featuresTitle);

            void AddFeature(int row, string titleKey, string descriptionKey) {
                var check = new Image {
                    HeightRequest = 20,
                    Source = "bullet_check.png",
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(check, row);
                Grid.SetColumn(check, 0);
                featuresGrid.Children.Add(check);

                var text = new FormattedString();
                text.Spans.Add(new Span { Text = Translate(titleKey), FontSize = 16, FontAttributes = FontAttributes.Bold });
                text.Spans.Add(new Span { Text = " ", FontSize = 16 });
                text.Spans.Add(new Span { Text = Translate(descriptionKey), FontSize = 16 });

                var description = new Label {
                    TextColor = (Color)Resource("DefaultText"),
                    FormattedText = text,
                    Margin = featureMargin
                };
                Grid.SetRow(description, row);
                Grid.SetColumn(description, 1);
                description.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
                featuresGrid.Children.Add(description);
            }

            AddFeature(1, "BoxFeatureComfortable", "BoxFeatureComfortableDescription");
            AddFeature(2, "BoxFeatureEconomic", "BoxFeatureEconomicDescription");
            AddFeature(3, "BoxFeatureNoSurprises", "BoxFeatureNoSurprisesDescription");
            AddFeature(4, "BoxFeatureFlexible", "BoxFeatureFlexibleDescription");
            AddFeature(5, "BoxFeatureSimple", "BoxFeatureSimpleDescription");
            contentStack.Children.Add(featuresGrid);

            var boxImage = new Image {
                Source = "box_generic_xxl.png",
                WidthRequest = 320,
                HeightRequest = 119,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 0, 10, 26)
            };
            contentStack.Children.Add(boxImage);

            // Help buttons
            buttons = new ButtonGroupView();
            buttons.Margin = new Thickness(0, 0, 0, 50);
            buttons.SetBinding(ButtonGroupView.SelectedButtonCommandProperty, "SelectedHelpButtonCommand");

            ButtonSetting CreateHelpButton(string name, string icon) {
                var setting = new ButtonSetting();
                setting.SetValue(ButtonSetting.NameProperty, name);
                setting.SetValue(ButtonSetting.IconProperty, icon);
                setting.Text = Translate(name);
                return setting;
            }

            buttons.Buttons.Add(CreateHelpButton("FrequentAskedQuestions", "help.png"));
            buttons.Buttons.Add(CreateHelpButton("Contact", "contact.png"));
            buttons.Buttons.Add(CreateHelpButton("TermsOfUse", "legal_terms.png"));
            contentStack.Children.Add(buttons);

            Content = contentStack;
        }
    }
}
