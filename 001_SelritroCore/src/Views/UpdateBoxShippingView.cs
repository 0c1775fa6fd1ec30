/*
 * Highlights whichever of two shipping options, courier or post office, matches the view model's
 * SelectedShipping, and paints the other one as off. The constructor paints once, and while the
 * view is attached a PropertyChanged handler repaints on each SelectedShipping change; detaching
 * removes the handler.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views
{
    public partial class UpdateBoxShippingView
    {
        public UpdateBoxShippingView(ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // Needed because the handler is only added in OnAttached, so the starting value would
            // otherwise stay unpainted.
            UpdateSelectedShipping();
        }

        protected override void OnAttached()
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        protected override void OnDetached()
        {
            // Unsubscribing stops the view model from repainting this view once it is detached.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedShipping")
            {
                UpdateSelectedShipping();
            }
        }

        void UpdateSelectedShipping()
        {
            // A mode other than ASM or Correos matches no case and leaves the colors as they were.
            switch (ViewModel.SelectedShipping)
            {
                case CommonEnums.ShippingMode.ASM:
                    courierBorder.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    courierCircle.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];

                    postOfficeBorder.BackgroundColor = (Color)Application.Current.Resources["IHaveItOff"];
                    postOfficeCircle.BackgroundColor = Color.White;
                    break;
                case CommonEnums.ShippingMode.Correos:
                    courierBorder.BackgroundColor = (Color)Application.Current.Resources["IHaveItOff"];
                    courierCircle.BackgroundColor = Color.White;

                    postOfficeBorder.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    postOfficeCircle.BackgroundColor = (Color)Application.Current.Resources["HighlightRed"];
                    break;
            }
        }
    }
}
