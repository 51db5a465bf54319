using System.Collections.ObjectModel;
using System.ComponentModel;

namespace InputFramework.MultiUserControls.Utilities
{
    /// <summary>
    /// Observable collection that also reports property changes of the items it holds.
    /// </summary>
    public class ItemObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public delegate void ItemPropertyChangedEventHandler(object sender, ItemPropertyChangedEventArgs<T> e);

        /// <summary>
        /// Raised with the item as sender when an item in the collection raises PropertyChanged.
        /// </summary>
        public event ItemPropertyChangedEventHandler ItemPropertyChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void SetItem(int index, T item)
        {
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Detach(item);
            }
            base.ClearItems();
        }

        private void Attach(T item)
        {
            if (item != null)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        private void Detach(T item)
        {
            if (item != null)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, new ItemPropertyChangedEventArgs<T>(e.PropertyName));
        }
    }

    public class ItemPropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        public ItemPropertyChangedEventArgs(string propertyName)
            : base(propertyName)
        {
        }
    }
}
