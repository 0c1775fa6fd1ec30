using System.Collections.Generic;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Tappable card on the series page for the monthly box: status icon, title, description and
    /// arrow stacked in an AbsoluteLayout, with text and icon picked from Status and, once the
    /// series is in the box, from the number of its Issues there.
    /// </summary>
    public class SerieDetailBoxWidgetView : AbsoluteLayout
    {
        public static readonly BindableProperty IssuesProperty =
            BindableProperty.Create("Issues", typeof(IList<BoxItem>), typeof(SerieDetailBoxWidgetView), null, BindingMode.OneWay, null, OnBoxInfoChanged);
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create("Status", typeof(BoxUserEditionStatus), typeof(SerieDetailBoxWidgetView), BoxUserEditionStatus.NotAvailable, BindingMode.OneWay, null, OnBoxInfoChanged);

        const int ICON_SIZE = 36;

        private readonly Label title, description;
        private readonly Image icon, arrow;

        public SerieDetailBoxWidgetView()
        {
            icon = new Image
            {
                WidthRequest = ICON_SIZE,
                HeightRequest = ICON_SIZE,
                Margin = new Thickness(16, 0, 0, 0),
                InputTransparent = true
            };

            // The width is ICON_SIZE + 16 so the 16-unit left margin fits inside the bounds.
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

            // The arrow hugs the right edge; its width of 21 is the 7-unit image plus the 14-unit
            // right margin.
            AbsoluteLayout.SetLayoutBounds(arrow, new Rectangle(1, 0.5, 21, 12));
            AbsoluteLayout.SetLayoutFlags(arrow, AbsoluteLayoutFlags.PositionProportional);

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

            // The description sits 24 units below the title on both platforms.
            AbsoluteLayout.SetLayoutBounds(description, new Rectangle(0, (Device.RuntimePlatform == "Android" ? 36 : 38), 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(description, AbsoluteLayoutFlags.WidthProportional);

            HeightRequest = 70;
            Margin = new Thickness(16, 8);
            BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SerieBoxWidget"];

            // Every child is InputTransparent, so taps land on the layout itself; with no Command
            // set a tap does nothing.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Command?.Execute(null)) });

            Children.Add(title);
            Children.Add(description);
            Children.Add(icon);
            Children.Add(arrow);
        }

        public IList<BoxItem> Issues
        {
            get => (IList<BoxItem>)GetValue(IssuesProperty);
            set => SetValue(IssuesProperty, value);
        }

        public BoxUserEditionStatus Status
        {
            get => (BoxUserEditionStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public Command Command { get; set; }

        static void OnBoxInfoChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (SerieDetailBoxWidgetView)bindable;

            // NotAvailable has no card: the series cannot be received in the box.
            control.IsVisible = control.Status != BoxUserEditionStatus.NotAvailable;

            switch (control.Status)
            {
                case BoxUserEditionStatus.AvailableBoxMissing:
                    control.icon.Source = "box_w_inactive.png";
                    control.title.Text = Strings.Strings.CreateYourBoxEmphasize;
                    control.description.Text = Strings.Strings.CreateYourBoxDescription;
                    break;
                case BoxUserEditionStatus.Available:
                    control.icon.Source = "box_add_series.png";
                    control.title.Text = Strings.Strings.AddToMyBox;
                    control.description.Text = Strings.Strings.SendComicsWhenPublished;
                    break;
                case BoxUserEditionStatus.InUserBox:
                    control.icon.Source = "box_series_added.png";
                    control.title.Text = Strings.Strings.GoToMyBox;
                    // The count picks among empty, single and plural texts; only the plural one is
                    // formatted with the number.
                    var count = control.Issues?.Count ?? 0;
                    if (count == 0)
                    {
                        control.description.Text = Strings.Strings.YourBoxIsFilling;
                    }
                    else if (count == 1)
                    {
                        control.description.Text = Strings.Strings.NewComicInBox;
                    }
                    else
                    {
                        control.description.Text = string.Format(Strings.Strings.NewComicsInBox, count);
                    }
                    break;
            }
        }
    }
}
