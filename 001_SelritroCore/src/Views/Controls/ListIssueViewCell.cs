/*
 * Shows one issue in a list as a draggable row. The row is an AbsoluteLayout with a cover on the
 * left, title and number labels beside it, and delete and drag icons at the right edge. Each child
 * is placed through layout bounds, with flags marking which axes are proportional. Tapping the
 * delete icon runs RemoveFromListCommand with the bound ListCollectionItem.
 * OnBindingContextChanged fills the cover, title and number from that item.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ListIssueViewCell : DragAndDropViewCell
    {
        private AbsoluteLayout container;
        private Image cover;
        private Label title;
        private Label number;
        private ImageButton removeIcon;
        private Image dragIcon;

        public ListIssueViewCell()
        {
            // Pixel sizes reused in both the margins and the layout bounds, so the icon hit areas
            // and text offsets stay consistent with each other.
            int ICON_SIZE = 18;
            int ACTION_ICON_SIZE = 42;
            int TITLE_MARGIN_LEFT = 92;
            int REMOVE_ICON_MARGIN_RIGHT = 42;
            int DRAG_ICON_MARGIN_RIGHT = 16;

            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
            };

            // X is an absolute 16 units, while Y is proportional at 0.5, which centres the cover
            // vertically. The size comes from CommonSettings.MIN_SIZE_ISSUE_IMAGE.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(DRAG_ICON_MARGIN_RIGHT, 0.5, CommonSettings.MIN_SIZE_ISSUE_IMAGE.Width, CommonSettings.MIN_SIZE_ISSUE_IMAGE.Height));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.YProportional);

            title = new Label
            {
                FontSize = 16,
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(TITLE_MARGIN_LEFT, 0, 88, 0),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Full proportional width, with an absolute Y of 13. Horizontal placement comes
            // entirely from the margin.
            AbsoluteLayout.SetLayoutBounds(title, new Rectangle(0, 13, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(title, AbsoluteLayoutFlags.WidthProportional);

            number = new Label
            {
                TextColor = (Color)Application.Current.Resources["CoverTitleGrey"],
                Margin = new Thickness(TITLE_MARGIN_LEFT, 0, 0, 0)
            };

            // Platforms other than iOS and Android keep the default font for the number.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    number.FontSize = 18;
                    number.FontAttributes = FontAttributes.Bold;
                    break;
                case Device.Android:
                    number.FontSize = 20;
                    number.FontFamily = "sans-serif-medium";
                    break;
            }

            // The number sits at an absolute Y of 43, below the title row at 13.
            AbsoluteLayout.SetLayoutBounds(number, new Rectangle(0, 43, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(number, AbsoluteLayoutFlags.WidthProportional);

            removeIcon = new ImageButton
            {
                Source = "delete.png",
                WidthRequest = ACTION_ICON_SIZE,
                HeightRequest = ACTION_ICON_SIZE,
                Margin = new Thickness(0, 0, REMOVE_ICON_MARGIN_RIGHT, 0),
                Padding = new Thickness(0, 12),
                Command = new Command(() => {
                    if (BindingContext is ListCollectionItem collectionItem)
                    {
                        RemoveFromListCommand?.Execute(collectionItem);
                    }
                })
            };

            // An X of 1 with only the X flag set puts the box at the right edge, and the Y of 1 is
            // absolute. The width of 42 + 42 = 84 includes the right margin, so the 42-unit button
            // ends 42 units before the edge.
            AbsoluteLayout.SetLayoutBounds(removeIcon, new Rectangle(1, 1, ACTION_ICON_SIZE + REMOVE_ICON_MARGIN_RIGHT, ACTION_ICON_SIZE));
            AbsoluteLayout.SetLayoutFlags(removeIcon, AbsoluteLayoutFlags.XProportional);

            dragIcon = new Image
            {
                Source = "drag.png",
                WidthRequest = ICON_SIZE,
                HeightRequest = ICON_SIZE,
                Margin = new Thickness(0, 0, DRAG_ICON_MARGIN_RIGHT, 0)
            };

            // The width of 18 + 16 = 34 includes the right margin, so the drag icon ends 16 units
            // before the edge. Its Y of 13 matches the title row.
            AbsoluteLayout.SetLayoutBounds(dragIcon, new Rectangle(1, 13, ICON_SIZE + DRAG_ICON_MARGIN_RIGHT, ICON_SIZE));
            AbsoluteLayout.SetLayoutFlags(dragIcon, AbsoluteLayoutFlags.XProportional);

            container = new AbsoluteLayout
            {
                BackgroundColor = Color.White
            };

            container.Children.Add(cover);
            container.Children.Add(title);
            container.Children.Add(number);
            container.Children.Add(removeIcon);
            container.Children.Add(dragIcon);

            View = container;
        }

        /// <summary>
        /// Bindable so that the hosting list can supply the remove action that the delete icon's
        /// command forwards to.
        /// </summary>
        public static readonly BindableProperty RemoveFromListCommandProperty =
            BindableProperty.Create(nameof(RemoveFromListCommand), typeof(ICommand), typeof(ListIssueViewCell), null, BindingMode.OneWay);

        public ICommand RemoveFromListCommand
        {
            get { return (ICommand)GetValue(RemoveFromListCommandProperty); }
            set { SetValue(RemoveFromListCommandProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Other context types leave the row showing its previous content.
            if (BindingContext is ListCollectionItem collectionItem)
            {
                // Cleared first so a recycled row does not keep the previous item's cover while
                // the new source is assigned.
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(collectionItem.Image, CommonEnums.ImageType.Small, collectionItem.Pegi);
                title.Text = collectionItem.Title;

                // A row that hid its number for an earlier item shows it again once an item with
                // an issue number is bound, and a null or empty number hides it.
                if (!string.IsNullOrEmpty(collectionItem.IssueNumber))
                {
                    number.Text = collectionItem.IssueNumber;

                    if (!number.IsVisible)
                    {
                        number.IsVisible = true;
                    }
                }
                else
                {
                   number.IsVisible = false;
                }
            }
        }
    }
}
