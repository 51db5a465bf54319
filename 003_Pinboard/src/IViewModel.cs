/*
 * Declares the board operations that code outside the concrete view model works through.
 * IPinboardPluginManager.GetViewModel hands an instance to plug-ins, and ISelectionExporter.Export
 * receives one along with the notes it writes. The import command casts the wall view's instance
 * to the concrete ViewModel to build the DroppedItem that places imported notes at the view's
 * centre.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Pinboard.DataModel;

namespace Pinboard
{
    /// <summary>
    /// A board as the rest of the program and the plug-ins see it: its items, background items and
    /// connections, and the operations on them. ViewModel implements it.
    /// </summary>
    public interface IViewModel
    {
        ItemCollection DataModel { get; }

        ObservableCollection<ContentItem> BackgroundItems { get; }

        PageManagerViewModel PageManagerVM { get; set; }

        /// <summary>
        /// The number of users working on the board.
        /// </summary>
        int Users { get; }

        void AddItem(ContentItem item);

        void RemoveItem(ContentItem item, bool removeChildConnectionsOfItemStack);

        void ReplaceItem(ContentItem originalItem, ContentItem newItem);

        void ToBackground(IEnumerable<ContentItem> items);

        List<ContentItem> DuplicateSelection(IEnumerable<ContentItem> selectedItems);

        ItemStack DuplicateItemStack(ItemStack stack);

        void DisintegrateStack(ItemStack stack);

        ItemStack GetItemStackByChild(ContentItem stackChild);

        ItemStack GetItemStackByChild(Guid stackChild);

        bool IsItemInAStack(ContentItem itemToSearchFor);

        /// <summary>
        /// Both flags default to true, so a call that gives only the guid passes true for each; a
        /// caller that wants a narrower lookup must pass false explicitly.
        /// </summary>
        ContentItem GetContentItemByGUID(Guid guid, bool includeBackground = true, bool includeStackedItems = true);

        /// <summary>
        /// Unlike the overload below, this one takes the two ends and returns an ItemConnection, so
        /// callers get the connection without building it first.
        /// </summary>
        ItemConnection AddConnection(ContentItem origin, ContentItem target);

        void AddConnection(ItemConnection itemConnection);

        List<ItemConnection> GetAllConnectionsFrom(ContentItem item);

        List<ItemConnection> GetConnectionsOfItems(IList<ContentItem> contentItems, bool originAndTargetInList = false);

        // Members the wall's views call through WallView.ViewModel.
        void ToForeground(ContentItem item);

        InkItem AddInkItem(InkItem inkItem);

        void PileItems(ContentItem item, ContentItem droppedItem);

        /// <summary>
        /// colorId defaults to 0 when the caller gives only the list of items.
        /// </summary>
        void PileItems(List<ContentItem> items, int colorId = 0);

        void RipItemOutOfStack(ItemStack stack, ContentItem item);

        void ResetPages();

        void RemoveConnectionBetween(ContentItem origin, ContentItem target);

        List<ItemConnection> RemoveAllConnections(ContentItem item);

        void SetAllConnectionsActive(ContentItem item);

        void SetAllConnectionsInactive(ContentItem item);

        void SetAllConnectionsInGroupActive(ItemStack stack);

        List<ContentItem> GetLogicalChildrenOf(ContentItem parent);
    }
}
