/*
 * Renders a card for a list summary, with the creator's avatar and nickname along the top, a
 * square cover at the bottom left, and the title and an info line beside the cover. The layout is
 * built once in the constructor from AbsoluteLayout bounds. OnBindingContextChanged fills the card
 * from a ListBase. It loads the avatar from a URL prefix plus the creator's avatar value and the
 * cover from the first sample issue when there is one. It also composes the info line from a
 * comic-count span and, for lists that are not personal, a coloured list-type span.
 */
using System;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ListViewCell : ViewCell
    {
        private readonly AbsoluteLayout mainContainer;
        private readonly StackLayout infoContainer;
        private readonly Image avatar;
        private readonly Label nickname;
        private readonly Image cover;
        private readonly Image isPrivate;
        private readonly Label title;
        private readonly Label info;

        public ListViewCell()
        {
            // The offsets of the nickname, title and info line are derived from these two sizes.
            int AVATAR_SIZE = 20;
            int COVER_SIZE = 62;

            avatar = new Image
            {
                WidthRequest = AVATAR_SIZE,
                HeightRequest = AVATAR_SIZE,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };

            // The effect is attached once in the constructor, not on each binding.
            avatar.Effects.Add(new CircleEffect());

            // No flags are set, so these are absolute bounds: a 20 by 20 square at the top-left of
            // the padded area.
            AbsoluteLayout.SetLayoutBounds(avatar, new Rectangle(0, 0, AVATAR_SIZE, AVATAR_SIZE));

            nickname = new Label
            {
                FontSize = 12,
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                Margin = new Thickness(AVATAR_SIZE + 9, 0, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    nickname.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    nickname.FontFamily = "sans-serif-medium";
                    break;
            }

            AbsoluteLayout.SetLayoutBounds(nickname, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(nickname, AbsoluteLayoutFlags.WidthProportional);

            cover = new Image
            {
                WidthRequest = COVER_SIZE,
                HeightRequest = COVER_SIZE,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
            };

            // A proportional Y of 1 pins the 62 by 62 cover to the bottom of the padded area,
            // while X stays absolute at 0.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 1, COVER_SIZE, COVER_SIZE));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["Title"],
                Margin = new Thickness(COVER_SIZE + 16, 0, 0, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    title.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    title.FontFamily = "sans-serif-medium";
                    break;
            }

            // The title is placed at an absolute Y of 28, below the 20-unit avatar row.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 28, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            // The lock icon stays hidden until a private list is bound. It sits before the info
            // text in the horizontal row.
            isPrivate = new Image
            {
                Source = "locked.png",
                Margin = new Thickness(0, 0, 14, 0),
                HorizontalOptions = LayoutOptions.Start,
                IsVisible = false
            };

            info = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            infoContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(COVER_SIZE + 16, 0, 0, 12),
                Spacing = 0
            };

            infoContainer.Children.Add(isPrivate);
            infoContainer.Children.Add(info);

            AbsoluteLayout.SetLayoutBounds(infoContainer, new Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
            // Full proportional width and a proportional Y of 1 keep the info row at the bottom of
            // the card.
            AbsoluteLayout.SetLayoutFlags(infoContainer, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

            mainContainer = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(8, 6),
                Padding = new Thickness(10, 10, 24, 16)
            };

            mainContainer.Children.Add(avatar);
            mainContainer.Children.Add(nickname);
            mainContainer.Children.Add(cover);
            mainContainer.Children.Add(title);
            mainContainer.Children.Add(infoContainer);

            View = mainContainer;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Creator and SampleIssues are dereferenced without checks, so a bound ListBase needs
            // both to be non-null.
            if (BindingContext is ListBase listBase)
            {
                nickname.Text = listBase.Creator.NickName;

                avatar.Source = null;
                avatar.Source = new UriImageSource
                {
                    Uri = new Uri($"{CommonSettings.PREFIX_AVATAR_USER_IMAGE}{listBase.Creator.Avatar}")
                };

                // The cover stays empty when there are no sample issues or when the first sample
                // has no cover.
                cover.Source = null;

                if (listBase.SampleIssues.Count > 0 && !string.IsNullOrEmpty(listBase.SampleIssues[0].Cover))
                {
                    cover.Source = Helpers.ImageHelper.ToAbsoluteImage(listBase.SampleIssues[0].Cover, CommonEnums.ImageType.Small, listBase.SampleIssues[0].Pegi);
                }

                title.Text = listBase.Title;
                isPrivate.IsVisible = listBase.IsPrivate;

                // A count of 1 uses ComicCountSingle; 0, 2 or any other count uses ComicCount. For
                // example, 5 gives "5 " followed by ComicCount.
                var issueCountText = $"{listBase.ComicCount} {(listBase.ComicCount == 1 ? Strings.Strings.ComicCountSingle : Strings.Strings.ComicCount)}";

                FormattedString formattedText = new FormattedString();

                Span issueCountSpan = new Span
                {
                    Text = issueCountText,
                    TextColor = (Color)Application.Current.Resources["Value"]
                };

                formattedText.Spans.Add(issueCountSpan);

                // The raw integer is cast without a range check, so any value other than Personal or
                // ReadingGuide is labelled as a crossover.
                CommonEnums.ListType listType = (CommonEnums.ListType)listBase.Type;

                // Personal lists show only the count, and the other types append a coloured label
                // after it.
                if (listType != CommonEnums.ListType.Personal)
                {
                    Span typeListSpan = new Span
                    {
                        FontAttributes = FontAttributes.Bold
                    };

                    if (listType == CommonEnums.ListType.ReadingGuide)
                    {
                        formattedText.Spans.Add(new Span
                        {
                            Text = $"   {Strings.Strings.ReadingGuide}",
                            TextColor = (Color)Application.Current.Resources["ListTypeReadingGuide"]
                        });
                    }
                    else
                    {
                        formattedText.Spans.Add(new Span
                        {
                            Text = $"   {Strings.Strings.Crossover}",
                            TextColor = (Color)Application.Current.Resources["ListTypeCrossover"]
                        });
                    }

                    formattedText.Spans.Add(typeListSpan);
                }

                // A new FormattedString is built on each binding, so spans from a previously bound
                // list do not accumulate.
                info.FormattedText = formattedText;
            }
        }
    }
}
