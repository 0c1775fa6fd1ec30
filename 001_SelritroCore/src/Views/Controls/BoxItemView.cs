/*
 * Draws one box item row on a 103-high absolute layout. A cover sits on the left, with title,
 * subtitle and price lines beside it, an options button at the top right and a release note at the
 * bottom right. The constructor builds the views once, and OnBindingContextChanged fills them from
 * the bound BoxItem, hiding the struck-through base price when there is no discount and dimming
 * unpublished items. Setting IsNextBoxItem to true switches the row to a day-and-month date column
 * in place of the options button and release note. Taps on the cover and on options go to bindable
 * commands.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class BoxItemView : AbsoluteLayout
    {
        /// <summary>
        /// Both commands come from the host through bindings and are called with the bound BoxItem,
        /// or with null when the context is another type.
        /// </summary>
        public static readonly BindableProperty CoverTapCommandProperty = BindableProperty.Create(nameof(CoverTapCommand), typeof(ICommand), typeof(BoxItemView), default, BindingMode.OneWay, propertyChanged: null);
        public static readonly BindableProperty OptionsCommandProperty = BindableProperty.Create(nameof(OptionsCommand), typeof(ICommand), typeof(BoxItemView), default, BindingMode.OneWay, propertyChanged: null);

        #region Fields

        private readonly Image cover;
        private readonly Label title;
        private readonly Label subtitle;
        private readonly Label price;
        private readonly Label basePrice;
        private readonly ImageButton options;
        private readonly StackLayout prices;
        private readonly StackLayout releaseInfo;
        private readonly Image releaseIcon;
        private readonly Label releaseDate;
        /// <summary>
        /// Created only by SetNextBoxItemFormat, so these stay null unless IsNextBoxItem has been
        /// set to true.
        /// </summary>
        private StackLayout nextBoxItemDate;
        private Label nextBoxItemDay;
        private Label nextBoxItemMonth;
        private bool isNextBoxItem;
        private int titleLeftMargin;

        #endregion

        public BoxItemView()
        {
            // The cover sits at x 10 and is 60 wide, so its right edge is at 70; a left margin of
            // 86 leaves 16 units between cover and text, and subtitle and prices repeat the same
            // 86.
            titleLeftMargin = 86;
            int coverSize = 60;
            int releaseSize = 93;
            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources[CommonSettings.COVER_BACKGROUND_GREY_KEY],
                Aspect = Aspect.AspectFit,
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => {
                            CoverTapCommand?.Execute(BindingContext as BoxItem);
                        })
                    }
                }
            };
            // Only y is proportional here. A value of 0.5 centres the 93-high cover, so in the
            // 103-high row it starts at (103 − 93) × 0.5 = 5, while x, width and height stay
            // absolute.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(10, 0.5, coverSize, releaseSize));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);
            title = new Label
            {
                Margin = new Thickness(titleLeftMargin, 0, 38, 0),
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources[CommonSettings.TITLE_KEY],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Width 1 under WidthProportional spans the whole row. The left margin clears the
            // cover and the 38 right margin clears the 36-wide options button. Each text row sits
            // 2 units higher on Android than elsewhere.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, Device.RuntimePlatform == "Android" ? 8 : 10, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);
            subtitle = new Label
            {
                Margin = new Thickness(86, 0, 28, 0),
                TextColor = (Color)Application.Current.Resources[CommonSettings.DEFAULT_TEXT_KEY],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Android gets an 18-point medium-weight subtitle at y 36; other platforms get a
            // 16-point italic subtitle at y 38.
            if (Device.RuntimePlatform == "Android")
            {
                subtitle.FontSize = 18;
                subtitle.FontFamily = "sans-serif-medium";
                AbsoluteLayout.SetLayoutBounds(subtitle, new Rectangle(0, 36, 1, AbsoluteLayout.AutoSize));
            }
            else
            {
                subtitle.FontSize = 16;
                subtitle.FontAttributes = FontAttributes.Italic;
                AbsoluteLayout.SetLayoutBounds(subtitle, new Rectangle(0, 38, 1, AbsoluteLayout.AutoSize));
            }
            AbsoluteLayout.SetLayoutFlags(subtitle, AbsoluteLayoutFlags.WidthProportional);
            price = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources[CommonSettings.HIGHLIGHT_GREEN_KEY],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            basePrice = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources[CommonSettings.TEXT_LIGHT_GRAY_KEY],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalOptions = LayoutOptions.Center
            };
            basePrice.Effects.Add(new LabelStrikethroughEffect());
            // Price and the struck-through base price sit side by side 10 apart; when basePrice is
            // hidden, the price stands alone.
            prices = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Margin = new Thickness(86, 0, 28, 0)
            };
            prices.Children.Add(price);
            prices.Children.Add(basePrice);
            AbsoluteLayout.SetLayoutBounds(prices, new Rectangle(0, Device.RuntimePlatform == "Android" ? 64 : 66, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(prices, AbsoluteLayoutFlags.WidthProportional);
            options = new ImageButton
            {
                WidthRequest = 18,
                HeightRequest = 18,
                Padding = 9,
                Source = "option_menu.png",
                Command = new Command(() => {
                    OptionsCommand?.Execute(BindingContext as BoxItem);
                })
            };
            // x 1 and y 0 under PositionProportional pin the 36×36 button to the top-right corner,
            // and the 18-unit image plus 9 of padding on each side fills exactly that size.
            AbsoluteLayout.SetLayoutBounds(options, new Rectangle(1, 0, 36, 36));
            AbsoluteLayout.SetLayoutFlags(options, AbsoluteLayoutFlags.PositionProportional);
            releaseIcon = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = "soon.png"
            };
            releaseDate = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources[CommonSettings.VALUE_KEY],
                VerticalTextAlignment = TextAlignment.Center
            };
            releaseInfo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 10, 0)
            };
            releaseInfo.Children.Add(releaseIcon);
            releaseInfo.Children.Add(releaseDate);
            // x 1 under XProportional right-aligns the auto-width release note, and y 66 puts it
            // on the same line as the non-Android price row.
            AbsoluteLayout.SetLayoutBounds(releaseInfo, new Rectangle(1, 66, AbsoluteLayout.AutoSize, 20));
            AbsoluteLayout.SetLayoutFlags(releaseInfo, AbsoluteLayoutFlags.XProportional);
            HeightRequest = 103;
            BackgroundColor = Color.White;
            // Later children are drawn above earlier ones, so the cover, options button and
            // release note lie over the full-width text rows.
            Children.Add(title);
            Children.Add(subtitle);
            Children.Add(prices);
            Children.Add(cover);
            Children.Add(options);
            Children.Add(releaseInfo);
        }

        /// <summary>
        /// A plain property, not bindable. Setting it to true builds the date column at once. The
        /// date labels are filled only in OnBindingContextChanged, so set it before BindingContext
        /// or they stay empty until the context changes again. Setting it back to false does not
        /// restore the removed views.
        /// </summary>
        public bool IsNextBoxItem
        {
            get => isNextBoxItem;
            set
            {
                isNextBoxItem = value;
                SetNextBoxItemFormat();
            }
        }

        public ICommand CoverTapCommand { get => (ICommand)GetValue(CoverTapCommandProperty); set => SetValue(CoverTapCommandProperty, value); }
        public ICommand OptionsCommand { get => (ICommand)GetValue(OptionsCommandProperty); set => SetValue(OptionsCommandProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context, including null, leaves the previous item's contents on screen.
            if (BindingContext is BoxItem item)
            {
                cover.Source = null; // This is necessary for clear any loading indexes
                cover.Source = ImageHelper.ToAbsoluteImage(item.Image, ImageType.Small, 0);
                title.Text = item.Title;
                subtitle.Text = item.Subtitle;
                price.Text = item.FormattedPrice;
                // Without a discount the old base price text stays in the label but is hidden.
                if (item.HasDiscount)
                {
                    basePrice.Text = item.FormattedBasePrice;
                    basePrice.IsVisible = true;
                }
                else
                {
                    basePrice.IsVisible = false;
                }

                // The date column shows the day number of the item's Unix release date and its
                // month abbreviation. The published/unpublished branch is skipped here, so this
                // mode never changes opacity or the release note.
                if (isNextBoxItem)
                {
                    nextBoxItemDay.Text = CommonFunctions.FromUnixDate(item.ReleaseDate).Day.ToString();
                    nextBoxItemMonth.Text = CommonFunctions.GetMonthAbbreviation(item.ReleaseDate);
                }
                else
                {
                    // Both branches set visibility and opacity, so a row reused for a published
                    // item after an unpublished one is restored.
                    if (item.IsPublished)
                    {
                        releaseInfo.IsVisible = false;
                        Opacity = 1;
                    }
                    else
                    {
                        releaseDate.Text = item.FormattedReleaseDate;
                        releaseInfo.IsVisible = true;
                        // Unpublished items are drawn at half opacity; published items set it
                        // back to 1.
                        Opacity = 0.5;
                    }
                }
            }
        }

        private void SetNextBoxItemFormat()
        {
            if (isNextBoxItem)
            {
                // The date column is 60 wide. With (1, 0.5) under PositionProportional it sits at
                // the right edge, centred vertically, and the title's right margin grows to 60 so
                // the title stops before it.
                int coverSize = 60;
                nextBoxItemDay = new Label
                {
                    TextColor = (Color)Application.Current.Resources[CommonSettings.BOX_NEXT_MONTH_RELEASE_KEY],
                    FontSize = 22,
                    HorizontalOptions = LayoutOptions.Center,
                    FontFamily = Device.RuntimePlatform == "Android" ? "RobotoCondensed-Bold.ttf#RobotoCondensed-Bold" : "RobotoCondensed-Bold"
                };
                nextBoxItemMonth = new Label
                {
                    TextColor = (Color)Application.Current.Resources[CommonSettings.BOX_NEXT_MONTH_RELEASE_KEY],
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Center
                };
                nextBoxItemDate = new StackLayout { Spacing = 0 };
                nextBoxItemDate.Children.Add(nextBoxItemDay);
                nextBoxItemDate.Children.Add(nextBoxItemMonth);
                AbsoluteLayout.SetLayoutBounds(nextBoxItemDate, new Rectangle(1, 0.5, coverSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(nextBoxItemDate, AbsoluteLayoutFlags.PositionProportional);
                Children.Add(nextBoxItemDate);

                title.Margin = new Thickness(titleLeftMargin, 0, coverSize, 0);
                Padding = new Thickness(6, 5);

                // Removed from the layout rather than hidden, so later visibility changes to
                // releaseInfo have no visible effect.
                Children.Remove(releaseInfo);
                Children.Remove(options);
            }
        }
    }
}
