/*
 * Shows one pending comic cover in a selectable reading-list cell: the cover fills the cell, a
 * select badge sits at the top-left and a "+n" counter at the bottom-right. A tap on the cover
 * flips the bound ReadingListComic's IsSelected and then runs SelectItemCommand with that comic.
 * Selected is bound to IsSelected, so a change there reaches UpdateSelectedItem, which swaps the
 * badge image and scales the cover. The cover image and counter are refreshed each time the
 * BindingContext changes.
 */
using System.Windows.Input;
using Selritro.Core.Common;
using Selritro.Core.Helpers;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class ReadingListPendingViewItem : AbsoluteLayout
    {
        #region Bindable Properties

        /// <summary>
        /// Mirrors the comic's IsSelected through the binding set in the constructor; only its
        /// change callback is used, and its stored value is never read here.
        /// </summary>
        public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create(nameof(Selected), typeof(bool), typeof(ReadingListPendingViewItem), false,
                BindingMode.OneWay, propertyChanged: OnSelectedPropertyChanged);

        public static readonly BindableProperty SelectItemCommandProperty =
            BindableProperty.Create(nameof(SelectItemCommand), typeof(ICommand), typeof(ReadingListPendingViewItem), null,
                BindingMode.OneWay);

        #endregion

        private const string SELECTED_ON_SOURCE = "c_select_on.png";
        private const string SELECTED_OFF_SOURCE = "c_select_off.png";

        #region Fields

        private readonly Image cover;
        private readonly Image selectedImage;
        private readonly Label pendingCount;

        #endregion

        #region Constructor

        public ReadingListPendingViewItem()
        {
            cover = new Image
            {
                BackgroundColor = (Color)Application.Current.Resources["CoverBackGrey"],
                Aspect = Aspect.AspectFill,
            };

            var tapComicRecognizer = new TapGestureRecognizer();
            tapComicRecognizer.Tapped += (s, e) =>
            {
                // A BindingContext that is not a ReadingListComic makes the tap do nothing. The
                // flag is flipped before the command runs, so the command sees the new selection
                // state.
                var comic = BindingContext as ReadingListComic;
                if (comic != null)
                {
                    comic.IsSelected = !comic.IsSelected;
                    SelectItemCommand?.Execute(comic);
                }
            };
            cover.GestureRecognizers.Add(tapComicRecognizer);
            // Flags All with bounds 0,0,1,1 stretch the cover across the whole cell.
            AbsoluteLayout.SetLayoutBounds(cover, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(cover, AbsoluteLayoutFlags.All);

            selectedImage = new Image { Source = SELECTED_OFF_SOURCE };
            // An absolute 18x18 badge 6 units in from the top-left; it is added after the cover,
            // so it is drawn on top of it.
            AbsoluteLayout.SetLayoutBounds(selectedImage, new Rectangle(6, 6, 18, 18));

            pendingCount = new Label
            {
                BackgroundColor = (Color)Application.Current.Resources["HighlightPurple"],
                Padding = new Thickness(3, 0),
                Margin = new Thickness(0, 0, 4, 4),
                FontSize = 14,
                TextColor = Color.White,
            };
            // PositionProportional 1,1 anchors the counter at the cell's bottom-right corner, and
            // its margin keeps it 4 units in from both edges.
            AbsoluteLayout.SetLayoutBounds(pendingCount, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(pendingCount, AbsoluteLayoutFlags.PositionProportional);

            // This colour shows around the cover once it shrinks to 0.8 while selected.
            BackgroundColor = (Color)Application.Current.Resources["ReadingListSelectedItem"];

            Children.Add(cover);
            Children.Add(selectedImage);
            Children.Add(pendingCount);

            // The path is resolved against the BindingContext, so each new comic's IsSelected
            // drives Selected.
            this.SetBinding(SelectedProperty, "IsSelected");
        }

        #endregion

        #region Properties

        public ICommand SelectItemCommand
        {
            get { return (ICommand)GetValue(SelectItemCommandProperty); }
            set { SetValue(SelectItemCommandProperty, value); }
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        #endregion

        #region Methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var comic = BindingContext as ReadingListComic;

            if(comic != null)
            {
                cover.Source = null;
                cover.Source = ImageHelper.ToAbsoluteImage(comic.Image, CommonEnums.ImageType.Small, comic.Pegi);
                // Pending counts the shown comic itself: Pending 3 shows "+2", while 1 or less
                // hides the counter.
                if (comic.Pending > 1)
                {
                    pendingCount.Text = "+"+(comic.Pending - 1).ToString();
                    pendingCount.IsVisible = true;
                }
                else
                {
                    pendingCount.IsVisible = false;
                }
            }
        }

        private void UpdateSelectedItem()
        {
            var comic = BindingContext as ReadingListComic;

            if (comic != null)
            {
                // Reads IsSelected from the comic rather than the new property value. The
                // cover.Scale checks act only on real transitions: a selected comic at full size
                // shrinks to 0.8, and a deselected one that is shrunk returns to 1. ScaleTo is not
                // awaited, so the 100 ms animation keeps running after this method returns.
                if (comic.IsSelected && cover.Scale == 1)
                {
                    selectedImage.Source = SELECTED_ON_SOURCE;
                    cover.ScaleTo(0.8, 100);
                }
                else if (!comic.IsSelected && cover.Scale != 1)
                {
                    selectedImage.Source = SELECTED_OFF_SOURCE;
                    cover.ScaleTo(1, 100);
                }
            }
        }
        #endregion

        #region Events

        private static void OnSelectedPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var pendingItem = (ReadingListPendingViewItem)bindable;
            pendingItem.UpdateSelectedItem();
        }
        #endregion
    }
}
