/*
 * Draws a ring for the SimplePieChart control: a full background circle, plus a foreground arc
 * whose sweep is Percentage times 360 degrees, starting at the top and running clockwise. The
 * stroke width is read from the element and converted to pixels once, when the first element
 * attaches, and both paints use it. A color change rebuilds the matching paint before
 * invalidating, while a Percentage change only invalidates.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Selritro.Core.Extensions;
using Selritro.Core.Views.Controls;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(SimplePieChart), typeof(SimplePieChartRenderer))]
namespace Selritro.Droid.CustomRenders
{
	[Preserve(AllMembers = true)]
	public class SimplePieChartRenderer : ViewRenderer<SimplePieChart, Android.Views.View>
	{
		Paint paintBg, paint;
		RectF rect;

		float strokeWidth;

		public SimplePieChartRenderer(Context context) : base(context)
        {
        }

		protected override void OnElementChanged(ElementChangedEventArgs<SimplePieChart> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				strokeWidth = Context.ToPixels(Element.StrokeWidth);

				// Both paints copy strokeWidth, so it must be set before they are built.
				GenerateBackgroundPaint();
				GenerateForegroundPaint();

				rect = new RectF();
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == SimplePieChart.PercentageProperty.PropertyName)
			{
				Invalidate();
			}
			else if (e.PropertyName == SimplePieChart.ForegroundColorProperty.PropertyName)
			{
				GenerateForegroundPaint();
				Invalidate();
			}
			else if (e.PropertyName == SimplePieChart.InnerColorProperty.PropertyName)
			{
				GenerateBackgroundPaint();
				Invalidate();
			}
		}

		protected override void OnDraw(Canvas canvas)
		{
			if (this.Width > 0)
			{
				base.OnDraw(canvas);

				float _width = Width;

				float x = paintBg.StrokeWidth / 2;
				// The bounds form a square taken from the view width, inset by half a stroke so
				// the stroke stays inside it; the view height is not used.
				rect.Set(x, x, _width - x, _width - x);

				// Background
				canvas.DrawArc(rect, -90, 360, false, paintBg);

				// Pie
				float percentage = (float)Element.Percentage;

				// Example: a Percentage of 0.25 sweeps 90 degrees from the top and ends at three
				// o'clock; zero or less draws no arc.
				if (percentage > 0)
				{
					canvas.DrawArc(rect, -90, (360 * percentage), false, paint);
				}
			}
		}

		void GenerateBackgroundPaint()
		{
			paintBg = new Paint
			{
				Color = Android.Graphics.Color.ParseColor(Element.InnerColor.GetHexValue()),
				AntiAlias = true,
				StrokeWidth = strokeWidth
			};
			paintBg.SetStyle(Paint.Style.Stroke);
		}

		void GenerateForegroundPaint()
        {
			paint = new Paint
			{
				Color = Android.Graphics.Color.ParseColor(Element.ForegroundColor.GetHexValue()),
				AntiAlias = true,
				StrokeCap = Paint.Cap.Round,
				StrokeWidth = strokeWidth
			};
			paint.SetStyle(Paint.Style.Stroke);
		}
	}
}
