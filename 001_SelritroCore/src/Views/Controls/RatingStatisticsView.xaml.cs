/*
 * Shows a rating summary in one row: the average as large text, a star control with a formatted
 * rating count and owners icon beneath it, and a RatingChart fed with per-rating counts. The whole
 * layout is built once in the constructor. The three bindable properties only push new values into
 * the existing child controls through their static change callbacks. No figures are calculated
 * here: the average, count and distribution arrive ready-made from whoever sets or binds them.
 */
using Selritro.Core.Common;
using Selritro.Core.Common.CommonFunctions;
using Selritro.Core.Effects;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class RatingStatisticsView : Grid
    {
        #region BindableProperty
        /// <summary>
        /// Default 0.0; the change callback runs only when the value actually differs, so until
        /// another average is set the big label has no text and the stars keep their own initial
        /// rating.
        /// </summary>
        public static BindableProperty RateAvgProperty =
            BindableProperty.Create(nameof(RateAvg), typeof(double), typeof(RatingStatisticsView), 0.0,
                propertyChanged: OnRateAvgChanged);

        public static BindableProperty RateCountProperty =
            BindableProperty.Create(nameof(RateCount), typeof(int), typeof(RatingStatisticsView), 0,
                propertyChanged: OnRateCountChanged);

        /// <summary>
        /// Null by default; the array is handed to the chart unchanged, so the chart decides how
        /// many entries it expects and how they map to bars.
        /// </summary>
        public static BindableProperty RatingCountsProperty =
            BindableProperty.Create(nameof(RatingCounts), typeof(int[]), typeof(RatingStatisticsView), null,
                propertyChanged: OnRatingCountsChanged);

        #endregion

        #region Fields
        private readonly Label rate;
        private readonly NotEditableRatingControlView stars;
        private readonly Label rateCount;
        private readonly Image ownersIcon;
        private readonly StackLayout rateCountContainer;
        private readonly StackLayout rateAdditionalInfoContainer;
        private readonly RatingChart ratings;
        #endregion

        #region Constructor
        public RatingStatisticsView()
        {
            // The large average number in column 0; the platform check chooses a condensed font
            // family name for Android and another for every other platform.
            rate = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 42,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                FontFamily = Device.RuntimePlatform == Device.Android ? "sans-serif-condensed" : "RobotoCondensed-Regular"
            };
            rate.Effects.Add(new LabelLineSpacingEffect { IncludeFontPadding = false });
            Grid.SetColumn(rate, 0);

            // The numeric average is already shown by rate, so the star control is asked not to
            // show a number of its own.
            stars = new NotEditableRatingControlView
            {
                ShowNumber = false
            };

            rateCount = new Label
            {
                FontSize = 13,
                TextColor = (Color)Application.Current.Resources["Value"]
            };
            ownersIcon = new Image
            {
                WidthRequest = 18,
                HeightRequest = 12,
                Source = ImageSource.FromFile("followers.png")
            };

            // Count and owners icon sit side by side, top-aligned under the stars in column 1.
            rateCountContainer = new StackLayout { VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal };
            rateCountContainer.Children.Add(rateCount);
            rateCountContainer.Children.Add(ownersIcon);

            rateAdditionalInfoContainer = new StackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 6 };
            rateAdditionalInfoContainer.Children.Add(stars);
            rateAdditionalInfoContainer.Children.Add(rateCountContainer);
            Grid.SetColumn(rateAdditionalInfoContainer, 1);

            ratings = new RatingChart { Margin = new Thickness(18, 0, 0, 0) };
            Grid.SetColumn(ratings, 2);

            // Fixed 400x56 row. Column 0 sizes to the average text, column 1 is a fixed 77 units
            // for stars and count, and column 2 takes the remaining width for the chart. Children
            // are assigned only a column, so all of them sit in the single default row.
            ColumnSpacing = 14;
            WidthRequest = 400;
            HeightRequest = 56;

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = 77 },
                new ColumnDefinition { Width = GridLength.Star }
            };

            Children.Add(rate);
            Children.Add(rateAdditionalInfoContainer);
            Children.Add(ratings);

        }
        #endregion

        #region Properties
        public double RateAvg
        {
            get { return (double)GetValue(RateAvgProperty); }
            set { SetValue(RateAvgProperty, value); }
        }

        public int RateCount
        {
            get { return (int)GetValue(RateCountProperty); }
            set { SetValue(RateCountProperty, value); }
        }

        public int[] RatingCounts
        {
            get { return (int[])GetValue(RatingCountsProperty); }
            set { SetValue(RatingCountsProperty, value); }
        }
        #endregion

        #region Events
        private static void OnRateAvgChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as RatingStatisticsView;
            // The "0.0" format rounds to one decimal, e.g. 3.87 shows "3.9", while stars receives
            // the unrounded 3.87.
            view.rate.Text = string.Format("{0:0.0}", newValue);
            view.stars.Rating = (double)newValue;
        }

        private static void OnRateCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as RatingStatisticsView;
            // The count text comes from GetFormattedNumber with false as its second argument; this
            // view applies no formatting of its own.
            view.rateCount.Text = CommonFunctions.GetFormattedNumber((int)newValue, false);
        }

        private static void OnRatingCountsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as RatingStatisticsView;
            // Forwards the same array reference. Editing that array's contents in place does not
            // invoke this callback; only assigning a different array does.
            view.ratings.RatingCounts = (int[])newValue;
        }
        #endregion
    }
}
