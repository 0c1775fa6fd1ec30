using System;
using System.Windows.Input;
using Xamarin.Forms;

using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Selritro.Core.Helpers;
using Selritro.Core.Extensions;
using Selritro.Core.Effects;

namespace Selritro.Core.Views.Controls
{
    /// <summary>
    /// Reading-list widget for Pro users with comics left to read: the cover, title and number of
    /// the next comic, how many remain after it, and a button to mark it read. Tapping the cover
    /// opens the comic; tapping anywhere else opens the reading list.
    /// </summary>
    public class MyCollectionReadingListProView : MyCollectionWidgetView
    {
        #region Constructors

        public MyCollectionReadingListProView()
        {
            const int COVER_WIDTH = 67;
            const int COVER_HEIGHT = 100;

            HeightRequest = 180;
            BorderColor = ColorHelper.Theme("ReadLighter");
            Title = Strings.Strings.ReadingList;

            cover = new Image
            {
                WidthRequest = COVER_WIDTH,
                HeightRequest = COVER_HEIGHT,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = ColorHelper.Theme("CoverBackGrey"),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // The comic is read when tapped, so the command always gets the comic
                        // currently shown.
                        Command = new Command(() => SelectedItemCommand?.Execute(nextReading))
                    }
                }
            };
            Grid.SetColumn(cover, 0);

            title = new Label
            {
                FontSize = 16,
                TextColor = ColorHelper.Theme("Title"),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            number = new Label
            {
                FontSize = 20,
                TextColor = ColorHelper.Theme("MarkRead"),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            number.SetFontWeightMedium();

            pendingComics = new Label
            {
                FontSize = 14,
                TextColor = ColorHelper.Theme("Subtitle"),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            var markReadButton = new Button
            {
                HeightRequest = 32,
                Padding = new Thickness(16, 0),
                HorizontalOptions = LayoutOptions.Start,
                CornerRadius = 2,
                BorderWidth = 1,
                BorderColor = ColorHelper.Theme("MarkRead"),
                BackgroundColor = Color.Transparent,
                TextColor = ColorHelper.Theme("MarkRead"),
                FontSize = 14,
                Text = Strings.Strings.MarkRead,
                Command = new Command(() => MarkReadCommand?.Execute(nextReading)),
                Effects = { new ButtonContentEffect { AllCaps = false } }
            };
            markReadButton.SetFontWeightMedium();

            var textWrapper = new StackLayout
            {
                Spacing = 4,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    title,
                    number,
                    pendingComics,
                    markReadButton
                }
            };
            Grid.SetColumn(textWrapper, 1);

            var comicGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = COVER_WIDTH },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                ColumnSpacing = 16,
                Children =
                {
                    cover,
                    textWrapper
                }
            };

            Content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            Grid.SetRow(comicGrid, Content.RowDefinitions.Count - 1);
            Content.Children.Add(comicGrid);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Receives the next comic of the reading list (a ReadingListComic).
        /// </summary>
        public ICommand MarkReadCommand { get; set; }

        /// <summary>
        /// Receives the next comic of the reading list (a ReadingListComic) when its cover is
        /// tapped.
        /// </summary>
        public ICommand SelectedItemCommand { get; set; }

        #endregion

        #region Private methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is MyCollectionSection section && section.Content.ReadingList?.NextReading != null)
            {
                nextReading = section.Content.ReadingList.NextReading;

                cover.Source = ImageHelper.ToAbsoluteImage(nextReading.Image, CommonEnums.ImageType.Small, nextReading.Pegi);
                title.Text = nextReading.Title;
                number.Text = string.IsNullOrEmpty(nextReading.IssueNumber) ? string.Empty : "#" + nextReading.IssueNumber;

                // The unread count includes the comic shown, so 4 unread reads as 3 more; with
                // nothing after it the line stays empty.
                var moreComics = section.Content.ReadingList.UnreadCount - 1;
                pendingComics.Text = moreComics > 0 ? String.Format(Strings.Strings.AndMoreComics, moreComics) : string.Empty;
            }
        }

        #endregion

        #region Controls

        private readonly Image cover;
        private readonly Label title;
        private readonly Label number;
        private readonly Label pendingComics;
        private ReadingListComic nextReading;

        #endregion
    }
}
