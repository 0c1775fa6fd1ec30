/*
 * Shows one series or issue as a list-view cell: a vertically centred cover, with a stack of lines
 * on its right. The lines are the title, the format, the issue line, an upcoming-release row and a
 * rating row. The constructor builds the view tree once, and OnBindingContextChanged decides which
 * lines show for each CollectionItem. Collection items show a count and a rating. Published
 * non-collection items show their format and rating. Unpublished ones show the release date
 * instead. SetRating handles the rating row for both published branches. Visibility is often
 * checked before it is set, so a property is only written when its value actually changes.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class PublisherSeriesViewCell : ViewCell
    {
        /// <summary>
        /// Child views are created once and reused. Each new binding context rewrites their text
        /// and visibility in place.
        /// </summary>
        AbsoluteLayout container;
        StackLayout seriesInfo;
        Image cover;
        Label title;
        Label publishingFormat;
        Label issues;
        Image soonIcon;
        Label pubDate;
        StackLayout soonInfo;
        Label rating;
        Image star;
        StackLayout ratingInfo;

        public PublisherSeriesViewCell()
        {
            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };
            // x=16, width 70 and height 106 are absolute. YProportional turns y=0.5 into vertical
            // centring within the cell.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(16, 0.5, 70, 106));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                FontSize = 15,
                TextColor = (Color)Application.Current.Resources["Title"],
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            publishingFormat = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            issues = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["HighlightRed"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Together with pubDate, it forms the row shown only for unpublished non-collection
            // items.
            soonIcon = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = "soon_hl.png"
            };

            pubDate = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["ComicPubDate"],
                VerticalTextAlignment = TextAlignment.Center
            };

            // Hidden by default. Only the unpublished branch of OnBindingContextChanged shows it.
            soonInfo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                IsVisible = false
            };
            soonInfo.Children.Add(soonIcon);
            soonInfo.Children.Add(pubDate);

            rating = new Label
            {
                FontSize = 12,
                TextColor = (Color)Application.Current.Resources["Value"]
            };

            star = new Image
            {
                HeightRequest = 12,
                WidthRequest = 12,
                Source = "rate_on_xs.png",
            };

            ratingInfo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 4
            };
            ratingInfo.Children.Add(rating);
            ratingInfo.Children.Add(star);

            // The left margin of 102 is the cover's x of 16, plus its width of 70, plus a 16 gap,
            // so the text starts just right of the cover.
            seriesInfo = new StackLayout()
            {
                Spacing = 10,
                Margin = new Thickness(102, 16, 16, 16)
            };

            seriesInfo.Children.Add(title);
            seriesInfo.Children.Add(publishingFormat);
            seriesInfo.Children.Add(issues);
            seriesInfo.Children.Add(soonInfo);
            seriesInfo.Children.Add(ratingInfo);
            // With flags All, (0,0,1,1) stretches the text stack over the whole container. The
            // margin keeps it clear of the cover.
            AbsoluteLayout.SetLayoutBounds(seriesInfo, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(seriesInfo, AbsoluteLayoutFlags.All);

            container = new AbsoluteLayout();
            container.Children.Add(cover);
            container.Children.Add(seriesInfo);

            // The absolute layout becomes the cell's content, so the cover and the stack can
            // overlap-position freely.
            View = container;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context type leaves the cell showing whatever it last displayed.
            if (BindingContext is CollectionItem serie)
            {
                // Clearing Source before assigning means the old cover is dropped even when the
                // new source is resolved separately.
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(serie.Image, CommonEnums.ImageType.Small, serie.Pegi);

                title.Text = serie.Title;

                // A null or empty Subtitle hides the format line. The later branches can override
                // this visibility again.
                if (!string.IsNullOrEmpty(serie.Subtitle))
                {
                    publishingFormat.Text = serie.Subtitle;
                    if (!publishingFormat.IsVisible)
                    {
                        publishingFormat.IsVisible = true;
                    }
                }
                else
                {
                    if (publishingFormat.IsVisible)
                    {
                        publishingFormat.IsVisible = false;
                    }
                }

                // For series, the issue line shows a count only when it is above zero, and the
                // rating row depends on SetRating.
                if (serie.TypeId == (int)Models.Enums.CollectionItemType.Collection)
                {
                    // A count of 0 or less hides the issue line. For example, 1 gives "1 " plus
                    // ComicCountSingle, and 5 gives "5 " plus ComicCount.
                    if (serie.IssuesCount > 0)
                    {
                        issues.Text = $"{serie.IssuesCount} {(serie.IssuesCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";
                        if (!issues.IsVisible)
                        {
                            issues.IsVisible = true;
                        }
                    }
                    else
                    {
                        if (issues.IsVisible)
                        {
                            issues.IsVisible = false;
                        }
                    }
                    // Collections never show the release row. Their rating row depends only on
                    // RateAverage.
                    soonInfo.IsVisible = false;
                    SetRating(serie);
                }
                else
                {
                    // Reached for any TypeId other than Collection.
                    if (serie.IsPublished)
                    {
                        // For published series, the format line follows Subtitle as set above.
                        publishingFormat.IsVisible = !string.IsNullOrEmpty(serie.Subtitle);
                        // Published items hide the release row and reuse the same rating rule as
                        // collections.
                        soonInfo.IsVisible = false;
                        SetRating(serie);
                    }
                    else
                    {
                        // Unpublished items restyle the issue line: the "DefaultTextAlt" colour at
                        // size 16.
                        issues.TextColor = (Color)Application.Current.Resources["DefaultTextAlt"];
                        issues.FontSize = 16;
                        // A null PubDate shows an empty date. Otherwise the nullable value is cast
                        // to int for DateHelper.
                        pubDate.Text = serie.PubDate == null ? string.Empty : DateHelper.FriendlyReleaseDate((int)serie.PubDate);
                        soonInfo.IsVisible = true;
                        // The format and rating lines are both hidden, leaving the title, the
                        // issue line and the release row.
                        publishingFormat.IsVisible = false;
                        ratingInfo.IsVisible = false;
                    }

                    // For every non-collection item, the issue line shows IssueNumber, or the
                    // OneShot label when that is empty. It is always made visible.
                    if (!string.IsNullOrEmpty(serie.IssueNumber))
                    {
                        issues.Text = serie.IssueNumber;
                    }
                    else
                    {
                        issues.Text = Strings.Strings.OneShot;
                    }
                    if (!issues.IsVisible)
                    {
                        issues.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shows RateAverage's ToString text when it is above zero. Zero or below hides the whole
        /// rating row, star included.
        /// </summary>
        void SetRating(CollectionItem item)
        {
            if (item.RateAverage > 0)
            {
                rating.Text = item.RateAverage.ToString();
                if (!ratingInfo.IsVisible)
                {
                    ratingInfo.IsVisible = true;
                }
            }
            else
            {
                if (ratingInfo.IsVisible)
                {
                    ratingInfo.IsVisible = false;
                }
            }
        }
    }
}
