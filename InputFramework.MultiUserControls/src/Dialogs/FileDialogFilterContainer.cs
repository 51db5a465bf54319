using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// File dialog filters, each with the handler (e.g. an exporter) that serves its file type;
    /// filters are known by their Id, which is unique in a container.
    /// </summary>
    public class FileDialogFilterContainer<T>
    {
        private readonly Dictionary<string, T> _handlers = new Dictionary<string, T>();

        /// <summary>
        /// The filters in the order they were added, for a file dialog or a list of choices.
        /// </summary>
        public ObservableCollection<FileDialogFilter> Filters { get; } = new ObservableCollection<FileDialogFilter>();

        /// <summary>
        /// Adds the filter with its handler; false (nothing added) when a filter with that Id is
        /// already there.
        /// </summary>
        public bool TryAdd(FileDialogFilter filter, T handler)
        {
            if (_handlers.ContainsKey(filter.Id))
            {
                return false;
            }

            _handlers.Add(filter.Id, handler);
            this.Filters.Add(filter);
            return true;
        }

        /// <summary>
        /// Removes the filter with that Id and its handler; false when there is none.
        /// </summary>
        public bool Remove(string id)
        {
            if (!_handlers.Remove(id))
            {
                return false;
            }

            this.Filters.Remove(this.Filters.First(f => f.Id == id));
            return true;
        }

        /// <summary>
        /// The handler of the filter with that Id; default(T) when there is none.
        /// </summary>
        public T GetHandler(string id)
        {
            return _handlers.TryGetValue(id, out T handler) ? handler : default(T);
        }
    }
}
