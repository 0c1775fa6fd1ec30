/*
 * Draws one fixed-size cover tile, width by width * CoverRatio, with an issue-number label. The
 * isCollection flag picks the layout. Collection tiles add a translucent black strip along the
 * bottom with the label centered over it, while other tiles show a red badge at the top-left. On
 * iOS the children sit inside a clipping Frame with rounded corners; on other platforms a
 * RoundCornersEffect goes on the tile itself. A tap runs Command with the current binding context,
 * and binding a CollectionItem fills the cover and label.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Extensions;
using Selritro.Core.Models;
using Xamarin.Forms;
using Selritro.Core.Common.CommonEnums;
using CommonSettings = Selritro.Core.Common.CommonSettings;
using ColorHelper = Selritro.Core.Helpers.ColorHelper;
using ImageHelper = Selritro.Core.Helpers.ImageHelper;

namespace Selritro.Core.Views.Controls {
    public class HorizontalComicListItemView : AbsoluteLayout {
        /// <summary>
        /// The same radius serves both the iOS clipping Frame and the effect used on other
        /// platforms.
        /// </summary>
        private static readonly int CornerRadius = 6;

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(HorizontalComicListItemView));

        private readonly Image cover;
        private readonly Label issueNumberLabel;
        private readonly BoxView titleBackground;

        public HorizontalComicListItemView(bool isCollection, double width) {
            WidthRequest = width;
            HeightRequest = width * CommonSettings.CoverRatio;

            cover = new Image {
                Aspect = Aspect.AspectFill,
                WidthRequest = WidthRequest,
                HeightRequest = HeightRequest,
                BackgroundColor = ColorHelper.Theme("CoverBackGrey")
            };

            // No layout flags are set, so the cover's bounds are absolute and equal its requested
            // size.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0, cover.WidthRequest, cover.HeightRequest));

            // titleBackground stays null for non-collection tiles, and every later use checks for
            // null.
            if (isCollection) {
                titleBackground = new BoxView {
                    BackgroundColor = Color.Black,
                    Opacity = 0.56,
                };

                // With Y and width proportional, Y = 1 pins the 36-high strip to the bottom edge
                // and width 1 makes it span the tile.
                AbsoluteLayout.SetLayoutBounds(titleBackground, new Rectangle(0, 1, 1, 36));
                AbsoluteLayout.SetLayoutFlags(titleBackground, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);
            }

            if (isCollection) {
                issueNumberLabel = new Label {
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 0, 10),
                    Padding = new Thickness(1, 0),
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };

                issueNumberLabel.SetRobotoCondensed();

                // Platforms other than iOS and Android keep the label's default font size.
                switch (Device.RuntimePlatform) {
                    case Device.iOS:
                        issueNumberLabel.FontSize = 13;
                        break;
                    case Device.Android:
                        issueNumberLabel.FontSize = 14;
                        break;
                }

                // The proportional X of 0.5 centers the label, and Y of 1 puts it at the bottom,
                // where its 10 bottom margin lifts it inside the strip.
                AbsoluteLayout.SetLayoutBounds(issueNumberLabel, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(issueNumberLabel, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
            } else {
                // InputTransparent keeps the badge from taking touches that land on it.
                issueNumberLabel = new Label {
                    BackgroundColor = ColorHelper.Theme("IssueNumberRed"),
                    TextColor = Color.White,
                    Padding = new Thickness(10, 5),
                    FontSize = 14,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    InputTransparent = true
                };

                AbsoluteLayout.SetLayoutBounds(issueNumberLabel, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            }

            // Command is read at tap time, so a command set after construction still runs; a null
            // command does nothing.
            GestureRecognizers.Add(new TapGestureRecognizer {
                Command = new Command(() => { Command?.Execute(BindingContext); })
            });

            if (Device.RuntimePlatform == Device.iOS) {
                var coverFrame = new Frame {
                    WidthRequest = WidthRequest,
                    HeightRequest = HeightRequest,
                    CornerRadius = CornerRadius,
                    Padding = new Thickness(0, 0, 0, 0),
                    HasShadow = false,
                    IsClippedToBounds = true
                };

                AbsoluteLayout.SetLayoutBounds(coverFrame, new Rectangle(0, 0, coverFrame.WidthRequest, coverFrame.HeightRequest));

                var coverAbsoluteLayout = new AbsoluteLayout {
                    WidthRequest = WidthRequest,
                    HeightRequest = HeightRequest
                };

                // Children added later draw on top: first the cover, then the strip, then the
                // label.
                coverAbsoluteLayout.Children.Add(cover);

                if (titleBackground != null) {
                    coverAbsoluteLayout.Children.Add(titleBackground);
                }

                coverAbsoluteLayout.Children.Add(issueNumberLabel);

                coverFrame.Content = coverAbsoluteLayout;

                Children.Add(coverFrame);
            } else {
                Effects.Add(new RoundCornersEffect { CornerRadius = CornerRadius });

                Children.Add(cover);

                if (titleBackground != null) {
                    Children.Add(titleBackground);
                }

                Children.Add(issueNumberLabel);
            }
        }

        public ICommand Command {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnBindingContextChanged() {
            // Other context types leave the previous cover and label as they were.
            if (BindingContext is CollectionItem collectionItem) {
                cover.Source = ImageHelper.ToAbsoluteImage(collectionItem.Image, ImageType.Small, collectionItem.Pegi);

                // Only a null issue number hides the label and strip, while an empty string still
                // shows them.
                if (collectionItem.IssueNumber != null) {
                    issueNumberLabel.Text = collectionItem.IssueNumber.ToUpper();
                    issueNumberLabel.IsVisible = true;

                    if (titleBackground != null) {
                        titleBackground.IsVisible = true;
                    }
                } else {
                    issueNumberLabel.IsVisible = false;

                    if (titleBackground != null) {
                        titleBackground.IsVisible = false;
                    }
                }
            }

            base.OnBindingContextChanged();
        }
    }
}
