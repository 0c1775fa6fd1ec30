/*
 * Builds a 50-unit-high white filter row inside an AbsoluteLayout: a title on the left half, the
 * current value right-aligned on the right half, a forward arrow at the right edge and a thin
 * separator along the bottom. Setting Value switches the right label between the EmptyValue
 * placeholder in a muted color and the given text in the theme's primary color.
 */
using Selritro.Core.Helpers;
using Xamarin.Forms;
namespace Selritro.Core.Views.Controls
{
	public class MyCollectionFilterSummaryView : AbsoluteLayout
	{
		readonly Label title;
		readonly Label filterValue;
		readonly Image viewIcon;

		string currentValue;

		public MyCollectionFilterSummaryView()
		{
			HeightRequest = 50;
			BackgroundColor = Color.White;

			title = new Label()
			{
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = ColorHelper.Theme("DefaultText"),
				FontSize = 16,
				Margin = new Thickness(16, 0, 10, 0)
			};

			// Width 0.5 is a fraction of the row, while x, y and the 50 height stay absolute, so
			// the title always fills the left half.
			AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 0, 0.5, 50));
			AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

			filterValue = new Label()
			{
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = ColorHelper.Theme("DefaultTextAltLight"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.End,
				FontSize = 16,
				Margin = new Thickness(0, 0, 44, 0)
			};

			// With x proportional, an x of 1 puts the label's right edge at the row's right edge;
			// the 44 right margin keeps the text clear of the arrow.
			AbsoluteLayout.SetLayoutBounds(filterValue, new Rectangle(1, 0, 0.5, 50));
			AbsoluteLayout.SetLayoutFlags(filterValue, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);

			viewIcon = new Image
			{
				WidthRequest = 7,
				HeightRequest = 12,
				Source = "forwardArrow.png",
				Margin = new Thickness(0,0,15,0)
			};

			// Position (1, 0.5) is proportional, so the 22x18 arrow box sits on the right edge and
			// is vertically centered.
			AbsoluteLayout.SetLayoutBounds(viewIcon, new Rectangle(1, 0.5, 22, 18));
			AbsoluteLayout.SetLayoutFlags(viewIcon, AbsoluteLayoutFlags.PositionProportional);

			var separator = new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = ColorHelper.Theme("Separator"),
			};

			// A y of 1 with proportional y pins this one-unit line to the bottom, stretched to the
			// full width.
			AbsoluteLayout.SetLayoutBounds(separator, new Rectangle(0, 1, 1, 1));
			AbsoluteLayout.SetLayoutFlags(separator, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);


			Children.Add(title);
			Children.Add(filterValue);
			Children.Add(viewIcon);
			Children.Add(separator);
		}

		public string Title
		{
			get { return title.Text; }
			set
			{
				title.Text = value;
			}
		}

		public string EmptyValue { get; set; }

		public string Value
		{
			get { return filterValue.Text; }
			set
			{
				// Only null counts as empty; any other value is shown as given.
				currentValue = value;

				if (currentValue == null)
				{
					// EmptyValue is read only here, so it must be set before Value is assigned,
					// and the getter then returns the placeholder rather than null.
					filterValue.Text = EmptyValue;
					filterValue.TextColor = ColorHelper.Theme("DefaultTextAltLight");
				}
				else
				{
					filterValue.Text = currentValue;
					filterValue.TextColor = ColorHelper.Theme("Primary");
				}
			}
		}
	}
}
