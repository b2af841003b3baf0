/*
 * An observable collection that adds many items with one Reset notification instead of one Add
 * event per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ScreenInStyle.Views.Common
{
    public class RangedObservableCollection<T> : ObservableCollection<T>
    {
        #region Methods

        public void AddRange(IEnumerable<T> collection)
        {
            (Items as List<T>).AddRange(collection);
            // The items went into the backing list directly with no events, so Reset makes bound
            // views re-read the whole list.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> collection)
        {
            (Items as List<T>).Clear();
            AddRange(collection);
        }

        #endregion
    }
}
