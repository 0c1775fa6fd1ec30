/*
 * Draws a static placeholder for a list row: a 125-high white AbsoluteLayout holding a 60 by 93
 * block at the left and three 12-high bars at y 16, 38 and 60. All four shapes take their color
 * from the application resource BoxEmptyElement, which has to be present when the view is
 * constructed.
 */
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
	public class EmptyListItemView : AbsoluteLayout
	{
		private readonly BoxView cover;
		private readonly BoxView firstRow;
		private readonly BoxView secondRow;
		private readonly BoxView thirdRow;

		public EmptyListItemView()
		{
			cover = new BoxView { BackgroundColor = (Color)Application.Current.Resources["BoxEmptyElement"] };
			// YProportional makes the 0.5 y a fraction, which centers the block vertically. Its
			// width and height stay absolute.
			AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0.5, 60, 93));
			AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

			firstRow = new BoxView
			{
				WidthRequest = 200,
				Margin = new Thickness(70, 0, 38, 0),
				BackgroundColor = (Color)Application.Current.Resources["BoxEmptyElement"]
			};
			// WidthProportional makes a width of 1 mean the full layout width. The 70-unit left
			// margin clears the 60-wide block. The right margins grow from 38 to 76 to 116, so
			// each bar is shorter than the one above.
			AbsoluteLayout.SetLayoutBounds(firstRow, new Rectangle(0, 16, 1, 12));
			AbsoluteLayout.SetLayoutFlags(firstRow, AbsoluteLayoutFlags.WidthProportional);

			secondRow = new BoxView
			{
				WidthRequest = 160,
				Margin = new Thickness(70, 0, 76, 0),
				BackgroundColor = (Color)Application.Current.Resources["BoxEmptyElement"]
			};
			AbsoluteLayout.SetLayoutBounds(secondRow, new Rectangle(0, 38, 1, 12));
			AbsoluteLayout.SetLayoutFlags(secondRow, AbsoluteLayoutFlags.WidthProportional);

			thirdRow = new BoxView
			{
				WidthRequest = 120,
				Margin = new Thickness(70, 0, 116, 0),
				BackgroundColor = (Color)Application.Current.Resources["BoxEmptyElement"]
			};
			AbsoluteLayout.SetLayoutBounds(thirdRow, new Rectangle(0, 60, 1, 12));
			AbsoluteLayout.SetLayoutFlags(thirdRow, AbsoluteLayoutFlags.WidthProportional);

			HeightRequest = 125;
			BackgroundColor = Color.White;

			Children.Add(cover);
			Children.Add(firstRow);
			Children.Add(secondRow);
			Children.Add(thirdRow);
		}
	}
}
