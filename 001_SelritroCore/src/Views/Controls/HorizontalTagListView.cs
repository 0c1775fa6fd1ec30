using System.Windows.Input;
using Selritro.Core.Effects;
using Selritro.Core.Models;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls {
    /// <summary>
    /// Horizontal row of rounded tags, one per item of the group. A tap passes a Category built
    /// from the item's Id and Title to ItemTapCommand.
    /// </summary>
    public class HorizontalTagListView : HorizontalListBaseView {
        public static readonly BindableProperty ItemTapCommandProperty =
            BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(HorizontalTagListView));

        private readonly StackLayout tagsContainer;

        public HorizontalTagListView() {
            tagsContainer = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Padding = new Thickness(16, 0)
            };

            var tagsScroll = new ScrollView {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = tagsContainer
            };

            // Placed 35 down from the top, at full width.
            AbsoluteLayout.SetLayoutBounds(tagsScroll, new Rectangle(0, 35, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(tagsScroll, AbsoluteLayoutFlags.WidthProportional);

            Children.Add(tagsScroll);
        }

        public ICommand ItemTapCommand {
            get => (ICommand)GetValue(ItemTapCommandProperty);
            set => SetValue(ItemTapCommandProperty, value);
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // A missing or empty SummaryItems leaves the previous tags showing.
            if (BindingContext is CollectionHeader collectionHeader &&
                collectionHeader.SummaryItems != null &&
                collectionHeader.SummaryItems.Count > 0) {
                tagsContainer.Children.Clear();

                foreach (var item in collectionHeader.SummaryItems) {
                    var category = new Category { Id = item.Id, Name = item.Title };
                    var tag = new Button {
                        Text = category.Name,
                        FontSize = 14,
                        TextColor = Color.White,
                        BackgroundColor = (Color)Application.Current.Resources["TagBackground"],
                        Padding = new Thickness(16, 0),
                        HeightRequest = 32,
                        CornerRadius = 16,
                        // The command is read at tap time, so one set after the tags exist is used.
                        Command = new Command(() => ItemTapCommand?.Execute(category))
                    };

                    tag.Effects.Add(new ButtonContentEffect { AllCaps = false });
                    tagsContainer.Children.Add(tag);
                }
            }
        }
    }
}
