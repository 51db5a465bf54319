/*
 * Extends ObservableCollection so that clearing also raises a Cleared event listing the removed
 * items, which the standard Reset notification does not carry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Observable collection that raises a Cleared event carrying the removed items when it is cleared.
    /// </summary>
    public class ClearableObservableCollection<T> : ObservableCollection<T>
    {
        public ClearableObservableCollection()
            : base()
        {
        }

        public ClearableObservableCollection(List<T> list)
            : base(list)
        {
        }

        public ClearableObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> Cleared;
        protected override void ClearItems()
        {
            // The snapshot must be taken before base.ClearItems empties the collection; handlers
            // of Cleared run afterwards and see the collection empty.
            List<T> removedItems = new List<T>(this);
            base.ClearItems();
            if (Cleared != null)
                Cleared(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
        }
    }
}
