/*
 * Android renderer for Xamarin.Forms buttons. It picks a fixed native text color when the button
 * is first attached. Later TextColor changes on the element then overwrite that color.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using System.ComponentModel;
using Selritro.Core.Views.Controls;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.CustomRenders
{
    public class ButtonTextColoredRenderer : ButtonRenderer
    {
        public ButtonTextColoredRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The red channel is scaled to 0–255 and truncated. A background whose R is 0.302
                // gives 77.01, then 77, which selects white text. Any other red value gets the
                // teal RGB color below.
                if ((int)(Element.BackgroundColor.R * 255) == 77)
                {
                    Control.SetTextColor(Android.Graphics.Color.White);
                }
                else
                {
                    Control.SetTextColor(Android.Graphics.Color.Rgb(72, 182, 172));
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only TextColor changes are mirrored to the native view. The color chosen in
            // OnElementChanged stays until such a change arrives.
            if (e.PropertyName == Xamarin.Forms.Button.TextColorProperty.PropertyName)
            {
                Android.Graphics.Color c = ((global::Xamarin.Forms.Button)sender).TextColor.ToAndroid();
                Control?.SetTextColor(c);
            }
        }
    }
}
