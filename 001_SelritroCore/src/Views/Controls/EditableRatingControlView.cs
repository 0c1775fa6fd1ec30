/*
 * Shows five tappable star images in a centered five-column grid and lets the user pick a rating
 * from one to five. The constructor builds the images once. Tapping a star reads its number from
 * the image's ClassId, runs the bound rate command with that number, then stores it as Rating. Any
 * change to Rating, from a tap or a binding, redraws every star, lighting each one whose one-based
 * position is at or below the rating.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class EditableRatingControlView : ContentView
	{
		#region Bindable Properties

		/// <summary>
		/// Rating defaults to 0, so all stars start off. Its change callback is what keeps the
		/// images in step with the value.
		/// </summary>
		public static BindableProperty RatingProperty = BindableProperty.Create("Rating", typeof(double), typeof(EditableRatingControlView), default(double), BindingMode.OneWay, propertyChanged: OnRatingPropertyChanged);
		public static BindableProperty RateCommandProperty = BindableProperty.Create("RateCommand", typeof(ICommand), typeof(EditableRatingControlView), default(ICommand), BindingMode.TwoWay);

		#endregion

		#region Binding Interaction

		public double Rating
		{
			get { return (double)GetValue(RatingProperty); }
			set
			{
				if ((double)GetValue(RatingProperty) != value)
				{
					SetValue(RatingProperty, value);
				}
			}
		}

		public Command<double> RateCommand
		{
			get => (Command<double>)GetValue(RateCommandProperty);
			set => SetValue(RateCommandProperty, value);
		}

		private static void OnRatingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var ratingStars = (EditableRatingControlView)bindable;
			ratingStars.UpdateStarsDisplay(ratingStars);
		}

		/// <summary>
		/// Walks every star image and asks GetStarFileName for its on or off file, based on the
		/// instance's current Rating.
		/// </summary>
		private void UpdateStarsDisplay(EditableRatingControlView ratingStars)
		{
			for (int i = 0; i < StarImages.Count; i++)
				StarImages[i].Source = GetStarFileName(i);
		}

		#endregion

		#region Local Variables

		private const double STAR_HEIGHT = 24;
		private const double STAR_PADDING = 10;
		#endregion Local Variables

		#region Properties

		List<Image> StarImages { get; set; }

		List<ContentView> starViews { get; set; }

		Grid starsGrid;

		#endregion

		#region Constructors 

		public EditableRatingControlView()
		{

			GenerateDisplay();
		}

		#endregion

		#region Display Methods

		void GenerateDisplay()
		{

			starViews = new List<ContentView>();
			StarImages = new List<Image>();

			// Each star gets ClassId 1 to 5, which is read back on tap as its rating. It sits in a
			// padded ContentView, so the tap area is the 24-unit image plus 10 units on each side,
			// 44 in all, matching the column width.
			for (int i = 0; i < 5; i++)
			{
				Image starImage = new Image
				{
					HeightRequest = STAR_HEIGHT,
					WidthRequest = STAR_HEIGHT,
					Source = "rate_off.png",
					ClassId = (i + 1).ToString(),
					HorizontalOptions = LayoutOptions.Center
				};

				// Each cell gets its own recognizer, and all of them share the StarTapped handler.
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += StarTapped;

				ContentView starCell = new ContentView
				{
					Padding = new Thickness(STAR_PADDING),
					Content = starImage
				};
				starCell.GestureRecognizers.Add(tapGestureRecognizer);
				Grid.SetColumn(starCell, i);
				starViews.Add(starCell);
				StarImages.Add(starImage);
			}

			starsGrid = new Grid()
			{
				HorizontalOptions = LayoutOptions.Center,
				Padding = 0,
				ColumnSpacing = 0,
			};

			// Five fixed 44-unit columns make the row 220 units wide. Grid.SetColumn in the loop
			// has already assigned each cell to its column.
			starsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });
			starsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });
			starsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });
			starsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });
			starsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 44 });


			starsGrid.Children.Add(starViews[0]);
			starsGrid.Children.Add(starViews[1]);
			starsGrid.Children.Add(starViews[2]);
			starsGrid.Children.Add(starViews[3]);
			starsGrid.Children.Add(starViews[4]);

			Content = starsGrid;
		}

		/// <summary>
		/// The sender is the ContentView that holds the recognizer, so its Content is the star
		/// image carrying the ClassId.
		/// </summary>
		void StarTapped(object sender, EventArgs e)
		{
			var currentContent = (Image)((ContentView)sender).Content;
			int starClassId = 0;
			if (int.TryParse(currentContent.ClassId, out starClassId))
			{
				(GetValue(RateCommandProperty) as ICommand)?.Execute((double)starClassId);
				Rating = starClassId;
			}
		}

		/// <summary>
		/// With Rating 3, positions 0 to 2 return the on image and positions 3 and 4 return the off
		/// image. A fractional rating such as 2.5 lights only two stars.
		/// </summary>
		private string GetStarFileName(int position)
		{
			int starNumber = position + 1;

			if (Rating >= starNumber)
			{
				return "rate_on.png";
			}
			return "rate_off.png";
		}

		#endregion

	}
}
