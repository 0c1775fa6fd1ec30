/*
 * Non-generic list contract that raises collection and property change notifications, and adds an
 * Add overload taking index first plus Move between two indexes.
 */
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Selritro.Core.Models.Base
{
    public interface IObservableCollectionEx : INotifyCollectionChanged, INotifyPropertyChanged, IList
    {
        void Add(int index, object item);
        void Move(int oldIndex, int newIndex);
    }
}
