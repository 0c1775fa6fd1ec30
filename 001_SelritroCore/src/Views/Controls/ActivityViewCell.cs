/*
 * A reusable list cell that draws one activity-feed entry on a vertical timeline. The constructor
 * builds a fixed four-row, two-column grid once: a coloured circle and two line segments in the
 * left column, and the avatar, text, covers and comment count in the right. Each time a new
 * Activity is bound, OnBindingContextChanged refills that same set of views and shows either the
 * list block or the extra-covers row, depending on the activity type. The Position property hides
 * the upper or lower line segment so the first and last cells close off the timeline.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views.Controls {
	public class ActivityViewCell : ViewCell {
		readonly Grid container;
		readonly BoxView timelineUpper;
		readonly BoxView timelineLower;
		readonly BoxView activityTypeCircle;
		readonly Image activityTypeIcon;
		readonly Label activityText;
		readonly Image userAvatar;
		/// <summary>
		/// Shared by every activity type; its height switches between COVER_WIDTH (a 57x57 square
		/// for lists and galleries) and COVER_HEIGHT (57x87 comic covers).
		/// </summary>
		readonly ContentView firstImageContainer;
		readonly Image firstImage;

		// add_comic
		readonly Image secondImage;
		/// <summary>
		/// secondImage, thirdImage and finalImage show Content items 1, 2 and 3; item 0 always goes
		/// to firstImage.
		/// </summary>
		readonly Image thirdImage;
		readonly Image finalImage;
		/// <summary>
		/// Stacks finalImage, a dark tint and a "+N" label on top of each other, so the fourth
		/// cover can carry the count of hidden comics.
		/// </summary>
		readonly AbsoluteLayout lastAddComicContent;
		readonly BoxView coverTint;
		readonly Label remainingContentText;
		readonly StackLayout activityAddComicAdditionalContent;

		// list
		readonly StackLayout activityListAdditionalContent;
		readonly Label listTitle;
		readonly Label listIssueCount;

		// comment
		readonly Image commentsIcon;
		readonly Label commentsCount;

		// reuseable variables
		const int COVER_WIDTH = 57;
		const int COVER_HEIGHT = 87;
		/// <summary>
		/// Total covers shown, counting firstImage; it is also subtracted from ComicCount to build
		/// the "+N" text.
		/// </summary>
		const int MAX_SAMPLES_COUNT = 4;
		const int SAMPLES_SPACING = 4;
		const double LINE_SPACING = 1.2;

		public ActivityViewCell()
		{
			const int leftContentPadding = 12; // left padding of container with elements
			const int streamTypeIconHeightWidth = 40; // used for avatar circle and list container
			const int circleWithIconHeightWidth = 50; // the main circle in the timeline
			const int circleIconHeightWidth = 18; // circle icon
			const int timelineWidth = 4; // The width of the line in TIMELINE
			const int lineUnder = 10; // the padding-bottom of the line of the comic cover

			// Height is 12 + 50/2 = 37, so the upper segment ends inside the circle, which spans
			// 16 to 66.
			timelineUpper = new BoxView {
				WidthRequest = timelineWidth,
				HeightRequest = leftContentPadding + circleWithIconHeightWidth / 2,
				BackgroundColor = (Color)Application.Current.Resources["Timeline"],
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start
			};
			// Each timeline element spans all four rows of column 0, so the line runs the full
			// cell height whatever the content rows measure.
			Grid.SetRow(timelineUpper, 0);
			Grid.SetRowSpan(timelineUpper, 4);
			Grid.SetColumn(timelineUpper, 0);

			// The top margin equals the upper segment's 37, so this segment starts where the upper
			// one ends and stretches to the bottom. Keeping two halves lets First and Last hide
			// one of them.
			timelineLower = new BoxView {
				WidthRequest = timelineWidth,
				Margin = new Thickness(0, timelineUpper.HeightRequest, 0, 0),
				BackgroundColor = (Color)Application.Current.Resources["Timeline"],
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(timelineLower, 0);
			Grid.SetRowSpan(timelineLower, 4);
			Grid.SetColumn(timelineLower, 0);

			// The side margins of 13 + 50 + 13 give 76, the width of column 0, which centres the
			// circle on the line.
			activityTypeCircle = new BoxView {
				HeightRequest = circleWithIconHeightWidth,
				WidthRequest = circleWithIconHeightWidth,
				CornerRadius = circleWithIconHeightWidth / 2,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(13, 16, 13, 0)
			};
			Grid.SetRow(activityTypeCircle, 0);
			Grid.SetRowSpan(activityTypeCircle, 4);
			Grid.SetColumn(activityTypeCircle, 0);

			// The side margins of 29 + 18 + 29 also give 76. The top margin is (50 - 18) / 2 + 16
			// = 32, which centres the icon inside the circle.
			activityTypeIcon = new Image {
				HeightRequest = circleIconHeightWidth,
				WidthRequest = circleIconHeightWidth,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(29, (circleWithIconHeightWidth - circleIconHeightWidth) / 2 + activityTypeCircle.Margin.Top, 29, 0)
			};
			Grid.SetRow(activityTypeIcon, 0);
			Grid.SetRowSpan(activityTypeIcon, 4);
			Grid.SetColumn(activityTypeIcon, 0);

			userAvatar = new Image {
				HeightRequest = streamTypeIconHeightWidth,
				WidthRequest = streamTypeIconHeightWidth,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start
			};
			userAvatar.Effects.Add(new CircleEffect());
			var navigateToUserProfileTapGestureRecognizer = new TapGestureRecognizer();
			// The handler reads BindingContext at tap time, so a reused cell always opens the
			// profile of the activity it currently shows. Nothing happens if no command is bound.
			navigateToUserProfileTapGestureRecognizer.Tapped += (s, e) => {
				var activity = BindingContext as Activity;
				if (activity != null) NavigateToUserProfileCommand?.Execute(activity.User.Id);
			};
			userAvatar.GestureRecognizers.Add(navigateToUserProfileTapGestureRecognizer);
			Grid.SetRow(userAvatar, 1);
			Grid.SetColumn(userAvatar, 1);

			// The left margin of 40 + 10 = 50 puts the text to the right of the avatar, which
			// shares this grid cell.
			activityText = new Label {
				TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(streamTypeIconHeightWidth + 10, 0, 12, 0)
			};
			activityText.FormattedText = new FormattedString();
			// Spans 0, 1 and 2 hold the nickname, the title and the date; OnBindingContextChanged
			// writes to them by index, so their order must stay.
			activityText.FormattedText.Spans.Add(new Span { FontSize = 16, FontAttributes = FontAttributes.Bold });
			activityText.FormattedText.Spans.Add(new Span { FontSize = 16 });
			activityText.FormattedText.Spans.Add(new Span { FontSize = 16, ForegroundColor = (Color)Application.Current.Resources["TextLightGray"] });
			activityText.Effects.Add(new LabelLineSpacingEffect { LineSpacing = LINE_SPACING });
			Grid.SetRow(activityText, 1);
			Grid.SetColumn(activityText, 1);

			// comics stack
			firstImageContainer = new ContentView {
				HeightRequest = COVER_HEIGHT,
				WidthRequest = COVER_WIDTH,
				Margin = new Thickness(0, lineUnder, 0, 10),
				HorizontalOptions = LayoutOptions.Start
			};
			firstImage = new Image {
				HeightRequest = COVER_HEIGHT,
				WidthRequest = COVER_WIDTH,
				Aspect = Aspect.AspectFill,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
			};
			firstImageContainer.Content = firstImage;
			Grid.SetRow(firstImageContainer, 2);
			Grid.SetColumn(firstImageContainer, 1);

			secondImage = new Image {
				HeightRequest = COVER_HEIGHT,
				WidthRequest = COVER_WIDTH,
				Aspect = Aspect.AspectFill,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
			};
			thirdImage = new Image {
				HeightRequest = COVER_HEIGHT,
				WidthRequest = COVER_WIDTH,
				Aspect = Aspect.AspectFill,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
			};
			finalImage = new Image {
				Aspect = Aspect.AspectFill,
				BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
			};
			// Absolute bounds inside lastAddComicContent, matching the size of the other covers.
			AbsoluteLayout.SetLayoutBounds(finalImage, new Rectangle(0, 0, COVER_WIDTH, COVER_HEIGHT));

			coverTint = new BoxView {
				BackgroundColor = Color.Black,
				Opacity = .6,
				IsVisible = false
			};
			AbsoluteLayout.SetLayoutBounds(coverTint, new Rectangle(0, 0, COVER_WIDTH, COVER_HEIGHT));

			remainingContentText = new Label {
				FontSize = 16,
				TextColor = Color.White,
				IsVisible = false,
				HorizontalTextAlignment = TextAlignment.Center
			};
			switch (Device.RuntimePlatform) {
				case Device.iOS:
					remainingContentText.FontAttributes = FontAttributes.Bold;
					break;
				case Device.Android:
					remainingContentText.FontFamily = "sans-serif-medium";
					break;
			}
			// X and height are absolute and Y and width are proportional, so the label is a
			// full-width band 20 high centred vertically. For example, (87 - 20) * 0.5 = 33.5 from
			// the top.
			AbsoluteLayout.SetLayoutBounds(remainingContentText, new Rectangle(0, .5, 1, 20));
			AbsoluteLayout.SetLayoutFlags(remainingContentText, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

			lastAddComicContent = new AbsoluteLayout {
				HeightRequest = COVER_HEIGHT,
				WidthRequest = COVER_WIDTH
			};
			// Order sets the z-order: the tint goes above the cover and the text above the tint.
			lastAddComicContent.Children.Add(finalImage);
			lastAddComicContent.Children.Add(coverTint);
			lastAddComicContent.Children.Add(remainingContentText);

			// The left margin of 61 is 57 + 4 (cover width plus spacing). This row shares
			// firstImageContainer's grid cell, so it starts just past the first cover.
			activityAddComicAdditionalContent = new StackLayout {
				Margin = new Thickness(61, lineUnder, 0, 10),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Start,
				IsVisible = false,
				Spacing = SAMPLES_SPACING
			};
			activityAddComicAdditionalContent.Children.Add(secondImage);
			activityAddComicAdditionalContent.Children.Add(thirdImage);
			activityAddComicAdditionalContent.Children.Add(lastAddComicContent);
			Grid.SetRow(activityAddComicAdditionalContent, 2);
			Grid.SetColumn(activityAddComicAdditionalContent, 1);

			listTitle = new Label {
				FontSize = 16,
				TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(0, 0, 16, 0)
			};
			listTitle.Effects.Add(new LabelLineSpacingEffect { LineSpacing = LINE_SPACING });

			switch (Device.RuntimePlatform) {
				case Device.iOS:
					listTitle.FontAttributes = FontAttributes.Bold;
					break;
				case Device.Android:
					listTitle.FontFamily = "sans-serif-medium";
					break;
			}

			listIssueCount = new Label {
				FontSize = 14,
				Margin = new Thickness(0, 0, 0, 1),
				TextColor = (Color)Application.Current.Resources["DefaultTextAlt"]
			};

			// The left margin of 57 + 12 = 69 places the list title beside the square cover in the
			// same grid cell.
			activityListAdditionalContent = new StackLayout {
				Margin = new Thickness(COVER_WIDTH + leftContentPadding, lineUnder, 0, 10),
				IsVisible = false
			};
			activityListAdditionalContent.Children.Add(listTitle);
			activityListAdditionalContent.Children.Add(listIssueCount);
			Grid.SetRow(activityListAdditionalContent, 2);
			Grid.SetColumn(activityListAdditionalContent, 1);

			commentsIcon = new Image {
				HeightRequest = 18,
				WidthRequest = 18,
				Source = "comment.png",
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0, 0, 0, 12)
			};
			Grid.SetRow(commentsIcon, 3);
			Grid.SetColumn(commentsIcon, 1);

			// The left margin of 28 is the 18-wide icon plus a 10 gap, so the count sits beside
			// the icon in the same cell.
			commentsCount = new Label {
				FontSize = 14,
				TextColor = (Color)Application.Current.Resources["Value"],
				Margin = new Thickness(28, 0, 0, 12),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(commentsCount, 3);
			Grid.SetColumn(commentsCount, 1);

			// grid
			container = new Grid {
				RowDefinitions = {
					new RowDefinition { Height = new GridLength(leftContentPadding + (circleWithIconHeightWidth - streamTypeIconHeightWidth), GridUnitType.Absolute) },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength(28, GridUnitType.Absolute) }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(76, GridUnitType.Absolute) },
					new ColumnDefinition { Width = GridLength.Star },
				},
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			container.Children.Add(timelineUpper);
			container.Children.Add(timelineLower);
			container.Children.Add(activityTypeCircle);
			container.Children.Add(activityTypeIcon);
			container.Children.Add(userAvatar);
			container.Children.Add(activityText);
			container.Children.Add(firstImageContainer);
			container.Children.Add(activityAddComicAdditionalContent);
			container.Children.Add(activityListAdditionalContent);
			container.Children.Add(commentsIcon);
			container.Children.Add(commentsCount);

			View = container;
		}

		/// <summary>
		/// The default Middle shows both segments.
		/// </summary>
		public static readonly BindableProperty PositionProperty = BindableProperty.Create(
			propertyName: "Position",
			returnType: typeof(ActivityPosition),
			declaringType: typeof(ActivityViewCell),
			defaultValue: ActivityPosition.Middle,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnPositionPropertyChanged);
		public ActivityPosition Position
		{
			get { return (ActivityPosition)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}

		public static readonly BindableProperty NavigateToUserProfileCommandProperty = BindableProperty.Create(
			propertyName: "NavigateToUserProfileCommand",
			returnType: typeof(ICommand),
			declaringType: typeof(ActivityViewCell),
			defaultValue: null,
			defaultBindingMode: BindingMode.OneWay);
		public ICommand NavigateToUserProfileCommand
		{
			get { return (ICommand)GetValue(NavigateToUserProfileCommandProperty); }
			set { SetValue(NavigateToUserProfileCommandProperty, value); }
		}

		/// <summary>
		/// Cells are reused for different activities, so every view whose state depends on the
		/// activity is set or reset here. Otherwise a previous binding's covers, visibility or text
		/// would stay on screen.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var activity = BindingContext as Activity;
			if (activity != null) {
				switch (activity.TypeID) {
					case (int)ActivityType.CreateList:
						activityTypeCircle.BackgroundColor = (Color)Application.Current.Resources["ActivityCreateList"];
						activityTypeIcon.Source = "list_dark.png";
						// Showing the list block always hides the extra-covers row, because both
						// occupy row 2 of column 1.
						if (!activityListAdditionalContent.IsVisible) {
							activityListAdditionalContent.IsVisible = true;
							activityAddComicAdditionalContent.IsVisible = false;
						}
						firstImageContainer.HeightRequest = COVER_WIDTH;
						// Only Content[0] is used for lists. If Content is empty, the two labels
						// are not written.
						if (activity.Content.Any()) {
							listTitle.Text = activity.Content[0].Title;
							// A count of exactly 1 picks the singular string; 0 and everything
							// above 1 pick the plural.
							listIssueCount.Text = $"{activity.Content[0].IssuesCount} {(activity.Content[0].IssuesCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";
						}
						break;
					case (int)ActivityType.Gallery:
						activityTypeCircle.BackgroundColor = (Color)Application.Current.Resources["ActivityGallery"];
						activityTypeIcon.Source = "notifications_dark.png";
						activityListAdditionalContent.IsVisible = false;
						activityAddComicAdditionalContent.IsVisible = false;
						firstImageContainer.HeightRequest = COVER_WIDTH;
						break;
					default:
						// Every branch of the inner switch assigns a new icon, so this reset only
						// matters between the two writes.
						activityTypeIcon.Source = null;
						switch (activity.TypeID) {
							case (int)ActivityType.WantComic:
							// A wanted collection shares the wishlist colour and icon.
							case (int)ActivityType.WantCollection:
								activityTypeCircle.BackgroundColor = (Color)Application.Current.Resources["ActivityWishlist"];
								activityTypeIcon.Source = "buscados_dark.png";
								break;
							case (int)ActivityType.ComicReaded:
								activityTypeCircle.BackgroundColor = (Color)Application.Current.Resources["ActivityReadComic"];
								activityTypeIcon.Source = "reading_list_light.png";
								break;
							default:
								activityTypeCircle.BackgroundColor = (Color)Application.Current.Resources["ActivityAddComic"];
								activityTypeIcon.Source = "collection_dark.png";
								break;
						}
						firstImageContainer.HeightRequest = COVER_HEIGHT;
						activityListAdditionalContent.IsVisible = false;
						// The row appears only when there is at least one cover beyond the first.
						// For example, Count 3 shows the second and third covers and hides
						// lastAddComicContent.
						if (activity.Content.Count > 1) {
							activityAddComicAdditionalContent.IsVisible = true;
							secondImage.IsVisible = activity.Content.Count > 1;
							thirdImage.IsVisible = activity.Content.Count > 2;
							lastAddComicContent.IsVisible = activity.Content.Count > 3;

							// show multiple covers less than 4 covers
							// The maximum number of images to show are 4 (firstImage is an aditional)
							for (int index = 1; index < Math.Min(activity.Content.Count, MAX_SAMPLES_COUNT); index++) {
								switch (index) {
									case 1:
										// Clearing first means an item with an empty Image shows
										// the grey background instead of a cover left over from an
										// earlier binding.
										secondImage.Source = null;
										if (!string.IsNullOrEmpty(activity.Content[index].Image)) secondImage.Source = ImageHelper.ToAbsoluteImage(activity.Content[index].Image, ImageType.Small, activity.Content[index].Pegi);
										break;
									case 2:
										thirdImage.Source = null;
										if (!string.IsNullOrEmpty(activity.Content[index].Image)) thirdImage.Source = ImageHelper.ToAbsoluteImage(activity.Content[index].Image, ImageType.Small, activity.Content[index].Pegi);
										break;
									case 3:
										finalImage.Source = null;
										if (!string.IsNullOrEmpty(activity.Content[index].Image)) finalImage.Source = ImageHelper.ToAbsoluteImage(activity.Content[index].Image, ImageType.Small, activity.Content[index].Pegi);
										break;
								}
							}

							// ComicCount is read separately from Content.Count. For example,
							// ComicCount 7 gives "+3" and tints the fourth cover, while a
							// ComicCount of 4 or less hides both.
							if (activity.ComicCount > MAX_SAMPLES_COUNT) {
								remainingContentText.Text = $"+{activity.ComicCount - MAX_SAMPLES_COUNT}";
								coverTint.IsVisible = true;
								remainingContentText.IsVisible = true;
							} else {
								remainingContentText.Text = null;
								coverTint.IsVisible = false;
								remainingContentText.IsVisible = false;
							}
						} else {
							if (activityAddComicAdditionalContent.IsVisible) activityAddComicAdditionalContent.IsVisible = false;
						}
						break;
				}

				// The avatar URI is the settings prefix followed by the user's Avatar value; new
				// Uri throws UriFormatException if the joined string is not a valid URI.
				userAvatar.Source = null;
				userAvatar.Source = new UriImageSource { Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + activity.User.Avatar) };

				activityText.FormattedText.Spans[0].Text = activity.User.NickName;
				activityText.FormattedText.Spans[1].Text = " " + activity.Title();

				// The second argument is true only for read comics, whose title already names the
				// month.
				var friendlyDate = DateHelper.LocalFriendlyDate(activity.Date, activity.TypeID == (int)ActivityType.ComicReaded);
				// A null date leaves span 2 empty. Otherwise two spaces separate the date from the
				// title.
				if (friendlyDate != null) friendlyDate = "  " + friendlyDate;
				activityText.FormattedText.Spans[2].Text = friendlyDate;

				// Workaround on iOS: reapply the line spacing effect when the cell is reused
				if (Device.RuntimePlatform == Device.iOS) {
					activityText.Effects.Clear();
					activityText.Effects.Add(new LabelLineSpacingEffect { LineSpacing = LINE_SPACING });
				}

				commentsCount.Text = activity.CommentsCount.ToString();

				// firstImage is cleared on every bind. Gallery entries request the GalleryThumb
				// size and every other type requests Small.
				firstImage.Source = null;
				if (activity.Content.Any() && !string.IsNullOrEmpty(activity.Content[0].Image)) {
					if (activity.TypeID == (int)ActivityType.Gallery) {
						firstImage.Source = ImageHelper.ToAbsoluteImage(activity.Content[0].Image, ImageType.GalleryThumb, activity.Content[0].Pegi);
					} else {
						firstImage.Source = ImageHelper.ToAbsoluteImage(activity.Content[0].Image, ImageType.Small, activity.Content[0].Pegi);
					}
				}
			}
		}

		/// <summary>
		/// Acts only while an Activity is bound; OnBindingContextChanged does not call it, so the
		/// style follows changes to Position. First hides the segment above the circle, Last hides
		/// the one below it, and any other value shows both.
		/// </summary>
		void UpdateTimelineStyle(ActivityPosition position)
		{
			if (BindingContext is Activity) {
				switch (position) {
					case ActivityPosition.First:
						timelineUpper.IsVisible = false;
						timelineLower.IsVisible = true;
						break;
					case ActivityPosition.Last:
						timelineUpper.IsVisible = true;
						timelineLower.IsVisible = false;
						break;
					default:
						timelineUpper.IsVisible = true;
						timelineLower.IsVisible = true;
						break;
				}
			}
		}

		/// <summary>
		/// Runs on every Position change and reads the new value back through the property.
		/// </summary>
		static void OnPositionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (ActivityViewCell)bindable;
			control.UpdateTimelineStyle(control.Position);
		}

		void OnUserAvatarTapped(object s, EventArgs e) {
			var activity = BindingContext as Activity;
			if (activity != null) NavigateToUserProfileCommand?.Execute(activity.User.Id);
		}
	}
}
