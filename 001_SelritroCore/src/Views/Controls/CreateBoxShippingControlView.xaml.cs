/*
 * A grid control that shows which of two shipping options is selected by coloring a courier pair
 * and a post-office pair of elements. Its SelectedShipping property is bound one-way to the
 * same-named property of the shared create-box view model, and both construction and every later
 * change rerun the coloring.
 */
using Selritro.Core.Common;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views.Controls
{
    public partial class CreateBoxShippingControlView : Grid
    {
        /// <summary>
        /// Defaults to Correos, and the propertyChanged callback repaints the option elements
        /// whenever the bound value changes.
        /// </summary>
        public static readonly BindableProperty SelectedShippingProperty =
            BindableProperty.Create(nameof(SelectedShipping),
                                    typeof(ShippingMode),
                                    typeof(CreateBoxShippingControlView),
                                    ShippingMode.Correos,
                                    BindingMode.OneWay,
                                    propertyChanged: OnShippingChanged);

        public CreateBoxShippingControlView()
        {
            // The context is set before InitializeComponent so that XAML bindings resolve against
            // the shared view model.
            BindingContext = ViewModelLocator.Instance.CreateBoxViewModel;

            InitializeComponent();

            // The explicit Source binds this property to the view model itself.
            SetBinding(SelectedShippingProperty, new Binding(nameof(SelectedShipping)) { Source = BindingContext });

            // This initial repaint is needed because propertyChanged does not fire when the bound
            // value equals the Correos default.
            SetSelectedShipping();
        }

        public ShippingMode SelectedShipping
        {
            get => (ShippingMode)GetValue(SelectedShippingProperty);
            set => SetValue(SelectedShippingProperty, value);
        }

        private static void OnShippingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (CreateBoxShippingControlView)bindable;
            view.SetSelectedShipping();
        }

        private void SetSelectedShipping()
        {
            // ASM marks the courier elements red and dims the post-office ones, and Correos does
            // the reverse; any other value leaves the colors unchanged.
            switch (SelectedShipping)
            {
                case ShippingMode.ASM:
                    courierBorder.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    courierCircle.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    postOfficeBorder.BackgroundColor = (Color)Application.Current.Resources["IHaveItOff"];
                    postOfficeCircle.BackgroundColor = Color.White;
                    break;
                case ShippingMode.Correos:
                    courierBorder.BackgroundColor = (Color)Application.Current.Resources["IHaveItOff"];
                    courierCircle.BackgroundColor = Color.White;
                    postOfficeBorder.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    postOfficeCircle.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    break;
            }
        }
    }
}
