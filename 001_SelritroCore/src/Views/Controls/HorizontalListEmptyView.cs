using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls {
    /// <summary>
    /// Row for a group that came without items: the group name and "more" link of the base, and
    /// the group's EmptyMessage in place of the covers.
    /// </summary>
    public class HorizontalListEmptyView : HorizontalListBaseView {
        private readonly Label emptyMessage;

        public HorizontalListEmptyView() {
            emptyMessage = new Label {
                TextColor = (Color)Application.Current.Resources["TextLightGray"],
                FontSize = 14,
                Margin = new Thickness(16, 0)
            };

            // Placed 35 down from the top, at full width.
            AbsoluteLayout.SetLayoutBounds(emptyMessage, new Rectangle(0, 35, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(emptyMessage, AbsoluteLayoutFlags.WidthProportional);

            Children.Add(emptyMessage);
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            if (BindingContext is CollectionHeader collectionHeader) {
                emptyMessage.Text = collectionHeader.EmptyMessage;
            }
        }
    }
}
