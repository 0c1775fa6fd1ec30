/*
 * Draws one row for a CollectionItem, with a cover image on the left and a column of title,
 * subtitle or language, issue count and rating to its right. All child views are built once in the
 * constructor. Each binding-context change refills their text and switches their visibility, so
 * one instance can be reused for different items. The info line depends on both the bound item and
 * ShowLanguage, so UpdateInfo is called from the binding-context handler and from the ShowLanguage
 * change callback. A binding context that is not a CollectionItem leaves the previous contents on
 * screen.
 */
using Selritro.Core.Helpers;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AuthorSerieView : AbsoluteLayout
    {
        public static readonly BindableProperty ShowLanguageProperty = BindableProperty.Create(
            nameof(ShowLanguage),
            typeof(bool),
            typeof(AuthorSerieView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnShowLanguagePropertyChanged);

        private readonly StackLayout seriesInfo;
        private readonly Image cover;
        private readonly Label title;
        private readonly Label info;
        private readonly Label issues;
        private readonly Label rating;
        private readonly Image star;
        private readonly StackLayout ratingInfo;

        public AuthorSerieView()
        {
            // The fixed row height is the 106-high cover plus 16 above and 16 below: 106 + 32 =
            // 138.
            HeightRequest = 138;

            cover = new Image { BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"] };
            // X is an absolute 16 and Y is a proportional 0.5, so the 70x106 cover is centred
            // vertically at (138 − 106) × 0.5 = 16 from the top.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(16, 0.5, 70, 106));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                TextColor = (Color)Application.Current.Resources["Title"],
                FontSize = 15,
                FontAttributes = global::Xamarin.Forms.FontAttributes.Bold,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            info = new Label
            {
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            issues = new Label
            {
                TextColor = (Color)Application.Current.Resources["HighlightRed"],
                FontSize = 14,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            rating = new Label
            {
                TextColor = (Color)Application.Current.Resources["Value"],
                FontSize = 12
            };

            star = new Image
            {
                HeightRequest = 12,
                WidthRequest = 12,
                Source = "rate_on_xs.png",
            };

            // The rating value and its star share one horizontal stack, so hiding ratingInfo hides
            // both.
            ratingInfo = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 4 };
            ratingInfo.Children.Add(rating);
            ratingInfo.Children.Add(star);

            // The left margin of 102 is the cover's x of 16, plus its width of 70, plus a 16 gap.
            // This lets the text column start clear of the cover.
            seriesInfo = new StackLayout
            {
                Spacing = 10,
                Margin = new Thickness(102, 16, 16, 16)
            };
            seriesInfo.Children.Add(title);
            seriesInfo.Children.Add(info);
            seriesInfo.Children.Add(issues);
            seriesInfo.Children.Add(ratingInfo);

            // The text stack spans the whole layout, and only its margin keeps it off the cover.
            AbsoluteLayout.SetLayoutBounds(seriesInfo, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(seriesInfo, AbsoluteLayoutFlags.All);

            Children.Add(cover);
            Children.Add(seriesInfo);
        }

        public bool ShowLanguage
        {
            get { return (bool)GetValue(ShowLanguageProperty); }
            set { SetValue(ShowLanguageProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is CollectionItem serie)
            {
                // Clears the cover, then assigns a new one. ImageHelper builds a small-size source
                // from the item's image and its Pegi value.
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(serie.Image, CommonEnums.ImageType.Small, serie.Pegi);
                title.Text = serie.Title;

                UpdateInfo();

                // TypeId 0 shows an owned/total issue count. Any other TypeId shows the one-shot
                // label.
                if (serie.TypeId == 0)
                {
                    if (serie.IssuesCount > 0)
                    {
                        // A null OwnedCount counts as 0, so owned null with 12 issues shows
                        // "0/12".
                        issues.Text = $"{ serie.OwnedCount ?? 0 }/{ serie.IssuesCount }";
                        if (!issues.IsVisible)
                        {
                            issues.IsVisible = true;
                        }
                    }
                    else
                    {
                        // With no issues the label is hidden but keeps the text of the previous
                        // item.
                        if (issues.IsVisible)
                        {
                            issues.IsVisible = false;
                        }
                    }
                }
                else
                {
                    // This branch only sets the text and does not touch the label's visibility.
                    issues.Text = Strings.Strings.OneShot;
                }

                // The rating row appears only for a positive average. Zero or a negative value
                // hides it and leaves the old text.
                if (serie.RateAverage > 0)
                {
                    rating.Text = serie.RateAverage.ToString();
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

        /// <summary>
        /// Runs on every ShowLanguage change. UpdateInfo does nothing until a CollectionItem is
        /// bound, and OnBindingContextChanged calls it again when one is.
        /// </summary>
        private static void OnShowLanguagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (AuthorSerieView)bindable;
            view.UpdateInfo();
        }

        /// <summary>
        /// Picks the info text from the language name or the subtitle depending on ShowLanguage. It
        /// hides the label when that text is null or empty.
        /// </summary>
        private void UpdateInfo()
        {
            if (BindingContext is CollectionItem serie)
            {
                if (ShowLanguage)
                {
                    // A null Language gives null text, which hides the label below.
                    info.Text = serie.Language?.Name;
                }
                else
                {
                    info.Text = serie.Subtitle;
                }

                if (!string.IsNullOrEmpty(info.Text))
                {
                    if (!info.IsVisible)
                    {
                        info.IsVisible = true;
                    }
                }
                else
                {
                    if (info.IsVisible)
                    {
                        info.IsVisible = false;
                    }
                }
            }
        }
    }
}
