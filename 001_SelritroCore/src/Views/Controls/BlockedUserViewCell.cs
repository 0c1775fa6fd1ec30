/*
 * Builds a list cell for one blocked user. A round avatar sits on the left, a public name and an
 * @-prefixed nickname are stacked in the middle column, and an unblock button sits on the right.
 * The constructor builds the grid once, and OnBindingContextChanged copies the UserBlocked fields
 * into the views each time the cell gets a new item. The button's visibility follows the item's
 * IsBlocked through a binding. Pressing the button passes the current item to whatever ICommand
 * the host binds to UnblockCommand, so the cell holds no unblock logic itself.
 */
using System;
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Common.CommonEnums;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class BlockedUserViewCell : ViewCell
    {
        /// <summary>
        /// Bindable so a page can bind one shared command to every cell; with the default null,
        /// pressing the button does nothing.
        /// </summary>
        public static readonly BindableProperty UnblockCommandProperty = BindableProperty.Create(nameof(UnblockCommand), typeof(ICommand), typeof(BlockedUserViewCell), null, BindingMode.OneWay, null, null, null, null);

        #region Fields

        private readonly Image avatar;
        private readonly Label publicName;
        private readonly Label nickname;
        private readonly Button unblock;
        private readonly Grid container;

        #endregion

        public BlockedUserViewCell()
        {
            int avatarSize = 40;
            // The 40-unit avatar is left-aligned in the 56-wide first column, which leaves 16
            // units before the name column. All colour lookups cast straight from
            // Application.Current.Resources, so the constructor needs a running application with
            // these keys defined.
            avatar = new Image
            {
                WidthRequest = avatarSize,
                HeightRequest = avatarSize,
                BackgroundColor = (Color)Application.Current.Resources[CommonSettings.COVER_BACKGROUND_GREY_KEY],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            avatar.Effects.Add(new CircleEffect());
            Grid.SetColumn(avatar, 0);

            publicName = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources[CommonSettings.TITLE_KEY],
                Margin = new Thickness(0, 16, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Name and nickname share column 1 without rows; their top margins of 16 and 35 put
            // the nickname roughly one 14-point line below the name.
            Grid.SetColumn(publicName, 1);

            nickname = new Label
            {
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources[CommonSettings.SUBTITLE_KEY],
                Margin = new Thickness(0, 35, 10, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(nickname, 1);

            unblock = new Button
            {
                FontSize = 12,
                Text = Strings.Strings.Unblock,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources[CommonSettings.UNBLOCK],
                HeightRequest = 30,
                Padding = new Thickness(10, 0),
                VerticalOptions = LayoutOptions.Center,
                Command = new Command(() => {
                    // Passes the bound item, or null if the context is not a UserBlocked; the ?.
                    // skips the call when no command is bound.
                    UnblockCommand?.Execute(BindingContext as UserBlocked);
                })
            };
            // The path is resolved against the cell's BindingContext, so the button's visibility
            // tracks the item's IsBlocked rather than being set in OnBindingContextChanged.
            unblock.SetBinding(VisualElement.IsVisibleProperty, "IsBlocked");
            unblock.Effects.Add(new ButtonContentEffect());
            Grid.SetColumn(unblock, 2);

            // The first column is a fixed 56 for the avatar, the texts take the remaining width,
            // and the button column is only as wide as the button; the 16-unit horizontal padding
            // insets the whole row.
            container = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = 56 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Padding = new Thickness(16, 0)
            };
            container.Children.Add(avatar);
            container.Children.Add(publicName);
            container.Children.Add(nickname);
            container.Children.Add(unblock);

            View = container;
        }

        public ICommand UnblockCommand
        {
            get => (ICommand)GetValue(UnblockCommandProperty);
            set => SetValue(UnblockCommandProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Texts and avatar are copied once per context change rather than bound, so later
            // edits to the same UserBlocked do not show. A context of any other type, including
            // null, leaves the previous item's values on screen.
            if (BindingContext is UserBlocked ub)
            {
                publicName.Text = ub.PublicName;
                nickname.Text = "@" + ub.NickName;
                // The URL is the fixed prefix followed by the item's Avatar; the Uri constructor
                // throws if the joined string is not an absolute URI.
                avatar.Source = new UriImageSource() { Uri = new Uri(CommonSettings.PREFIX_AVATAR_USER_IMAGE + ub.Avatar) };
            }
        }
    }
}
