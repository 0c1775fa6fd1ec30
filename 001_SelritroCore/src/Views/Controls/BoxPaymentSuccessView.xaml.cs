using System.Windows.Input;
using Selritro.Core.Common;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class BoxPaymentSuccessView : Grid
    {
        public static BindableProperty DoneCommandProperty =
            BindableProperty.Create(nameof(DoneCommand), typeof(ICommand), typeof(BoxPaymentSuccessView));

        public BoxPaymentSuccessView()
        {
            InitializeComponent();
            // Binding to the view itself lets the XAML bind straight to DoneCommand, but it stops
            // any parent context from flowing in.
            BindingContext = this;

            // On tablets and any other non-phone idiom, the content is fixed at 480 tall and
            // centered; phones keep the XAML layout.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                content.HeightRequest = 480;
                content.VerticalOptions = LayoutOptions.Center;
            }
        }

        public ICommand DoneCommand
        {
            get => (ICommand)GetValue(DoneCommandProperty);
            set => SetValue(DoneCommandProperty, value);
        }
    }
}
