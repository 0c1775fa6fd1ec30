/*
 * Builds an edition row in code as a Frame holding a three-column Grid, and keeps it in step with
 * its BoxEdition binding context and five bindable properties. OnBindingContextChanged fills the
 * cover and texts from the edition. ShowRemoveIcon and Status share one change callback, which
 * runs SetActionIcon, so the icon and dimming are always worked out from both values together.
 * IsBusy swaps the action icon for a spinner in the same cell and blocks the icon tap. The two
 * command properties are read only when a tap happens, so commands bound after construction are
 * still used.
 */
using System.Windows.Input;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Row for an edition in the box: cover on the left, title, format and next issue in a column,
    /// and an action icon on the right. With ShowRemoveIcon the icon removes the edition; otherwise
    /// it shows the edition's Status and opens the status change. Both commands get the bound
    /// BoxEdition.
    /// </summary>
    public class BoxEditionItemView : Frame
    {
        /// <summary>
        /// Shares OnStatusChanged with Status, because switching into or out of remove mode has to
        /// recompute both the icon and the opacity.
        /// </summary>
        public static readonly BindableProperty ShowRemoveIconProperty = BindableProperty.Create(nameof(ShowRemoveIcon), typeof(bool), typeof(BoxEditionItemView), false, BindingMode.OneWay, propertyChanged: OnStatusChanged);
        /// <summary>
        /// The default is Active, so a row with no bound Status shows the activate icon at full
        /// opacity.
        /// </summary>
        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(BoxItemStatus), typeof(BoxEditionItemView), BoxItemStatus.Active, BindingMode.OneWay, propertyChanged: OnStatusChanged);
        /// <summary>
        /// This class reads IsBusy but never sets it; the host sets it and clears it around a
        /// status change.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BoxEditionItemView), false, BindingMode.OneWay, propertyChanged: OnIsBusyChanged);
        /// <summary>
        /// There is no change callback: the tap handlers read this property each time, so a later
        /// binding takes effect without a rebuild.
        /// </summary>
        public static readonly BindableProperty NavigateToEditionCommandProperty = BindableProperty.Create(nameof(NavigateToEditionCommand), typeof(ICommand), typeof(BoxEditionItemView), default, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty ChangeStatusCommandProperty = BindableProperty.Create(nameof(ChangeStatusCommand), typeof(ICommand), typeof(BoxEditionItemView), default, BindingMode.OneWay, propertyChanged: null);

        #region Fields

        private readonly Image cover;
        private readonly Label title;
        private readonly Label format;
        private readonly Label nextIssue;
        private readonly Image actionIcon;
        private readonly ActivityIndicator busyIndicator;

        #endregion

        public BoxEditionItemView()
        {
            // The tap passes `BindingContext as BoxEdition`, so any other kind of context sends
            // null to the command.
            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
                WidthRequest = 80,
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = new Command(() => NavigateToEditionCommand?.Execute(BindingContext as BoxEdition)) }
                }
            };
            // Spanning all three rows lets the 80-wide cover fill the row's full 110 height.
            Grid.SetRowSpan(cover, 3);

            // Has the same navigate tap as the cover, so either the title or the cover opens the
            // edition.
            title = new Label
            {
                TextColor = (Color)Application.Current.Resources["Title"],
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.End,
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = new Command(() => NavigateToEditionCommand?.Execute(BindingContext as BoxEdition)) }
                }
            };
            // Android gets a medium-weight font family, while iOS uses bold attributes.
            if (Device.RuntimePlatform == Device.Android)
            {
                title.FontSize = 16;
                title.FontFamily = "sans-serif-medium";
            }
            else
            {
                title.FontSize = 15;
                title.FontAttributes = FontAttributes.Bold;
            }
            // The rows are Star/Auto/Star, with the title at End of the top row and nextIssue at
            // Start of the bottom one, so the three texts cluster around the vertical middle.
            Grid.SetColumn(title, 1);

            format = new Label
            {
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(format, 1);
            Grid.SetRow(format, 1);

            nextIssue = new Label
            {
                TextColor = (Color)Application.Current.Resources["BoxActiveCollections"],
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(nextIssue, 1);
            Grid.SetRow(nextIssue, 2);

            // The tap is dropped while IsBusy is set, even if the icon is still visible.
            // ChangeStatusCommand runs in both the remove and the status mode; what happens to the
            // edition depends on the bound command.
            actionIcon = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers =
                {
                    new TapGestureRecognizer { Command = new Command(() => { if (!IsBusy) ChangeStatusCommand?.Execute(BindingContext as BoxEdition); }) }
                }
            };
            Grid.SetColumn(actionIcon, 2);
            Grid.SetRowSpan(actionIcon, 3);

            // Starts hidden and stopped, which matches the IsBusy default of false. From then on
            // only OnIsBusyChanged toggles it.
            busyIndicator = new ActivityIndicator
            {
                WidthRequest = 24,
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = false,
                IsVisible = false
            };
            Grid.SetColumn(busyIndicator, 2);
            Grid.SetRowSpan(busyIndicator, 3);

            // The fixed columns are 80 and 48, so on a 360-wide row the text column gets 360 - 80
            // - 48 - 2*12 = 208.
            var content = new Grid
            {
                ColumnSpacing = 12,
                RowSpacing = 2,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 80 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 48 }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            content.Children.Add(cover);
            content.Children.Add(title);
            content.Children.Add(format);
            content.Children.Add(nextIssue);
            // The icon and the busy indicator share one cell; OnIsBusyChanged keeps exactly one of
            // them visible.
            content.Children.Add(actionIcon);
            content.Children.Add(busyIndicator);

            // Clips the cover to the rounded corners, as the other box cards do.
            HeightRequest = 110;
            BackgroundColor = Color.White;
            Padding = new Thickness(0);
            Margin = new Thickness(0, 5);
            CornerRadius = 2;
            HasShadow = false;
            IsClippedToBounds = true;
            Content = content;

            // The property callbacks do not fire for default values, so this call sets the initial
            // icon and opacity.
            SetActionIcon();
        }

        public bool ShowRemoveIcon { get => (bool)GetValue(ShowRemoveIconProperty); set => SetValue(ShowRemoveIconProperty, value); }
        public BoxItemStatus Status { get => (BoxItemStatus)GetValue(StatusProperty); set => SetValue(StatusProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ICommand NavigateToEditionCommand { get => (ICommand)GetValue(NavigateToEditionCommandProperty); set => SetValue(NavigateToEditionCommandProperty, value); }
        public ICommand ChangeStatusCommand { get => (ICommand)GetValue(ChangeStatusCommandProperty); set => SetValue(ChangeStatusCommandProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any context that is not a BoxEdition leaves the previous cover and texts in place.
            if (BindingContext is BoxEdition edition)
            {
                // Clearing first forces a reload when a recycled row gets a new edition.
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(edition.Cover, ImageType.Medium);
                title.Text = edition.Title;
                format.Text = edition.Subtitle;
                // A null or empty NextIssue selects the generic text; otherwise the issue is
                // formatted into the numbered text.
                nextIssue.Text = string.IsNullOrEmpty(edition.NextIssue) ? Strings.Strings.ReceiveNextIssue : string.Format(Strings.Strings.ReceiveNumberAndLater, edition.NextIssue);
            }
        }

        /// <summary>
        /// BindableProperty callbacks are static, so this one casts the bindable back to the view
        /// and calls its instance method.
        /// </summary>
        static void OnStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((BoxEditionItemView)bindable).SetActionIcon();
        }

        static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Reads view.IsBusy rather than newValue; inside the callback both hold the same
            // value.
            var view = (BoxEditionItemView)bindable;

            // The spinner takes the icon's place while the status change is sent.
            view.busyIndicator.IsRunning = view.IsBusy;
            view.busyIndicator.IsVisible = view.IsBusy;
            view.actionIcon.IsVisible = !view.IsBusy;
        }

        /// <summary>
        /// The remove icon wins over the status; a paused edition is also dimmed, except its icon.
        /// </summary>
        private void SetActionIcon()
        {
            if (ShowRemoveIcon)
            {
                actionIcon.Source = "delete.png";
                // Resets the opacity to 1, since remove mode can follow a paused state that had
                // dimmed the row.
                cover.Opacity = title.Opacity = format.Opacity = nextIssue.Opacity = 1;
            }
            else
            {
                // Only Paused counts as paused; any other status shows the activate icon. For
                // example, Paused gives the pause icon and 0.5 opacity on the cover and the three
                // labels.
                var paused = Status == BoxItemStatus.Paused;
                actionIcon.Source = paused ? "box_pause_series.png" : "box_activate_series.png";
                cover.Opacity = title.Opacity = format.Opacity = nextIssue.Opacity = paused ? 0.5 : 1;
            }
        }
    }
}
