/*
 * Lays out one comment as a two-column grid: a round avatar spanning both rows on the left, and on
 * the right the user name with a friendly date above the comment text. Only the comment text is
 * data-bound. The avatar and the name line are rebuilt in OnBindingContextChanged whenever the
 * context is a Comment, and left as they were otherwise. Tapping the avatar passes the comment's
 * UserId to UserTapCommand.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class UserCommentView : Grid
    {
        readonly Image avatar;
        readonly Label commentText;
        readonly Label userName;

        public static readonly BindableProperty UserTapCommandProperty =
            BindableProperty.Create(
                propertyName: "UserTapCommand",
                returnType: typeof(ICommand),
                declaringType: typeof(UserCommentView),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public UserCommentView()
        {
            avatar = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Margin = new Thickness(16, 10, 0, 0),
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Start
            };
            avatar.Effects.Add(new CircleEffect());

            var userTap = new TapGestureRecognizer();
            // The handler reads BindingContext at tap time, so a reused view reports the user of
            // the comment it currently shows. Taps while the context is not a Comment are ignored.
            userTap.Tapped += (s, e) =>
            {
                var comment = BindingContext as Comment;
                if (comment != null) UserTapCommand?.Execute(comment.UserId);
            };
            avatar.GestureRecognizers.Add(userTap);

            SetRow(avatar, 0);
            SetColumn(avatar, 0);
            SetRowSpan(avatar, 2);

            userName = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(0, 10, 8, 0)
            };

            SetRow(userName, 0);
            SetColumn(userName, 1);

            commentText = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(0, 0, 8, 10)
            };
            commentText.Effects.Add(new LabelLineSpacingEffect { LineSpacing = 1.2 });
            // This binds to the context's Text path and does not depend on the Comment check in
            // OnBindingContextChanged.
            commentText.SetBinding(Label.TextProperty, "Text");

            SetRow(commentText, 1);
            SetColumn(commentText, 1);

            RowSpacing = 8;
            ColumnSpacing = 15;

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The width 56 is the avatar's left margin of 16 plus its width of 40, so column 0
            // fits the avatar exactly.
            ColumnDefinitions.Add(new ColumnDefinition { Width = 56 });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Children.Add(avatar);
            Children.Add(userName);
            Children.Add(commentText);
        }

        public ICommand UserTapCommand
        {
            get => (ICommand)GetValue(UserTapCommandProperty);
            set => SetValue(UserTapCommandProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            var comment = BindingContext as Comment;
            if (comment != null)
            {
                // Setting Source to null first drops the previous comment's avatar before the new
                // URI loads.
                avatar.Source = null;
                // The URL is the configured prefix followed directly by UserAvatar. System.Uri
                // throws UriFormatException if the joined text is not a valid absolute URI.
                avatar.Source = new UriImageSource { Uri = new System.Uri($"{CommonSettings.PREFIX_AVATAR_USER_IMAGE}{comment.UserAvatar}") };
                var formattedText = new FormattedString();
                // Two trailing spaces separate the bold name from the grey date, and a null date
                // result becomes an empty span.
                formattedText.Spans.Add(new Span { Text = $"{comment.UserName}  ", FontSize = 16, FontAttributes = FontAttributes.Bold });
                formattedText.Spans.Add(new Span { Text = DateHelper.LocalFriendlyDate(comment.CreatedAt, false) ?? string.Empty, FontSize = 16, ForegroundColor = (Color)Application.Current.Resources["TextLightGray"] });
                userName.FormattedText = formattedText;
            }
        }
    }
}
