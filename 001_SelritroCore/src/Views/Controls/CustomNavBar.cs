/*
 * Builds a navigation bar on an AbsoluteLayout. It holds a title label, a navigation icon button
 * at the left, a one-unit shadow line along the bottom, and on the right either image action
 * buttons or a single text action button, never both. Bindable properties feed OnPropertyChanged,
 * which sends each change to a handler that changes the child views directly. The first image
 * action must be set before the second. ColorMode restyles background, text, icons and press
 * effects, while TitleOpacityTo and ModeTo animate opacity and use CanPlayAnimation to cancel the
 * opposite animation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Common.CommonEnums;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class CustomNavBar : AbsoluteLayout
    {
        /// <summary>
        /// All properties are OneWay and have no change callbacks; OnPropertyChanged below matches
        /// their names and applies each new value to the child views.
        /// </summary>
        public static BindableProperty ColorModeProperty = BindableProperty.Create("ColorMode", typeof(ColorMode), typeof(CustomNavBar), ColorMode.Light, BindingMode.OneWay);
        public static BindableProperty NavigationIconProperty = BindableProperty.Create("NavigationIcon", typeof(NavBarBackIcon), typeof(CustomNavBar), NavBarBackIcon.Back, BindingMode.OneWay);
        public static BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(CustomNavBar), string.Empty, BindingMode.OneWay);
        public static BindableProperty FormattedTitleProperty = BindableProperty.Create("FormattedTitle", typeof(FormattedString), typeof(CustomNavBar), null, BindingMode.OneWay);
        /// <summary>
        /// Null means no override, so the platform alignment chosen in the constructor stays in
        /// place.
        /// </summary>
        public static BindableProperty TitleAlignmentProperty = BindableProperty.Create("TitleAlignment", typeof(TextAlignment?), typeof(CustomNavBar), null, BindingMode.OneWay);
        /// <summary>
        /// Read only inside BuildIcon when an action button is created, so changing it later does
        /// not recompute the title margin already applied.
        /// </summary>
        public static BindableProperty AdjustTitleToActionsProperty = BindableProperty.Create("AdjustTitleToActions", typeof(bool), typeof(CustomNavBar), true, BindingMode.OneWay);
        public static BindableProperty ShowShadowProperty = BindableProperty.Create("ShowShadow", typeof(bool), typeof(CustomNavBar), true, BindingMode.OneWay);
        /// <summary>
        /// A non-null icon creates or re-shows the first image action; the second icon cannot be
        /// set until the first exists.
        /// </summary>
        public static BindableProperty FirstActionIconProperty = BindableProperty.Create("FirstActionIcon", typeof(string), typeof(CustomNavBar), null, BindingMode.OneWay);
        public static BindableProperty SecondActionIconProperty = BindableProperty.Create("SecondActionIcon", typeof(string), typeof(CustomNavBar), null, BindingMode.OneWay);
        /// <summary>
        /// Setting this after any image action exists throws, and setting an image icon after this
        /// is non-null throws too.
        /// </summary>
        public static BindableProperty TextActionProperty = BindableProperty.Create("TextAction", typeof(string), typeof(CustomNavBar), null, BindingMode.OneWay);
        public static BindableProperty NavigationCommandProperty = BindableProperty.Create("NavigationCommand", typeof(ICommand), typeof(CustomNavBar), null, BindingMode.OneWay);
        public static BindableProperty FirstActionCommandProperty = BindableProperty.Create("FirstActionCommand", typeof(ICommand), typeof(CustomNavBar), null, BindingMode.OneWay);
        public static BindableProperty SecondActionCommandProperty = BindableProperty.Create("SecondActionCommand", typeof(ICommand), typeof(CustomNavBar), null, BindingMode.OneWay);
        public static BindableProperty TextActionCommandProperty = BindableProperty.Create("TextActionCommand", typeof(ICommand), typeof(CustomNavBar), null, BindingMode.OneWay);

        /// <summary>
        /// On iOS this margin is applied to both sides of the centered title; on Android only the
        /// left margin is fixed and the right one is 10.
        /// </summary>
        private const int DEFAULT_IOS_TITLE_MARGIN = 52;
        private const int DEFAULT_ANDROID_TITLE_LEFT_MARGIN = 71;
        /// <summary>
        /// Width and height of every icon button, height of the text action, and the unit used to
        /// shift earlier action buttons left.
        /// </summary>
        private const int ICON_SIZE = 40;

        /// <summary>
        /// On iOS, action buttons showing either of these sources get no extra 4-unit right margin
        /// in BuildIcon.
        /// </summary>
        private const string OPTIONS_ICON_LIGHT = "nav_options.png";
        private const string OPTIONS_ICON_DARK = "nav_options_dark.png";

        /// <summary>
        /// Duration in milliseconds of a complete fade over an opacity distance of 1; shorter fades
        /// are scaled down in proportion.
        /// </summary>
        public const uint VISIBILITY_ANIMATION_LENGTH = 250;

        /// <summary>
        /// Each name gets the target status or mode appended, giving two ids per kind, so the
        /// running opposite animation can be found and aborted.
        /// </summary>
        private const string TITLE_OPACITY_ANIMATION = "animateTitleOpacityTo";
        private const string BACKGROUND_COLOR_OPACITY_ANIMATION = "animateBackgroundColorOpacityTo";
        private const string MODE_ANIMATION = "animateModeTo";

        /// <summary>
        /// Created once; the title is later moved out of the bar and into textActionGrid if a text
        /// action is built.
        /// </summary>
        private readonly Label title;
        private readonly BoxView shadow;

        /// <summary>
        /// Null until the first image action is built, then list position equals action index (0
        /// first, 1 second); hidden buttons stay in the list rather than being removed.
        /// </summary>
        private List<ImageButton> actionButtons;
        /// <summary>
        /// Both are created together the first time TextAction becomes non-null and are kept
        /// afterwards, being hidden rather than removed.
        /// </summary>
        private Button textActionButton;
        private Grid textActionGrid;

        public CustomNavBar()
        {
            // Height and minimum height both come from CommonSettings, and the shadow position
            // below is derived from this value.
            HeightRequest = MinimumHeightRequest = CommonSettings.NavigationBarHeight;
            VerticalOptions = LayoutOptions.Start;
            BackgroundColor = Color.White;

            // The dark title color matches the default Light ColorMode; OnColorModeChanged
            // switches it later.
            title = new Label
            {
                TextColor = (Color)Application.Current.Resources["NavBarTitleDark"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                title.FontSize = 17;
                title.FontAttributes = FontAttributes.Bold;
                title.HorizontalTextAlignment = TextAlignment.Center;
                // The top margin equals TopSafeSpace so the title sits below the unsafe top area,
                // while 52 on each side keeps the centered text clear of the icons.
                title.Margin = new Thickness(DEFAULT_IOS_TITLE_MARGIN, CommonSettings.TopSafeSpace, DEFAULT_IOS_TITLE_MARGIN, 0);
            }
            else
            {
                title.FontSize = 20;
                title.FontFamily = "sans-serif-medium";
                title.Margin = new Thickness(DEFAULT_ANDROID_TITLE_LEFT_MARGIN, CommonSettings.TopSafeSpace, 10, 0);
            }
            // X 0 and width 1 (proportional) span the full bar, Y 0.5 (proportional) centers it
            // vertically, and height is the label's own size.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, .5, 1, AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

            // The command property still holds its default null here, so the button's command is
            // assigned later in OnPropertyChanged.
            NavigationButton = BuildIcon(GetNavigationIcon(), false, NavigationCommand);

            shadow = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)Application.Current.Resources["NavBarShadow"],
                IsVisible = true
            };
            // Y is absolute, so with a height of 56 the one-unit line is drawn at 55, the bottom
            // row; proportional width 1 makes it full width.
            AbsoluteLayout.SetLayoutBounds(shadow, new Rectangle(0, HeightRequest - 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(shadow, AbsoluteLayoutFlags.WidthProportional);

            // Later children draw on top, so the navigation button and shadow appear above the
            // title.
            Children.Add(title);
            Children.Add(NavigationButton);
            Children.Add(shadow);
        }

        public ImageButton NavigationButton { get; }

        /// <summary>
        /// Returns null until an image action has been built; after that element 0 stays in the
        /// list even when hidden.
        /// </summary>
        public ImageButton FirstActionButton
        {
            get
            {
                if (actionButtons == null)
                {
                    return null;
                }
                return actionButtons[0];
            }
        }

        public ColorMode ColorMode { get { return (ColorMode)GetValue(ColorModeProperty); } set { SetValue(ColorModeProperty, value); } }
        public NavBarBackIcon NavigationIcon { get { return (NavBarBackIcon)GetValue(NavigationIconProperty); } set { SetValue(NavigationIconProperty, value); } }
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        /// <summary>
        /// Not bindable: it reads and writes the label directly, the same value that the opacity
        /// animations change.
        /// </summary>
        public double TitleOpacity { get { return title.Opacity; } set { title.Opacity = value; } }
        public FormattedString FormattedTitle { get { return (FormattedString)GetValue(FormattedTitleProperty); } set { SetValue(FormattedTitleProperty, value); } }
        public TextAlignment? TitleAlignment { get { return (TextAlignment?)GetValue(TitleAlignmentProperty); } set { SetValue(TitleAlignmentProperty, value); } }
        public bool AdjustTitleToActions { get { return (bool)GetValue(AdjustTitleToActionsProperty); } set { SetValue(AdjustTitleToActionsProperty, value); } }
        public bool ShowShadow { get { return (bool)GetValue(ShowShadowProperty); } set { SetValue(ShowShadowProperty, value); } }
        public string FirstActionIcon { get { return (string)GetValue(FirstActionIconProperty); } set { SetValue(FirstActionIconProperty, value); } }
        public string SecondActionIcon { get { return (string)GetValue(SecondActionIconProperty); } set { SetValue(SecondActionIconProperty, value); } }
        public string TextAction { get { return (string)GetValue(TextActionProperty); } set { SetValue(TextActionProperty, value); } }
        public ICommand NavigationCommand { get { return (ICommand)GetValue(NavigationCommandProperty); } set { SetValue(NavigationCommandProperty, value); } }
        public ICommand FirstActionCommand { get { return (ICommand)GetValue(FirstActionCommandProperty); } set { SetValue(FirstActionCommandProperty, value); } }
        public ICommand SecondActionCommand { get { return (ICommand)GetValue(SecondActionCommandProperty); } set { SetValue(SecondActionCommandProperty, value); } }
        public ICommand TextActionCommand { get { return (ICommand)GetValue(TextActionCommandProperty); } set { SetValue(TextActionCommandProperty, value); } }

        public void TitleOpacityTo(OpacityStatus status)
        {
            // The id includes the target status, and contraryId names the animation toward the
            // other status, which CanPlayAnimation aborts.
            string id = TITLE_OPACITY_ANIMATION + status.ToString();
            string contraryId = TITLE_OPACITY_ANIMATION + (status == OpacityStatus.Opaque ? OpacityStatus.Transparent : OpacityStatus.Opaque).ToString();
            // The enum's integer value is used directly as the target opacity.
            double opacity = (int)status;

            // Nothing happens if the title is already at the target or the same fade is already
            // running, so repeated calls do not restart it.
            if (title.Opacity != opacity && CanPlayAnimation(title, id, contraryId))
            {
                // Duration scales with the remaining distance: going from 0.4 to a target of 1
                // gives 250 × 0.6 = 150 ms.
                uint length = (uint)(VISIBILITY_ANIMATION_LENGTH * Math.Abs(title.Opacity - opacity));
                // Owned by the title, so the fade is tracked apart from ModeTo's animation, which
                // is owned by the bar itself.
                new Animation(value => title.Opacity = value, title.Opacity, opacity)
                    .Commit(title, id, rate: 16, length: length, easing: Easing.CubicInOut);
            }
        }

        /// <summary>
        /// Full targets the Opaque value and Lite the Transparent value, applied to both the title
        /// opacity and the background color's alpha.
        /// </summary>
        public void ModeTo(NavBarMode mode)
        {
            string id = MODE_ANIMATION + mode.ToString();
            string contraryId = MODE_ANIMATION + (mode == NavBarMode.Full ? NavBarMode.Lite : NavBarMode.Full).ToString();
            int opacityStatus = mode == NavBarMode.Full ? (int)OpacityStatus.Opaque : (int)OpacityStatus.Transparent;
            double opacity = opacityStatus;

            // Runs if either the title opacity or the background alpha is off target; the two
            // values are compared separately.
            if (title.Opacity != opacity || BackgroundColor.A != opacity)
            {
                if (CanPlayAnimation(this, id, contraryId))
                {
                    #region Title
                    // The length depends only on the title's distance: a title at 0.25 heading to
                    // 1 gives 400 × 0.75 = 300 ms.
                    uint titleLength = (uint)(400 * Math.Abs(title.Opacity - opacity));
                    #endregion

                    #region Easing
                    Easing easing = Easing.CubicInOut;
                    #endregion

                    #region ANIMATION
                    Animation animation = new Animation();
                    // The title fades during the first 62.5% of the run (250 ms of 400), while the
                    // background runs the whole time.
                    animation.Add(0, 0.625, new Animation(value => title.Opacity = value, title.Opacity, opacity));
                    animation.Add(0, 1, new Animation(value =>
                    {
                        // Each tick rebuilds the color from the current RGB with the new alpha, so
                        // only transparency changes.
                        BackgroundColor = Color.FromRgba(BackgroundColor.R, BackgroundColor.G, BackgroundColor.B, value);
                    }, BackgroundColor.A, opacity));
                    animation.Commit(this, id, rate: 16, length: titleLength, easing: easing);
                    #endregion
                }
            }
        }

        /// <summary>
        /// Each matched branch pushes a bindable value onto the child views; only names not matched
        /// here reach the base implementation.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == ColorModeProperty.PropertyName)
            {
                OnColorModeChanged();
            }
            else if (propertyName == NavigationIconProperty.PropertyName)
            {
                // Re-reads ColorMode too, so the icon file always matches both the icon kind and
                // the color mode.
                NavigationButton.Source = GetNavigationIcon();
            }
            else if (propertyName == TitleProperty.PropertyName)
            {
                title.Text = Title;
            }
            else if (propertyName == FormattedTitleProperty.PropertyName)
            {
                title.FormattedText = FormattedTitle;
            }
            else if (propertyName == TitleAlignmentProperty.PropertyName)
            {
                // A null alignment is ignored, leaving whatever alignment the title already has.
                if (TitleAlignment != null)
                {
                    title.HorizontalTextAlignment = TitleAlignment.GetValueOrDefault();
                }
            }
            else if (propertyName == FirstActionIconProperty.PropertyName)
            {
                // The matching command is passed along so a button built now also picks up a
                // command that was set earlier.
                OnActionIconChanged(0, FirstActionIcon, FirstActionCommand);
            }
            else if (propertyName == SecondActionIconProperty.PropertyName)
            {
                OnActionIconChanged(1, SecondActionIcon, SecondActionCommand);
            }
            else if (propertyName == TextActionProperty.PropertyName)
            {
                OnTextActionChanged();
            }
            else if (propertyName == FirstActionCommandProperty.PropertyName && FirstActionCommand != null)
            {
                OnActionCommandChanged(0, FirstActionCommand);
            }
            else if (propertyName == SecondActionCommandProperty.PropertyName && SecondActionCommand != null)
            {
                OnActionCommandChanged(1, SecondActionCommand);
            }
            else if (propertyName == TextActionCommandProperty.PropertyName && TextActionCommand != null)
            {
                // The text button may not exist yet; OnTextActionChanged applies TextActionCommand
                // when it builds it.
                if (textActionButton != null)
                {
                    textActionButton.Command = TextActionCommand;
                }
            }
            else if (propertyName == NavigationCommandProperty.PropertyName && NavigationCommand != null)
            {
                NavigationButton.Command = NavigationCommand;
            }
            else if (propertyName == ShowShadowProperty.PropertyName)
            {
                shadow.IsVisible = ShowShadow;
            }
            else
            {
                base.OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Shows, hides or creates the image action at index, keeping earlier actions shifted left
        /// of later ones and the title margin clear of them.
        /// </summary>
        private void OnActionIconChanged(int index, string icon, ICommand command)
        {
            if (TextAction != null)
            {
                throw new Exception("The image actions can't be set if the text action has already been set.");
            }

            // Enforces order: index 1 with no list throws, and with a list holding Count buttons
            // any index above Count throws, so only existing slots or the next free one are
            // allowed.
            if (actionButtons == null && index > 0 || actionButtons != null && actionButtons.Count < index)
            {
                throw new Exception("An action of the CustomNavBar cannot be set without setting its previous one.");
            }

            // A null icon clears and hides an existing button but keeps it in the list and layout,
            // so indexes and the shifted margins of other buttons stay the same.
            if (icon == null)
            {
                if (actionButtons != null && actionButtons.Count > index)
                {
                    ImageButton currentActionButton = actionButtons[index];
                    currentActionButton.Source = null;
                    currentActionButton.IsVisible = false;
                }
            }
            else
            {
                // The order check ensures index equals Count here, so the new button is appended
                // exactly at position index.
                if (actionButtons == null || actionButtons.Count <= index)
                {
                    // BuildIcon runs before the new button is added to the list, so its title
                    // margin loop adds up the older buttons plus the new one.
                    ImageButton actionButton = BuildIcon(icon, true, command);
                    if (actionButtons == null)
                        actionButtons = new List<ImageButton>();
                    actionButtons.Add(actionButton);
                    Children.Add(actionButtons[index]);

                    // Each earlier button's right margin and bounds width grow by the new button's
                    // space. On Android with a 4-unit margin that is 44, so the first button goes
                    // from margin 4 and width 44 to margin 48 and width 88, sitting left of the
                    // new one.
                    if (index > 0)
                    {
                        double buttonRightMargin = ICON_SIZE + actionButton.Margin.HorizontalThickness;
                        for (int auxIndex = 0; auxIndex < index; auxIndex++)
                        {
                            ImageButton auxActionButton = actionButtons[auxIndex];
                            auxActionButton.Margin = new Thickness(auxActionButton.Margin.Left, auxActionButton.Margin.Top, auxActionButton.Margin.Right + buttonRightMargin, auxActionButton.Margin.Bottom);
                            Rectangle auxActionButtonBounds = AbsoluteLayout.GetLayoutBounds(auxActionButton);
                            auxActionButtonBounds.Width += buttonRightMargin;
                            AbsoluteLayout.SetLayoutBounds(auxActionButton, auxActionButtonBounds);
                        }
                    }
                }
                else
                {
                    // Reuses the hidden button; its command and the earlier buttons' offsets are
                    // left unchanged.
                    ImageButton actionButton = actionButtons[index];
                    actionButton.Source = icon;
                    if (!actionButton.IsVisible)
                    {
                        actionButton.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only updates buttons that already exist; a command set before its button exists is
        /// applied when OnActionIconChanged builds it.
        /// </summary>
        private void OnActionCommandChanged(int index, ICommand command)
        {
            if (actionButtons != null && actionButtons.Count > index)
            {
                actionButtons[index].Command = command;
            }
        }

        private void OnTextActionChanged()
        {
            // Any non-null list blocks a text action, even if every image button is hidden.
            if (actionButtons != null)
            {
                throw new Exception("The text action can't be set if an image action has already been set.");
            }

            // When the button exists the title lives inside textActionGrid, so the iOS margin here
            // is relative to the grid.
            if (TextAction == null)
            {
                textActionButton.IsVisible = false;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    title.Margin = new Thickness(0, 0, 42, 0);
                }
                return;
            }

            // The first non-null text builds the button and grid, which moves the title into the
            // grid, then applies any command set earlier.
            if (textActionButton == null)
            {
                BuildTextButton(TextAction);
                if (TextActionCommand != null)
                {
                    textActionButton.Command = TextActionCommand;
                }
                return;
            }

            // Later texts reuse the button; re-showing it resets the title margin that the hide
            // branch set on iOS.
            textActionButton.Text = TextAction;
            if (!textActionButton.IsVisible)
            {
                textActionButton.IsVisible = true;
                title.Margin = new Thickness(0);
            }
        }

        /// <summary>
        /// Light clears the press effects and Dark adds ripple effects. Only one of the text button
        /// or the action buttons can exist, so the else-if covers whichever is present.
        /// </summary>
        private void OnColorModeChanged()
        {
            if (ColorMode == ColorMode.Light)
            {
                BackgroundColor = Color.White;
                title.TextColor = (Color)Application.Current.Resources["NavBarTitleDark"];
                // The navigation icon file depends on ColorMode, so it is reloaded in both
                // branches.
                NavigationButton.Source = GetNavigationIcon();
                NavigationButton.Effects.Clear();

                if (textActionButton != null)
                {
                    textActionButton.TextColor = (Color)Application.Current.Resources["NavBarActionTextDark"];
                    textActionButton.Effects.Clear();
                }
                else if (actionButtons != null)
                {
                    foreach (ImageButton actionButton in actionButtons)
                    {
                        actionButton.Effects.Clear();
                    }
                }
            }
            else
            {
                BackgroundColor = (Color)Application.Current.Resources["SelritroBlue"];
                title.TextColor = Color.White;
                NavigationButton.Source = GetNavigationIcon();
                NavigationButton.Effects.Add(new ButtonPressEffect { RippleShape = RippleShape.CircleLight });

                if (textActionButton != null)
                {
                    textActionButton.TextColor = Color.White;
                    textActionButton.Effects.Add(new ButtonPressEffect { RippleShape = RippleShape.RectangleLight });
                }
                else if (actionButtons != null)
                {
                    foreach (ImageButton actionButton in actionButtons)
                    {
                        actionButton.Effects.Add(new ButtonPressEffect { RippleShape = RippleShape.CircleLight });
                    }
                }
            }
        }

        /// <summary>
        /// Creates a 40×40 icon button and positions it: navigation at a fixed left offset, actions
        /// pinned to the right edge. For actions it also widens the title's right margin when
        /// AdjustTitleToActions is true.
        /// </summary>
        private ImageButton BuildIcon(string source, bool isAction, ICommand command)
        {
            ImageButton button = new ImageButton
            {
                Source = source,
                HeightRequest = ICON_SIZE,
                WidthRequest = ICON_SIZE,
                Padding = new Thickness(11, 11)
            };
            if (command != null)
            {
                button.Command = command;
            }

            // Only Dark adds a ripple; later changes go through OnColorModeChanged.
            if (ColorMode == ColorMode.Dark)
            {
                button.Effects.Add(new ButtonPressEffect { RippleShape = RippleShape.CircleLight });
            }

            // Icons sit just below the safe area: with a TopSafeSpace of 20, Y is 22 on iOS and 28
            // elsewhere.
            double yPosition = (Device.RuntimePlatform == Device.iOS ? 2 : 8) + CommonSettings.TopSafeSpace;
            if (!isAction)
            {
                double xPosition = Device.RuntimePlatform == Device.iOS ? 4 : 8;
                AbsoluteLayout.SetLayoutBounds(button, new Rectangle(xPosition, yPosition, ICON_SIZE, ICON_SIZE));
            }
            else
            {
                double additionalRightMargin = 0;

                // Android always adds 4 units of right spacing; iOS adds it except for the two
                // options icons.
                if (Device.RuntimePlatform == Device.Android || (source != OPTIONS_ICON_LIGHT && source != OPTIONS_ICON_DARK))
                {
                    additionalRightMargin = 4;
                    button.Margin = new Thickness(0, 0, additionalRightMargin, 0);
                }

                // XProportional with X 1 puts the button's right edge at the bar's right edge, and
                // the width includes the extra spacing, so 40 + 4 = 44.
                AbsoluteLayout.SetLayoutBounds(button, new Rectangle(1, yPosition, ICON_SIZE + additionalRightMargin, ICON_SIZE));
                AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.XProportional);

                if (AdjustTitleToActions)
                {
                    // Sums the new button's space, each existing button's 40 plus its margins, and
                    // a platform gap. For a second Android action: 44 + 44 + 16 = 104.
                    double titleMargin = ICON_SIZE + additionalRightMargin;
                    if (actionButtons != null)
                    {
                        foreach (ImageButton actionButton in actionButtons)
                        {
                            titleMargin += ICON_SIZE + actionButton.Margin.HorizontalThickness;
                        }
                    }
                    titleMargin += Device.RuntimePlatform == Device.iOS ? 8 : 16;
                    title.Margin = new Thickness(title.Margin.Left, title.Margin.Top, titleMargin, title.Margin.Bottom);
                }
            }

            return button;
        }

        /// <summary>
        /// Builds the text button and then the grid that holds it beside the title; the initial
        /// padding is replaced by the platform values below.
        /// </summary>
        private void BuildTextButton(string actionText)
        {
            textActionButton = new Button
            {
                HeightRequest = ICON_SIZE,
                Padding = new Thickness(12, 0),
                Text = actionText
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                textActionButton.Padding = new Thickness(12, 0);
                textActionButton.FontSize = 15;
                textActionButton.FontAttributes = FontAttributes.Bold;
            }
            else
            {
                textActionButton.Padding = new Thickness(16, 0);
                textActionButton.FontSize = 14;
                textActionButton.FontFamily = "sans-serif-medium";
            }

            // Matches the current ColorMode at creation time; later changes are handled by
            // OnColorModeChanged.
            if (ColorMode == ColorMode.Dark)
            {
                textActionButton.Effects.Add(new ButtonPressEffect { RippleShape = RippleShape.RectangleLight });
                textActionButton.TextColor = Color.White;
            }
            else
            {
                textActionButton.TextColor = (Color)Application.Current.Resources["NavBarActionTextDark"];
            }

            BuildTextActionGrid();
        }

        private void BuildTextActionGrid()
        {
            // The grid takes the title's platform left margin and the safe-area top offset. Its
            // star column gives the title the remaining width and its auto column fits the button,
            // with 10 units between them.
            textActionGrid = new Grid
            {
                HeightRequest = ICON_SIZE,
                Margin = new Thickness(Device.RuntimePlatform == Device.iOS ? DEFAULT_IOS_TITLE_MARGIN : DEFAULT_ANDROID_TITLE_LEFT_MARGIN, CommonSettings.TopSafeSpace, 0, 0),
                ColumnSpacing = 10
            };
            textActionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            textActionGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The title is moved out of the bar into the grid, and its own margin is zeroed
            // because the grid now supplies the offsets.
            Children.Remove(title);
            title.Margin = new Thickness(0);
            title.VerticalTextAlignment = TextAlignment.Center;
            Grid.SetColumn(title, 0);
            textActionGrid.Children.Add(title);
            Grid.SetColumn(textActionButton, 1);
            textActionGrid.Children.Add(textActionButton);

            // Vertically centered and full width, with a height of 40 plus TopSafeSpace so the
            // content lines up below the safe area.
            AbsoluteLayout.SetLayoutBounds(textActionGrid, new Rectangle(0, .5, 1, ICON_SIZE + CommonSettings.TopSafeSpace));
            AbsoluteLayout.SetLayoutFlags(textActionGrid, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);
            // Inserted at index 0 so the navigation button and shadow still draw above it.
            Children.Insert(0, textActionGrid);
        }

        /// <summary>
        /// Picks the file from ColorMode and NavigationIcon; Menu uses the same file in both modes,
        /// and any value other than Close or Menu gives the back icon.
        /// </summary>
        private string GetNavigationIcon()
        {
            return ColorMode == ColorMode.Light ? 
                NavigationIcon == NavBarBackIcon.Close ? "nav_close.png" : (NavigationIcon == NavBarBackIcon.Menu ? "ic_menu.png" : "nav_back_dark.png") :
                NavigationIcon == NavBarBackIcon.Close ? "nav_close_dark.png" : (NavigationIcon == NavBarBackIcon.Menu ? "ic_menu.png" : "nav_back.png");
        }

        /// <summary>
        /// Returns false if this exact animation is already running. Otherwise it aborts the
        /// opposite one so the new animation starts from the current value instead of competing
        /// with it.
        /// </summary>
        private bool CanPlayAnimation(IAnimatable owner, string id, string contraryId)
        {
            if (owner.AnimationIsRunning(id))
            {
                return false;
            }

            owner.AbortAnimation(contraryId);
            return true;
        }
    }
}
