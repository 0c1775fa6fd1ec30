/*
 * Renders one list entry as a card. The card shows the creator's avatar and name, a comic count, a
 * grid of up to five sample covers, the title, a type badge, and like and comment counts. The
 * constructor builds the whole view tree once. OnBindingContextChanged then only rewrites the
 * contents of the stored views, so a recycled cell must reset every value it might have set for an
 * earlier item. Tapping the avatar or the name runs NavigateToUserProfileCommand with the
 * creator's Id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ListBasicViewCell : ViewCell
    {

        #region StaticProperties 

        /// <summary>
        /// Sets both how many cover slots the constructor creates and the most covers
        /// OnBindingContextChanged will fill.
        /// </summary>
        const int SAMPLE_ISSUES_TO_SHOW = 5;
        public static readonly BindableProperty NavigateToUserProfileCommandProperty = BindableProperty.Create(nameof(NavigateToUserProfileCommand), typeof(ICommand), typeof(ListBasicViewCell));

        #endregion

        #region MembersVariables

        /// <summary>
        /// The child views are created once and kept in fields so each new binding context only
        /// updates their properties.
        /// </summary>
        readonly AbsoluteLayout container;
        readonly StackLayout counts;
        readonly Grid sampleIssuesContainer;
        readonly Label creatorLabel;
        readonly Label listTitle;
        readonly Label issueCount;
        readonly Label type;
        readonly Label likeCount;
        readonly Label commentCount;
        readonly Image likeIcon;
        readonly Image commentIcon;
        readonly Image creatorAvatar;
        readonly List<Image> sampleIssues;

        #endregion

        #region Constructor

        public ListBasicViewCell()
        {

            const int AVATAR_HW = 40;
            const int COUNT_HW = 14;
            const int LEFT_RIGHT_MARGIN = 16;
            // 16 + 40 + 13 = 69, so text rows start 13 units to the right of the avatar.
            const int CREATOR_LABEL_LEFT_MARGIN = LEFT_RIGHT_MARGIN + AVATAR_HW + 13;

            /* Creator Avatar */
            creatorAvatar = new Image
            {
                HeightRequest = AVATAR_HW,
                WidthRequest = AVATAR_HW,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Effects = {
                    new CircleEffect ()
                }
            };
            AbsoluteLayout.SetLayoutBounds(creatorAvatar, new Rectangle(LEFT_RIGHT_MARGIN, 0, AVATAR_HW, AVATAR_HW));
            // Only Y is proportional. Y = 0 pins the avatar to the top, while X = 16 and the 40×40
            // size stay absolute.
            AbsoluteLayout.SetLayoutFlags(creatorAvatar, AbsoluteLayoutFlags.YProportional);

            /* Creator Name Label*/
            creatorLabel = new Label
            {
                FontSize = 14,
                Margin = new Thickness(CREATOR_LABEL_LEFT_MARGIN, 0, LEFT_RIGHT_MARGIN, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    creatorLabel.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    creatorLabel.FontFamily = "sans-serif-medium";
                    break;
            }
            AbsoluteLayout.SetLayoutBounds(creatorLabel, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            // Width 1 with WidthProportional spans the full card width. The 69-unit left margin
            // keeps the text clear of the avatar.
            AbsoluteLayout.SetLayoutFlags(creatorLabel, AbsoluteLayoutFlags.WidthProportional);

            /* Creator Gesture */
            TapGestureRecognizer gestureAvatar = new TapGestureRecognizer();
            // The handler reads BindingContext when the tap happens, not when the cell is built,
            // so it follows whatever item a recycled cell now shows. It does nothing when the
            // context is not a ListBase or no command is bound.
            gestureAvatar.Tapped += (object s, EventArgs e) =>
            {
                if (BindingContext is ListBase item)
                    NavigateToUserProfileCommand?.Execute(item.Creator.Id);
            };
            creatorAvatar.GestureRecognizers.Add(gestureAvatar);
            // The same recognizer instance is added to both the avatar and the name label, so
            // either target gives the same navigation.
            creatorLabel.GestureRecognizers.Add(gestureAvatar);

            /* Issue Count Label*/
            issueCount = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Value"],
                Margin = new Thickness(CREATOR_LABEL_LEFT_MARGIN, 0, LEFT_RIGHT_MARGIN, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // y = 21 puts the comic count on a second line under the creator name, sharing the
            // same left margin.
            AbsoluteLayout.SetLayoutBounds(issueCount, new Rectangle(0, 21, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(issueCount, AbsoluteLayoutFlags.WidthProportional);

            /* Sample Issues Container */
            sampleIssuesContainer = new Grid
            {
                RowDefinitions = {
                    new RowDefinition {Height=new GridLength (90,GridUnitType.Absolute) },
                    new RowDefinition {Height=new GridLength (90,GridUnitType.Absolute) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width=GridLength.Star},
                    new ColumnDefinition { Width=GridLength.Star},
                    new ColumnDefinition { Width=GridLength.Star}
                },
                BackgroundColor = Color.White,
                RowSpacing = 1,
                ColumnSpacing = 1
            };
            // Starts at y = 58, below the 40-unit avatar row, and ends at 58 + 180 = 238.
            AbsoluteLayout.SetLayoutBounds(sampleIssuesContainer, new Rectangle(0, 58, 1, 180));
            AbsoluteLayout.SetLayoutFlags(sampleIssuesContainer, AbsoluteLayoutFlags.WidthProportional);
            sampleIssues = new List<Image>();
            for (int j = 0; j < SAMPLE_ISSUES_TO_SHOW; j++)
            {
                Image img = new Image
                {
                    BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                    Aspect = Aspect.AspectFill
                };
                // Slot 0 spans both rows of column 0 as the large cover. Slots 1–4 fill columns 1
                // and 2, top row then bottom row. OnBindingContextChanged fills covers in this
                // slot order.
                switch (j)
                {
                    case 0:
                        Grid.SetColumn(img, 0);
                        Grid.SetRow(img, 0);
                        Grid.SetRowSpan(img, 2);
                        break;
                    case 1:
                        Grid.SetColumn(img, 1);
                        Grid.SetRow(img, 0);
                        break;
                    case 2:
                        Grid.SetColumn(img, 1);
                        Grid.SetRow(img, 1);
                        break;
                    case 3:
                        Grid.SetColumn(img, 2);
                        Grid.SetRow(img, 0);
                        break;
                    case 4:
                        Grid.SetColumn(img, 2);
                        Grid.SetRow(img, 1);
                        break;
                }
                sampleIssues.Add(img);
                sampleIssuesContainer.Children.Add(img);
            }
            /* List Title */
            listTitle = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(LEFT_RIGHT_MARGIN, 0, LEFT_RIGHT_MARGIN, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // y = 255 places the title just below the cover grid, which ends at 238.
            AbsoluteLayout.SetLayoutBounds(listTitle, new Rectangle(0, 255, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(listTitle, AbsoluteLayoutFlags.WidthProportional);

            /* List Type*/
            type = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 11,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Padding = new Thickness(10, 2, 10, 2),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Proportional position (1, 1) aligns the badge's right and bottom edges with the
            // container's content area. That puts it on the same bottom band as the counts.
            AbsoluteLayout.SetLayoutBounds(type, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(type, AbsoluteLayoutFlags.PositionProportional);

            /* Counts */
            likeIcon = new Image
            {
                WidthRequest = COUNT_HW,
                HeightRequest = COUNT_HW,
                Aspect = Aspect.AspectFit,
                Source = "like_small.png"
            };
            likeCount = new Label
            {
                FontSize = 13,
                TextColor = Color.FromHex("#b0bec5"),
                Margin = new Thickness(2, 0, 20, 0)
            };
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    likeCount.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    likeCount.FontFamily = "sans-serif-medium";
                    break;
            }
            commentIcon = new Image
            {
                WidthRequest = COUNT_HW,
                HeightRequest = COUNT_HW,
                Aspect = Aspect.AspectFit,
                Source = "comment_small.png"
            };
            commentCount = new Label
            {
                FontSize = 13,
                TextColor = Color.FromHex("#b0bec5"),
                Margin = new Thickness(2, 0, 0, 0)
            };
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    commentCount.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    commentCount.FontFamily = "sans-serif-medium";
                    break;
            }
            counts = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            counts.Children.Add(likeIcon);
            counts.Children.Add(likeCount);
            counts.Children.Add(commentIcon);
            counts.Children.Add(commentCount);
            // X = 16 is absolute and Y = 1 is proportional, so the like/comment row sits at the
            // bottom-left of the card.
            AbsoluteLayout.SetLayoutBounds(counts, new Rectangle(LEFT_RIGHT_MARGIN, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(counts, AbsoluteLayoutFlags.YProportional);

            /* Container */
            container = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(8),
                Padding = new Thickness(0, LEFT_RIGHT_MARGIN)
            };
            container.Children.Add(creatorAvatar);
            container.Children.Add(creatorLabel);
            container.Children.Add(issueCount);
            container.Children.Add(sampleIssuesContainer);
            container.Children.Add(listTitle);
            container.Children.Add(counts);
            // The badge is added last, so it is drawn above any sibling it overlaps.
            container.Children.Add(type);
            View = container;
        }


        #endregion

        #region PublicProperties
        public ICommand NavigateToUserProfileCommand
        {
            get { return (ICommand)GetValue(NavigateToUserProfileCommandProperty); }
            set { SetValue(NavigateToUserProfileCommandProperty, value); }
        }
        #endregion

        #region Overrides Methods

        /// <summary>
        /// Every displayed value is rewritten here because the cell may be reused for a different
        /// list.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is ListBase item)
            {
                FormattedString charStringFormatted = new FormattedString();
                // Two spans let the "By" prefix and the creator's nickname take different colours.
                charStringFormatted.Spans.Add(new Span { Text = $"{Strings.Strings.By} ", ForegroundColor = (Color)Application.Current.Resources["CoverTitleGrey"] });
                charStringFormatted.Spans.Add(new Span { Text = $"{item.Creator.NickName}", ForegroundColor = (Color)Application.Current.Resources["ListAuthorColor"] });
                creatorLabel.FormattedText = charStringFormatted;
                // The old avatar source is dropped before the new UriImageSource is assigned.
                creatorAvatar.Source = null;
                // The URI is the avatar prefix from CommonSettings joined directly to the
                // creator's Avatar value.
                creatorAvatar.Source = new UriImageSource { Uri = new Uri($"{CommonSettings.PREFIX_AVATAR_USER_IMAGE}{item.Creator.Avatar}") };

                // Uses the singular string only when ComicCount is exactly 1, for example "1 …".
                // Both 0 and 3 take the plural string.
                issueCount.Text = $"{item.ComicCount} {(item.ComicCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";
                // Clearing all five slots first means a list with fewer samples shows grey
                // placeholders in the unused slots, not covers left from an earlier item.
                foreach (var c in sampleIssues) c.Source = null;
                int i = 0;
                foreach (var comic in item.SampleIssues)
                {
                    // Samples past the fifth are ignored. A list with 7 sample issues shows its
                    // first 5.
                    if (i >= sampleIssues.Count) break;
                    // The cover's Pegi value is passed along with its path when the image source
                    // is built.
                    sampleIssues[i].Source = ImageHelper.ToAbsoluteImage(comic.Cover, CommonEnums.ImageType.Small, comic.Pegi);
                    i++;
                }
                listTitle.Text = item.Title;
                // The badge is cleared first so a recycled cell does not keep an earlier list's
                // type; personal lists show none.
                type.Text = "";
                type.BackgroundColor = Color.Transparent;
                // Only Crossover and ReadingGuide get a badge. Personal and any other type keep
                // the cleared, transparent badge.
                if (item.Type != (int)CommonEnums.ListType.Personal)
                {
                    if (item.Type == (int)CommonEnums.ListType.Crossover)
                    {
                        type.Text = Strings.Strings.Crossover;
                        type.BackgroundColor = (Color)Application.Current.Resources["ListTypeCrossover"];
                    }
                    else if (item.Type == (int)CommonEnums.ListType.ReadingGuide)
                    {
                        type.Text = Strings.Strings.ReadingGuide;
                        type.BackgroundColor = (Color)Application.Current.Resources["ListTypeReadingGuide"];
                    }
                }
                // The selected like icon is shown only when the current user has liked the list.
                likeIcon.Source = item.UserLike ? "like_small_select.png" : "like_small.png";
                likeCount.Text = item.LikeCount.ToString();
                commentCount.Text = item.CommentCount.ToString();
            }
        }
        #endregion
    }
}
