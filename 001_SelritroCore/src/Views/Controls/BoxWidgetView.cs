/*
 * Renders a tappable 70-unit-high card that summarises a box's status: a bordered background, an
 * icon on the left, a title and a description line, and a forward arrow on the right. The
 * constructor builds and positions every child once. After that, only OnBoxInfoChanged changes
 * them, switching the icon, texts and description styling by the summary's Status. The summary is
 * not read from the binding context; it is pulled from the shared locator's DiscoverViewModel
 * whenever the binding context changes. Taps anywhere on the card run ActionCommand.
 */
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class BoxWidgetView : AbsoluteLayout
    {
        /// <summary>
        /// Setting BoxInfo triggers OnBoxInfoChanged, which is the only place the card's content is
        /// filled in.
        /// </summary>
        public static readonly BindableProperty BoxInfoProperty =
            BindableProperty.Create("BoxInfo", typeof(Models.BoxStatusSummary), typeof(BoxWidgetView), null, BindingMode.OneWay, null, OnBoxInfoChanged);
        public static readonly BindableProperty ActionCommandProperty =
                BindableProperty.Create("ActionCommand", typeof(Command), typeof(BoxWidgetView));

        /// <summary>
        /// This is the icon's width and height; the icon's layout box adds its 16-unit left margin,
        /// giving 52 × 36.
        /// </summary>
        const int ICON_SIZE = 36;

        private readonly BoxView borderBox, backgroundBox;
        private readonly Label title, description;
        private readonly Image icon, arrow;

        public BoxWidgetView()
        {
            icon = new Image
            {
                WidthRequest = ICON_SIZE,
                HeightRequest = ICON_SIZE,
                Margin = new Thickness(16, 0, 0, 0),
                InputTransparent = true
            };

            // X and size are absolute while Y is proportional, so y 0.5 centres the icon
            // vertically, and the width 36 + 16 leaves room for the left margin.
            AbsoluteLayout.SetLayoutBounds(icon, new Rectangle(0, 0.5, ICON_SIZE + 16, ICON_SIZE));
            AbsoluteLayout.SetLayoutFlags(icon, AbsoluteLayoutFlags.YProportional);

            arrow = new Image
            {
                WidthRequest = 7,
                HeightRequest = 12,
                Margin = new Thickness(0, 0, 14, 0),
                Source = "forwardArrow.png",
                InputTransparent = true
            };

            // PositionProportional with x 1 and y 0.5 pins the arrow to the right edge, vertically
            // centred; width 21 is the 7-unit image plus its 14-unit right margin.
            AbsoluteLayout.SetLayoutBounds(arrow, new Rectangle(1, 0.5, 21, 12));
            AbsoluteLayout.SetLayoutFlags(arrow, AbsoluteLayoutFlags.PositionProportional);

            // The 68 left margin clears the 52-unit icon box plus a 16 gap, and the 29 right
            // margin clears the 21-unit arrow box plus 8, so long titles truncate before
            // overlapping either.
            title = new Label
            {
                Margin = new Thickness(68, 0, 29, 0),
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Title"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                InputTransparent = true
            };

            // WidthProportional with width 1 spans the full width, and the top offset is absolute
            // and differs per platform (12 on Android, 14 elsewhere); the description sits 24
            // units lower, at 36 or 38.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, (Device.RuntimePlatform == "Android" ? 12 : 14), 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            description = new Label
            {
                Margin = new Thickness(68, 0, 29, 0),
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Subtitle"],
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                InputTransparent = true
            };

            AbsoluteLayout.SetLayoutBounds(description, new Rectangle(0, (Device.RuntimePlatform == "Android" ? 36 : 38), 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(description, AbsoluteLayoutFlags.WidthProportional);

            // This grey box fills the whole card; the white box drawn over it is inset by a 1-unit
            // margin, so only a 1-unit grey outline stays visible.
            borderBox = new BoxView
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["CoverBackGrey"],
                CornerRadius = 2,
                InputTransparent = true
            };
            AbsoluteLayout.SetLayoutBounds(borderBox, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(borderBox, AbsoluteLayoutFlags.SizeProportional);

            backgroundBox = new BoxView
            {
                BackgroundColor = Color.White,
                CornerRadius = 2,
                Margin = new Thickness(1),
                InputTransparent = true
            };
            AbsoluteLayout.SetLayoutBounds(backgroundBox, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(backgroundBox, AbsoluteLayoutFlags.SizeProportional);
            
            HeightRequest = 70;
            Padding = new Thickness(16, 10, 16, 5);

            // Every child is InputTransparent, so taps fall through to this recognizer, which
            // executes ActionCommand with a null parameter and does nothing when no command is
            // set.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => ActionCommand?.Execute(null)) });

            // The add order sets the stacking: the border first, then the white fill, then the
            // texts, icon and arrow drawn on top.
            Children.Add(borderBox);
            Children.Add(backgroundBox);
            Children.Add(title);
            Children.Add(description);
            Children.Add(icon);
            Children.Add(arrow);
        }

        public Models.BoxStatusSummary BoxInfo
        {
            get => (Models.BoxStatusSummary)GetValue(BoxInfoProperty);
            set => SetValue(BoxInfoProperty, value);
        }

        public Command ActionCommand
        {
            get => (Command)GetValue(ActionCommandProperty);
            set => SetValue(ActionCommandProperty, value);
        }

        /// <summary>
        /// This ignores the new BindingContext's contents and reloads the summary from the
        /// locator's DiscoverViewModel on every call.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            BoxInfo = ViewModelLocator.Instance.DiscoverViewModel.BoxStatus;

            base.OnBindingContextChanged();
        }

        /// <summary>
        /// A null summary leaves whatever the previous call displayed, and a Status not covered by
        /// the cases below also leaves the view unchanged.
        /// </summary>
        static void OnBoxInfoChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                var control = (BoxWidgetView)bindable;
                var info = (Models.BoxStatusSummary)newValue;

                switch (info.Status)
                {
                    case Common.CommonEnums.BoxSummaryStatus.Active:
                        control.icon.Source = "box_w_active.png";
                        control.title.Text = $"{Strings.Strings.BoxFrom} {info.Month}";
                        // The description wording depends on the count: 0 picks the empty text, 1
                        // picks the singular text, and any other value, for example 3, is
                        // formatted into BoxFromDescription.
                        if (info.ComicCount == 0)
                        {
                            control.description.Text = Strings.Strings.BoxFromDescriptionEmpty;
                        }
                        else if (info.ComicCount == 1)
                        {
                            control.description.Text = Strings.Strings.BoxFromDescriptionSingle;
                        }
                        else
                        {
                            control.description.Text = string.Format(Strings.Strings.BoxFromDescription, info.ComicCount);
                        }
                        // The description label is shared across states and NotCreated makes it
                        // red and emphasised, so each other branch restores the Subtitle colour
                        // and plain weight.
                        control.description.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Subtitle"];
                        // Android expresses emphasis through the font family and other platforms
                        // through FontAttributes, so only the property that platform uses is
                        // reset.
                        if (Device.RuntimePlatform == "Android")
                        {
                            control.description.FontFamily = null;
                        }
                        else
                        {
                            control.description.FontAttributes = FontAttributes.None;
                        }
                        break;
                    case Common.CommonEnums.BoxSummaryStatus.Ready:
                        control.icon.Source = "box_w_ready_to_ship.png";
                        control.title.Text = Strings.Strings.BoxIsReady;
                        // When ShowCoronavirusInfo is set, a fixed text replaces the shipping
                        // message; otherwise the ready text is followed by
                        // FormattedShippingDate(false).
                        control.description.Text = info.ShowCoronavirusInfo ? "¡Échale un vistazo!" : $"{Strings.Strings.BoxIsReadyDescription} {info.FormattedShippingDate(false)}";
                        control.description.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Subtitle"];
                        if (Device.RuntimePlatform == "Android")
                        {
                            control.description.FontFamily = null;
                        }
                        else
                        {
                            control.description.FontAttributes = FontAttributes.None;
                        }
                        break;
                    case Common.CommonEnums.BoxSummaryStatus.NotCreated:
                        control.icon.Source = "box_w_inactive.png";
                        control.title.Text = Strings.Strings.CreateYourBoxEmphasize;
                        control.description.Text = Strings.Strings.CreateYourBoxDescription;
                        // This is the only state with a highlighted description: red colour, plus
                        // the medium font on Android or bold elsewhere.
                        control.description.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["HighlightRed"];
                        if (Device.RuntimePlatform == "Android")
                        {
                            control.description.FontFamily = "sans-serif-medium";
                        }
                        else
                        {
                            control.description.FontAttributes = FontAttributes.Bold;
                        }
                        break;
                    case Common.CommonEnums.BoxSummaryStatus.ErrorPayment:
                        control.icon.Source = "box_w_payment_error.png";
                        control.title.Text = Strings.Strings.BoxSomethingWrong;
                        control.description.Text = Strings.Strings.ProblemWithPayment;
                        control.description.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Subtitle"];
                        if (Device.RuntimePlatform == "Android")
                        {
                            control.description.FontFamily = null;
                        }
                        else
                        {
                            control.description.FontAttributes = FontAttributes.None;
                        }
                        break;
                }
            }
        }
    }
}
