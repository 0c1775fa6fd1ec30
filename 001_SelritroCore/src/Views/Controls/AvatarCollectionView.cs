/*
 * Shows a title, a single row of circular user avatars and a bottom separator, all placed
 * absolutely from fixed constants. The control's height is set once in the constructor. SetAvatars
 * rebuilds the avatar row whenever the allocated width changes or a different list is assigned. It
 * fits as many 30-unit avatars as the width allows with at least 20 units between them, and
 * spreads them across the full line when the list fills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class AvatarCollectionView : AbsoluteLayout
    {

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(List<UserData>), typeof(AvatarCollectionView), defaultBindingMode: BindingMode.OneWay, propertyChanged: OnItemsSourceChanged);

        public List<UserData> ItemsSource
        {
            get { return (List<UserData>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Forwards to the title label, which the constructor creates, so it can be set at any time
        /// after construction.
        /// </summary>
        public FormattedString Title
        {
            get { return title.FormattedText; }
            set { title.FormattedText = value; }
        }


        private const double MARGIN_TOP = 18;
        private const double MARGIN_HORIZONTAL = 16;
        private const double TITLE_HEIGHT = 20;
        private const double TITLE_MARGIN_BOTTOM = 14;
        private const double ITEM_SIZE = 30;
        private const double ITEM_SPACING_MIN = 20;
        private const double ITEM_MARGIN_BOTTOM = 20;
        private const double SEPARATOR_HEIGHT = 1;


        private readonly Label title;
        private readonly BoxView separator;
        private readonly double avatarYPosition;

        private readonly List<Image> avatars;

        private double previousWidth;

        public AvatarCollectionView()
        {


            // Starting at -1 makes the first size allocation always trigger SetAvatars.
            previousWidth = -1;
            avatars = new List<Image>();
            // Avatars sit at y = 18 + 20 + 14 = 52; the height is 52 + 30 + 20 = 102, and the
            // separator occupies its last unit at y 101.
            avatarYPosition = MARGIN_TOP + TITLE_HEIGHT + TITLE_MARGIN_BOTTOM;
            HeightRequest = avatarYPosition + ITEM_SIZE + ITEM_MARGIN_BOTTOM;

            title = new Label()
            {
                HeightRequest = TITLE_HEIGHT,
                Margin = new Thickness(MARGIN_HORIZONTAL, 0),
                FontSize = MARGIN_HORIZONTAL,
                TextColor = (Color)Application.Current.Resources["Title"],
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 1
            };
            // Width is proportional (1 = full width); x, y and height are absolute units.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, MARGIN_TOP, 1, TITLE_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            separator = new BoxView()
            {
                HeightRequest = SEPARATOR_HEIGHT,
                BackgroundColor = (Color)Application.Current.Resources["Separator"],
            };
            AbsoluteLayout.SetLayoutBounds(separator, new Rectangle(0, HeightRequest - SEPARATOR_HEIGHT, 1, SEPARATOR_HEIGHT));
            AbsoluteLayout.SetLayoutFlags(separator, AbsoluteLayoutFlags.WidthProportional);

            Children.Add(title);
            Children.Add(separator);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width > -1 && width != previousWidth)
            {

                previousWidth = width;

                SetAvatars();
            }
        }



        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as AvatarCollectionView;
            if (view != null)
            {
                // Width is -1 before the first layout, so a list set earlier waits for
                // OnSizeAllocated to place the avatars.
                if (newValue != oldValue && view.Width > -1)
                {
                    view.SetAvatars();
                }
            }
        }

        /// <summary>
        /// Removes only the images it added earlier, keeping the title and separator.
        /// </summary>
        private void SetAvatars()
        {
            foreach (var avatar in avatars)
            {
                Children.Remove(avatar);
            }
            avatars.Clear();

            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                double totalAvatarsLineWidth = Width - (2 * MARGIN_HORIZONTAL);

                // Example: width 360 gives a line of 328, and 328 / 50 = 6.56, rounded up to 7
                // avatars.
                int maxItems = (int)Math.Ceiling(totalAvatarsLineWidth / (ITEM_SIZE + ITEM_SPACING_MIN));
                double totalItemsWidth = ITEM_SIZE * maxItems;
                int currentMaxSpacings = maxItems - 1;

                // Seven avatars need 210 + 6 * 20 = 330 > 328, so the count drops to 6, with 5
                // gaps and 180 units of images.
                if (totalItemsWidth + (currentMaxSpacings * ITEM_SPACING_MIN) > totalAvatarsLineWidth)
                {
                    maxItems--;
                    currentMaxSpacings--;
                    totalItemsWidth = ITEM_SIZE * maxItems;
                }

                double offset = totalAvatarsLineWidth - totalItemsWidth;
                // With at least 6 users, the 148 spare units spread into 29.6 per gap to fill the
                // line. With fewer users, the gap stays 20 and the row is left-aligned.
                double spacing = maxItems <= ItemsSource.Count ? offset / currentMaxSpacings : ITEM_SPACING_MIN;

                double avatarXPosition = MARGIN_HORIZONTAL;
                double incrementPerItem = ITEM_SIZE + spacing;

                for (int i = 0; i < Math.Min(maxItems, ItemsSource.Count); i++)
                {
                    var userAvatar = new Image()
                    {
                        WidthRequest = ITEM_SIZE,
                        HeightRequest = ITEM_SIZE,
                        Source = ImageHelper.ToAbsoluteImage(ItemsSource[i].Avatar, CommonEnums.ImageType.Avatar),
                        BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"]
                    };
                    userAvatar.Effects.Add(new CircleEffect());

                    AbsoluteLayout.SetLayoutBounds(userAvatar, new Rectangle(avatarXPosition, avatarYPosition, ITEM_SIZE, ITEM_SIZE));
                    Children.Add(userAvatar);
                    avatars.Add(userAvatar);

                    avatarXPosition += incrementPerItem;
                }
            }
        }
    }
}
