/*
 * An ObservableCollection that can add or replace many items while raising a single change
 * notification instead of one per item.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ScreenInStyle.Common
{
    public class RangedObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> collection)
        {
            // If the wrapped Items list is not a List<T>, the call silently does nothing.
            if (Items is not List<T> list) return;

            list.AddRange(collection);
            // A Reset event tells listeners to re-read the whole collection once, for example
            // after 500 items are appended.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> collection)
        {
            if (Items is not List<T> list) return;

            list.Clear();
            // Clearing the list raises no event of its own, so AddRange's single Reset covers both
            // the removal and the addition.
            AddRange(collection);
        }
    }
}
