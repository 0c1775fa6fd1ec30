/*
 * Shows a three-row price summary of products, shipping and total, with each caption on the left
 * and its amount on the right of the same grid cell. The constructor builds every label once, and
 * the amounts get text only from the property-changed callbacks, which write the decimal followed
 * by a euro sign. Every amount defaults to -1 and the callbacks fire only on a change, so an
 * amount label stays empty until a value other than -1 is set. An optional info button next to the
 * total caption is created on first use and forwards taps to InfoCommand.
 */
using System.Windows.Input;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class PaymentBreakdownView : Grid
    {
        /// <summary>
        /// Each caption shares its row and column with its amount; HorizontalOptions Start and End
        /// keep the two at opposite sides.
        /// </summary>
        Label products, productAmount, shipping, shippingAmount, total, totalAmount;
        StackLayout totalContainer;

        public PaymentBreakdownView()
        {
            products = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, Text = Strings.Strings.Products, TextColor = (Color)Application.Current.Resources["DefaultTextAlt"] };
            Grid.SetRow(products, 0);

            productAmount = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center, TextColor = (Color)Application.Current.Resources["DefaultTextAlt"] };
            Grid.SetRow(productAmount, 0);

            shipping = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, Text = Strings.Strings.Shipping, TextColor = (Color)Application.Current.Resources["DefaultTextAlt"] };
            Grid.SetRow(shipping, 1);

            shippingAmount = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center, TextColor = (Color)Application.Current.Resources["DefaultTextAlt"] };
            Grid.SetRow(shippingAmount, 1);

            // Reads TotalCaption's current value, which is the resource default on a new instance,
            // because its callback runs only on later changes.
            total = new Label { FontSize = 15, VerticalTextAlignment = TextAlignment.Center, Text = TotalCaption, TextColor = (Color)Application.Current.Resources["DefaultText"], FontAttributes = FontAttributes.Bold };
            // Holds the total caption so that AddInfoButton can place the info button right after
            // it, 2 units apart.
            totalContainer = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 2, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            totalContainer.Children.Add(total);
            Grid.SetRow(totalContainer, 2);

            totalAmount = new Label { FontSize = 15, HorizontalOptions = LayoutOptions.End, VerticalTextAlignment = TextAlignment.Center, TextColor = (Color)Application.Current.Resources["DefaultText"], FontAttributes = FontAttributes.Bold };
            Grid.SetRow(totalAmount, 2);


            HeightRequest = 90;
            // 16 units on the left and right, 14 on the top and bottom.
            Margin = new Thickness(16, 14);

            Children.Add(products);
            Children.Add(productAmount);
            Children.Add(shipping);
            Children.Add(shippingAmount);
            Children.Add(totalContainer);
            Children.Add(totalAmount);
        }

        /// <summary>
        /// The amounts are plain decimals with no currency; the callbacks below add the formatting.
        /// </summary>
        public static readonly BindableProperty ProductAmountProperty = BindableProperty.Create(nameof(ProductAmount), typeof(decimal), typeof(PaymentBreakdownView), -1.0m, propertyChanged: OnProductAmountChanged);
        public static readonly BindableProperty ShippingAmountProperty = BindableProperty.Create(nameof(ShippingAmount), typeof(decimal), typeof(PaymentBreakdownView), -1.0m, propertyChanged: OnShippingAmountChanged);
        public static readonly BindableProperty TotalAmountProperty = BindableProperty.Create(nameof(TotalAmount), typeof(decimal), typeof(PaymentBreakdownView), -1.0m, propertyChanged: OnTotalAmountChanged);
        public static readonly BindableProperty TotalCaptionProperty = BindableProperty.Create(nameof(TotalCaption), typeof(string), typeof(PaymentBreakdownView), Strings.Strings.Total, propertyChanged: OnTotalCaptionChanged);

        public static readonly BindableProperty ShowInfoButtonProperty = BindableProperty.Create(nameof(ShowInfoButton), typeof(bool), typeof(PaymentBreakdownView), false, propertyChanged: OnShowInfoButtonChanged);
        public static readonly BindableProperty InfoCommandProperty = BindableProperty.Create(nameof(InfoCommand), typeof(ICommand), typeof(PaymentBreakdownView), null);

        ImageButton totalInfo;

        public decimal ProductAmount
        {
            get { return (decimal)GetValue(ProductAmountProperty); }
            set { SetValue(ProductAmountProperty, value); }
        }

        public decimal ShippingAmount
        {
            get { return (decimal)GetValue(ShippingAmountProperty); }
            set { SetValue(ShippingAmountProperty, value); }
        }

        public decimal TotalAmount
        {
            get { return (decimal)GetValue(TotalAmountProperty); }
            set { SetValue(TotalAmountProperty, value); }
        }

        public string TotalCaption
        {
            get { return (string)GetValue(TotalCaptionProperty); }
            set { SetValue(TotalCaptionProperty, value); }
        }        

        public bool ShowInfoButton
        {
            get { return (bool)GetValue(ShowInfoButtonProperty); }
            set { SetValue(ShowInfoButtonProperty, value); }
        }        

        public ICommand InfoCommand
        {
            get { return (ICommand)GetValue(InfoCommandProperty); }
            set { SetValue(InfoCommandProperty, value); }
        }


        private static void OnProductAmountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paymentBreakdown = (PaymentBreakdownView)bindable;

            if(paymentBreakdown != null)
            {
                // Uses decimal.ToString, so the current culture picks the separator and the scale
                // is kept: 12.50m shows as 12.50 € and 12.5m as 12.5 €, or with a comma where the
                // culture uses one.
                paymentBreakdown.productAmount.Text = newValue.ToString() + " €";
            }
        }

        private static void OnShippingAmountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paymentBreakdown = (PaymentBreakdownView)bindable;

            if(paymentBreakdown != null)
            {
                // A positive amount, or zero when the products also total zero, is shown as a
                // price, for example 0 € when ProductAmount is 0. Zero with any nonzero products
                // amount, and any negative value, shows the Free text instead. ProductAmount is
                // read at this moment, so it has to be set before ShippingAmount: with
                // ProductAmount 20, or still at its -1 default, a shipping of 0 reads Free.
                if ((decimal)newValue > 0 || (((decimal)newValue == 0) && paymentBreakdown.ProductAmount == 0))
                {
                    paymentBreakdown.shippingAmount.Text = newValue.ToString() + " €";
                    paymentBreakdown.shippingAmount.TextColor = (Color)Application.Current.Resources["DefaultTextAlt"];

                    // Android sets the weight through the font family and other platforms set it
                    // through FontAttributes, so each branch resets only the setting that the Free
                    // style below changes.
                    if (Device.RuntimePlatform == "Android")
                        paymentBreakdown.shippingAmount.FontFamily = null;
                    else
                        paymentBreakdown.shippingAmount.FontAttributes = FontAttributes.None;
                }
                else
                {
                    paymentBreakdown.shippingAmount.Text = Strings.Strings.Free;
                    paymentBreakdown.shippingAmount.TextColor = (Color)Application.Current.Resources["BoxFreeShipping"];

                    if (Device.RuntimePlatform == "Android")
                        paymentBreakdown.shippingAmount.FontFamily = "sans-serif-medium";
                    else
                        paymentBreakdown.shippingAmount.FontAttributes = FontAttributes.Bold;
                }
            }            
        }

        private static void OnTotalAmountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paymentBreakdown = (PaymentBreakdownView)bindable;

            if(paymentBreakdown != null)
            {
                paymentBreakdown.totalAmount.Text = newValue.ToString() + " €";
            }
        }

        private static void OnTotalCaptionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paymentBreakdown = (PaymentBreakdownView)bindable;

            if(paymentBreakdown != null)
            {
                paymentBreakdown.total.Text = newValue.ToString();
            }
        }

        private static void OnShowInfoButtonChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var paymentBreakdown = (PaymentBreakdownView)bindable;

            if (paymentBreakdown != null)
            {
                // The button is built on the first change, which, given the false default, is the
                // first time the property is set to true; later changes only toggle its
                // visibility.
                if (paymentBreakdown.totalInfo == null)
                    paymentBreakdown.AddInfoButton();

                paymentBreakdown.totalInfo.IsVisible = (bool)newValue;
            }
        }

        private void AddInfoButton()
        {
            // The command looks up InfoCommand when tapped, so a command bound after the button
            // exists is still used, and a null one does nothing.
            totalInfo = new ImageButton
            {
                WidthRequest = 24,
                HeightRequest = 24,
                Padding = new Thickness(4),
                Source = "info_s.png",
                Command = new Command(() => InfoCommand?.Execute(null)),
            };

            // Appended after the caption label, so it sits to the right of the total text inside
            // the horizontal stack.
            totalContainer.Children.Add(totalInfo);
        }
    }
}
