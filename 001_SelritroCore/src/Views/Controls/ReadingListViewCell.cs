/*
 * Builds a list cell for a ReadingListComic, laid out absolutely. A cover sits on the left, the
 * title, issue number and pending-count text sit beside it, and an options button is in the
 * top-right corner. All views are created once in the constructor. OnBindingContextChanged refills
 * their content whenever the cell is bound to another comic, so one cell can be reused. Tapping
 * the cover runs ItemTapCommand with the comic, and the options button runs OptionsCommand with
 * the current binding context.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;

using Selritro.Core.Common.CommonEnums;

namespace Selritro.Core.Views.Controls
{
    public class ReadingListViewCell : DragAndDropViewCell
    {
        /// <summary>
        /// Holds all five views and becomes the cell's View; the other fields are kept so
        /// OnBindingContextChanged can update them.
        /// </summary>
        private AbsoluteLayout container;
        private Image image;
        private Label title;
        private Label number;
        private Label pendingComics;
        private ImageButton options;

        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create(nameof(ItemTapCommand), typeof(System.Windows.Input.ICommand), typeof(ReadingListViewCell), default(System.Windows.Input.ICommand), BindingMode.TwoWay);
        public static readonly BindableProperty OptionsCommandProperty = BindableProperty.Create(nameof(OptionsCommand), typeof(System.Windows.Input.ICommand), typeof(ReadingListViewCell), default(System.Windows.Input.ICommand), BindingMode.TwoWay);

        public ReadingListViewCell() : base()
        {
            int coverWidth = 60;
            int coverHeight = 90;
            int coverMarginStart = 10;

            // The text column starts after the cover, its gap and its start margin: 60 + 10 + 10 =
            // 80.
            int wholeMarginStart = coverWidth + (10) + coverMarginStart;
            int optionsSize = 36;

            image = new Image
            {
                WidthRequest = coverWidth,
                HeightRequest = coverHeight,
                BackgroundColor = (Color)Application.Current.Resources[ResourceKeys.CoverBackGrey],
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(coverMarginStart, 0, 0, 0)
            };
            // PositionProportional with x 0 and y 0.5 puts the cover at the left edge, centred
            // vertically. The width of 70 (cover plus start margin) and the height of 90 stay
            // absolute.
            AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0.5, coverWidth + coverMarginStart, coverHeight));
            AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.PositionProportional);

            // The right margin of 36 + 10 = 46 keeps the title text clear of the options button.
            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources[ResourceKeys.CoverTitleGrey],
                Margin = new Thickness(wholeMarginStart, 0, optionsSize + coverMarginStart, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = (Device.RuntimePlatform == "Android") ? default(FontAttributes) : FontAttributes.Bold,
            };
            // On Android a medium font family gives the weight that the initializer leaves as
            // default there.
            if (Device.RuntimePlatform == Device.Android)
            {
                title.FontFamily = "sans-serif-medium";
            }
            // No layout flags are set, so these bounds are absolute: the title sits at y 12 and
            // sizes itself.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0.0, 12.0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            number = new Label
            {
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources[ResourceKeys.ReadingListIssueNumber],
                Margin = new Thickness(wholeMarginStart, 0, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = (Device.RuntimePlatform == "Android") ? default(FontAttributes) : FontAttributes.Bold,
            };
            if (Device.RuntimePlatform == Device.Android)
            {
                title.FontFamily = "sans-serif-medium";
            }
            // The issue number sits at y 40, absolute, with automatic size.
            AbsoluteLayout.SetLayoutBounds(number, new Rectangle(0.0, 50 - 10, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            pendingComics = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources[ResourceKeys.ReadingListIssuePending],
                Margin = new Thickness(wholeMarginStart, 0, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The pending-count line sits at y 72, absolute, below the issue number.
            AbsoluteLayout.SetLayoutBounds(pendingComics, new Rectangle(0.0, 36d*2, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            options = new ImageButton()
            {
                HeightRequest = 18,
                WidthRequest = 18,
                Source = "option_menu.png",
                Padding = 9,
                Command = new Command(() =>
                {
                    // The binding context is passed only when it is a ReadingListComic; any other
                    // value reaches the command as null.
                    OptionsCommand?.Execute(BindingContext as ReadingListComic);
                })
            };
            // XProportional with x 1 pins the button to the right edge, while y 0 and the 36 by 36
            // size stay absolute.
            AbsoluteLayout.SetLayoutBounds(options, new Rectangle(1, 0, optionsSize, optionsSize));
            AbsoluteLayout.SetLayoutFlags(options, AbsoluteLayoutFlags.XProportional);

            container = new AbsoluteLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 5),
                Children =
                {
                    image, title, number, pendingComics, options
                }
            };

            View = container;
        }


        public ICommand ItemTapCommand
        {
            get { return (ICommand)GetValue(ItemTapCommandProperty); }
            set { SetValue(ItemTapCommandProperty, value); }
        }

        public ICommand OptionsCommand
        {
            get { return (ICommand)GetValue(OptionsCommandProperty); }
            set { SetValue(OptionsCommandProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other binding context, including null, leaves the previous content on screen.
            if (BindingContext is ReadingListComic comic)
            {
                // May contain the previous image sometimes while dragging. 
                // Source is set to null so it doesn't appear randomly.
                image.Source = null;
                image.Source = ImageHelper.ToAbsoluteImage(comic.Image, ImageType.Small, comic.Pegi);

                title.Text = comic.Title;

                // A null or empty issue number clears the label instead of showing a lone "#".
                if (!String.IsNullOrEmpty(comic.IssueNumber))
                {
                    number.Text = "#" + comic.IssueNumber;
                }
                else
                {
                    number.Text = null;
                }

                // Pending includes the comic shown, so the label reads Pending - 1; for example,
                // Pending 4 shows 3 more. At 1 or less the text is cleared.
                if (comic.Pending > 1)
                {
                    pendingComics.Text = String.Format(Strings.Strings.AndMoreComics, comic.Pending - 1);
                }
                else
                {
                    pendingComics.Text = null;
                }

                // A fresh recognizer replaces the old one on each bind, so taps never stack and
                // always carry the current comic. ItemTapCommand is read at bind time, so a
                // command set later is not picked up until the next bind.
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Command = ItemTapCommand;
                tapGestureRecognizer.CommandParameter = comic;
                image.GestureRecognizers.Clear();
                image.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }
    }
}
