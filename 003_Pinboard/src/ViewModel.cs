using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.Undo;

namespace Pinboard
{
    /// <summary>
    /// Represents the viewmodel for an itemcollection
    /// 
    /// stores nodes and their representation on the pinboard.
    /// 
    /// </summary>
    public class ViewModel : IViewModel
    {
        public ItemCollection DataModel { get; }
        public ObservableCollection<ContentItem> BackgroundItems { get; }

        public int ID { get { return DataModel.ItemCollectionID; } }
        public Rect Bounds { get { return DataModel.Bounds; } }
        
        public PageManagerViewModel PageManagerVM { get; set; }

        private readonly List<InteractingUser> _users = new List<InteractingUser>();
        public int Users { get { return _users.Count; } }

        /// <summary>
        /// Create the viewmodel containing the data of the given item collection
        /// </summary>
        /// <param name="dataModel"></param>
        public ViewModel(ItemCollection dataModel, ObservableCollection<ContentItem> backgroundItems, 
            PageManagerViewModel pageManagerViewModel)
        {
            DataModel = dataModel;
            // PageManagerVM must be set before UpdatePageManager below, which dereferences it.
            PageManagerVM = pageManagerViewModel;
            // The subscription keeps this view model reachable from DataModel.Items for as long as
            // the collection lives.
            DataModel.Items.CollectionChanged += OnItemsChanged;
            BackgroundItems = backgroundItems;

            UpdatePageManager(DataModel.Items);
        }

        // All backgroundItems are currently stored in the ViewModel of the canvas without a tag for the pages they
        // intersect with. This can be used to retrieve which intersect with a specified page.
        public List<ContentItem> GetBackgroundItemsOnPage(int pageX, int pageY)
        {
            // A missing background collection gives an empty list rather than an exception.
            if (BackgroundItems == null) return new List<ContentItem>();
            return GetContentItemsOnPage(BackgroundItems, pageX, pageY);
        }

        // All backgroundItems are currently stored in the ViewModel of the canvas without a tag for the pages they
        // intersect with. This can be used to retrieve which intersect with a specified page.
        public List<ContentItem> GetBackgroundItemsOnPage(PageModel page)
        {
            return GetBackgroundItemsOnPage(page.Column, page.Row);
        }

        // Whilst ContentItems normally are associated with their page(s) in their own data model, ContentItems on
        // the page are all stored within the ViewModel of the canvas. This can be used to retrieve which ContentItems
        // intersect with a specific page.
        public List<ContentItem> GetContentItemsOnPage(int pageX, int pageY)
        {
            return GetContentItemsOnPage(DataModel.Items, pageX, pageY);
        }
        
        // Whilst ContentItems normally are associated with their page(s) in their own data model, ContentItems on
        // the page are all stored within the ViewModel of the canvas. This can be used to retrieve which ContentItems
        // intersect with a specific page.
        public List<ContentItem> GetContentItemsOnPage(PageModel page)
        {
            return GetContentItemsOnPage(page.Column, page.Row);
        }
     
        /// <summary>
        /// Returns all connections where the connectors items are in the list of items. Depending on the parameter
        /// originAndTargetInList the method returns all connections with origin and item within the list or just with
        /// their origin or their item within the list
        /// </summary>
        /// <param name="contentItems"></param>
        /// <param name="originAndTargetInList"></param>
        /// <returns></returns>
        public List<ItemConnection> GetConnectionsOfItems(IList<ContentItem> contentItems, bool originAndTargetInList = false)
        {
            var result = new List<ItemConnection>();
            var contentItemIDs = contentItems.Select(item => item.GUID).ToList();
            // Children of stacks count as being in the list, but only one level deep.
            contentItemIDs.AddRange((from itemStack in contentItems.OfType<ItemStack>() from item in itemStack.Stack select item.GUID));

            foreach (var connection in DataModel.Connections)
            {
                if (originAndTargetInList)
                {
                    if (contentItemIDs.Contains(connection.OriginGUID) && contentItemIDs.Contains(connection.TargetGUID))
                        result.Add(connection);
                }
                else
                {
                    if (contentItemIDs.Contains(connection.OriginGUID) || contentItemIDs.Contains(connection.TargetGUID))
                        result.Add(connection);
                }
            }

            return result;
        }

        /// <summary>
        /// Makes a copy of the contentItem template and returns it.
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public ContentItem Copy(ContentItem template)
        {
            var stream = new System.IO.MemoryStream();
            // The serializer is built from the declared base type, so the known types from Session
            // are what let it write and read derived items such as stacks or ink.
            var ser = new DataContractSerializer(typeof(ContentItem), Session.GetKnownTypes());
            ser.WriteObject(stream, template);
            stream.Position = 0;
            // This raises the string quota above the reader default of 8192 characters, so large
            // text content does not make ReadObject throw.
            var reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas() { MaxStringContentLength = int.MaxValue });
            var copy = (ContentItem)ser.ReadObject(reader, true);
            stream.Close();

            // UpdateGUID gives the copy its own identity. Otherwise it would share the GUID of the
            // template, and GUID lookups, connections and parent links could resolve to either
            // item.
            copy.UpdateGUID();
            // An InkItem keeps the LivePageId of the template through serialization, so it is
            // cleared here to match the new identity.
            if (copy is InkItem) //because the livePageId is the same GUID as the original one and need to empty to follow the updateGUID function
                ((InkItem)copy).LivePageId = System.Guid.Empty;
            return copy;
        }

        /// <summary>
        /// Add a new item to the view
        /// </summary>
        /// <param name="item">The item to add</param>
        public void AddItem(ContentItem item)
        {
            ContentItemCollection orgStack = null;
            //if the item is already a stack, then store the children in a temporary collection to readd
            //the children after the stack has been added, otherwise overwriting them with a ref to the list
            //of previous items.
            var stack = item as ItemStack;
            if (stack != null && stack.Stack.Count > 0)
            {
                orgStack = stack.Stack;
                stack.ResetStackInternally();
            }

                // This add raises OnItemsChanged, which registers the current user and creates a
                // page at the item's top-left corner.
                DataModel.Items.Add(item);
        
            //Readd stack items
            if (stack != null && orgStack != null)
            {
                foreach (var child in orgStack)
                    stack.Stack.Add(child);
            }
        }

        /// <summary>
        /// Add a new ink item to the view
        /// </summary>
        /// <param name="inkItem">The item to add</param>
        public InkItem AddInkItem(InkItem inkItem)
        {
            // If the type is not valid, nothing is added and null is returned.
            if (!ViewModelManager.Instance.IsValidItem(typeof(InkItem)))
            {
                return null;
            }

            DataModel.Items.Add(inkItem);
            return inkItem;
        }

        /// <summary>
        /// Create a new ItemStack by merging 2 ContentItems
        /// </summary>
        /// <param name="a">The first item to stack</param>
        /// <param name="b">The second item to stack</param>
        private void InternalAddStackItem(ContentItem a, ContentItem b)
        {
            var stack = new ItemStack { Time = DateTime.Now };

            // The stack is offset by a quarter of a's size. For example, a at (100,200) with size
            // 80×40 gives a stack at (120,210).
            stack.Position = new Point((a.Position.X) + (a.Width / 4), (a.Position.Y) + (a.Height / 4));
            stack.Stack.Add(a);
            stack.Stack.Add(b);

            DataModel.Items.Add(stack);
        }

        /// <summary>
        /// Create a new ItemStack by merging n ContentItems
        /// </summary>
        /// <param name="items">The items to stack</param>
        private ItemStack InternalAddStackItem(IEnumerable<ContentItem> items)
        {
            var stack = new ItemStack { };

            foreach (var item in items)
                stack.Stack.Add(item);

            DataModel.Items.Add(stack);

            // The size comes from the first child after the stack is already in Items. An empty
            // sequence makes Stack[0] throw with an empty stack left on the board.
            stack.Width = stack.Stack[0].Width;
            stack.Height = stack.Stack[0].Height;

            return stack;
        }

        /// <summary>
        /// Adds a new creator item.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="center"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void AddCreatorItem(string source, Point center, int width, int height)
        {
            if (!ViewModelManager.Instance.IsValidItem(typeof(CreatorItem)))
            {
                return;
            }

            var creatorItem = new CreatorItem(source)
            {
                Position = new Point(center.X - (width / 2), center.Y - (height / 2)),
                Width = width,
                Height = height
            };

            DataModel.Items.Add(creatorItem);
        }

        /// <summary>
        /// Remove an item from the view
        /// </summary>
        /// <param name="item">The item to remove</param>
        /// <param name="removeChildConnectionsOfItemStack"></param>
        public void RemoveItem(ContentItem item, bool removeChildConnectionsOfItemStack)
        {
            // Connections and logical parent links are cleared while the item can still be found.
            // Children of the item lose their Parent, and it is not replaced with the item's own
            // parent.
            RemoveAllConnections(item);
            RemoveFromLogicalTree(item, false);
            var stack = item as ItemStack;
            if ((stack != null)&removeChildConnectionsOfItemStack)
                foreach (var child in stack.Stack)
                    RemoveAllConnections(child);

            if (DataModel.Items.Contains(item))
            {
                //item is in main view
                DataModel.Items.Remove(item);
            }
            else
            {
                bool found = false;
                ItemStack parent = null;
                //maybe we find the item inside a stack
                foreach (var child in DataModel.Items)
                {
                    if (child is ItemStack)
                    {
                        foreach (var nestedChild in ((child as ItemStack).Stack))
                        {
                            if (item == nestedChild)
                            {
                                parent = child as ItemStack;
                                found = true;
                            }
                        }
                    }

                }
                // If the item was nested, its connections are already gone, so RipItemOutOfStack
                // restores none. The rip lifts the item to the top level, the next line removes
                // it, and a stack left with 0 or 1 children collapses.
                if (found)
                {
                    RipItemOutOfStack(parent, item);
                    DataModel.Items.Remove(item);
                }
            }

            // The item is also dropped from the dumped set, so it cannot be found there
            // afterwards.
            if (DataModel.DumbedItems.Contains(item))
                DataModel.DumbedItems.Remove(item);
        }

        /// <summary>
        /// Removes an item from a stack. Whether the item should continue to exist at its highest level is 
        /// dependant on the caller.
        /// </summary>
        /// <param name="stack"></param>
        /// <param name="item"></param>
        public void RipItemOutOfStack(ItemStack stack, ContentItem item)
        {
            // Connections are taken off before the move and put back afterwards, so the same
            // ItemConnection objects survive, with their GUIDs unchanged.
            var connectionList = RemoveAllConnections(item);
            stack.Stack.Remove(item);
            if (!DataModel.Items.Contains(item))
            {
                DataModel.Items.Add(item);
            }

            RestoreConnections(connectionList);

            // No stack is left holding fewer than two items. An empty stack is removed. With one
            // child, that child is lifted onto the board and the stack is removed.
            if (stack.Stack.Count == 0)
            {
                RemoveItem(stack, false);
            }
            else if (stack.Stack.Count == 1)
            {
                var last = stack.Stack[0];
                stack.Stack.Remove(last);
                // The last child is added before its stack is removed. RemoveItem(stack, false)
                // finds the stack at the top level, so it does not recurse back into this method.
                DataModel.Items.Add(last);
                RemoveItem(stack, false);
            }
        }

        /// <summary>
        /// Disintegrate a stack, placing all children back onto the pinboard
        /// </summary>
        /// <param name="stack">Stack to disintegrate</param>
        public void DisintegrateStack(ItemStack stack)
        {
            // The batch groups the removal and all re-adds into one undo step for the current
            // user.
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            RemoveItem(stack, false);
            // RemoveItem leaves stack.Stack untouched, so the children are still listed here after
            // the stack is gone.
            foreach (var child in stack.Stack)
                DataModel.Items.Add(child);
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        /// <summary>
        /// Create a stack with 2 items.  Note that if item is already in a stack then it cannot be added to another new one
        /// and the operation is skipped.
        /// </summary>
        /// <param name="item">First item in the stack</param>
        /// <param name="droppedItem">The item to add to item to create a stack</param>
        public void PileItems(ContentItem item, ContentItem droppedItem)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            // A dropped stack is never merged. The batch is still opened and closed, with nothing
            // in it.
            if (!(droppedItem is ItemStack))
            {
                if (item is ItemStack) //add item to a stack
                {
                    //The dragDrop loop frequently counts the same item several times by not removing the connections before the end
                    //of the drag drop. This is a dirty way to really do it but is bug proof.
                    if (GetItemStackByChild(droppedItem) != item as ItemStack)
                    {
                        var connectionList = RemoveAllConnections(droppedItem);
                        RemoveItem(droppedItem, true);
                        ((ItemStack)item).Stack.Add(droppedItem);
                        RestoreConnections(connectionList);
                    }
                }
                else if (GetItemStackByChild(item) != null) //adds item to a stack if droppeditem was part of a stack
                {
                    var itemStack = GetItemStackByChild(item);

                    var connectionList = RemoveAllConnections(droppedItem);
                    RemoveItem(droppedItem, true);
                    itemStack.Stack.Add(droppedItem);
                    RestoreConnections(connectionList);
                }
                else //create a new stack
                {
                    // Both lists are captured before RemoveItem, which would delete the
                    // connections. They are restored only after the new stack exists, so links to
                    // the now-nested items are kept.
                    var item1ConnectionList = RemoveAllConnections(item);
                    var item2ConnectionList = RemoveAllConnections(droppedItem);

                    RemoveItem(item, true);
                    RemoveItem(droppedItem, true);
                    
                    InternalAddStackItem(item, droppedItem);
                    RestoreConnections(item1ConnectionList);
                    RestoreConnections(item2ConnectionList);
                }
            }
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }        

        /// <summary>
        /// Create a stack with an arbitrary number of items
        /// </summary>
        /// <param name="items">The items to merge into a stack</param>
        /// <param name="colorId">The color to assign to the stack</param>
        public void PileItems(List<ContentItem> items, int colorId = 0)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
            var connectionList = new List<ItemConnection>();
            foreach (var item in items)
            {
                var removedConnections = RemoveAllConnections(item);
                connectionList.AddRange(removedConnections);
                RemoveItem(item, false);
            }
            // The stack keeps the order of the list, and the first item sets its size.
            var stack = InternalAddStackItem(items);
            stack.ColorID = colorId;
            RestoreConnections(connectionList);
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        /// <summary>
        /// Duplicates the items that are selected in the current view (with all their connections)
        /// </summary>
        /// <returns>The list of added items</returns>
        public List<ContentItem> DuplicateSelection(IEnumerable<ContentItem> selectedItems)
        {
            var originalCopyDictionary = new Dictionary<ContentItem, ContentItem>();
            var createdItems = new List<ContentItem>(); // First add the created stacks and items

            // This avoids enumerating the caller's sequence twice.
            var selectedItemsArray = selectedItems as ContentItem[] ?? selectedItems.ToArray();
            foreach (var selectedItem in selectedItemsArray)
            {
                var itemStack = selectedItem as ItemStack;
                if (itemStack == null)
                {
                    var duplicatedItem = Copy(selectedItem);
                    AddItem(duplicatedItem);
                    originalCopyDictionary.Add(selectedItem, duplicatedItem);
                    createdItems.Add(duplicatedItem);
                }
                else
                {
                    // The stack and each of its children are added to originalCopyDictionary
                    // inside DuplicateItemStack, so the connection copy below covers stack members
                    // too.
                    createdItems.Add(DuplicateItemStack(itemStack, false, originalCopyDictionary));
                }
            }
            foreach (var contentItem in createdItems)
            {
                // A copy keeps a parent only when the original's parent was also selected, matched
                // by GUID, and it is then pointed at that parent's copy. All other copies get no
                // parent.
                if (contentItem.Parent != null &&
                    selectedItemsArray.Any(item => item.GUID.Equals(contentItem.Parent.GUID)))
                {
                    contentItem.Parent =
                        originalCopyDictionary.First(pair => pair.Key.GUID.Equals(contentItem.Parent.GUID)).Value;
                }
                else
                {
                    contentItem.Parent = null;
                }
            }
            // Only connections between two duplicated originals are copied. Links to items outside
            // the selection are not.
            DuplicateRelatedConnections(originalCopyDictionary);
            return createdItems;
        }

        /// <summary>
        /// Creates a duplicate of the Stack and all its child items, the duplicated items will also get copies of the
        /// connections with the original items (if they exist) to replicate the group structure
        /// of the original item
        /// </summary>
        /// <param name="stack">The stack to duplicate</param>
        /// <returns></returns>
        public ItemStack DuplicateItemStack(ItemStack stack)
        {
            return DuplicateItemStack(stack, true, null);
        }

        /// <summary>
        /// Creates a duplicate of the Stack and all its child items. The duplicated items will also get copies of the
        /// connections with the original items (if they exist on the pinboard) to replicate the group structure
        /// of the original item.  Note that spatial structures are not replicated as this is dependant on where the user
        /// drops the duplicate single or stack.
        /// </summary>
        /// <param name="stack">The stack to duplicate</param>
        /// <returns>The newly created stack with the connections copied.</returns>
        private ItemStack DuplicateItemStack(ItemStack stack, bool duplicateConnections, 
            Dictionary<ContentItem, ContentItem> duplicatedItemsDictionary)
        {
            // Without duplicateConnections, the caller copies the connections later from this
            // dictionary, so the dictionary must be supplied.
            if (!duplicateConnections && duplicatedItemsDictionary == null)
            {
                throw new ArgumentNullException(nameof(duplicatedItemsDictionary),
                    "duplicatedItemsDictionary cannot be null if duplicateConnections is false");
            }

            // The dictionary maps the original objects to the copied objects, needed for later copying of connections
            var duplicatedObjectsDictionary = duplicateConnections 
                ? new Dictionary<ContentItem, ContentItem>()
                : duplicatedItemsDictionary;
            var duplicatedStack = stack.CloneAsEmptyStack();
            duplicatedStack.UpdateGUID();
            // The empty stack is added to the board before its children. Each child then goes in
            // through Stack.Add on a stack that is already present.
            AddItem(duplicatedStack);
            duplicatedObjectsDictionary.Add(stack, duplicatedStack);

            // Add all Items
            foreach (var childItem in stack.Stack)
            {
                var duplicatedChildItem = Copy(childItem);
                duplicatedStack.Stack.Add(duplicatedChildItem);
                duplicatedObjectsDictionary.Add(childItem, duplicatedChildItem);

                // Find corresponding new item for the peek item in the duplicated stack
                if (stack.PeekScale != null)
                {
                    // PeekScale points at a child by GUID, so it is pointed at the matching copy,
                    // keeping the scale in Item2.
                    if (childItem.GUID.Equals(stack.PeekScale.Item1))
                    {
                        duplicatedStack.PeekScale = new Tuple<Guid, double>(duplicatedChildItem.GUID, stack.PeekScale.Item2);
                    }
                }
            }

            // Now add the connections
            if (duplicateConnections)
            {
                DuplicateRelatedConnections(duplicatedObjectsDictionary);
            }

            return duplicatedStack;
        }

        /// <summary>
        /// Creates copies of all connections of the originals in the duplication
        /// </summary>
        /// <param name="originalCopyDictionary">List with a pair of original items (key) and its corresponding duplicated items (value)</param>
        private static void DuplicateRelatedConnections(Dictionary<ContentItem, ContentItem> originalCopyDictionary)
        {
            var deviceId = UserContext.CurrentDeviceUID;
            var copiedConnections = new HashSet<ItemConnection>();
            foreach (var pair in originalCopyDictionary)
            {
              
                var originalItem = pair.Key;
                var duplicatedItem = pair.Value;
                // Connections are read from and added to the active view model, not this instance.
                // The method is static.
                foreach (var connection in ViewModelManager.Instance.ActiveViewModel.GetAllConnectionsFrom(originalItem))
                {   //dont copy connections the original is target of
                    if (!copiedConnections.Add(connection))
                        continue;
                    if (connection.OriginGUID.Equals(originalItem.GUID))
                    {
                            // A connection is copied only when its other end was duplicated as
                            // well. The first matching pair is used.
                            foreach (var pair2 in originalCopyDictionary.Where(pair2 => connection.TargetGUID.Equals(pair2.Key.GUID)))
                            {
                                ViewModelManager.Instance.ActiveViewModel.AddConnection(duplicatedItem, pair2.Value);
                                break;
                            }
                    }
                    else if(connection.TargetGUID.Equals(originalItem.GUID))
                    {
                        foreach (var pair2 in originalCopyDictionary.Where(pair2 => connection.OriginGUID.Equals(pair2.Key.GUID)))
                        {
                            ViewModelManager.Instance.ActiveViewModel.AddConnection(pair2.Value, duplicatedItem);
                            break;
                        }
                     }
                }
            }
        }

        /// <summary>
        /// Get the stack the item is part of
        /// </summary>
        /// <param name="stackChild"> item to begin search for</param>
        /// <returns>If item is in a stack then return parent stack</returns>
        public ItemStack GetItemStackByChild(ContentItem stackChild)
        {
            return GetItemStackByChild(stackChild.GUID);
        }

        public ItemStack GetItemStackByChild(Guid stackChild)
        {
            foreach (var item in DataModel.Items)
            {
                var currentStack = item as ItemStack;
                if (currentStack != null)
                {
                    foreach (var child in currentStack.Stack)
                    {
                        if (child.GUID.Equals(stackChild))
                        {
                            return currentStack;
                        }
                    }
                }
                else
                {
                    // A GUID that matches a top-level non-stack item ends the search with null.
                    // Only one level of nesting is checked, and a stack's own GUID is never
                    // matched.
                    if (item.GUID.Equals(stackChild))
                    {
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces one item with a new one
        /// </summary>
        /// <param name="originalItem">Item to replace</param>
        /// <param name="newItem">Item to replace with</param>
        public void ReplaceItem(ContentItem originalItem, ContentItem newItem)
        {
            var connectionList = RemoveAllConnections(originalItem);
            // Children are captured before RemoveItem, which clears their Parent through
            // RemoveFromLogicalTree. Only top-level items are considered.
            var replacedItemChildren = DataModel.Items.Where(item => item.Parent?.GUID == originalItem.GUID).ToList();
            RemoveItem(originalItem, true);
            AddItem(newItem);

            //restore connections
            foreach (var itemConnection in connectionList)
            {
                // Each restored connection is a copy with a fresh GUID. Both ends are checked, so
                // a connection from the item to itself is redirected at both ends.
                var newItemConnection = new ItemConnection(itemConnection).UpdateGUID();
                if (newItemConnection.TargetGUID == originalItem.GUID)
                {
                    newItemConnection.TargetGUID = newItem.GUID;
                }
                if (newItemConnection.OriginGUID == originalItem.GUID)
                {
                    newItemConnection.OriginGUID = newItem.GUID;
                }
                DataModel.Connections.Add(newItemConnection);
            }

            foreach (var item in replacedItemChildren)
            {
                item.Parent = newItem;
            }
        }

        /// <summary>
        /// Sends the items to the background
        /// </summary>
        /// <param name="items"></param>
        public void ToBackground(IEnumerable<ContentItem> items)
        {
            // ToArray is needed because RemoveItem changes DataModel.Items, which may be the
            // sequence passed in.
            foreach (var contentItem in items.ToArray())
            {
                // The item's connections are removed, and for a stack so are its children's.
                // Nothing restores them on the way back to the foreground.
                RemoveItem(contentItem, true);
                BackgroundItems.Add(contentItem);
            }
        }

        /// <summary>
        /// Sends the items to the foreground
        /// </summary>
        /// <param name="item"></param>
        public void ToForeground(ContentItem item)
        {
            BackgroundItems.Remove(item);
            // AddItem raises OnItemsChanged, so a page is created for the item's position.
            AddItem(item);
        }

        /// <summary>
        /// Add a connected item from an origin to a given target
        /// </summary>
        /// <param name="origin">The origin item of the connection</param>
        /// <param name="target">The target item of the connection</param>
        public ItemConnection AddConnection(ContentItem origin, ContentItem target)
        {
            // A connection from an item to itself is refused, and null is returned.
            if (origin.Equals(target))
                return null;

            var newConnection = new ItemConnection(origin, target);
            DataModel.Connections.Add(newConnection);
            return newConnection;
        }

        /// <summary>
        /// Adds an existing connection item
        /// </summary>
        /// <param name="itemConnection"></param>
        public void AddConnection(ItemConnection itemConnection)
        {
            if (!itemConnection.OriginGUID.Equals(itemConnection.TargetGUID))
                DataModel.Connections.Add(itemConnection);
        }

        /// <summary>
        /// Restores the connections for a given ContentItem
        /// </summary>
        /// <param name="connections"></param>
        private void RestoreConnections(IEnumerable<ItemConnection> connections)
        {
            // The connections are added back as they are, with no check for duplicates or
            // self-connections.
            DataModel.Connections.AddRange(connections);
        }

        /// <summary>
        /// Removes the given connection (edge)
        /// </summary>
        public void RemoveConnection(ItemConnection connection)
        {
            DataModel.Connections.Remove(connection);
        }

        /// <summary>
        /// Removes a connection between the specified ContentItems from the pinboard.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="target"></param>
        public void RemoveConnectionBetween(ContentItem origin, ContentItem target)
        {
            // Matches are collected first, because removing inside the loop would change the
            // collection during enumeration. Only the origin-to-target direction is matched.
            var connectionList = new List<ItemConnection>();
            foreach (var connection in DataModel?.Connections)
            {
                if (connection.OriginGUID.Equals(origin.GUID))
                {
                    if (connection.TargetGUID.Equals(target.GUID))
                    {
                        connectionList.Add(connection);
                    }
                }
            }

            foreach (var connection in connectionList)
            {
                DataModel?.Connections?.Remove(connection);
            }
        }

        /// <summary>
        /// Sets all connections from and to the specified item (Stack or not) as active
        /// </summary>
        /// <param name="item"></param>
        public void SetAllConnectionsActive(ContentItem item)
        {
            // A stack's connections and those of its direct children are all covered.
            var items = new List<ContentItem> {item};
            var stack = item as ItemStack;
            if (stack != null)
            {
                foreach (var child in stack.Stack)
                {
                    items.Add(child);
                }
            }

            foreach (var connection in DataModel.Connections)
            {
                foreach (var i in items)
                {
                    if (connection.OriginGUID.Equals(i.GUID))
                    {
                        // A connection is activated only if its other end is found among the
                        // board, background or stack items. Dumped items are skipped.
                        if (GetContentItemByGUID(connection.TargetGUID, false) != null)
                            connection.Active = true;
                    }
                    else if (connection.TargetGUID.Equals(i.GUID) && (GetContentItemByGUID(connection.OriginGUID, false) != null))
                    {
                        connection.Active = true;
                    }
                }
            }
        }

        /// <summary>
        /// Sets all connections from and to the children of the specified stack as active if both connected items are in the stack
        /// </summary>
        /// <param name="stack"></param>
        public void SetAllConnectionsInGroupActive(ItemStack stack)
        {
            if (stack == null)
                return;

            foreach (var connection in DataModel.Connections)
            {
                if (ItemIsInStack(connection.OriginGUID, stack))
                {
                    var target = GetContentItemByGUID(connection.TargetGUID, false);

                    // Both ends must be children of this stack. Links leaving the group stay as
                    // they are.
                    if (target != null && stack.Stack.Contains(target))
                        connection.Active = true;
                }
                else if (ItemIsInStack(connection.TargetGUID, stack))
                {
                    var origin = GetContentItemByGUID(connection.OriginGUID, false);

                    if (origin != null && stack.Stack.Contains(origin))
                        connection.Active = true;
                }
            }
        }

        /// <summary>
        /// Checks whether an item is contained in a stack
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="stack"></param>
        /// <returns></returns>
        private bool ItemIsInStack(Guid guid, ItemStack stack)
        {
            foreach (var item in stack.Stack)
            {
                if (item.GUID.Equals(guid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sets all connections from and to the specified item (Stack or not) as inactive
        /// </summary>
        /// <param name="item"></param>
        public void SetAllConnectionsInactive(ContentItem item)
        {
            foreach (var connection in DataModel.Connections)
            {
                if (connection.OriginGUID.Equals(item.GUID) || connection.TargetGUID.Equals(item.GUID))
                {
                    connection.Active = false;
                }
            }
            var stack = item as ItemStack;
            if (stack == null)
                return;
            // This recurses into children, and into nested stacks, without checking the other end.
            foreach (var i in stack.Stack)
                SetAllConnectionsInactive(i);
        }

        /// <summary>
        /// Returns all connections from and to the specified item (Stack or not)
        /// </summary>
        public List<ItemConnection> GetAllConnectionsFrom(ContentItem item)
        {
            var connectionsFrom = new List<ItemConnection>();
            foreach (var connection in DataModel.Connections)
            {
                if (connection.OriginGUID.Equals(item.GUID) || connection.TargetGUID.Equals(item.GUID))
                {
                    connectionsFrom.Add(connection);
                }
            }

            return connectionsFrom;
        }

        /// <summary>
        /// Sets all connections from and to the children of the specified stack as inactive if both connected items are in the stack
        /// </summary>
        /// <param name="stack"></param>
        public void SetAllConnectionsInGroupInactive(ItemStack stack)
        {
            foreach (var connection in DataModel.Connections)
            {
                var target = GetContentItemByGUID(connection.TargetGUID, false);
                var origin = GetContentItemByGUID(connection.OriginGUID, false);
                // If an end is not found, the lookup gives null, Contains returns false and the
                // connection is left unchanged.
                if (stack.Stack.Contains(target) && stack.Stack.Contains(origin))
                {
                    connection.Active = false;
                }
            }
        }

        /// <summary>
        /// Remove all connections linked to the specified item. Further methods for restoring connections exist
        /// </summary>
        /// <param name="item">The item to remove the connections of</param>
        public List<ItemConnection> RemoveAllConnections(ContentItem item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // This is two passes so the collection is not changed while it is enumerated. The
            // returned list holds the same objects, so callers can restore them.
            var removedConnections = new List<ItemConnection>();
            foreach (var connection in DataModel.Connections)
            {
                if (connection.OriginGUID.Equals(item.GUID) || connection.TargetGUID.Equals(item.GUID))
                {
                    removedConnections.Add(connection);
                }
            }

            foreach (var connection in removedConnections)
            {
                DataModel.Connections.Remove(connection);
            }
            return removedConnections;
        }

        /// <summary>
        /// Removes the given ContentItem from all available items. Parents of the ContentItem and its children
        /// will be retained if replaceChildsParentWithItemsParent is true.
        /// </summary>
        /// <param name="itemToRemove"></param>
        /// <param name="replaceChildsParentWithItemsParent"></param>
        private void RemoveFromLogicalTree(ContentItem itemToRemove, bool replaceChildsParentWithItemsParent)
        {
            // Only top-level items and one level of stack children are updated.
            foreach (var item in DataModel.Items)
            {
                if (item.Parent == itemToRemove)
                    item.Parent = replaceChildsParentWithItemsParent ? itemToRemove.Parent : null;

                var stack = item as ItemStack;
                if (stack != null)
                {
                    foreach (var subItem in stack.Stack)
                    {
                        if (subItem.Parent == itemToRemove)
                            subItem.Parent = replaceChildsParentWithItemsParent ? itemToRemove.Parent : null;
                    }
                }
            }
            // This is cleared last, because the loop above may still read itemToRemove.Parent as
            // the replacement parent.
            itemToRemove.Parent = null;
        }

        /// <summary>
        /// Returns the ContentItem with the given GUID
        /// 
        /// Will additionally include items that are in the sets of dumped items, background items, or inside of stacks
        /// in the search
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="includeDumpedItemsInSearch"></param>
        /// <param name="includeStackItems"></param>
        /// <returns></returns>
        public ContentItem GetContentItemByGUID(Guid guid, bool includeDumpedItemsInSearch = true, bool includeStackItems = true)
        {
            // The search order is board, then background, then dumped items. BackgroundItems is
            // read only when the board has no match, and it throws ArgumentNullException there if
            // it is null.
            var foundItem =
                GetContentItemByGUID(guid, DataModel.Items, includeStackItems) ??
                GetContentItemByGUID(guid, BackgroundItems, includeStackItems);
            if (foundItem == null && includeDumpedItemsInSearch)
                foundItem = GetContentItemByGUID(guid, DataModel.DumbedItems, includeStackItems);

            return foundItem;
        }

        /// <summary>
        /// Will find the item in a list of ContentItems. Will additionally include items that are
        /// inside of stacks in the search.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="list"></param>
        /// <param name="includeStackItems"></param>
        /// <returns></returns>
        private ContentItem GetContentItemByGUID(Guid guid,
            ObservableCollection<ContentItem> list, bool includeStackItems = true)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            // If the list is a ContentItemCollection, then it contains logic that allows easier searching
            // (which is already implemented there, not to have to reimplement it here)
            if (list is ContentItemCollection)
            {
                // The collection's own GetByGUID is used, so the recursion below runs only for
                // other collection types.
                return ((ContentItemCollection) list).GetByGUID(guid, includeStackItems);
            }

            foreach (var item in list)
            {
                // A stack's own GUID is checked before its children.
                if (item.GUID == guid)
                    return item;

                if (includeStackItems && item is ItemStack)
                {
                    var foundItem = GetContentItemByGUID(guid, (item as ItemStack).Stack, true);
                    if (foundItem != null)
                        return foundItem;
                }
            }
            return null;
        }

        /// <summary>
        /// If item is in a stack return true
        /// </summary>
        /// <param name="itemToSearchFor"></param>
        public bool IsItemInAStack(ContentItem itemToSearchFor)
        {
                // Top-level items and unknown items both give false.
                return GetItemStackByChild(itemToSearchFor) != null;
        }

        /// <summary>
        /// Creates a new TextItem with specified text and time
        /// </summary>
        /// <param name="message"></param>
        /// <param name="time"></param>
        /// <param name="center"></param>
        /// <returns></returns>
        public static TextItem CreateTextItem(string message, DateTime time, Point center)
        {
            // The position is set to the given point unchanged, and the item is not added to the
            // board.
            var textItem = new TextItem(message)
            {
                Time = time,
                Position = center
            };

            return textItem;
        }

        /// <summary>
        /// Clears the pages update the PageManager
        /// </summary>
        public void ResetPages()
        {
            PageManagerVM.Pages.Clear();
            UpdatePageManager(DataModel.Items);
        }

        /// <summary>
        /// Returns a list of children of the specified parent
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public List<ContentItem> GetLogicalChildrenOf(ContentItem parent)
        {
            return DataModel.GetLogicalChildrenOf(parent);
        }
        
        /// <summary>
        /// Adds the user if they are not registered. This counts a new user that interacts with the canvas dynamically.
        /// </summary>
        /// <param name="user"></param>
        private void AddUserIfNotRegistered(InteractingUser user)
        {
            // Uniqueness relies on InteractingUser equality, so Users counts distinct users, not
            // changes.
            if(!_users.Contains(user))
            {
                _users.Add(user);
            }
        }

        /// <summary>
        /// Fires when the DataModels ItemCollection changes. This occurs if new ContentItems are added or the
        /// sizes of the ContentItems within it changes.
        ///
        /// If new ContentItems are added, then they are tagged with PageModels. These PageModels will be visible
        /// to the PageManager and added so that it can contain them and Page View can feature all the created
        /// pages.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change counts the current user, removals included. Only added items affect
            // pages.
            AddUserIfNotRegistered(UserContext.CurrentUser);
            // Useful for saving or UI changes if a user interacts with the board.
            // No relevance within the model at the moment though.
            if (e.NewItems != null && e.NewItems.Count > 0) {
                UpdatePageManager(e.NewItems);
            }
        }

        // Adds relevant pages to PageManager if ContentItems get added to the pinboard
        // Will safely ignore items that are no ContentItems.
        private void UpdatePageManager(IList newItems)
        {
            foreach (var newItem in newItems)
            {
                var newContentItem = newItem as ContentItem;
                if (newContentItem != null)
                {
                    // Only the top-left corner picks a page, so an item spanning several pages
                    // creates only one. Pages are never removed here, and ResetPages rebuilds
                    // them.
                    PageManagerVM.GetOrCreatePageAt(newContentItem.Bounds.TopLeft);
                }
            }
        }

        // Returns all items within the list that are on the page as specified by the provided pageX and pageY
        private List<ContentItem> GetContentItemsOnPage(IEnumerable<ContentItem> itemList, int pageX, int pageY)
        {
            var pageBounds = PageManagerVM.GetPageBoundsAt(pageX, pageY);
            // Rect.IntersectsWith counts shared edges as intersecting, so an item touching a page
            // border is listed on both pages.
            return itemList.Where(item => pageBounds.IntersectsWith(item.Bounds)).ToList();
        }
    }
}
