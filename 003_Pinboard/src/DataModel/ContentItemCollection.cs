using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Pinboard.DataModel
{
    /// <summary>
    /// The notes of a board (or of a group), found by Guid also inside groups.
    /// </summary>
    public class ContentItemCollection : ObservableCollection<ContentItem>
    {
        public ContentItemCollection()
        {
        }

        public ContentItemCollection(IEnumerable<ContentItem> items)
            : base(items)
        {
        }

        /// <summary>
        /// The note with the Guid, a group's member included when includeStackedItems; null if none.
        /// A group is matched before its members.
        /// </summary>
        public ContentItem GetByGUID(Guid guid, bool includeStackedItems = true)
        {
            foreach (ContentItem item in this)
            {
                if (item.GUID == guid)
                {
                    return item;
                }

                if (includeStackedItems && item is ItemStack stack)
                {
                    ContentItem found = stack.Stack.GetByGUID(guid, true);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The notes and, after each group, the group's members.
        /// </summary>
        public IEnumerable<ContentItem> EnumerateAllItems()
        {
            foreach (ContentItem item in this)
            {
                yield return item;
                if (item is ItemStack stack)
                {
                    foreach (ContentItem member in stack.Stack.EnumerateAllItems())
                    {
                        yield return member;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the note with the Guid (from its group when includeStackedItems); false if none.
        /// </summary>
        public bool RemoveByGUID(Guid guid, bool includeStackedItems = true)
        {
            ContentItem item = this.FirstOrDefault(i => i.GUID == guid);
            if (item != null)
            {
                return Remove(item);
            }

            return includeStackedItems && this.OfType<ItemStack>().Any(stack => stack.Stack.RemoveByGUID(guid, true));
        }
    }

    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// Adds the items one after the other (each add is reported).
        /// </summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Inserts the item at index when that is a place in the collection, otherwise (no index, or one
        /// past the end) adds it at the end.
        /// </summary>
        public static void InsertSafe<T>(this ObservableCollection<T> collection, int? index, T item)
        {
            if (index.HasValue && index.Value >= 0 && index.Value <= collection.Count)
            {
                collection.Insert(index.Value, item);
            }
            else
            {
                collection.Add(item);
            }
        }
    }
}
