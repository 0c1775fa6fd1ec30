/*
 * Shows one of three contents in a scroll view, chosen from two item counts on the active box view
 * model: the current box when it has items, else the next box list when that has items, else an
 * empty placeholder. Both counts are bindable properties bound to the view model, and a change to
 * either re-runs SetContent. Each content is built on first need and kept in a field, so switching
 * back reuses the same view. Whenever the current box is empty, a removed-items indicator is
 * inserted into the content stack, and it is taken out again once items return.
 */
using Selritro.Core.Effects;
using Selritro.Core.ViewModel;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public partial class ActiveBoxControlView : ScrollView
    {
        /// <summary>
        /// Both properties share one change callback and default to 0, so only a change away from
        /// the current value triggers a content switch.
        /// </summary>
        public static readonly BindableProperty BoxItemsCountProperty = BindableProperty.Create(nameof(BoxItemsCount), typeof(int), typeof(ActiveBoxControlView), 0, propertyChanged: OnItemsCountChanged);
        public static readonly BindableProperty NextBoxItemsCountProperty = BindableProperty.Create(nameof(NextBoxItemsCount), typeof(int), typeof(ActiveBoxControlView), 0, propertyChanged: OnItemsCountChanged);

        private CurrentBoxControlView currentBoxContent;
        private StackLayout nextBoxContent;
        private StackLayout emptyBoxContent;
        private BoxRemovedItemsView removedComicsIndicator;

        public ActiveBoxControlView()
        {
            // BindingContext is set before InitializeComponent so it exists when the bindings
            // below use it as their explicit source.
            BindingContext = ViewModelLocator.Instance.ActiveBoxViewModel;
            InitializeComponent();

            // Applying these bindings can already call SetContent, which needs mainContainer, so
            // they must come after InitializeComponent.
            SetBinding(BoxItemsCountProperty, new Binding("BoxItemsCount", source: BindingContext));
            SetBinding(NextBoxItemsCountProperty, new Binding("NextBoxItemsCount", source: BindingContext));

            // Needed because if both bound counts stay 0 the change callback never fires, and no
            // content would be shown.
            SetContent();
        }

        public int BoxItemsCount
        {
            get => (int)GetValue(BoxItemsCountProperty);
            set => SetValue(BoxItemsCountProperty, value);
        }

        public int NextBoxItemsCount
        {
            get => (int)GetValue(NextBoxItemsCountProperty);
            set => SetValue(NextBoxItemsCountProperty, value);
        }

        private static void OnItemsCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ActiveBoxControlView)bindable;
            control.SetContent();
        }

        /// <summary>
        /// Checks run in priority order: current box, then next box, then empty. For example,
        /// BoxItemsCount 0 and NextBoxItemsCount 3 selects the next box list with margin (0, -10,
        /// 0, -26). Each branch assigns content and margin only when the container holds something
        /// else, so repeated count changes do not rebuild or reset the view.
        /// </summary>
        private void SetContent()
        {
            if (BoxItemsCount > 0)
            {
                if (currentBoxContent == null)
                {
                    currentBoxContent = new CurrentBoxControlView(BindingContext);
                }
                if (mainContainer.Content != currentBoxContent)
                {
                    mainContainer.Content = currentBoxContent;
                    mainContainer.Margin = new Thickness(0);
                }
                // The indicator belongs only to the empty-current-box states, so it is taken out
                // as soon as the box has items.
                RemoveRemovedComicsIndicator();
            }
            else if (NextBoxItemsCount > 0)
            {
                if (nextBoxContent == null)
                {
                    BuildNextBoxContents();
                }
                if (mainContainer.Content != nextBoxContent)
                {
                    mainContainer.Content = nextBoxContent;
                    mainContainer.Margin = new Thickness(0, -10, 0, -26);
                }
            }
            else
            {
                if (emptyBoxContent == null)
                {
                    BuildEmptyBoxContent();
                }
                if (mainContainer.Content != emptyBoxContent)
                {
                    mainContainer.Content = emptyBoxContent;
                    mainContainer.Margin = new Thickness(0);
                }
            }

            // Both the next box and empty branches fall through to here, so the indicator shows in
            // either case.
            if (BoxItemsCount > 0)
            {
                return;
            }

            // Built once and reused; AddRemovedComicsIndicator skips the insert when it is already
            // present, so no duplicate appears.
            if (removedComicsIndicator == null)
            {
                BuildRemovedComicsIndicator();
            }
            AddRemovedComicsIndicator();
        }

        private void BuildEmptyBoxContent()
        {
            emptyBoxContent = new StackLayout
            {
                Spacing = 26,
                Margin = new Thickness(0, 0, 0, 24),
                Children =
                {
                    new Image
                    {
                        Source = "box_waiting.png",
                        WidthRequest = 193,
                        HeightRequest = 145,
                        HorizontalOptions = LayoutOptions.Center
                    },
                    new Label
                    {
                        Margin = new Thickness(16, 0),
                        Text = Strings.Strings.ActiveBoxEmptyMessage,
                        FontSize = 16,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DefaultTextAlt"],
                        HorizontalTextAlignment = TextAlignment.Center,
                        Effects =
                        {
                            new LabelLineSpacingEffect
                            {
                                LineSpacing = 1.2
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Bindings here use the BindingContext captured at build time as their explicit source, so
        /// the list and each row's tap command follow that view model instance.
        /// </summary>
        private void BuildNextBoxContents()
        {
            var nextBoxTitle = new Label
            {
                Text = Strings.Strings.NextMonthBoxNews,
                FontSize = 16,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DefaultTextAlt"],
                HorizontalTextAlignment = TextAlignment.Center,
                Effects =
                {
                    new LabelLineSpacingEffect
                    {
                        LineSpacing = 1.2
                    }
                }
            };
            var nextBoxList = new StackLayout
            {
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BoxDividerDark"],
                Spacing = 1,
                Padding = new Thickness(0, 1, 0, 0)
            };
            nextBoxList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("NextBoxItems", source: BindingContext));
            BindableLayout.SetItemTemplate(nextBoxList, new DataTemplate(() =>
            {
                // One row view is created per item in NextBoxItems, each flagged as a next box
                // item.
                var item = new BoxItemView { IsNextBoxItem = true };
                item.SetBinding(BoxItemView.CoverTapCommandProperty, new Binding("NavigateToComicDetailCommand", source: BindingContext));
                return item;
            }));
            nextBoxContent = new StackLayout()
            {
                Spacing = 24,
                Children = { nextBoxTitle, nextBoxList }
            };
        }

        private void BuildRemovedComicsIndicator()
        {
            removedComicsIndicator = new BoxRemovedItemsView
            {
                Margin = new Thickness(0, -26, 0, 0)
            };
            // These bindings have no explicit source, so they resolve against the BindingContext
            // the indicator inherits once it is added to contentStack.
            removedComicsIndicator.SetBinding(BoxRemovedItemsView.IgnoredItemsCountProperty, new Binding("IgnoredItemsCount"));
            removedComicsIndicator.SetBinding(BoxRemovedItemsView.UndoCommandProperty, new Binding("UndoRemovedComicsCommand"));
        }

        private void AddRemovedComicsIndicator()
        {
            // IndexOf returns -1 when the indicator is absent. Insert at 1 places it after the
            // first child and requires contentStack to already hold at least one child.
            if (contentStack.Children.IndexOf(removedComicsIndicator) == -1)
            {
                contentStack.Children.Insert(1, removedComicsIndicator);
            }
        }

        private void RemoveRemovedComicsIndicator()
        {
            // Does nothing when the indicator is not currently in the stack.
            var removedIndex = contentStack.Children.IndexOf(removedComicsIndicator);
            if (removedIndex > -1)
            {
                contentStack.Children.RemoveAt(removedIndex);
            }
        }
    }
}
