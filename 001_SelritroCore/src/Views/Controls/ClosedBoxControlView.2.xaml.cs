using System.Diagnostics.CodeAnalysis;
using Selritro.Core.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views.Controls
{
    public partial class ClosedBoxControlView : Grid
    {
        /// <summary>
        /// Defaults to ReadyForPayment and binds two-way, so a status set inside the view flows
        /// back to the bound source; OnStatusChanged runs on each change.
        /// </summary>
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create("Status", typeof(CommonEnums.BoxStatus), typeof(ClosedBoxControlView),
                CommonEnums.BoxStatus.ReadyForPayment, BindingMode.TwoWay, null,
                OnStatusChanged);

        private DataTemplate CreateCoverTemplate()
        {
            return new DataTemplate(() =>
            {
                var cover = new Image
                {
                    WidthRequest = 90d,
                    HeightRequest = 140d,
                    BackgroundColor = (Color)FindResource("CoverBackGrey"),
                    Aspect = Aspect.AspectFill
                };
                cover.SetBinding(Image.SourceProperty, new Binding("Image",
                    converter: (IValueConverter)FindResource("ImageStringToUrlConverter"),
                    converterParameter: "0"));

                var tap = new TapGestureRecognizer();
                // The command is looked up on contentPage's binding context, since each cover's
                // context is a comic.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.NavigateToComicDetailCommand", source: contentPage));
                // The tapped comic's own binding context is passed as the parameter, so the
                // command receives that comic.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                cover.GestureRecognizers.Add(tap);

                return cover;
            });
        }

        private object FindResource(string key)
        {
            // Local resources take precedence; a key missing in both local and application
            // resources throws.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
