/*
 * Displays one box order as a tappable row: a status icon, a caption and an arrow, drawn over a
 * thin colored frame. The row's look comes only from the bindable BoxOrder property, whose change
 * handler sets the frame color, icon, caption text and color, and arrow image for the order's
 * status. Tapping the row opens the order's page on the web in the system browser, with an
 * auto-login URL built from shared settings.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;

using Selritro.Core.Models;
using Selritro.Core.Helpers;
using Selritro.Core.Effects;
using Selritro.Core.Strings;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;

namespace Selritro.Core.Views.Controls
{
    public class BoxOrderWidgetView : Grid
    {

        #region "Fields"

        private BoxView borderBox;
        private BoxView backgroundBox;
        private Label caption;
        private Image icon;
        private Image arrow;

        #endregion

        #region "BindableProperty"

        /// <summary>
        /// One-way, defaulting to null; OnBoxOrderChanged is the only code that fills the child
        /// views, so until a non-null order is set the icon, caption and arrow stay empty.
        /// </summary>
        public static readonly BindableProperty BoxOrderProperty = BindableProperty.Create("BoxOrder", typeof(BoxOrder), typeof(BoxOrderWidgetView), null, BindingMode.OneWay, null, OnBoxOrderChanged, null, null, null);

        #endregion

        #region "Properties"

        public BoxOrder BoxOrder
        {
            get { return (BoxOrder)GetValue(BoxOrderProperty); }
            set { SetValue(BoxOrderProperty, value); }
        }

        #endregion

        #region "Constructor"

        public BoxOrderWidgetView()
        {

            // Used for both the icon's width and height; the icon sits End-aligned in the 38-wide
            // first column, so it rests against the caption side.
            int iconSize = 22;

            // Background
            borderBox = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                CornerRadius = 2
            };
            // The border box spans all three columns and is added to Children first. The
            // background box, inset by its 1-unit margin, covers it, so only a 1-unit ring of the
            // status color shows as the frame.
            Grid.SetColumn(borderBox, 0);
            Grid.SetColumnSpan(borderBox, 3);

            backgroundBox = new BoxView
            {
                BackgroundColor = (Color.White),
                CornerRadius = 2,
                Margin = new Thickness(1)
            };
            Grid.SetColumn(borderBox, 0);
            Grid.SetColumnSpan(backgroundBox, 3);

            // Title
            icon = new Image
            {
                WidthRequest = iconSize,
                HeightRequest = iconSize,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(icon, 0);

            caption = new Label
            {
                FontSize = 15,
                Margin = new Thickness(0, 16),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // Adds 1.2 line spacing so captions that wrap within the star column stay readable.
            caption.Effects.Add(new LabelLineSpacingEffect
            {
                LineSpacing = 1.2
            });

            // Android gets the medium-weight font family and other platforms get bold, so the
            // caption looks similar in weight everywhere.
            if (Device.RuntimePlatform == Device.Android)
            {
                caption.FontFamily = "sans-serif-medium";
            }
            else
            {
                caption.FontAttributes = FontAttributes.Bold;
            }

            Grid.SetColumn(caption, 1);

            // Arrow
            arrow = new Image
            {
                WidthRequest = 9,
                HeightRequest = 12,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(arrow, 2);

            // Build Object
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = 38 },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = 22 }
            };

            ColumnSpacing = 16;

            // Taps do nothing while BoxOrder is null. Otherwise the web base setting and the
            // order's Url are joined and passed with the stored login data to AutoLoginToSelritro.
            // The result opens in the system-preferred browser, tinted with the nav bar theme
            // colors.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => 
                {
                    if (BoxOrder != null)
                    {
                        var url = CommonFunctions.AutoLoginToSelritro($"{ CommonSettings.SELRITRO_WEB }{ BoxOrder.Url }", CommonSettings.LoginData);

                        await Browser.OpenAsync(url, new BrowserLaunchOptions
                        {
                            LaunchMode = BrowserLaunchMode.SystemPreferred,
                            TitleMode = BrowserTitleMode.Show,
                            PreferredToolbarColor = (System.Drawing.Color)ColorHelper.Theme("NavBarBackground"),
                            PreferredControlColor = (System.Drawing.Color)ColorHelper.Theme("NavBarTitleDark"),
                        });    
                    }
                })
            });

            // Build Object
            Children.Add(borderBox);
            Children.Add(backgroundBox);
            Children.Add(caption);
            Children.Add(icon);
            Children.Add(arrow);

        }
       

        #endregion

        #region "Events"

        /// <summary>
        /// A null new value returns at once, so the row keeps the visuals of the previous order.
        /// Only Shipped has its own branch.
        /// </summary>
        static void OnBoxOrderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null)
            {
                var view = (BoxOrderWidgetView)bindable;
                var order = (BoxOrder)newValue;

                switch (order.Status)
                {
                    // Default Prepared
                    default:
                    case CommonEnums.ShopOrderStatus.Paid:

                        view.borderBox.BackgroundColor = (Color)Application.Current.Resources["PreviousBoxPrepared"];
                        view.icon.Source = "order_prepared.png";
                        // The top margin of 18, against 16 for Shipped, sets the prepared icon
                        // slightly lower.
                        view.icon.Margin = new Thickness(0, 18, 0, 16);
                        // The order's Month is put into the localized paid text, and the Shipped
                        // branch does the same with its own text.
                        view.caption.Text = string.Format(Strings.Strings.BoxOrderPaid, order.Month);
                        view.caption.TextColor = (Color)Application.Current.Resources["BoxContent"];
                        view.arrow.Source = "arrow_right_blue.png";
                        break;

                    // Shipped
                    case CommonEnums.ShopOrderStatus.Shipped:

                        view.borderBox.BackgroundColor = (Color)Application.Current.Resources["PreviousBoxShipped"];
                        view.icon.Source = "order_shipped.png";
                        view.icon.Margin = new Thickness(0, 16);
                        view.caption.Text = string.Format(Strings.Strings.BoxOrderShipped, order.Month);
                        view.caption.TextColor = (Color)Application.Current.Resources["BoxShipping"];
                        view.arrow.Source = "arrow_right_green.png";
                        break;
                }
            }
        }

        #endregion
    }
}
