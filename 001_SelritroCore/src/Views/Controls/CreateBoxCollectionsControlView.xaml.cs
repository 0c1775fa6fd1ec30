using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
  public partial class CreateBoxCollectionsControlView : Grid
  {
    Grid noAvailableCollectionsView;
    StackLayout availableCollectionsState;
    ContentView availableCollectionsContent;
    StackLayout emptyBox;
    StackLayout editionsInBox;

    CreateBoxViewModel ViewModel => (CreateBoxViewModel)BindingContext;

    public CreateBoxCollectionsControlView()
    {
      // The binding context must be set before InitializeComponent and SetContent, since both read
      // ViewModel.
      BindingContext = ViewModelLocator.Instance.CreateBoxViewModel;

      InitializeComponent();

      // The binding's source is the view model itself, so each change to its EditionsCount reaches
      // OnEditionsCount and rebuilds the content.
      SetBinding(EditionsCountProperty, new Binding(nameof(ViewModel.EditionsCount), source: BindingContext));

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
      // The no-collections card shows only when the user has no box editions at all and the box is
      // empty; with box editions but zero in the box, the add button and the empty placeholder
      // rows show instead.
      if (!ViewModel.MyBox.Properties.UserHasBoxEditions && ViewModel.EditionsCount == 0)
      {
        SetNoAvailableCollectionsView();
      }
      else
      {
        SetAvailableCollectionsState();
      }

      // Runs on every count change, so the next-step button stays enabled only while EditionsCount
      // is above zero, including zero after the last removal.
      VisualStateManager.GoToState(nextStepButton, EditionsCount > 0 ? "Enabled" : "Disabled");
    }

    void SetNoAvailableCollectionsView()
    {
      // The card is built once and reused on later switches back to this state.
      if (noAvailableCollectionsView == null)
      {
        // The shadow and background both span all four rows; the one-unit margin on the background
        // lets the shadow color show as a contour around it.
        var cardContourShadow = new BoxView()
        {
          BackgroundColor = (Color)Application.Current.Resources["BoxContent"],
          CornerRadius = 2,
        };
        Grid.SetRow(cardContourShadow, 0);
        Grid.SetRowSpan(cardContourShadow, 4);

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
        if (Device.RuntimePlatform == Device.Android)
          exploreButton.FontFamily = "sans-serif-medium";
        else
          exploreButton.FontAttributes = FontAttributes.None;
        Grid.SetRow(exploreButton, 3);

        noAvailableCollectionsView = new Grid { RowSpacing = 10 };
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = 56 });
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Four rows: the image, the title and the subtitle (auto height), and the explore button.
        noAvailableCollectionsView.RowDefinitions.Add(new RowDefinition { Height = 52 });

        noAvailableCollectionsView.Children.Add(cardContourShadow);
        noAvailableCollectionsView.Children.Add(cardBackground);
        noAvailableCollectionsView.Children.Add(noSeriesAvailableImage);
        noAvailableCollectionsView.Children.Add(tile);
        noAvailableCollectionsView.Children.Add(subtitle);
        noAvailableCollectionsView.Children.Add(exploreButton);
      }

      // Only a content of type Grid marks the no-collections card as showing; the available state
      // is a StackLayout, so the type check tells which of the two cached views is in place and
      // avoids reassigning it.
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

        // The negative top margin pulls the edition list 11 units up under the add button; the
        // empty placeholder keeps a zero margin.
        availableCollectionsContent.Margin = new Thickness(0, -11, 0, 0);
        availableCollectionsContent.Content = editionsInBox;
      }

      // A StackLayout content means the available state is already shown; the inner content was
      // swapped above, so only the outer view needs setting when coming from the Grid card.
      if (!(mainContent.Content is StackLayout))
      {
        mainContent.Content = availableCollectionsState;
      }
    }

    void BuildEmptyBox()
    {
      // The dark background shows through the one-unit spacing and bottom padding, so it draws
      // divider lines between and below the two placeholder rows.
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

      // The path is relative, so the items come from the inherited binding context, the same view
      // model.
      editionsInBox.SetBinding(BindableLayout.ItemsSourceProperty, "Editions");

      // Every generated row removes its edition through RemoveEditionCommand; ShowRemoveIcon shows
      // the control for it.
      BindableLayout.SetItemTemplate(editionsInBox, new DataTemplate(() => new BoxEditionItemView
      {
        ShowRemoveIcon = true,
        NavigateToEditionCommand = ViewModel.NavigateToEditionCommand,
        ChangeStatusCommand = ViewModel.RemoveEditionCommand
      }));
    }
  }
}
