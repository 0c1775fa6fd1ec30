/*
 * Builds the first box-creation step in code. The layout is a scrolling column with three bound
 * dates, a swappable main slot, a benefits row and a shipping note, above a footer with a Next
 * button. The constructor attaches the shared CreateBoxViewModel, builds the layout and mirrors
 * the view model's EditionsCount into a bindable property. Changes to that property call
 * SetContent, which chooses between a "no collections" card and a state with an add button over
 * either placeholder rows or a repeater of editions. SetContent also switches the Next button's
 * visual state. Each of these sub-views is built on first use and then kept in a field, so
 * switching back reuses the same instance.
 */
using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
  public partial class CreateBoxCollectionsControlView : Grid
  {
    Grid noAvailableCollectionsView;
    StackLayout availableCollectionsState;
    ContentView availableCollectionsContent;
    StackLayout emptyBox;
    StackLayout editionsInBox;
    Grid contentGrid;
    ContentView mainContent;
    Button nextStepButton;

    /// <summary>
    /// A direct cast, so replacing BindingContext with an object of another type makes every use of
    /// ViewModel throw InvalidCastException.
    /// </summary>
    CreateBoxViewModel ViewModel => (CreateBoxViewModel)BindingContext;

    #region Bindable Binding
    public static readonly BindableProperty EditionsCountProperty = BindableProperty.Create(
      nameof(EditionsCount),
      typeof(int),
      typeof(CreateBoxCollectionsControlView),
      default(int),
      propertyChanged: OnEditionsCount
    );
    #endregion

    public CreateBoxCollectionsControlView()
    {
      // Set before InitializeComponent so the path bindings created there (BottomSafeSpace,
      // SelectedEditions, dates, NextStepCommand) resolve against this shared view model.
      BindingContext = ViewModelLocator.Instance.CreateBoxViewModel;

      InitializeComponent();

      // The explicit source keeps this binding on the view model even if BindingContext is later
      // changed.
      SetBinding(EditionsCountProperty, new Binding(nameof(ViewModel.EditionsCount), source: BindingContext));

      // Needed because the property callback only fires when the value changes: a count that stays
      // at the default 0 never triggers OnEditionsCount, so the initial content would otherwise
      // never be set.
      SetContent();
    }

    public int EditionsCount
    {
      get { return ((int)GetValue(EditionsCountProperty)); }
      set { SetValue(EditionsCountProperty, value); }
    }

    static void OnEditionsCount(BindableObject bindable, object oldValue, object newValue)
    {
      ((CreateBoxCollectionsControlView)bindable).SetContent();
    }

    void SetContent()
    {
      // The empty card appears only when the user has no box editions and the count is zero. A
      // user who owns editions but has selected none gets the add button with placeholder rows
      // instead.
      if (!ViewModel.MyBox.Properties.UserHasBoxEditions && ViewModel.EditionsCount == 0)
      {
        SetNoAvailableCollectionsView();
      }
      else
      {
        SetAvailableCollectionsState();
      }

      // Example: a count of 3 picks "Enabled", whose setters turn IsEnabled on with a HighlightRed
      // background. A count of 0 picks "Disabled", with IsEnabled off and the BoxCreationDisabled
      // color.
      VisualStateManager.GoToState(nextStepButton, EditionsCount > 0 ? "Enabled" : "Disabled");
    }

    void SetNoAvailableCollectionsView()
    {
      if (noAvailableCollectionsView == null)
      {
        var cardContourShadow = new BoxView()
        {
          BackgroundColor = (Color)Application.Current.Resources["BoxContent"],
          CornerRadius = 2,
        };
        Grid.SetRow(cardContourShadow, 0);
        Grid.SetRowSpan(cardContourShadow, 4);

        // Both boxes span all four rows. The one-unit margin lets the BoxContent-colored box
        // behind show as a thin outline around the white card.
        var cardBackground = new BoxView()
        {
          BackgroundColor = Color.White,
          CornerRadius = 2,
          Margin = new Thickness(1)
        };
        Grid.SetRow(cardBackground, 0);
        Grid.SetRowSpan(cardBackground, 4);

        var noSeriesAvailableImage = new Image
        {
          Source = "box_no_series_available.png",
          WidthRequest = 36,
          HeightRequest = 36,
          HorizontalOptions = LayoutOptions.Center,
          VerticalOptions = LayoutOptions.End
        };
        Grid.SetRow(noSeriesAvailableImage, 0);

        var tile = new Label
        {
          Margin = new Thickness(16, 0),
          TextColor = (Color)Application.Current.Resources["Title"],
          Text = Strings.Strings.BoxNoCollectionsTitle,
          FontSize = 16,
          FontAttributes = FontAttributes.Bold,
          HorizontalTextAlignment = TextAlignment.Center
        };
        tile.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
        Grid.SetRow(tile, 1);

        var subtitle = new Label
        {
          Margin = new Thickness(10, 0),
          TextColor = (Color)Application.Current.Resources["Subtitle"],
          Text = Strings.Strings.BoxNoCollectionsDescription,
          HorizontalTextAlignment = TextAlignment.Center
        };
        Grid.SetRow(subtitle, 2);

        var exploreButton = new Button
        {
          Margin = new Thickness(20, 0),
          WidthRequest = 300,
          HeightRequest = 36,
          VerticalOptions = LayoutOptions.Start,
          TextColor = (Color)Application.Current.Resources["BoxContent"],
          Text = Strings.Strings.ExploreCollections,
          Command = ViewModel.NavigateToBoxEditionsCommand
        };
        // Matches the medium-font helpers below: a medium font family on Android and no bold
        // elsewhere.
        if (Device.RuntimePlatform == Device.Android)
          exploreButton.FontFamily = "sans-serif-medium";
        else
          exploreButton.FontAttributes = FontAttributes.None;
        Grid.SetRow(exploreButton, 3);

        // Rows hold, in order: the 56-high image, the title, the subtitle and the 52-high explore
        // button.
        noAvailableCollectionsView = new Grid { RowSpacing = 10 };
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = 56 });
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = 52 });

        noAvailableCollectionsView.Children.Add(cardContourShadow);
        noAvailableCollectionsView.Children.Add(cardBackground);
        noAvailableCollectionsView.Children.Add(noSeriesAvailableImage);
        noAvailableCollectionsView.Children.Add(tile);
        noAvailableCollectionsView.Children.Add(subtitle);
        noAvailableCollectionsView.Children.Add(exploreButton);
      }

      // noAvailableCollectionsView is the only Grid ever placed in mainContent, so this type test
      // shows whether it is already displayed and avoids reassigning the same content.
      if (!(mainContent.Content is Grid))
      {
        mainContent.Content = noAvailableCollectionsView;
      }
    }

    void SetAvailableCollectionsState()
    {
      if (availableCollectionsState == null)
      {
        var addBoxCollectionsButton = new AddBoxCollectionsButton
        {
          HeightRequest = 48,
          BackgroundColor = (Color)Application.Current.Resources["BoxContent"],
          Command = ViewModel.NavigateToBoxEditionsCommand
        };

        // Inner slot that SetAvailableCollectionsState fills with either emptyBox or
        // editionsInBox, depending on the count.
        availableCollectionsContent = new ContentView();

        availableCollectionsState = new StackLayout
        {
          Spacing = 16
        };
        availableCollectionsState.Children.Add(addBoxCollectionsButton);
        availableCollectionsState.Children.Add(availableCollectionsContent);
      }

      if (ViewModel.EditionsCount == 0)
      {
        if (emptyBox == null)
        {
          BuildEmptyBox();
        }

        availableCollectionsContent.Margin = new Thickness(0);
        availableCollectionsContent.Content = emptyBox;
      }
      else
      {
        if (editionsInBox == null)
        {
          BuildEditionRepeater();
        }

        // The negative top margin pulls the repeater 11 units up toward the add button, and 186
        // resets it to zero for the placeholders.
        availableCollectionsContent.Margin = new Thickness(0, -11, 0, 0);
        availableCollectionsContent.Content = editionsInBox;
      }

      // availableCollectionsState is the only StackLayout put into mainContent, so the type test
      // tells which state is shown.
      if (!(mainContent.Content is StackLayout))
      {
        mainContent.Content = availableCollectionsState;
      }
    }

    void BuildEmptyBox()
    {
      // The one-unit spacing and bottom padding leave the BoxDividerDark background exposed
      // between and below the two placeholder rows.
      emptyBox = new StackLayout
      {
        WidthRequest = 308,
        HorizontalOptions = LayoutOptions.Center,
        Margin = new Thickness(0, 0, 0, 10),
        Padding = new Thickness(0, 0, 0, 1),
        Spacing = 1,
        BackgroundColor = (Color)Application.Current.Resources["BoxDividerDark"],
      };

      emptyBox.Children.Add(new EmptyListItemView());
      emptyBox.Children.Add(new EmptyListItemView());
    }

    void BuildEditionRepeater()
    {
      editionsInBox = new StackLayout
      {
        Spacing = 0
      };

      // The "Editions" path has no explicit source, so it resolves through the binding context
      // this view inherits once it is attached under the control.
      editionsInBox.SetBinding(BindableLayout.ItemsSourceProperty, "Editions");

      // The template factory runs once per edition. Each item shows the remove icon and uses the
      // view model's commands as they were when the repeater was first built.
      BindableLayout.SetItemTemplate(editionsInBox, new DataTemplate(() => new BoxEditionItemView
      {
        ShowRemoveIcon = true,
        NavigateToEditionCommand = ViewModel.NavigateToEditionCommand,
        ChangeStatusCommand = ViewModel.RemoveEditionCommand
      }));
    }

    /// <summary>
    /// Creates three rows: a star content row holding the scroll view, an 82-high footer, and a
    /// bottom row whose height is bound to BottomSafeSpace. It ends by filling contentGrid,
    /// mainContent and nextStepButton, which SetContent relies on, so it must run before the first
    /// SetContent.
    /// </summary>
    private void InitializeComponent()
    {
      RowSpacing = 0;
      RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
      RowDefinitions.Add(new RowDefinition { Height = new GridLength(82) });
      var bottomSafeSpaceRow = new RowDefinition();
      bottomSafeSpaceRow.SetBinding(RowDefinition.HeightProperty, "BottomSafeSpace");
      RowDefinitions.Add(bottomSafeSpaceRow);

      var contentsStackLayout = new StackLayout
      {
        Spacing = 16,
        Padding = new Thickness(0, 16, 0, 0)
      };

      contentsStackLayout.Children.Add(new Label
      {
        FontSize = 28,
        Margin = new Thickness(16, 0, 16, 28),
        TextColor = Resource<Color>("Title"),
        Text = Translate("ChooseYourCollections"),
        FontFamily = MediumFontFamily,
        FontAttributes = MediumFontAttributes
      });

      var datesGrid = new Grid
      {
        WidthRequest = Resource<double>("MaxControlWidth"),
        HorizontalOptions = LayoutOptions.Center,
        Margin = new Thickness(16, 0, 16, -4),
        RowSpacing = 6
      };
      datesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      datesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      datesGrid.Children.Add(DateCaption("Closing", LayoutOptions.Fill), 0, 0);
      datesGrid.Children.Add(DateValue("ClosingDate", "BoxClosingDate", LayoutOptions.Fill), 0, 1);
      datesGrid.Children.Add(DateCaption("Charge", LayoutOptions.Center), 1, 0);
      datesGrid.Children.Add(DateValue("PaymentDate", "BoxPayment", LayoutOptions.Center), 1, 1);
      datesGrid.Children.Add(DateCaption("Shipping", LayoutOptions.End), 2, 0);
      datesGrid.Children.Add(DateValue("ShippingDate", "BoxShipping", LayoutOptions.End), 2, 1);
      contentsStackLayout.Children.Add(datesGrid);

      contentsStackLayout.Children.Add(new BoxView
      {
        HeightRequest = 1,
        BackgroundColor = Resource<Color>("BoxDividerDark")
      });

      var mainContentView = new ContentView
      {
        WidthRequest = Resource<double>("MaxControlWidth"),
        HorizontalOptions = LayoutOptions.Center,
        Margin = new Thickness(10, 0, 10, 10)
      };
      contentsStackLayout.Children.Add(mainContentView);

      var benefitsGrid = new Grid
      {
        WidthRequest = Resource<double>("MaxControlWidth"),
        HorizontalOptions = LayoutOptions.Center,
        ColumnSpacing = 0,
        RowSpacing = 18,
        Margin = new Thickness(0, 0, 0, 10)
      };
      benefitsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
      benefitsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      benefitsGrid.Children.Add(new Image { Source = ImageSource.FromFile("box_shipping_l.png") }, 0, 0);
      benefitsGrid.Children.Add(BenefitLabel("BoxSoothingMonthlyShipment", 86), 0, 1);
      benefitsGrid.Children.Add(new Image { Source = ImageSource.FromFile("box_safe_payment_l.png") }, 1, 0);
      benefitsGrid.Children.Add(BenefitLabel("BoxSoothingSecurePayment", PlatformValue(84d, 80d)), 1, 1);
      benefitsGrid.Children.Add(new Image { Source = ImageSource.FromFile("box_shipping_offer_l.png") }, 2, 0);
      benefitsGrid.Children.Add(BenefitLabel("BoxSoothingFreeShipping", PlatformValue(84d, 84d)), 2, 1);
      contentsStackLayout.Children.Add(benefitsGrid);

      contentsStackLayout.Children.Add(new Label
      {
        Margin = new Thickness(0, 0, 0, 30),
        Text = Translate("BoxShippingCost"),
        FontSize = 13,
        TextColor = Resource<Color>("BoxFreeShippingSoothing"),
        HorizontalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Center
      });

      var contentsScrollView = new ScrollView { Content = contentsStackLayout };
      Children.Add(contentsScrollView, 0, 0);

      var footerLayout = new AbsoluteLayout();

      footerLayout.Children.Add(
        new BoxView { BackgroundColor = Resource<Color>("BoxDividerDark") },
        new Rectangle(0, 0, 1, 1),
        AbsoluteLayoutFlags.WidthProportional);

      footerLayout.Children.Add(
        new Label
        {
          Margin = new Thickness(16, 0, 0, 0),
          FontSize = 16,
          TextColor = Resource<Color>("DefaultTextAlt"),
          Text = Translate("BoxCreationStep1")
        },
        PlatformValue(new Rectangle(0, 20, 1, -1), new Rectangle(0, 18, 1, -1)),
        AbsoluteLayoutFlags.WidthProportional);

      var selectedEditionsLabel = new Label
      {
        Margin = new Thickness(16, 0, 0, 0),
        FontSize = 13,
        TextColor = Resource<Color>("DefaultTextAlt")
      };
      selectedEditionsLabel.SetBinding(Label.TextProperty, "SelectedEditions");
      footerLayout.Children.Add(
        selectedEditionsLabel,
        PlatformValue(new Rectangle(0, 46, 1, -1), new Rectangle(0, 44, 1, -1)),
        AbsoluteLayoutFlags.WidthProportional);

      var button = new Button
      {
        Margin = new Thickness(0, 0, 16, 0),
        Text = Translate("Next"),
        TextColor = Color.White,
        BackgroundColor = Resource<Color>("HighlightRed"),
        Padding = new Thickness(20, 0),
        FontFamily = MediumFontFamily,
        FontAttributes = MediumFontAttributes
      };
      button.SetBinding(Button.CommandProperty, "NextStepCommand");
      button.SetBinding(IsEnabledProperty, new Binding(
        "EditionsCount",
        converter: Resource<IValueConverter>("IntUpperZeroToIsVisibilityConverter"),
        converterParameter: "true"));

      var enabledState = new VisualState
      {
        Name = "Enabled",
        Setters =
        {
          new Setter { Property = IsEnabledProperty, Value = true },
          new Setter { Property = Button.TextColorProperty, Value = Color.White },
          new Setter { Property = BackgroundColorProperty, Value = Resource<Color>("HighlightRed") }
        }
      };
      var disabledState = new VisualState
      {
        Name = "Disabled",
        Setters =
        {
          new Setter { Property = IsEnabledProperty, Value = false },
          new Setter { Property = Button.TextColorProperty, Value = Color.White },
          new Setter { Property = BackgroundColorProperty, Value = Resource<Color>("BoxCreationDisabled") }
        }
      };
      VisualStateManager.SetVisualStateGroups(button, new VisualStateGroupList
      {
        new VisualStateGroup
        {
          Name = "States",
          States = { enabledState, disabledState }
        }
      });

      footerLayout.Children.Add(button, new Rectangle(1, 0.5, -1, 50), AbsoluteLayoutFlags.PositionProportional);

      Children.Add(footerLayout, 0, 1);

      var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
      NameScope.SetNameScope(this, nameScope);
      nameScope.RegisterName("contentGrid", this);
      if (StyleId == null)
        StyleId = "contentGrid";
      nameScope.RegisterName("mainContent", mainContentView);
      if (mainContentView.StyleId == null)
        mainContentView.StyleId = "mainContent";
      nameScope.RegisterName("nextStepButton", button);
      if (button.StyleId == null)
        button.StyleId = "nextStepButton";

      this.contentGrid = this;
      this.mainContent = mainContentView;
      this.nextStepButton = button;
    }

    /// <summary>
    /// Null on iOS, leaving the platform's default font family, with bold supplied by
    /// MediumFontAttributes instead.
    /// </summary>
    private static string MediumFontFamily => PlatformValue<string>(null, "sans-serif-medium");

    private static FontAttributes MediumFontAttributes => PlatformValue(FontAttributes.Bold, FontAttributes.None);

    private static Label DateCaption(string textKey, LayoutOptions horizontalOptions)
    {
      return new Label
      {
        FontSize = 13,
        TextColor = Resource<Color>("DefaultText"),
        HorizontalOptions = horizontalOptions,
        Text = Translate(textKey)
      };
    }

    private static Label DateValue(string path, string colorKey, LayoutOptions horizontalOptions)
    {
      var label = new Label
      {
        FontSize = 22,
        TextColor = Resource<Color>(colorKey),
        HorizontalOptions = horizontalOptions,
        FontFamily = MediumFontFamily,
        FontAttributes = MediumFontAttributes
      };
      label.SetBinding(Label.TextProperty, path);
      return label;
    }

    private static Label BenefitLabel(string textKey, double widthRequest)
    {
      return new Label
      {
        WidthRequest = widthRequest,
        FontSize = 13,
        Text = Translate(textKey),
        TextColor = Resource<Color>("DefaultTextAlt"),
        HorizontalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Center
      };
    }

    /// <summary>
    /// Example: PlatformValue(84d, 80d) gives 84 on iOS and 80 on Android. Any other platform gets
    /// default(T), meaning 0 for a double and null for a string.
    /// </summary>
    private static T PlatformValue<T>(T iOS, T android)
    {
      switch (Device.RuntimePlatform)
      {
        case Device.iOS:
          return iOS;
        case Device.Android:
          return android;
        default:
          return default(T);
      }
    }

    private static T Resource<T>(string key)
    {
      // The stored value must be exactly of type T, since casting a boxed value type to any other
      // type throws.
      return (T)Application.Current.Resources[key];
    }

    private static string Translate(string key)
    {
      // Runs the translation markup extension directly with a null service provider to look up a
      // localized string outside XAML.
      return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
    }
  }
}
