using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;

namespace Pinboard.DataModel
{
    /// <summary>
    /// One board: its notes (Items), the connections between them, and the notes put aside
    /// (DumbedItems, e.g. removed while a drop is pending) that can still be found by Guid. Each board
    /// made in a run gets the next ItemCollectionID.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ItemCollection
    {
        private static int _nextId;

        public ItemCollection()
        {
            Initialize();
        }

        [DataMember]
        public ContentItemCollection Items { get; private set; }

        [DataMember]
        public ObservableCollection<ItemConnection> Connections { get; private set; }

        [DataMember]
        public ContentItemCollection DumbedItems { get; private set; }

        public int ItemCollectionID { get; private set; }

        /// <summary>
        /// The area the notes take; Rect.Empty for an empty board.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                if (Items.Count == 0)
                {
                    return Rect.Empty;
                }

                // Taken from the edges, as Mono's Rect.Empty.Union differs from WPF's.
                double left = Items.Min(i => i.Bounds.Left), top = Items.Min(i => i.Bounds.Top);
                double right = Items.Max(i => i.Bounds.Right), bottom = Items.Max(i => i.Bounds.Bottom);
                return new Rect(left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// Starts the board numbering again (for a new document).
        /// </summary>
        public static void ResetCounters()
        {
            Interlocked.Exchange(ref _nextId, 0);
        }

        /// <summary>
        /// The notes whose logical parent is parent: on the board and in its groups.
        /// </summary>
        public List<ContentItem> GetLogicalChildrenOf(ContentItem parent)
        {
            var children = new List<ContentItem>();
            foreach (ContentItem item in Items)
            {
                if (item.Parent == parent)
                {
                    children.Add(item);
                }

                if (item is ItemStack stack)
                {
                    children.AddRange(stack.Stack.Where(child => child.Parent == parent));
                }
            }
            return children;
        }

        private void Initialize()
        {
            Items = new ContentItemCollection();
            Connections = new ObservableCollection<ItemConnection>();
            DumbedItems = new ContentItemCollection();
            ItemCollectionID = Interlocked.Increment(ref _nextId);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
        }
    }
}
