/*
 * Draws a scanner-style overlay: a transparent view with a white rounded frame centered on the
 * canvas, an optional red line across the frame's middle, and optional centered help text just
 * below the frame. OnDraw recomputes the frame from the canvas size on every draw through
 * GetFramingRect and reuses one shared Paint, setting its color and style before each shape.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Text;

namespace Selritro.Droid.Views
{
    public class CustomOverlayView:View
    {
        Paint paint;
        Color maskColor;
        Color frameColor;
        Color laserColor;

        public CustomOverlayView(Context context):base(context)
		{
            Initialize();
        }

        public CustomOverlayView(Context context, IAttributeSet attrs):base(context,attrs)
		{
            Initialize();
        }

        public CustomOverlayView(Context context, IAttributeSet attrs, int defStyle):base(context,attrs,defStyle)
		{
            Initialize();
        }

        void Initialize()
		{
            ShowLaser = false;
            paint = new Paint(PaintFlags.AntiAlias);
            maskColor = Color.Black;
            frameColor = Color.White;
            laserColor = Color.Red;
            SetBackgroundColor(Color.Transparent);
        }

        public String HelpText { get; set; }
        /// <summary>
        /// Plain auto-properties, so setting HelpText or ShowLaser does not redraw the view by
        /// itself.
        /// </summary>
        public Boolean ShowLaser { get; set; }

        protected override void OnDraw(Canvas canvas)
		{
            var scale = Context.Resources.DisplayMetrics.Density;
            var frame = GetFramingRect(canvas);
            if (frame == null)
            {
                return;
            }

            var width = canvas.Width;
            var height = canvas.Height;

            if (ShowLaser)
            {
                paint.Color = laserColor;
                paint.SetStyle(Paint.Style.FillAndStroke);
                paint.StrokeWidth = 1;
                paint.Alpha = 255;
                var middle = frame.Height() / 2 + frame.Top;
                // Fills a 3-pixel band, from middle - 1 to middle + 2, across the full frame
                // width.
                canvas.DrawRect(frame.Left, middle - 1, frame.Left + frame.Width(), middle + 2, paint);
            }

            paint.Color = frameColor;
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = 2;

            RectF rectF = new RectF(frame);
            // rounded corners
            canvas.DrawRoundRect(rectF,20,20,paint);
            // draw border message
            if (!String.IsNullOrEmpty(HelpText))
            {
                var textPaint = new TextPaint();
                textPaint.AntiAlias = true;
                textPaint.Color = Color.White;
                // Density turns dp into pixels, e.g. 11 × 2.0 gives 22 px.
                textPaint.TextSize = 11 * scale;  // dp
                var textlayout = new StaticLayout(HelpText, textPaint, canvas.Width, Layout.Alignment.AlignCenter, 1, 0, false);
                canvas.Save();
                var r = new Rect();
                textPaint.GetTextBounds(HelpText, 0, HelpText.Length, r);
                // The Save/Restore pair keeps this shift from moving later drawing; the text
                // starts one pixel below the frame and wraps to the full canvas width.
                canvas.Translate(0, frame.Bottom + 1);
                textlayout.Draw(canvas);
                canvas.Restore();
            }
            base.OnDraw(canvas);

        }

        Rect GetFramingRect(Canvas canvas)
		{
            // Integer division truncates before scaling, e.g. width 1080 gives 10 × 88 = 880 and a
            // left offset of (1080 - 880) / 2 = 100.
            var dstWidth = ((canvas.Width / 100) * 88);
            var dstHeight = ((canvas.Height / 100) * 30);
            var leftOffset = (canvas.Width - dstWidth) / 2;
            var topOffset = (canvas.Height - dstHeight) / 2;
            return new Rect(leftOffset, topOffset, leftOffset + dstWidth, topOffset + dstHeight);
        }
    }
}
