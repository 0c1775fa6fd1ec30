/*
 * Keeps a vertical stack of ReadingListItemView children in step with a list of CollectionItem
 * values, reusing existing views instead of rebuilding them. SetItems first reads an id from the
 * mailbox service. If a shown item with that id has more than one issue, only that one view is
 * updated and the rest of the refresh is skipped. Otherwise the existing views are rebound by
 * position on the main thread, staggered by 200 ms per index when animating. Views are then
 * appended or trimmed from the end so the child count matches the item count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;

using Xamarin.Forms;

using Selritro.Core.Models;
using Selritro.Core.Services;
using System;

namespace Selritro.Core.Views.Controls
{
    public class ReadingListStackLayoutView : StackLayout
    {
        /// <summary>
        /// Resolved once through DependencyService in the constructor and used only by SetItems.
        /// </summary>
        private readonly IMailboxService mailboxService;

        /// <summary>
        /// Both commands are passed into the constructor of each ReadingListItemView that SetItems
        /// creates.
        /// </summary>
        public static readonly BindableProperty ItemTapCommandProperty = BindableProperty.Create(nameof(ItemTapCommand), typeof(ICommand), typeof(ReadingListStackLayoutView), default(ICommand), BindingMode.TwoWay);
        public static readonly BindableProperty CoverTapCommandProperty = BindableProperty.Create(nameof(CoverTapCommand), typeof(ICommand), typeof(ReadingListStackLayoutView), default(ICommand), BindingMode.TwoWay);

        public ReadingListStackLayoutView()
        {
            Orientation = StackOrientation.Vertical;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
            mailboxService = DependencyService.Get<IMailboxService>();
        }

        public ICommand ItemTapCommand
        {
            get { return (ICommand)GetValue(ItemTapCommandProperty); }
            set { SetValue(ItemTapCommandProperty, value); }
        }

        public ICommand CoverTapCommand
        {
            get { return (ICommand)GetValue(CoverTapCommandProperty); }
            set { SetValue(CoverTapCommandProperty, value); }
        }

        public async Task SetItems(IEnumerable<CollectionItem> newItems, bool animate)
        {
            bool resetContents = true;

            // Copied so it can be indexed; the same index is used for Children and for this list.
            var newItemsList = new List<CollectionItem>(newItems);

            // CHECK HAS TO MARK AS READ/UNREAD
            int id = mailboxService.PickUp<int>("MARK_READ_DISCOVER_COMIC", 0);
            // An id of 0, the default when the mailbox yields nothing, skips the read-marking
            // step.
            if (id > 0)
            {
                var counter = 0;
                // Every child is cast to ReadingListItemView, and counter tracks its position so
                // the new item at that same position can be handed over.
                foreach (ReadingListItemView item in Children)
                {
                    var collectionItem = (CollectionItem)item.BindingContext;

                    if (collectionItem.Id == id)
                    {
                        // With more than one issue, the view gets the new item at its own position
                        // and resetContents stays false, so nothing else is refreshed. Otherwise
                        // MarkRead gets null and the full refresh below still runs.
                        if (collectionItem.IssuesCount > 1)
                        {
                            await item.MarkRead(newItemsList[counter]);
                            resetContents = false;
                        }
                        else
                        {
                            await item.MarkRead(null);
                        }
                        break;
                    }

                    counter++;
                }
            }

            if (resetContents)
            {
                // Only indices present in both lists are rebound; for example, 5 views and 3 items
                // rebind indices 0 to 2. Each update is queued onto the main thread, and when
                // animating index 3 waits 600 ms. SetItems does not await these queued updates
                // before adding or removing views.
                Parallel.For(0, Math.Min(Children.Count, newItemsList.Count), (int i) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (animate)
                        {
                            await Task.Delay(i * 200);
                        }

                        await ((ReadingListItemView)Children[i]).SetItem(newItemsList[i], animate);
                    });
                });

                // More items than views
                if (newItemsList.Count > Children.Count)
                {
                    // New views start at the old child count, and each one is awaited through Show
                    // before the next is added, so appends run one after another.
                    for (int i = Children.Count; i < newItemsList.Count; i++)
                    {
                        Children.Add(new ReadingListItemView(newItemsList[i], ItemTapCommand, CoverTapCommand));
                        await ((ReadingListItemView)Children[i]).Show(animate);
                    }
                }
                else if (newItemsList.Count < Children.Count)
                {
                    // Fewer items than views
                    while (Children.Count > newItems.Count())
                    {
                        // When animating, each surplus view waits 200 ms and is hidden before
                        // removal, last child first.
                        if (animate)
                        {
                            await Task.Delay(200);
                            await ((ReadingListItemView)Children[Children.Count - 1]).Hide();
                        }
                        Children.RemoveAt(Children.Count - 1);
                    }
                }
            }
        }
    }
}
