/*
 * Defines a rounded card, a frame that wraps an inner rounded frame that holds a grid, and a
 * titled subclass that puts a title and an optional accessory image in the grid's first row.
 * Subclasses add their own rows to the protected Content grid. Tapping the card calls the
 * overridable ViewMoreCommandExecute, which by default runs the bindable ViewMoreCommand.
 */
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.Helpers;
using Xamarin.Forms;
namespace Selritro.Core.Views.Controls
{
	public class MyCollectionWidgetBaseView : Frame
	{
		public MyCollectionWidgetBaseView () : this (true)
		{
		}

		public MyCollectionWidgetBaseView(bool addViewMoreCommand)
		{
			var contentGrid = new Grid
			{
				BackgroundColor = ColorHelper.Theme("WidgetBackground")
			};

			// Assigns the hidden Grid property, not the frame's content, so subclasses can reach
			// the grid.
			Content = contentGrid;

			// The inner frame receives the grid and carries the 4-unit corner radius, which the
			// outer frame copies.
			var attributes = new Frame
			{
				Padding = new Thickness(0),
				CornerRadius = 4,
				HasShadow = false,
				Content = Content
			};

			Margin = new Thickness(8, 0);
			Padding = new Thickness(0);
			CornerRadius = attributes.CornerRadius;
			HasShadow = false;

			if (addViewMoreCommand)
			{
				// The lambda calls the virtual method on each tap, so subclass overrides can gate
				// it.
				GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() => ViewMoreCommandExecute())
				});
			}

			// Only now does the outer frame show anything: the inner frame that wraps the grid.
			base.Content = attributes;
		}

		public Command ViewMoreCommand
		{
			get { return (Command)GetValue(ViewMoreCommandProperty); }
			set { SetValue(ViewMoreCommandProperty, value); }
		}

		public static readonly BindableProperty ViewMoreCommandProperty = 
			BindableProperty.Create("ViewMoreCommand", typeof(Command), typeof(MyCollectionWidgetView), null);

		/// <summary>
		/// Hides Frame.Content so subclasses see the grid instead of the frame's real content, the
		/// inner frame.
		/// </summary>
		protected new Grid Content { get; private set; }

		protected virtual void ViewMoreCommandExecute ()
		{
			ViewMoreCommand?.Execute(null);
		}
	}

	public class MyCollectionWidgetView : MyCollectionWidgetBaseView
	{
		readonly Label title;
		readonly Image accessoryView;

		public MyCollectionWidgetView()
			: this(CommonEnums.MyCollectionWidgetAccessory.ViewMore)
		{
		}

		public MyCollectionWidgetView(CommonEnums.MyCollectionWidgetAccessory accessory)
		{
			var fontSize = 16.0;

			// The 1-unit padding leaves space for the border color set next to show around the
			// inner frame.
			Padding = new Thickness(1);
			BorderColor = ColorHelper.Theme("WidgetBorder");

			Content.Padding = new Thickness(16, FontHelper.CompensateLineHeight(16, (int)fontSize), 16, 10);
			// Replaces any rows with a single auto-height title row; subclasses append theirs
			// after it.
			Content.RowDefinitions = new RowDefinitionCollection
			{
					new RowDefinition { Height = GridLength.Auto }
				};

			Content.RowSpacing = FontHelper.CompensateLineHeight(16, (int)fontSize);

			title = new Label
			{
				FontSize = fontSize,
				TextColor = ColorHelper.Theme("DefaultText"),
				Effects =
				{
					new LabelLineSpacingEffect{ IncludeFontPadding = false }
				}
			};
			title.SetFontWeightMedium();

			Grid.SetRow(title, 0);

			Content.Children.Add(title);

			if (accessory != CommonEnums.MyCollectionWidgetAccessory.None)
			{
				accessoryView = new Image
				{
					HeightRequest = 18,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
				};

				switch (accessory)
				{
					case CommonEnums.MyCollectionWidgetAccessory.ViewMore:
						accessoryView.Margin = new Thickness(0, 0, -6, 0);
						accessoryView.WidthRequest = 18;
						accessoryView.Source = "view_more_hl.png";
						break;
					case CommonEnums.MyCollectionWidgetAccessory.ProIcon:
						accessoryView.WidthRequest = 33;
						accessoryView.Source = "pro.png";
						break;
				}

				// Shares row 0 with the title and is aligned to its end, so it sits on the right
				// of the title line.
				Grid.SetRow(accessoryView, 0);

				Content.Children.Add(accessoryView);
			}
		}

		protected string Title
		{
			get { return title.Text; }
			set { title.Text = value; }
		}

		protected bool ShowAccessory
		{
			// False when the widget was built with no accessory, and the setter then does nothing.
			get { return accessoryView != null && accessoryView.IsVisible; }
			set
			{
				if (accessoryView != null)
				{
					accessoryView.IsVisible = value;
				}
			}
		}
	}
}
