/*
 * Displays one review as a card. A circular avatar spans the first two rows, beside the reviewer's
 * name with an optional issue line, and a row with the star rating and date. The comment text sits
 * below them. The constructor builds and places the child views once, and OnBindingContextChanged
 * fills them whenever the context is a Review, so the same control can be rebound to another
 * review. Taps on the avatar or issue label pass the bound Review to their commands, while a tap
 * on the card runs ItemTapCommand with null. ShowIssueNumber, ShowEdition and MaxLines are read
 * only while rebinding.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ComicReviewView : Grid
    {
        /// <summary>
        /// When true, a second span after the user name says which issue was rated. There is no
        /// propertyChanged handler, so a change shows only at the next binding context change.
        /// </summary>
        public static readonly BindableProperty ShowIssueNumberProperty = BindableProperty.Create(
            propertyName: "ShowIssueNumber",
            returnType: typeof(bool),
            declaringType: typeof(ComicReviewView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// When true and the review has a non-empty IssueNumber, the label under the name shows
        /// that number; in every other case the label is hidden at binding time.
        /// </summary>
        public static readonly BindableProperty ShowEditionProperty = BindableProperty.Create(
            propertyName: "ShowEdition",
            returnType: typeof(bool),
            declaringType: typeof(ComicReviewView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Run by the avatar tap with the bound Review as parameter; a null command or a context
        /// that is not a Review makes that tap do nothing.
        /// </summary>
        public static readonly BindableProperty UserTapCommandProperty = BindableProperty.Create(
            propertyName: nameof(UserTapCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ComicReviewView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        /// <summary>
        /// Run by a tap on the card itself with a null parameter, so handlers cannot learn from the
        /// argument which review was tapped.
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create(
            propertyName: nameof(ItemTapCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ComicReviewView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        /// <summary>
        /// Run by a tap on the edition label with the bound Review as parameter.
        /// </summary>
        public static readonly BindableProperty EditionTapCommandProperty = BindableProperty.Create(
            propertyName: nameof(EditionTapCommand),
            returnType: typeof(ICommand),
            declaringType: typeof(ComicReviewView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: null);

        /// <summary>
        /// Child views are created once in the constructor and kept; OnBindingContextChanged only
        /// changes their content and visibility.
        /// </summary>
        private Image avatar;
        private Label user;
        private Label comment;
        private Label createdAt;
        private Label edition;
        private NotEditableRatingControlView rating;
        private StackLayout userEditionContainer;
        private StackLayout ratingContainer;

        public bool ShowIssueNumber
        {
            get => (bool)GetValue(ShowIssueNumberProperty);
            set => SetValue(ShowIssueNumberProperty, value);
        }

        public bool ShowEdition
        {
            get => (bool)GetValue(ShowEditionProperty);
            set => SetValue(ShowEditionProperty, value);
        }

        public ICommand UserTapCommand
        {
            get => (ICommand)GetValue(UserTapCommandProperty);
            set => SetValue(UserTapCommandProperty, value);
        }

        public ICommand ItemTapCommand
        {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        public ICommand EditionTapCommand
        {
            get => (ICommand)GetValue(EditionTapCommandProperty);
            set => SetValue(EditionTapCommandProperty, value);
        }

        /// <summary>
        /// Plain property, not bindable. A value above zero caps the comment at that many lines
        /// with tail truncation at binding time; zero or less leaves the label untouched, so a cap
        /// set earlier stays in place.
        /// </summary>
        public int MaxLines { get; set; }

        public ComicReviewView()
        {
            // Shared by the avatar's width and height and the first column's width, so column 0 is
            // exactly as wide as the 40-unit avatar.
            var size = 40;

            avatar = new Image
            {
                WidthRequest = size,
                HeightRequest = size,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                Effects =
                {
                    new CircleEffect()
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            // The check runs at tap time, so the command always sends whichever
                            // Review is bound when the user taps, not the one bound when the view
                            // was built.
                            if (BindingContext is Review review && review != null)
                            {
                                UserTapCommand?.Execute(review);
                            }
                        })
                    }
                }
            };

            Grid.SetColumn(avatar, 0);
            Grid.SetRow(avatar, 0);
            // Spanning rows 0 and 1 puts the avatar beside both the name block and the rating row,
            // while the comment in row 2 starts only in column 1.
            Grid.SetRowSpan(avatar, 2);

            user = new Label
            {
                FontSize = 15
            };

            edition = new Label
            {
                FontSize = 15,
                TextColor = (Color)Application.Current.Resources["DefaultTextAlt"],
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Like the avatar tap, this reads BindingContext when tapped and passes
                        // the current Review.
                        Command = new Command(() =>
                        {
                            if (BindingContext is Review review && review != null)
                            {
                                EditionTapCommand?.Execute(review);
                            }
                        })
                    }
                }
            };

            userEditionContainer = new StackLayout
            {
                Spacing = 4,
                Children =
                {
                    user,
                    edition
                }
            };

            Grid.SetColumn(userEditionContainer, 1);
            Grid.SetRow(userEditionContainer, 0);

            rating = new NotEditableRatingControlView
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 1, 0, 0),
                ShowNumber = false
            };

            // Android keeps the top margin of 1 from the initializer; other platforms use -1,
            // moving the stars up by one unit.
            if (Device.RuntimePlatform == Device.Android)
            {
                rating.Margin = new Thickness(0, 1, 0, 0);
            }
            else
            {
                rating.Margin = new Thickness(0, -1, 0, 0);
            }

            createdAt = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                VerticalTextAlignment = TextAlignment.Center
            };

            ratingContainer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    rating,
                    createdAt
                }
            };

            Grid.SetColumn(ratingContainer, 1);
            Grid.SetRow(ratingContainer, 1);

            comment = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Effects =
                {
                    new LabelLineSpacingEffect
                    {
                        // Applied through an effect because Label here has no line spacing setting
                        // of its own.
                        LineSpacing = 1.2,
                    }
                }
            };

            Grid.SetColumn(comment, 1);
            Grid.SetRow(comment, 2);

            Padding = new Thickness(16, 13, 16, 13);
            RowSpacing = 4;
            ColumnSpacing = 16;
            // Three auto-height rows: name and edition, then rating and date, then the comment.
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = GridLength.Auto
                },
                new RowDefinition
                {
                    Height = GridLength.Auto
                },
                new RowDefinition
                {
                    Height = GridLength.Auto
                }
            };

            // Column 0 is fixed at the avatar size and column 1 is sized to its content.
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = size
                },
                new ColumnDefinition
                {
                    Width = GridLength.Auto
                }
            };

            // Registered on the grid itself, and unlike the other two recognizers it ignores
            // BindingContext entirely.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ItemTapCommand?.Execute(null);
                })
            });

            Children.Add(avatar);
            Children.Add(userEditionContainer);
            Children.Add(ratingContainer);
            Children.Add(comment);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Any other context, null included, leaves every child view showing whatever the
            // previous review put there.
            if (BindingContext is Review review && review != null)
            {
                // Clearing the source first drops the previous review's image before the new one
                // is assigned.
                avatar.Source = null;

                // The address is the fixed prefix joined to the review's UserAvatar; the Uri
                // constructor throws if the joined string is not a valid absolute URI.
                avatar.Source = new UriImageSource
                {
                    Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + review.UserAvatar)
                };

                var text = new FormattedString();
                // The bold name ends with a space so the optional issue span reads on the same
                // line.
                text.Spans.Add(new Span
                {
                    Text = review.UserName + " ",
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    ForegroundColor = (Color)Application.Current.Resources["CoverTitleGrey"]
                });

                if (ShowIssueNumber)
                {
                    text.Spans.Add(new Span
                    {
                        Text = !string.IsNullOrEmpty(review.IssueNumber) ? $"{Strings.Strings.HasRateTheIssueNumber} #{string.Format(review.IssueNumber, "{0:N}")}" : Strings.Strings.HasRateSingleIssue,
                        FontSize = 15,
                        ForegroundColor = (Color)Application.Current.Resources["DefaultTextAlt"]
                    });
                }

                user.FormattedText = text;

                // The edition label is hidden whenever it has nothing to show, so its slot in the
                // stack is not left empty.
                if (ShowEdition && !string.IsNullOrEmpty(review.IssueNumber))
                {
                    edition.Text = review.IssueNumber;
                    edition.IsVisible = true;
                }
                else
                {
                    edition.IsVisible = false;
                }

                rating.Rating = review.Rate;
                // DateHelper turns CreatedAt into a local friendly string; the false flag is
                // passed through unchanged.
                createdAt.Text = DateHelper.LocalFriendlyDate(review.CreatedAt, false);
                comment.Text = review.Comment;

                // Values set here are never reverted, so lowering MaxLines to zero after a binding
                // keeps the old cap.
                if (MaxLines > 0)
                {
                    comment.MaxLines = MaxLines;
                    comment.LineBreakMode = LineBreakMode.TailTruncation;
                }

                // Visibility flips only when it disagrees with the text, so a null or empty
                // comment collapses its row and a later non-empty one brings it back.
                if (!string.IsNullOrEmpty(comment.Text) && !comment.IsVisible)
                {
                    comment.IsVisible = true;
                }
                else if (string.IsNullOrEmpty(comment.Text) && comment.IsVisible)
                {
                    comment.IsVisible = false;
                }
            }
        }
    }
}
