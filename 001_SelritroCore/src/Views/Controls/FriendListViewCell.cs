/*
 * A list row that shows a user's avatar, public name and @nickname, plus a follow toggle button,
 * all placed by hand in an AbsoluteLayout. When the binding context changes to a UserData item,
 * the fields are refilled and the button's visual state is set from that user's Following flag.
 * The button is hidden when the row is the logged-in user. A tap flips the button's visual state
 * and passes the bound user to the bindable FollowUserCommand.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class FriendListViewCell : ViewCell
    {
        /// <summary>
        /// Bindable so the owning list can supply the command through a binding; it receives the
        /// row's UserData as its parameter.
        /// </summary>
        public static readonly BindableProperty FollowUserCommandProperty =
            BindableProperty.Create("FollowUserCommand", typeof(ICommand),
            typeof(FriendListViewCell), null);

        public ICommand FollowUserCommand
        {
            get { return (ICommand)GetValue(FollowUserCommandProperty); }
            set { SetValue(FollowUserCommandProperty, value); }
        }

        /// <summary>
        /// These two names serve both as visual state names and as keys into the application
        /// resources for the matching colours.
        /// </summary>
        private const string STATE_FOLLOW_ON = "FollowOn";
        private const string STATE_FOLLOW_OFF = "FollowOff";
        private readonly Image avatar;
        private readonly Label publicName;
        private readonly Label nickname;
        private readonly ImageButton follow;

        public FriendListViewCell()
        {
            var imageSize = 40;
            var buttonHeight = 24;
            avatar = new Image
            {
                HeightRequest = imageSize,
                WidthRequest = imageSize,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Effects = { new CircleEffect() }
            };
            // YProportional makes the Y value of 0.5 a fraction, so the 40x40 avatar is centred
            // vertically, 16 units from the left.
            AbsoluteLayout.SetLayoutBounds(avatar, new Rectangle(16, 0.5, imageSize, imageSize));
            AbsoluteLayout.SetLayoutFlags(avatar, AbsoluteLayoutFlags.YProportional);

            publicName = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Title"],
                Margin = new Thickness(72, 0, 56, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            AbsoluteLayout.SetLayoutBounds(publicName, new Rectangle(0, 16, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(publicName, AbsoluteLayoutFlags.WidthProportional);

            nickname = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["Subtitle"],
                Margin = new Thickness(72, 0, 56, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            AbsoluteLayout.SetLayoutBounds(nickname, new Rectangle(0, 35, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(nickname, AbsoluteLayoutFlags.WidthProportional);

            follow = new ImageButton
            {
                HeightRequest = 14,
                WidthRequest = 14,
                Padding = new Thickness(5),
                Margin = new Thickness(0, 0, 16, 0),
                CornerRadius = 12,
                BorderWidth = 1f,
                BorderColor = (Color)Application.Current.Resources[STATE_FOLLOW_OFF],
                Command = new Command(OnFollowUser)
            };
            // PositionProportional puts the X value of 1 at the right edge and the Y value of 0.5
            // at the vertical centre. The width of 40 and height of 24 stay absolute.
            AbsoluteLayout.SetLayoutBounds(follow, new Rectangle(1, 0.5, 40, buttonHeight));
            AbsoluteLayout.SetLayoutFlags(follow, AbsoluteLayoutFlags.PositionProportional);

            var followStates = new VisualStateGroup { Name = "FollowStates" };
            var onState = new VisualState { Name = STATE_FOLLOW_ON };
            onState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = (Color)Application.Current.Resources[STATE_FOLLOW_ON] });
            onState.Setters.Add(new Setter { Property = ImageButton.BorderColorProperty, Value = (Color)Application.Current.Resources[STATE_FOLLOW_ON] });
            onState.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = "follow_on.png" });
            followStates.States.Add(onState);
            var offState = new VisualState { Name = STATE_FOLLOW_OFF };
            offState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            offState.Setters.Add(new Setter { Property = ImageButton.BorderColorProperty, Value = (Color)Application.Current.Resources[STATE_FOLLOW_OFF] });
            // A null source leaves the off state as a transparent outlined button with no icon.
            offState.Setters.Add(new Setter { Property = ImageButton.SourceProperty, Value = null });
            followStates.States.Add(offState);
            var followStateGroups = new VisualStateGroupList();
            followStateGroups.Add(followStates);
            VisualStateManager.SetVisualStateGroups(follow, followStateGroups);

            var cell = new AbsoluteLayout();
            cell.Children.Add(avatar);
            cell.Children.Add(publicName);
            cell.Children.Add(nickname);
            cell.Children.Add(follow);
            View = cell;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other context type leaves the row's previous contents untouched.
            if (BindingContext is UserData user)
            {
                publicName.Text = user.PublicName;
                nickname.Text = "@" + user.NickName;
                // Clearing the source first drops the image from the previous binding when the
                // cell is reused, before the new URI is assigned.
                avatar.Source = null;
                avatar.Source = new UriImageSource
                {
                    Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + user.Avatar)
                };
                // The follow button is shown only for users other than the logged-in one, since a
                // user can't follow themselves.
                if (!CommonSettings.CurrentUserLogged.Id.Equals(user.Id))
                {
                    VisualStateManager.GoToState(follow, user.Following ? STATE_FOLLOW_ON : STATE_FOLLOW_OFF);
                    follow.IsVisible = true;
                }
                else
                {
                    follow.IsVisible = false;
                }
            }
        }

        void OnFollowUser()
        {
            var user = BindingContext as UserData;
            // Only the visual state is switched here, to the opposite of the current Following
            // value. The flag itself isn't changed in this method.
            if (user.Following)
            {
                VisualStateManager.GoToState(follow, STATE_FOLLOW_OFF);
            }
            else
            {
                VisualStateManager.GoToState(follow, STATE_FOLLOW_ON);
            }
            // The null-conditional lets the row work without a bound command; the button then only
            // toggles its look.
            FollowUserCommand?.Execute(user);
        }
    }
}
