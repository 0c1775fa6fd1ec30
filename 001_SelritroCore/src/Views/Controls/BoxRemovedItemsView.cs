/*
 * Shows a grid banner that reports how many items were removed and offers an undo link. Setting
 * IgnoredItemsCount fires a static change callback. The callback rewrites the first span's text
 * and shows the banner only while the count is above zero. Tapping the second span runs whichever
 * UndoCommand is bound at that moment. Colours are read from application resources, so those keys
 * must exist when the view is built.
 */
using System;
using Selritro.Core.Strings;
using Xamarin.Forms;

namespace Selritro.Core.Views.Controls
{
    public class BoxRemovedItemsView : Grid
    {
        /// <summary>
        /// The default of 0 does not fire the change callback, so the banner stays hidden, as the
        /// constructor leaves it, until the count changes.
        /// </summary>
        public static readonly BindableProperty IgnoredItemsCountProperty = BindableProperty.Create(
            nameof(IgnoredItemsCount), typeof(int), typeof(BoxRemovedItemsView), 0, BindingMode.TwoWay, null, OnIgnoredItemsCountChanged);

        public static readonly BindableProperty UndoCommandProperty = BindableProperty.Create(
            nameof(UndoCommand), typeof(Command), typeof(BoxRemovedItemsView), null, BindingMode.TwoWay);

        private Label caption;
        /// <summary>
        /// This span is kept as a field so the callback can rewrite its text alone. Its initializer
        /// reads application resources before the constructor body runs.
        /// </summary>
        private Span ignoredItems = new Span
        {
            ForegroundColor = (Color)Xamarin.Forms.Application.Current.Resources["TextLightGray"],
            FontSize = 14
        };

        public BoxRemovedItemsView()
        {
            caption = new Label
            {
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        ignoredItems,
                        new Span
                        {
                            Text = Strings.Strings.Undo,
                            ForegroundColor = (Color)Xamarin.Forms.Application.Current.Resources["MoreButtonBlue"],
                            FontSize = 14,
                            GestureRecognizers =
                            {
                                new TapGestureRecognizer
                                {
                                    // UndoCommand is read at tap time, so a command bound later is
                                    // still used. With no command bound, the tap does nothing.
                                    Command = new Command(() => {
                                        UndoCommand?.Execute(null);
                                    })
                                }
                            }
                        }
                    }
                },
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            HeightRequest = 46;
            BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BoxHighlightedBackground"];
            IsVisible = false;
            Children.Add(caption);
        }

        public int IgnoredItemsCount
        {
            get => (int)GetValue(IgnoredItemsCountProperty);
            set => SetValue(IgnoredItemsCountProperty, value);
        }

        public Command UndoCommand
        {
            get => (Command)GetValue(UndoCommandProperty);
            set => SetValue(UndoCommandProperty, value);
        }

        private static void OnIgnoredItemsCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var removedItemsView = (BoxRemovedItemsView)bindable;

            // A count of 1 gives the singular string. A count of 3 gives RemovedComics formatted
            // with 3. A count of 0 or below also takes the plural branch, but the banner is then
            // hidden.
            removedItemsView.ignoredItems.Text = removedItemsView.IgnoredItemsCount == 1
                ? Strings.Strings.RemovedComic + ". "
                : string.Format(Strings.Strings.RemovedComics, removedItemsView.IgnoredItemsCount) + ". ";

            removedItemsView.IsVisible = removedItemsView.IgnoredItemsCount > 0;
        }
    }
}
