/*
 * Draws a horizontal dashed line along the top edge of a transparent native view. Color, thickness
 * and dash pattern are read from the Forms DashedLineView on each OnDraw. The background is reset
 * to transparent on element change, property change and draw, so the element's BackgroundColor
 * paints only the dashes.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Selritro.Core.Views.Controls;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Selritro.Droid.CustomRenders
{
    public class DashedLineCustomRender : ViewRenderer<DashedLineView, Android.Views.View>
    {
        public DashedLineCustomRender(Context context) : base(context)
        {
            // ViewGroup-based renderers skip OnDraw by default, and clearing this flag makes
            // OnDraw run.
            SetWillNotDraw(false);
        }

        public static void Init() { }

        protected override void OnElementChanged(ElementChangedEventArgs<DashedLineView> e)
        {
            base.OnElementChanged(e);

            var view = new Android.Views.View(Context);
            view.Background = new ColorDrawable(Android.Graphics.Color.Transparent);
            SetNativeControl(view);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Background = new ColorDrawable(Android.Graphics.Color.Transparent);
        }

        protected override void OnDraw(Canvas canvas)
        {

            Background = new ColorDrawable(Android.Graphics.Color.Transparent);
            if (Element == null)
                return;

            var paint = new Paint();
            paint.Color = Element.BackgroundColor.ToAndroid();
            // The stroke is centered on y = 0, so only its lower half falls inside the view.
            // Doubling the width makes the visible band HeightRequest thick, for example
            // HeightRequest 1 gives stroke 2 and 1 visible.
            paint.StrokeWidth = (float)Element.HeightRequest * 2;
            paint.SetStyle(Paint.Style.Stroke);
            var path = new Path();
            path.MoveTo(0, 0);
            path.LineTo(Control.Width, 0);
            // Dash and gap are both scaled by 3, starting at phase 0. DashWidth 4 and DashSpacing
            // 2 give 12 on and 6 off.
            var dashPath = new DashPathEffect(new float[] { Element.DashWidth * 3, Element.DashSpacing * 3 }, 0);
            paint.SetPathEffect(dashPath);
            canvas.DrawPath(path, paint);
        }
    }
}
