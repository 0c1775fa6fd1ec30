/*
 * Draws a five-row horizontal bar chart of rating counts for the RatingChart control. The stroke
 * width and row spacing are converted from fixed density-independent values to pixels, and six
 * stroke paints are built once, when the first element attaches. A change to the counts or to the
 * Renderer property only invalidates the view, and OnDraw then recomputes every bar from the
 * current RatingCounts. Rows run from five stars at the top to one star at the bottom. Each row is
 * a grey full-width track overlaid by a colored bar whose length is that count's share of the
 * total.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Selritro.Core.Views.Controls;
using Selritro.Droid.CustomRenders;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(RatingChart), typeof(RatingChartRenderer))]
namespace Selritro.Droid.CustomRenders
{
	[Preserve(AllMembers = true)]
	public class RatingChartRenderer : ViewRenderer<RatingChart, Android.Views.View>
	{
		const double BASE_STROKE_WIDTH = 8;
		const double BASE_SPACING = 4;

		Paint paintBg, paintOneStar, paintTwoStar, paintThreeStar, paintFourStar, paintFiveStar;

		float strokeWidth;
		float spacing;

		public RatingChartRenderer(Context context) : base(context)
        {
            // Android skips OnDraw for views flagged will-not-draw, so the flag is cleared here or
            // no bar would ever appear.
            SetWillNotDraw(false);
        }

		protected override void OnElementChanged(ElementChangedEventArgs<RatingChart> e)
		{
			base.OnElementChanged(e);

			if (e.OldElement == null)
			{
				strokeWidth = Context.ToPixels(BASE_STROKE_WIDTH);
				spacing = Context.ToPixels(BASE_SPACING);

				paintBg = new Paint
				{
					Color = Android.Graphics.Color.ParseColor("#eceff1"),
					AntiAlias = true,
					StrokeCap = Paint.Cap.Round,
					StrokeWidth = strokeWidth
				};
				paintBg.SetStyle(Paint.Style.Stroke);

				paintOneStar = new Paint
				{
					Color = Android.Graphics.Color.ParseColor("#ff5722"),
					AntiAlias = true,
					StrokeCap = Paint.Cap.Round,
					StrokeWidth = strokeWidth
				};
				paintOneStar.SetStyle(Paint.Style.Stroke);

				paintTwoStar = new Paint
				{
					Color = Android.Graphics.Color.ParseColor("#ff9800"),
					AntiAlias = true,
					StrokeCap = Paint.Cap.Round,
					StrokeWidth = strokeWidth
				};
				paintTwoStar.SetStyle(Paint.Style.Stroke);

				paintThreeStar = new Paint
				{
					Color = Android.Graphics.Color.ParseColor("#ffc107"),
					AntiAlias = true,
					StrokeCap = Paint.Cap.Round,
					StrokeWidth = strokeWidth
				};
				paintThreeStar.SetStyle(Paint.Style.Stroke);

				paintFourStar = new Paint
				{
					Color = Android.Graphics.Color.ParseColor("#8bc34a"),
					AntiAlias = true,
					StrokeCap = Paint.Cap.Round,
					StrokeWidth = strokeWidth
				};
				paintFourStar.SetStyle(Paint.Style.Stroke);

				paintFiveStar = new Paint
				{
					Color = Android.Graphics.Color.ParseColor("#4caf50"),
					AntiAlias = true,
					StrokeCap = Paint.Cap.Round,
					StrokeWidth = strokeWidth
				};
				paintFiveStar.SetStyle(Paint.Style.Stroke);
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == "Renderer" || e.PropertyName == RatingChart.RatingCountsProperty.PropertyName)
			{
				Invalidate();
			}
		}

		protected override void OnDraw(Canvas canvas)
		{
			// Width stays zero until layout, so nothing is drawn before then.
			if (this.Width > 0)
			{
				base.OnDraw(canvas);

				// With a null element or null counts, five empty tracks are drawn.
				var ratings = new int[] { };

				if (Element != null && Element.RatingCounts != null)
				{
					ratings = Element.RatingCounts;
				}

				int total = 0;
				foreach (int rating in ratings)
				{
					total += rating;
				}

				// Round caps extend half a stroke past each end, so the track is shortened by one
				// stroke and starts half a stroke in. Example: a Width of 316 and a stroke of 16
				// give a width of 300; counts {0,0,1,1,2} total 4, so unitWidth is 75 and the
				// five-star bar is 150 pixels long.
				var width = Width - strokeWidth;
				// A zero total gives an infinite float unitWidth without throwing, and no colored
				// bar uses it, because each bar needs a count above zero.
				var unitWidth = width / total;
				float xPos = strokeWidth / 2;
				float yPos = strokeWidth / 2;

				// 5 STARS
				canvas.DrawLine(xPos, yPos, xPos + width, yPos, paintBg);
				// Index 4 holds the five-star count; a shorter array leaves its missing
				// higher-star rows as bare tracks.
				if (ratings.Length > 4)
				{
					if (ratings[4] > 0)
					{
						canvas.DrawLine(xPos, yPos, xPos + ratings[4] * unitWidth, yPos, paintFiveStar);
					}
				}

				// 4 STARS
				yPos += strokeWidth + spacing;
				canvas.DrawLine(xPos, yPos, xPos + width, yPos, paintBg);
				if (ratings.Length > 3)
				{
					if (ratings[3] > 0)
					{
						canvas.DrawLine(xPos, yPos, xPos + ratings[3] * unitWidth, yPos, paintFourStar);
					}
				}

				// 3 STARS
				yPos += strokeWidth + spacing;
				canvas.DrawLine(xPos, yPos, xPos + width, yPos, paintBg);
				if (ratings.Length > 2)
				{
					if (ratings[2] > 0)
					{
						canvas.DrawLine(xPos, yPos, xPos + ratings[2] * unitWidth, yPos, paintThreeStar);
					}
				}

				// 2 STARS
				yPos += strokeWidth + spacing;
				canvas.DrawLine(xPos, yPos, xPos + width, yPos, paintBg);
				if (ratings.Length > 1)
				{
					if (ratings[1] > 0)
					{
						canvas.DrawLine(xPos, yPos, xPos + ratings[1] * unitWidth, yPos, paintTwoStar);
					}
				}

				// 1 STAR
				yPos += strokeWidth + spacing;
				canvas.DrawLine(xPos, yPos, xPos + width, yPos, paintBg);
				if (ratings.Length > 0)
				{
					if (ratings[0] > 0)
					{
						canvas.DrawLine(xPos, yPos, xPos + ratings[0] * unitWidth, yPos, paintOneStar);
					}
				}
			}
		}
	}
}
