/*
 * Renders a comic search result as a fixed-position AbsoluteLayout: a cover on the left, three
 * text rows to its right, and a bottom line holding the average rating with a star plus an owned
 * marker. Everything is built once in the constructor. OnBindingContextChanged then fills the
 * views from a CollectionItem, hiding empty titles, zero ratings and the marker for unowned items.
 * The publisher/language row is built in one of two ways, chosen by platform and by the OS version
 * reported through the ISystemService taken from DependencyService.
 */
using Selritro.Core.Services;
using Xamarin.Forms;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;

namespace Selritro.Core.Views.Controls
{
    public class SearchResultComicViewCell : ViewCell
    {
        private ISystemService systemService;

        private AbsoluteLayout container;

        private StackLayout gotItInfo;

        private Image cover;

        private Image ownedIcon;

        private Image starIcon;

        private Label gotItText;

        private Label rating;

        private Label title;

        private Label publisherLanguage;

        private Label subtitle;

        public SearchResultComicViewCell()
        {
            // These values become the cover's width (70) and height (106) in its bounds. The text
            // column starts at 70 + 16 = 86.
            int coverHeight = 70;
            int coverWidth = 106;

            int textLeftMargin = coverHeight + 16;
            int horizontalMargin = 17;
            int xSize = 12;

            // The service is fetched once per cell and serves only the OS version check when
            // binding.
            systemService = DependencyService.Get<ISystemService>();

            this.cover = new Image()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };
            // The cover is centred vertically and has an absolute size. The container's Padding of
            // 17 offsets every absolute position inside it.
            AbsoluteLayout.SetLayoutBounds(this.cover, new Rectangle(0, 0.5, coverHeight, coverWidth));
            AbsoluteLayout.SetLayoutFlags(this.cover, AbsoluteLayoutFlags.YProportional);

            this.title = new Label()
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["Title"],
                Margin = new Thickness(textLeftMargin, 0, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The title, subtitle and publisher rows sit at fixed y values of 0, 28 and 56, so a
            // hidden row leaves its slot empty and the rows below do not move up.
            AbsoluteLayout.SetLayoutBounds(this.title, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            this.subtitle = new Label()
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                Margin = new Thickness(textLeftMargin, 0, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            AbsoluteLayout.SetLayoutBounds(this.subtitle, new Rectangle(0, 28, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            this.publisherLanguage = new Label()
            {
                FontSize = 13,
                Margin = new Thickness(textLeftMargin, 0, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            AbsoluteLayout.SetLayoutBounds(this.publisherLanguage, new Rectangle(0, 56, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            this.rating = new Label()
            {
                FontSize = 11,
                TextColor = (Color)Application.Current.Resources["Value"]
            };
            // A proportional Y of 1 aligns the rating to the bottom. The star follows 20 units
            // further right, at 86 + 20 = 106, sized 12x13.
            AbsoluteLayout.SetLayoutBounds(this.rating, new Rectangle(textLeftMargin, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(this.rating, AbsoluteLayoutFlags.YProportional);

            this.starIcon = new Image()
            {
                Source = ImageSource.FromFile("rate_on_xs.png"),
                Margin = new Thickness(0, 0, 0, 1)
            };
            AbsoluteLayout.SetLayoutBounds(this.starIcon, new Rectangle(textLeftMargin + 20, 1, xSize, xSize + 1));
            AbsoluteLayout.SetLayoutFlags(this.starIcon, AbsoluteLayoutFlags.YProportional);

            this.ownedIcon = new Image()
            {
                Source = ImageSource.FromFile("c_have_it.png"),
                WidthRequest = xSize,
                HeightRequest = xSize,
                HorizontalOptions = LayoutOptions.End,
            };
            this.gotItText = new Label()
            {
                Text = Strings.Strings.IHaveIt.ToUpper(),
                TextColor = (Color)Application.Current.Resources["SearchResultGotIt"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 11,
                HorizontalOptions = LayoutOptions.End
            };
            this.gotItInfo = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 7
            };
            this.gotItInfo.Children.Add(this.ownedIcon);
            this.gotItInfo.Children.Add(this.gotItText);

            // X and Y of 1 with position-proportional flags put the owned marker in the
            // bottom-right corner.
            AbsoluteLayout.SetLayoutBounds(this.gotItInfo, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(this.gotItInfo, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.XProportional);

            this.container = new AbsoluteLayout() { Padding = horizontalMargin };
            this.container.Children.Add(this.cover);
            this.container.Children.Add(this.title);
            this.container.Children.Add(this.subtitle);
            this.container.Children.Add(this.publisherLanguage);
            this.container.Children.Add(this.rating);
            this.container.Children.Add(this.starIcon);
            this.container.Children.Add(this.gotItInfo);

            View = this.container;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var comic = BindingContext as CollectionItem;
            if (comic != null)
            {
                // Setting null first drops any cover left from the previous context before the new
                // source is assigned.
                this.cover.Source = null;
                this.cover.Source = ImageHelper.ToAbsoluteImage(comic.Image, CommonEnums.ImageType.Small, comic.Pegi);
                this.title.Text = comic.Title;
                this.title.IsVisible = !string.IsNullOrEmpty(comic.Title);
                this.subtitle.Text = comic.Subtitle;
                this.subtitle.IsVisible = !string.IsNullOrEmpty(comic.Subtitle);

                // On Android with an OS version below 23, the row is one plain string in a single
                // colour. Elsewhere it is a FormattedString whose publisher and language spans get
                // separate colours. Both show publisher P with language L as "P, L", and just "P"
                // when there is no language.
                if (Device.RuntimePlatform == Device.Android && systemService.GetOSVersionInt() < 23)
                {
                    this.publisherLanguage.Text = comic.Publisher + (comic.Language != null ? ", " + comic.Language.Name : string.Empty);
                    this.publisherLanguage.TextColor = (Color)Application.Current.Resources["DefaultTextAlt"];
                }
                else
                {
                    var formattedText = new FormattedString();
                    formattedText.Spans.Add(new Span()
                    {
                        Text = comic.Publisher,
                        ForegroundColor = (Color)Application.Current.Resources["SearchResultPublisher"]
                    });
                    if (comic.Language != null)
                    {
                        formattedText.Spans.Add(new Span()
                        {
                            Text = ", " + comic.Language.Name,
                            ForegroundColor = (Color)Application.Current.Resources["DefaultTextAlt"]
                        });
                    }
                    this.publisherLanguage.FormattedText = formattedText;
                }

                // Owned shows or hides the icon and its caption together, because both live in one
                // stack.
                this.gotItInfo.IsVisible = comic.Owned;
                // The rating is formatted with one decimal, so 3.76 shows as "3.8". The text is
                // set even when it stays hidden.
                this.rating.Text = $"{comic.RateAverage:0.0}";
                // An average of zero or below hides both the rating text and the star, leaving the
                // bottom line to the owned marker alone.
                if (comic.RateAverage > 0)
                {
                    this.rating.IsVisible = true;
                    this.starIcon.IsVisible = true;
                }
                else
                {
                    this.rating.IsVisible = false;
                    this.starIcon.IsVisible = false;
                }
            }
        }
    }
}
