/*
 * Builds a comic tile as a vertical stack: a cover image, an issue-number tag pulled up over the
 * cover's bottom edge by a negative top margin, a thin strip coloured by ownership, and a rank
 * badge (a circle with a label on top) lifted to overlap the content above it. The cover's height
 * follows WidthRequest and the strip's colour follows the bindable Owned property, and both are
 * applied in OnPropertyChanged. OnBindingContextChanged fills the tile from the bound item. List
 * items show or hide the rank badge, merch items hide the strip and tag, and other items show the
 * strip, plus the tag when they have an issue number.
 */
using System.Runtime.CompilerServices;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ListComicView : StackLayout
    {
        private Image cover;
        private BoxView owned;
        private Label issueNumber;
        private BoxView listRankCircle;
        private Label listRank;

        public ListComicView()
        {
            // These sizes feed the negative margins below, so changing one moves the overlays that
            // are positioned relative to it.
            int RANK_CIRCLE_SIZE = 30;
            int ISSUE_COUNT_LABEL_HEIGHT = 30;
            int OWNED_SIZE = 6;
            int MARGIN = 1;

            // Zero spacing lets the negative margins line the overlays up exactly against their
            // neighbours in the stack.
            Spacing = 0;

            // The 1-unit bottom margin is the gap that the issue tag's top margin also has to
            // cover.
            cover = new Image
            {
                IsOpaque = true,
                Aspect = Aspect.AspectFill,
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Margin = new Thickness(0, 0, 0, MARGIN)
            };

            issueNumber = new Label
            {
                HeightRequest = ISSUE_COUNT_LABEL_HEIGHT,
                FontSize = 14,
                BackgroundColor = (Color)Application.Current.Resources["HighlightRed"],
                Margin = new Thickness(0, -(ISSUE_COUNT_LABEL_HEIGHT + MARGIN), 0, MARGIN),
                Padding = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            owned = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["IHaveItOff"],
                HeightRequest = OWNED_SIZE
            };

            // A corner radius of half of 30 makes the box a circle. A top margin of -(30 - 30/3) =
            // -20 lifts it so that two thirds of it overlap the element above and a third hangs
            // below.
            listRankCircle = new BoxView {
                BackgroundColor = (Color)Application.Current.Resources["ListRankingBackgroundColor"],
                HeightRequest = RANK_CIRCLE_SIZE,
                WidthRequest = RANK_CIRCLE_SIZE,
                CornerRadius = RANK_CIRCLE_SIZE / 2,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, -(RANK_CIRCLE_SIZE - (RANK_CIRCLE_SIZE / 3)), 0, 0),
                IsVisible = false
            };

            listRank = new Label
            {
                FontSize = 13,
                TextColor = Color.White,
                HeightRequest = RANK_CIRCLE_SIZE,
                Margin = new Thickness(0, -RANK_CIRCLE_SIZE, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            Children.Add(cover);
            Children.Add(issueNumber);
            Children.Add(owned);
            Children.Add(listRankCircle);
            Children.Add(listRank);

            // Binds Owned to an Owned property on whatever BindingContext is set, so the strip
            // colour updates through OnPropertyChanged when the item changes.
            this.SetBinding(OwnedProperty, nameof(Owned));
        }

        public static readonly BindableProperty OwnedProperty =
            BindableProperty.Create(nameof(Owned), typeof(bool), typeof(ListComicView), false, BindingMode.OneWay);

        public bool Owned
        {
            get { return (bool)GetValue(OwnedProperty); }
            set { SetValue(OwnedProperty, value); }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Reacts only to WidthRequest, not to the laid-out width. For example, a WidthRequest
            // of 100 gives a cover HeightRequest of 152.
            if (propertyName == WidthRequestProperty.PropertyName)
            {
                cover.HeightRequest = WidthRequest * 1.52;
            }

            // Swaps between the two resource colours each time Owned changes, starting from the
            // "IHaveItOff" colour set in the constructor.
            if (propertyName == OwnedProperty.PropertyName)
            {
                owned.BackgroundColor = Owned
                    ? (Color)Application.Current.Resources["Owned"]
                    : (Color)Application.Current.Resources["IHaveItOff"];
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // Contexts that are not a CollectionItem leave every child as it was.
                if (BindingContext is CollectionItem collectionItem)
                {
                    // This branch only touches the rank badge and cover. The owned strip and the
                    // issue tag keep whatever state an earlier context gave them.
                    if (BindingContext is ListCollectionItem listCollectionItem)
                    {
                        if (listCollectionItem.Rank != null)
                        {
                            listRankCircle.IsVisible = listRank.IsVisible = true;
                            // Rank is nullable here, and only a present value shows the badge with
                            // its number.
                            listRank.Text = listCollectionItem.Rank.Value.ToString();
                        }
                        else
                        {
                            listRankCircle.IsVisible = listRank.IsVisible = false;
                        }
                    }
                    else
                    {
                        // Merch items hide the owned strip and issue tag and set their cover
                        // before returning early.
                        if (collectionItem.TypeId == (int)CommonEnums.ProductType.Merch)
                        {
                            owned.IsVisible = false;
                            issueNumber.IsVisible = false;

                            // Clearing first makes a reused tile drop the previous item's picture
                            // before the new source is assigned.
                            cover.Source = null;
                            cover.Source = ImageHelper.ToAbsoluteImage(collectionItem.Image, CommonEnums.ImageType.Small, collectionItem.Pegi);

                            return;
                        }

                        owned.IsVisible = true;
                        // A null or empty issue number hides the tag, and its old text is left in
                        // place but not shown.
                        issueNumber.IsVisible = !string.IsNullOrEmpty(collectionItem.IssueNumber);

                        if (issueNumber.IsVisible)
                        {
                            issueNumber.Text = collectionItem.IssueNumber;
                        }
                    }

                    cover.Source = null;
                    cover.Source = ImageHelper.ToAbsoluteImage(collectionItem.Image, CommonEnums.ImageType.Small, collectionItem.Pegi);
                }
            }
        }
    }
}
