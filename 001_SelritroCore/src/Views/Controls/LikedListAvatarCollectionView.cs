/*
 * Shows one centred row of circular user avatars, fitting as many as the current width allows.
 * Both a new ItemsSource and a change in allocated width lead to SetAvatars, which clears every
 * child and rebuilds the row from scratch. The last width is kept in a field so that repeated size
 * allocations at the same width do not rebuild the row.
 */
using System;
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Effects;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class LikedListAvatarCollectionView : AbsoluteLayout
    {
        /// <summary>
        /// Setting a different list calls OnItemsSourceChanged. Changing items inside the same List
        /// instance does not, so the row is not redrawn.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(List<UserData>), typeof(LikedListAvatarCollectionView), null, propertyChanged: OnItemsSourceChanged, defaultBindingMode: BindingMode.OneWay);
        private const double MARGIN_TOP = 19;
        private const double MARGIN_BOTTOM = 16;
        private const double MARGIN_HORIZONTAL_MIN = 18;
        private const double ITEM_SIZE = 30;
        private const double ITEM_SPACING = 20;
        /// <summary>
        /// -1 means no width has been seen yet, so the first real allocation always builds the row.
        /// </summary>
        private double previousWidth = -1;

        public LikedListAvatarCollectionView()
        {
            // 19 + 30 + 16 = 65, a fixed height for the single row.
            HeightRequest = MARGIN_TOP + ITEM_SIZE + MARGIN_BOTTOM;
        }

        public List<UserData> ItemsSource
        {
            get { return (List<UserData>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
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
            LikedListAvatarCollectionView view = bindable as LikedListAvatarCollectionView;
            // Width stays -1 until the first layout pass, so an early source change is skipped and
            // OnSizeAllocated builds the row later.
            if (view != null && newValue != oldValue && view.Width > -1)
            {
                view.SetAvatars();
            }
        }

        private void SetAvatars()
        {
            Children.Clear();
            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                // Example: Width 300 gives containerWidth 264 and 264 / 50 = 5.28, which is ceiled
                // to 6. Six items need 6*30 + 5*20 = 280 > 264, so the count drops to 5.
                double containerWidth = Width - 36;
                double itemWidth = ITEM_SIZE + ITEM_SPACING;
                int intItems = (int)Math.Ceiling(containerWidth / itemWidth);
                if (intItems * ITEM_SIZE + (intItems - 1) * ITEM_SPACING > containerWidth)
                {
                    intItems--;
                }
                double containerItems = Math.Min(intItems, ItemsSource.Count);
                // Centres the occupied span. With 5 items at width 300 the span is 230, so originX
                // = (300 - 230) / 2 = 35. With only 2 users the span is 80 and originX is 110.
                double originX = (Width - ((containerItems * ITEM_SIZE) + ((containerItems - 1) * ITEM_SPACING))) / 2;
                for (int i = 0; i < Math.Min(intItems, ItemsSource.Count); i++)
                {
                    Image image = new Image
                    {
                        WidthRequest = ITEM_SIZE,
                        HeightRequest = ITEM_SIZE,
                        Source = ImageHelper.ToAbsoluteImage(ItemsSource[i].Avatar, CommonEnums.ImageType.Avatar),
                        BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                        Effects = {
                            new CircleEffect ()
                        }
                    };
                    SetLayoutBounds(image, new Rectangle(originX, MARGIN_TOP, ITEM_SIZE, ITEM_SIZE));
                    Children.Add(image);
                    // Steps by size plus spacing, 50 per avatar.
                    originX += itemWidth;
                }
            }
        }

    }
}
