/*
 * Shows one square image tile with rounded corners that reacts to taps. The tile reads its data
 * from BindingContext, which may be a DedicationDetail or a CollectionItem. Both supply an image
 * path and a Pegi value, which SetDedicationSource passes with the current ImageType to
 * ImageHelper.ToAbsoluteImage to get the image source. Only a DedicationDetail that has a User
 * also fills the bottom strip with an avatar and nickname. A tap runs the bound Command with the
 * current BindingContext as its parameter.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class DedicationItemView : Frame
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(DedicationItemView), null, BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private readonly AbsoluteLayout container;
        private readonly Image dedication;
        private readonly Label nickname;
        private readonly BoxView nicknameBackground;
        private readonly Image avatar;

        /// <summary>
        /// Starts true to match the overlays, which are visible when they are created.
        /// </summary>
        private bool showUserInfo = true;
        /// <summary>
        /// The image kind passed to ImageHelper until ImageType is set.
        /// </summary>
        private CommonEnums.ImageType imageType = CommonEnums.ImageType.GalleryThumb;

        public DedicationItemView()
        {
            dedication = new Image
            {
                Aspect = Aspect.AspectFill,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
            };
            // Width and height are proportional, so (0, 0, 1, 1) fills the whole layout.
            AbsoluteLayout.SetLayoutBounds(dedication, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(dedication, (AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional));

            nicknameBackground = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["DedicationOwnerBackgroundColor"],
                Opacity = .6,
                InputTransparent = true,
            };
            // A Y of 1 with YProportional pins the strip to the bottom. Width 1 is the full tile
            // width, and height 42 is in absolute units.
            AbsoluteLayout.SetLayoutBounds(nicknameBackground, new Rectangle(0, 1, 1, 42));
            AbsoluteLayout.SetLayoutFlags(nicknameBackground, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            // The 48-unit left margin clears the avatar, which takes 40 units (10 margin + 30
            // image) at the left end of the strip.
            nickname = new Label
            {
                Margin = new Thickness(48, 0, 10, 0),
                TextColor = Color.White,
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center,
                InputTransparent = true
            };
            if (Device.RuntimePlatform == "Android")
            {
                nickname.FontFamily = "sans-serif-medium";
            }
            else
            {
                nickname.FontAttributes = FontAttributes.Bold;
            }
            AbsoluteLayout.SetLayoutBounds(nickname, new Rectangle(0, 1, 1, 42));
            AbsoluteLayout.SetLayoutFlags(nickname, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            avatar = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Margin = new Thickness(10, 0, 0, 6),
                InputTransparent = true,
                Effects =
                {
                    new CircleEffect()
                }
            };
            // The 40 by 36 box matches the image plus its margins (10 + 30 wide, 30 + 6 tall). A
            // proportional position of (0, 1) puts it at the bottom left, so the avatar rests 6
            // units above the tile's bottom inside the 42-unit strip.
            AbsoluteLayout.SetLayoutBounds(avatar, new Rectangle(0, 1, 40, 36));
            AbsoluteLayout.SetLayoutFlags(avatar, (AbsoluteLayoutFlags.PositionProportional));

            container = new AbsoluteLayout();
            container.Children.Add(dedication);
            container.Children.Add(nicknameBackground);
            container.Children.Add(nickname);
            container.Children.Add(avatar);

            HeightRequest = 168;
            WidthRequest = 168;
            CornerRadius = 10;
            // The recognizer sits on the Frame itself, and the overlays are InputTransparent so
            // they do not take the touch. Command is read at tap time, so a Command bound later
            // still runs; while Command is null, a tap does nothing.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Command?.Execute(BindingContext))
            });
            Padding = new Thickness(0);
            HasShadow = false;
            // Clipping keeps the image and the bottom strip inside the 10-unit rounded corners.
            IsClippedToBounds = true;
            Content = container;
        }

        /// <summary>
        /// Toggles only the three overlay views; the image keeps its full size either way.
        /// </summary>
        public bool ShowUserInfo
        {
            get => showUserInfo;
            set
            {
                showUserInfo = value;
                avatar.IsVisible = showUserInfo;
                nickname.IsVisible = showUserInfo;
                nicknameBackground.IsVisible = showUserInfo;
            }
        }

        /// <summary>
        /// Changing the kind reloads the image at once from the current BindingContext, so it takes
        /// effect whether it is set before or after the context arrives. With any other context,
        /// the value is only stored.
        /// </summary>
        public CommonEnums.ImageType ImageType
        {
            get => imageType;
            set 
            {
                imageType = value;
                if (BindingContext is DedicationDetail dedicationDetail)
                {
                    SetDedicationSource(dedicationDetail.Photo, dedicationDetail.Pegi);
				}
				else if (BindingContext is CollectionItem collectionItem)
				{
					SetDedicationSource(collectionItem.Image, collectionItem.Pegi);
                }
            } 
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is DedicationDetail dedicationDetail)
            {
                SetDedicationSource(dedicationDetail.Photo, dedicationDetail.Pegi);

                // The avatar and nickname change only when a User is present; otherwise whatever a
                // previous binding context set stays in place. The avatar source is the settings
                // prefix joined to the user's Avatar value.
                if (dedicationDetail.User != null)
                {
                    avatar.Source = null;
                    avatar.Source = CommonSettings.PREFIX_AVATAR_USER_IMAGE + dedicationDetail.User.Avatar;
                    nickname.Text = dedicationDetail.User.NickName;
                }
            }
			else if (BindingContext is CollectionItem colelctionItem)
			{
                // A CollectionItem supplies only the image; the avatar and nickname are left as
                // they were.
                SetDedicationSource(colelctionItem.Image, colelctionItem.Pegi);
            }
        }

        /// <summary>
        /// Clears the image first, then assigns the source built from the path, the current
        /// ImageType and the pegi value.
        /// </summary>
        private void SetDedicationSource(string source, int pegi)
        {
            dedication.Source = null;
            dedication.Source = ImageHelper.ToAbsoluteImage(source, ImageType, pegi);
        }
    }
}
