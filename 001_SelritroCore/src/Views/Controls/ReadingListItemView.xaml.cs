/*
 * Builds one fixed-height reading-list card for a CollectionItem: cover, series title, issue
 * number and a "more comics" line placed by absolute coordinates, with a read-mark icon hidden
 * behind the cover. The card starts hidden and transparent; callers reveal or dismiss it with Show
 * and Hide, swap its content with SetItem, and play the read animation with MarkRead, which can
 * also bring in the next item. BindingContext holds the item currently displayed: UpdateItem
 * compares against it field by field and then replaces it, and both tap handlers pass it to their
 * commands. The isBusy flag, raised while Show, Hide or the read animation runs, makes taps do
 * nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Selritro.Core.Models;
using Selritro.Core.Helpers;
using Selritro.Core.Effects;
using Selritro.Core.Common;
using Selritro.Core.Strings;
using System.Diagnostics.CodeAnalysis;

namespace Selritro.Core.Views.Controls
{
    public class ReadingListItemView : Frame
    {
        private const int MAX_WIDTH = 325;
        private readonly int desiredWidth;
        private bool isBusy;

        private readonly Image cover;
        private readonly Label title;
        private readonly Label number;
        private readonly Label pendingComics;
        private readonly Frame innerFrame;

        private readonly Image readIcon;
        private readonly AbsoluteLayout animationContainer;
        private readonly AbsoluteLayout mainContainer;

        [SuppressMessage("ccc", "CodeCracker.CSharp.Usage.CodeCrackerCSharpUsageAnalyzerCodeFixProvider", Justification = "<Pending>")]
        public ReadingListItemView(CollectionItem item, ICommand itemTapCommand, ICommand coverTapCommand)
        {
            // Three quarters of the screen width, capped at MAX_WIDTH below: a 360-wide screen
            // gives 270, while a 480-wide screen gives 360 and is capped to 325.
            desiredWidth = (int)(CommonSettings.Screenwidth * 0.75);
            var coverWidth = 67;
            var coverHeight = 100;
            var marginLeft = 10;
            // Text starts after the cover: 67 + 10 + 10 = 87 units from the left, clearing the
            // cover placed at x 5.
            var textMargin = coverWidth + marginLeft + marginLeft;

            // ReadIcon
            readIcon = new Image
            {
                Source = ImageSource.FromFile("series_read_xl.png")
            };
            // YProportional makes the 0.5 a fraction, centring the 30x30 icon vertically, while x
            // stays at 24 absolute units. The icon is added to the animation layer before the
            // cover, so it is drawn beneath it and only shows once the cover fades out.
            AbsoluteLayout.SetLayoutBounds(readIcon, new Rectangle(24, 0.5, 30, 30));
            AbsoluteLayout.SetLayoutFlags(readIcon, AbsoluteLayoutFlags.YProportional);

            // Cover
            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
                GestureRecognizers = { new TapGestureRecognizer
                {
                    Command = new Command(() =>
                    {
                        // Sends the card's current BindingContext rather than the constructor's
                        // item, so after SetItem or MarkRead the command receives the new item.
                        if (!isBusy) coverTapCommand?.Execute(BindingContext);
                    })
                }}
            };
            cover.Source = ImageHelper.ToAbsoluteImage(item.Image, CommonEnums.ImageType.Small, item.Pegi);

            AbsoluteLayout.SetLayoutBounds(
                cover,
                new Rectangle(
                    5,
                    0.5,
                    coverWidth,
                    coverHeight
                )
            );
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["Title"],
                Margin = new Thickness(textMargin, 0, marginLeft, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.Title
            };

            // The title lives in mainContainer, outside the animation layer, so it stays visible
            // while MarkRead fades that layer. The title at y 12, number at 40 and pendingComics
            // at 76 stack three text lines, each pushed right by textMargin through its left
            // margin.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 12, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            number = new Label
            {
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["MarkRead"],
                Margin = new Thickness(textMargin, 0, marginLeft, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.IssueNumber
            };

            // Only iOS and Android get the emphasised issue number; any other platform keeps the
            // default font.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    number.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    number.FontFamily = "sans-serif-medium";
                    break;
            }

            AbsoluteLayout.SetLayoutBounds(number, new Rectangle(0, 40, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            // The shown issue counts as one, so a count of 1 or less leaves the text empty and a
            // count of 4 fills AndMoreComics with 3.
            pendingComics = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                Margin = new Thickness(textMargin, 0, marginLeft, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.IssuesCount.Value <= 1 ? string.Empty : string.Format(Strings.Strings.AndMoreComics, item.IssuesCount.Value - 1)
            };

            AbsoluteLayout.SetLayoutBounds(pendingComics, new Rectangle(0, 76, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            animationContainer = new AbsoluteLayout();
            // Proportional size 1x1 makes the animation layer fill mainContainer, so the absolute
            // bounds of its children are measured from the card's top-left corner.
            AbsoluteLayout.SetLayoutBounds(animationContainer, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(animationContainer, AbsoluteLayoutFlags.SizeProportional);

            animationContainer.Children.Add(readIcon);
            animationContainer.Children.Add(cover);
            animationContainer.Children.Add(number);
            animationContainer.Children.Add(pendingComics);

            mainContainer = new AbsoluteLayout();
            mainContainer.Children.Add(title);
            mainContainer.Children.Add(animationContainer);

            innerFrame = new Frame
            {
                WidthRequest = Math.Min(desiredWidth, MAX_WIDTH),
                HeightRequest = 110,
                CornerRadius = 2,
                HasShadow = false,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                Content = mainContainer
            };

            // The outer frame matches the inner frame's size but has 1-unit padding and a grey
            // background, so the grey shows as a thin edge around the white inner frame.
            WidthRequest = Math.Min(desiredWidth, MAX_WIDTH);
            HeightRequest = 110;
            CornerRadius = 2;
            HasShadow = false;
            Padding = new Thickness(1);
            BackgroundColor = (Color) Application.Current.Resources["CoverBackGrey"];
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (!isBusy) itemTapCommand?.Execute(BindingContext);
                })
            });
            Content = innerFrame;
            BindingContext = item;

            // The card starts fully hidden; Show has to be called before it appears or can be
            // tapped.
            Opacity = 0;
            IsVisible = false;
        }

        /// <summary>
        /// With newItem, the cover fades to reveal the read icon, the whole animation layer fades
        /// out, the fields are updated while hidden, and after 100 ms the layer fades back in:
        /// about 1.5 s in total. Without newItem, only the cover fades (about 1 s) and stays at
        /// opacity 0, leaving the read icon showing until SetItem restores it.
        /// </summary>
        public async Task MarkRead(CollectionItem newItem = null)
        {
            if (newItem != null)
            {
                await PlayReadComicAnimation(true);
                // UpdateItem changes nothing when newItem has the current Id, so in that case the
                // layer fades out and back in with the old content.
                UpdateItem(newItem);
                await Task.Delay(100);
                await animationContainer.FadeTo(1, 200, Easing.CubicInOut);
            }
            else
                await PlayReadComicAnimation(false);
        }

        /// <summary>
        /// Nothing happens when newItem has the current Id, even if its other fields differ; the Id
        /// comparison requires a CollectionItem in BindingContext, which the constructor sets.
        /// </summary>
        public async Task SetItem(CollectionItem newItem, bool animate)
        {
            var currentItem = (CollectionItem)BindingContext;

            if (newItem.Id != currentItem.Id)
            {
                if(animate)
                    await Hide();

                UpdateItem(newItem);

                // MarkRead without an item leaves the cover at opacity 0; this makes the new
                // item's cover visible again.
                if (cover.Opacity != 1)
                    cover.Opacity = 1;

                if (animate)
                    await Show();
            }
        }

        private void UpdateItem(CollectionItem newItem)
        {
            var currentItem = (CollectionItem)BindingContext;

            if (newItem.Id != currentItem.Id)
            {
                // Each field is rewritten only when it differs from the shown item. The cover
                // source is set to null before the new source is assigned.
                if (newItem.Image != currentItem.Image)
                {
                    cover.Source = null;
                    cover.Source = ImageHelper.ToAbsoluteImage(newItem.Image, CommonEnums.ImageType.Small, newItem.Pegi);
                }

                if (newItem.Title != currentItem.Title)
                {
                    title.Text = newItem.Title;
                }

                if (newItem.IssueNumber != currentItem.IssueNumber)
                {
                    number.Text = newItem.IssueNumber;
                }

                if (newItem.IssuesCount != currentItem.IssuesCount)
                {
                    // Same rule as in the constructor: 1 or less gives empty text, otherwise the
                    // count minus the shown issue.
                    pendingComics.Text = newItem.IssuesCount.Value <= 1
                        ? string.Empty
                        : string.Format(Strings.Strings.AndMoreComics, newItem.IssuesCount.Value - 1);
                }

                // Replaced last, so the comparisons above see the previous item and later taps and
                // calls see the new one.
                BindingContext = newItem;
            }
        }

        private async Task PlayReadComicAnimation(bool willUpdateInfo)
        {
            // Blocks both tap commands for the 200 ms fade and the 800 ms pause that keeps the
            // read icon on screen.
            isBusy = true;
            await cover.FadeTo(0, 200, Easing.CubicInOut);
            await Task.Delay(800);

            if (willUpdateInfo)
            {
                await animationContainer.FadeTo(0, 200, Easing.CubicInOut);
                // The cover is made opaque again only while its parent layer is invisible, so it
                // returns together with the new item in MarkRead's fade-in instead of covering the
                // read icon on its own.
                cover.Opacity = 1;
            }

            isBusy = false;
        }

        public async Task Show(bool animate = true)
        {
            isBusy = true;
            // Made visible before the fade starts, so the fade is seen; with animate false the
            // opacity jumps straight to 1.
            IsVisible = true;

            if (animate)
                await this.FadeTo(1, 200, Easing.CubicInOut);
            else
                Opacity = 1;

            isBusy = false;
        }

        public async Task Hide()
        {
            isBusy = true;
            await this.FadeTo(0, 200, Easing.CubicInOut);
            // The card becomes invisible only after the 200 ms fade has finished.
            IsVisible = false;
            isBusy = false;
        }
    }
}
