/*
 * Observable collection that adds and removes batches with a single change notification instead of
 * one per item, and exposes Move through IObservableCollectionEx.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Selritro.Core.Models.Base
{
    public class RangeEnabledObservableCollection<T> : ObservableCollection<T>, IObservableCollectionEx
    {
        public RangeEnabledObservableCollection() 
            : base() 
        {
        }


        public RangeEnabledObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public RangeEnabledObservableCollection(List<T> list) 
            : base(list)
        {
        }

        /// <summary>
        /// CheckReentrancy throws if this is called from inside a CollectionChanged notification
        /// that has more than one handler. The items are then appended to the inner list directly,
        /// bypassing per-item events. Afterwards, one Add event reports them all from the old
        /// count: adding 3 items to 5 reports index 5.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();

            var startIndex = this.Items.Count;

            foreach (var item in items)
            {
                this.Items.Add(item);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Add, new List<T>(items), startIndex));

        }

        /// <summary>
        /// Each item removes its first match and absent items are skipped; a single Reset follows
        /// because the removed positions are not tracked.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();

            foreach (var item in items)
            {
                this.Items.Remove(item);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Non-generic insert by index. The item is cast to T, so an item of another type throws
        /// InvalidCastException; InsertItem raises the usual per-item notifications.
        /// </summary>
        public void Add(int index, Object item)
        {
            if (Items.IsReadOnly)
                throw new NotSupportedException("NotSupported_ReadOnlyCollection");
            
            InsertItem(index, (T)item);
        }

        void IObservableCollectionEx.Move(int oldIndex, int newIndex)
        {
            this.Move(oldIndex, newIndex);
        }
    }
}
