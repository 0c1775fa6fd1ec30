/*
 * Shows a read-only rating as an optional numeric label followed by five star images, each either
 * lit or unlit. The constructor builds the label and stars once and then calls UpdateDisplay.
 * After that, a change to Rating or StarSpacing runs the shared property-changed callback, which
 * calls UpdateDisplay again to restyle the label and pick each star image. ShowNumber and
 * ShowLargeNumber have no callback, so a change to them appears only at the next refresh.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class NotEditableRatingControlView : ContentView
	{
		/// <summary>
		/// The default of 0 leaves the label empty and every star unlit.
		/// </summary>
		public static BindableProperty RatingProperty = BindableProperty.Create("Rating", typeof(double), typeof(NotEditableRatingControlView), (double)0, propertyChanged: OnRatingPropertyChanged);
		public static BindableProperty ShowNumberProperty = BindableProperty.Create("ShowNumber", typeof(bool), typeof(NotEditableRatingControlView), true);

        public static BindableProperty ShowLargeNumberProperty = BindableProperty.Create("ShowLargeNumber", typeof(bool), typeof(NotEditableRatingControlView), false);

        /// <summary>
        /// The right margin put after each star except the last.
        /// </summary>
        public static BindableProperty StarSpacingProperty = BindableProperty.Create("StarSpacing", typeof(double), typeof(NotEditableRatingControlView), (double)3, propertyChanged: OnRatingPropertyChanged);

		private Label ReviewsLabel { get; set; }

		public double Rating
		{
			get { return (double)GetValue(RatingProperty); }
			set { SetValue(RatingProperty, value); }
		}

		public double StarSpacing
		{
			get { return (double)GetValue(StarSpacingProperty); }
			set { SetValue(StarSpacingProperty, value); }
		}

		public bool ShowNumber
		{
			get { return (bool)GetValue(ShowNumberProperty); }
			set { SetValue(ShowNumberProperty, value); }
		}

		public bool ShowLargeNumber
		{
            get { return (bool)GetValue(ShowLargeNumberProperty); }
            set { SetValue(ShowLargeNumberProperty, value); }
		}

        const int STAR_SIZE = 12;

        private List<Image> StarImages { get; set; }

        public NotEditableRatingControlView()
		{
			// Must run first, because UpdateDisplay reads ReviewsLabel and StarImages and these
			// exist only after GenerateDisplay.
			GenerateDisplay();

			UpdateDisplay();
		}

		private static void OnRatingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
			var ratingStars = (NotEditableRatingControlView)bindable;
            ratingStars.UpdateDisplay(); 
        }

        private void UpdateStarsDisplay(NotEditableRatingControlView ratingStars)
        {
            // Stops before the last star so that only the gaps between stars get the spacing
            // margin; the last star is set below without a margin, which leaves no trailing gap.
            for (int i = 0; i < StarImages.Count - 1; i++)
            {
                StarImages[i].Source = GetStarFileName(i);
                StarImages[i].HeightRequest = STAR_SIZE;
                StarImages[i].WidthRequest = STAR_SIZE;
                StarImages[i].Margin = new Thickness(0, 0, ratingStars.StarSpacing, 0);
            }

            StarImages[StarImages.Count - 1].Source = GetStarFileName(StarImages.Count - 1);
            StarImages[StarImages.Count - 1].HeightRequest = STAR_SIZE;
            StarImages[StarImages.Count - 1].WidthRequest = STAR_SIZE;
        }

        private void GenerateDisplay()
		{
            ReviewsLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["Value"],
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 4, 0)
            };

            StarImages = new List<Image>();

            for (int i = 0; i < 5; i++)
            {
                StarImages.Add(new Image { HeightRequest = STAR_SIZE, WidthRequest = STAR_SIZE });
            }

			var contentView = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                Padding = 0,
                Spacing = 0
			};

			contentView.Children.Add(ReviewsLabel);
            contentView.Children.Add(StarImages[0]);
            contentView.Children.Add(StarImages[1]);
            contentView.Children.Add(StarImages[2]);
            contentView.Children.Add(StarImages[3]);
            contentView.Children.Add(StarImages[4]);

            Content = contentView;
		}

        /// <summary>
        /// A star is lit only when the rating reaches its full 1-based number, so there are no
        /// partial stars: for Rating 3.7, positions 0 to 2 are lit and position 3 is not, since 3.7
        /// &lt; 4.
        /// </summary>
        private string GetStarFileName(int position)
        {
            var starNumber = position + 1;

            if (Rating >= starNumber)
            {
                return "rate_on_xs.png";
            }

            return "rate_off_xs.png";
        }

		private void UpdateDisplay()
		{
			ReviewsLabel.IsVisible = ShowNumber;

			if (ReviewsLabel.IsVisible)
			{
				if (ShowLargeNumber)
				{
					// Android takes the font file name plus the family name, and other platforms
					// take the family name alone; the negative top margin on Android lifts the
					// larger text.
					ReviewsLabel.FontFamily = Device.RuntimePlatform == "Android" ? "RobotoCondensed-Bold.ttf#RobotoCondensed-Bold" : "RobotoCondensed-Bold";
					ReviewsLabel.FontSize = 18;
					if (Device.RuntimePlatform == "Android")
						ReviewsLabel.Margin = new Thickness(0, -2, 4, 0);
				}
				else
				{
					ReviewsLabel.FontAttributes = FontAttributes.Bold;
					ReviewsLabel.FontSize = 12;
				}

				// Formats to one decimal place, so 4 shows as 4.0; a zero or negative rating
				// leaves the label visible but empty.
				if (Rating > 0)
				{
					ReviewsLabel.Text = string.Format("{0:0.0}", Rating);
				}
				else
				{
					ReviewsLabel.Text = string.Empty;
				}
			}

            UpdateStarsDisplay(this);
		}
	}
}
