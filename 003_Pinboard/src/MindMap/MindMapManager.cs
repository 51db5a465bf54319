using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.MindMap.View;
using Pinboard.View;
using System.Collections.Generic;

namespace Pinboard.MindMap
{
    /// <summary>
    /// Keeps ContentItem parent links, viewer container nodes, connectors and tree layout in step
    /// for mind maps on the wall. SetupMindMapManager must run before any handler fires.
    /// </summary>
    public class MindMapManager : Singleton<MindMapManager>, IDisposable
    {
        private const double FirstChildOffset = 60d;
        private const double RootMindMapBorderWidth = 18d;
        private const double FirstChildMindMapBorderWidth = 12d;


        /// <summary>
        /// Resets / Sets up the MindMapManager, must be called before the MindMapManager can be used.
        /// </summary>
        /// <param name="contentItemPointHitTest">Delegate needed to find the correct parent while transformation of a child is in progress</param>
        /// <param name="contentItemGeometryHitTest">Delegate needed to find the correct insert position when a item gets dragged </param>
        /// <param name="getViewerContainer">Delegate needed to find viewer container for given content item</param>
        /// <param name="mindMapCanvas">the MindMapCanvas needed to insert DebugLines</param>
        /// <param name="wall">the WallView needed to get ModeMediator and to register handler for TransformationRoutedEvents</param>
        public void SetupMindMapManager(Func<ContentItem, Point, ContentItem> contentItemPointHitTest, Func<ContentItem, Geometry, ContentItem> contentItemGeometryHitTest, Func<ContentItem, ViewerContainer> getViewerContainer, MindMapTwineCanvas mindMapCanvas, WallView wall)
        {
            ContentItemPointHitTest = contentItemPointHitTest;
            ContentItemGeometryHitTest = contentItemGeometryHitTest;
            GetViewerContainer = getViewerContainer;
            MindMapCanvas = mindMapCanvas;
            Wall = wall;

            Wall.AddHandler(MetaContainerTransformationRoutedEvents.TransformationCompletedEvent, new RoutedEventHandler(OnMetaContainerTransformationCompleted));
            Wall.AddHandler(MetaContainerTransformationRoutedEvents.TransformationChangedEvent, new RoutedEventHandler(OnMetaContainerTransformationChanged));
            Wire(ViewModelManager.Instance.ActiveDataModel);
        }

        public Func<ContentItem, Point, ContentItem> ContentItemPointHitTest { get; set; }
        public Func<ContentItem, Geometry, ContentItem> ContentItemGeometryHitTest { get; set; }
        public Func<ContentItem, ViewerContainer> GetViewerContainer { get; set; }

        public MindMapTwineCanvas MindMapCanvas { get; set; }
        public WallView Wall { get; set; }


        /// <summary>
        /// Dispose method for the MindMapManager, which removes all registered handlers
        /// </summary>
        public void Dispose()
        {
            // Unwire uses the current active data model. Items of a model that was active at Wire
            // time but has since been replaced keep their handlers.
            Unwire(ViewModelManager.Instance.ActiveDataModel);

            ObservedContainers.CollectionChanged -= OnObservedViewerCollectionChanged;
            // A fresh delegate still removes the handler, because delegates compare equal by
            // target and method.
            this.Wall.RemoveHandler(MetaContainerTransformationRoutedEvents.TransformationCompletedEvent, new RoutedEventHandler(OnMetaContainerTransformationCompleted));
            this.Wall.RemoveHandler(MetaContainerTransformationRoutedEvents.TransformationChangedEvent, new RoutedEventHandler(OnMetaContainerTransformationChanged));

            Wall = null;
            ContentItemPointHitTest = null;
            ContentItemGeometryHitTest = null;
            GetViewerContainer = null;
            MindMapCanvas = null;
        }


        #region ObservedViewer...


        /// <summary>
        /// Whenever the observed collection changes, its new items will be registered for property changes (to update the graph layout)
        /// and its old items will be unregistered from property changes
        /// </summary>
        private void OnObservedViewerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A duplicated mind map card that already has a parent gets its node link and
            // connector built here.
            if (e.NewItems != null)
                foreach (object item in e.NewItems) {
                    if (item is ViewerContainer container) {
                        // if the container represents a mind map item -> rebuild the mind map nodes because it was duplicated
                        if (container.Item?.SemanticType == SemanticTypes.Mindmap)
                            if (container.Item?.Parent != null)
                                RebuildMindMapNodes(new List<ContentItem>() { container.Item });

                        container.PropertyChanged += OnObservedViewerPropertyChanged;
                    }
                }
            if (e.OldItems != null)
                foreach (object item in e.OldItems)
                    if (item is ViewerContainer container)
                        container.PropertyChanged -= OnObservedViewerPropertyChanged;
        }


        /// <summary>
        /// Whenever a property changes on one of the observed viewer container:
        /// the mind map layout gets updated if necessary
        /// </summary>
        private void OnObservedViewerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is ViewerContainer container))
                return;

            if (e.PropertyName == "LeftChildNodesCollapsed" || e.PropertyName == "RightChildNodesCollapsed")
                UpdateMindMapLayout(container);

            // Outside a manipulation PreviousPosition follows Position. A later drag then starts
            // its delta from the current spot instead of a stale one.
            if (e.PropertyName == "Position" && !container.IsBeingManipulated)
                container.PreviousPosition = container.Position;
        }


        #endregion


        #region HandleTransformation...


        /// <summary>
        /// Whenever a transformation is in progress: give feedback to user via opacity, if something has to be inserted in the structure
        /// </summary>
        private void OnMetaContainerTransformationChanged(object sender, RoutedEventArgs e)
        {
            if (!(e is TransformationRoutedEventArgs args) ||
                !(args.TransformedContainers.FirstOrDefault() is ViewerContainer container) ||
                container.Item.IsShape ||
                SemanticTypes.IsLandmarkItem(container.Item))
                return;

            foreach (ViewerContainer viewerContainer in args.TransformedContainers.OfType<ViewerContainer>())
            {
                // Hidden children must be shifted before the layout runs, so the layout sees them
                // at the parent's new place. The layout is partial to keep dragging cheap.
                UpdateChildPositions(viewerContainer);
                UpdateMindMapLayout(viewerContainer, true);
            }

            // Hover feedback is given only for the same single, ungrouped drag that the completed
            // handler would turn into a drop.
            if (args.TransformedContainers.Count != 1 || Wall.GroupManager.IsInExistingGroup(container.Item))
                return;

            Point point = container.Item.Position;

            // InteractionPoint is relative to the original source. It is translated into content
            // space so the pointer, not the card centre, picks the parent.
            if (args.InteractionPoint != null)
                point = ((FrameworkElement)args.OriginalSource).TranslatePoint(args.InteractionPoint.Value, Wall.uxContentSpace);

            // 0.7 shows that releasing here would attach the card to the hit item. The completed
            // handler always restores 1.
            if (ContentItemPointHitTest(container.Item, point) != null)
                container.Opacity = 0.7;
            else
                container.Opacity = 1;
        }


        /// <summary>
        /// Updates the actual position of invisible child nodes when the position of their parent changes
        /// </summary>
        private void UpdateChildPositions(IMindMapNode container)
        {
            if (container.ParentNode == null)
            {
                foreach (IMindMapNode child in container.ChildNodes)
                {
                    // Only invisible children are shifted by the root's movement here. Visible
                    // ones are left to the layout update that the caller runs next.
                    if (!child.IsNodeVisible)
                        child.Position += container.Position - container.PreviousPosition;
                }
            }

            // Storing the position after every change keeps the delta incremental. A move from
            // (100,100) to (130,90) shifts the hidden children by (30,-10) once, not again on the
            // next event.
            container.PreviousPosition = container.Position;
        }


        /// <summary>
        /// Whenver a transformation is completed: Handle the new parent-child relation that emerged due to the transformation.
        /// Detects if the transformation resembles a drop-of-single-child: if so, the child's content item's parent property is set.
        /// Triggers the UpdateMindMapLayout method if necessary.
        /// </summary>
        void OnMetaContainerTransformationCompleted(object sender, RoutedEventArgs e)
        {
            if (!(e is TransformationRoutedEventArgs args) ||
                args.TransformedContainers.Count != 1 ||
                !(args.TransformedContainers.First() is ViewerContainer container) ||
                Wall.GroupManager.IsInExistingGroup(container.Item) ||
                container.Item.IsShape || SemanticTypes.IsLandmarkItem(container.Item))
                return;

            container.Opacity = 1;

            Point point = container.Item.Position;

            if (args.InteractionPoint != null)
                point = ((FrameworkElement)args.OriginalSource).TranslatePoint(args.InteractionPoint.Value, Wall.uxContentSpace);

            var parent = ContentItemPointHitTest(container.Item, point);

            // the container was dropped outside of any item or just moved below its current parent
            if (parent == null || container.Item.Parent?.GUID == parent.GUID)
            {
                if (SemanticTypes.IsMindmapItem(container.Item))
                    UpdateMindMapLayout(container);
                return;
            }

            // The semantic type is set before Parent because OnContentItemPropertyChanged ignores
            // changes on items that aren't Mindmap.
            container.Item.SemanticType = SemanticTypes.Mindmap;
            container.Item.Parent = parent;

            AddToMindMap(container.Item, container.Item.Parent);
            UpdateMindMapLayout(GetViewerContainer(container.Item));
        }


        #endregion


        #region ItemCollectionHandling


        /// <summary>
        /// Wires current items (event-handler) and resets mind map properties for all ViewerContainer
        /// </summary>
        public void Wire(ItemCollection activeItems)
        {
            // init mind map and register handler
            foreach (ContentItem item in activeItems.Items)
            {
                // Existing children are re-linked without placement so their stored positions
                // stay.
                if (item.SemanticType == SemanticTypes.Mindmap && item.Parent != null)
                    AddToMindMap(item, item.Parent, false);

                item.PropertyChanged += OnContentItemPropertyChanged;
            }
            activeItems.Items.CollectionChanged += OnContentItemCollectionChanged;

            // register to property changes of viewer
            foreach (ViewerContainer container in ObservedContainers.OfType<ViewerContainer>())
            {
                // initial position update of previous position to avoid initial size jump when child node gets added
                container.PreviousPosition = container.Position;
                container.PropertyChanged += OnObservedViewerPropertyChanged;
            }
            ObservedContainers.CollectionChanged += OnObservedViewerCollectionChanged;
        }


        /// <summary>
        /// Removes handler from any old items
        /// </summary>
        public void Unwire(ItemCollection oldItems)
        {
            oldItems.Items.CollectionChanged -= OnContentItemCollectionChanged;

            foreach (ContentItem item in oldItems.Items)
                item.PropertyChanged -= OnContentItemPropertyChanged;

            ObservedContainers.CollectionChanged -= OnObservedViewerCollectionChanged;
            foreach (ViewerContainer container in ObservedContainers.OfType<ViewerContainer>())
                container.PropertyChanged -= OnObservedViewerPropertyChanged;
        }


        /// <summary>
        /// Listens to changes in the itemcollection and establishes event-handler for new items, if not already set.
        /// Remove containers from the mind map as soon as they get deleted
        /// </summary>
        void OnContentItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Reordering doesn't change the tree.
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no item lists, so the whole active data model is wired again.
                    Unwire(ViewModelManager.Instance.ActiveDataModel);
                    Wire(ViewModelManager.Instance.ActiveDataModel);
                    break;
                default:
                    if (e.NewItems != null)
                        foreach (object obj in e.NewItems)
                            if (obj is ContentItem item)
                                item.PropertyChanged += OnContentItemPropertyChanged;

                    if (e.OldItems != null)
                        foreach (object obj in e.OldItems)
                            if (obj is ContentItem item)
                            {
                                item.PropertyChanged -= OnContentItemPropertyChanged;

                                // if SemanticType is Mindmap -> remove from mind map
                                if (item.SemanticType == SemanticTypes.Mindmap)
                                {
                                    // Without a viewer there is nothing on the canvas to remove.
                                    ViewerContainer container = this.GetViewerContainer(item);
                                    if (container != null)
                                        RemoveContainerFromMindMap(container);
                                }
                            }
                    break;
            }
        }


        /// <summary>
        /// Whenever one of the relevant properties (semantic type, parent) of a content item changes,
        /// the mind map and container needs to be updated accordingly.
        /// </summary>
        private void OnContentItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ContentItem contentItem;
            if (!(sender is ContentItem))
                return;

            contentItem = (ContentItem)sender;

            // if the semantic type was removed -> remove the container from the mind map
            if (e.PropertyName.Equals("SemanticType") && contentItem.SemanticType != SemanticTypes.Mindmap)
            {
                RemoveContainerFromMindMap(this.GetViewerContainer(contentItem));
            }

            // only handle mind map items
            if (contentItem.SemanticType != SemanticTypes.Mindmap)
                return;

            switch (e.PropertyName)
            {
                case "SemanticType":
                case "Parent":
                    // The item's own Parent is already null, so the former parent is found by
                    // searching every observed container's ChildNodes for this item's GUID.
                    if (contentItem.Parent == null)
                    {
                        // item was removed from wall - or parent item was removed from wall
                        ViewerContainer parentItem =
                            (ObservedContainers.FirstOrDefault(container =>
                                container is ViewerContainer viewerContainer &&
                                viewerContainer.ChildNodes.Any(child =>
                                    child is ViewerContainer childContainer &&
                                    childContainer.Item.GUID.Equals(contentItem.GUID)))) as ViewerContainer;
                        parentItem?.ChildNodes.Remove(GetViewerContainer(contentItem));

                        // Children are kept attached to this node so the subtree survives. The
                        // former parent is then laid out again; a null parentItem makes that a
                        // no-op.
                        this.RemoveContainerFromMindMap(GetViewerContainer(contentItem), false);
                        UpdateMindMapLayout(parentItem);
                    }
                    else 
                    // something (most likely DataModelManager.ApplyDataModelTo) triggered the removal,
                    // so the new item needs to be added to tree again with its new parent
                    {
                        // to remove parent, possibily to remove old connector
                        this.RebuildMindMapNodes(new List<ContentItem>() { contentItem });
                    }
                    return;
                // Width and ScaleFactor change a card's size and so its spacing. Every other
                // property is ignored.
                case "Width":
                case "ScaleFactor":
                    break;
                default:
                    return;
            }
            UpdateMindMapLayout(GetViewerContainer(contentItem));
        }


        #endregion


        #region MindMapMethods


        /// <summary>
        /// Will add a child (or a tree) to a given container.
        /// Checks if the child is placed on the left/right of its parent and initial sets its position to the left/right.
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="place"></param>
        private void AddToMindMap(ContentItem child, ContentItem parent, bool place = true)
        {
            // A parent that isn't a mind map item leaves the child untouched.
            if (parent == null || !SemanticTypes.IsMindmapItem(parent))
                return;

            ViewerContainer container = GetViewerContainer(parent);

            child.SemanticType = SemanticTypes.Mindmap;
            child.Parent = parent;

            // if the parent is root-node, set the position of the child to the left or right of it
            // check if child is on left or right and set initial position as well
            if (parent.Parent == null && place)
            {
                // A child at exactly the parent's X counts as right.
                bool left = child.Position.X < parent.Position.X;
                // The child is placed one half-width of each card plus both border widths and
                // FirstChildOffset away from the parent's centre. With a parent 200 wide and a
                // child 100 wide that is 100 + 50 + 18 + 12 + 60 = 240, negated when the child
                // lies to the left.
                double horizontalOffset =
                    (parent.Bounds.Width / 2 + child.Bounds.Width / 2
                        + RootMindMapBorderWidth + FirstChildMindMapBorderWidth + FirstChildOffset) * (left ? -1 : 1);
                child.Position = parent.Position + new Vector(horizontalOffset, 0);

                // The side the child landed on is expanded so the new child is visible.
                if (left)
                    container.LeftChildNodesCollapsed = false;
                else
                    container.RightChildNodesCollapsed = false;

                ContentItem hitItem =
                    this.ContentItemGeometryHitTest(child, new RectangleGeometry(child.Bounds));

                // As long as the child overlaps a sibling (an item with the same parent),
                // it is moved below that sibling.
                while (hitItem?.Parent?.GUID.Equals(child.Parent.GUID) ?? false)
                {
                    // Position is the card centre, so this puts the child's top edge 20 below the
                    // overlapped sibling. With a sibling bottom of 300 and a child height of 80, Y
                    // becomes 360 and the top edge 320.
                    child.Position = new Point(child.Position.X, hitItem.Bounds.Bottom + 20 + child.Bounds.Height / 2d);
                    hitItem = this.ContentItemGeometryHitTest(child, new RectangleGeometry(child.Bounds));
                }
            }
            else if (place) // place child below all existing childs of parent
            {
                // With no existing children the position is left unchanged. Otherwise the child
                // goes 1 below the lowest child's centre and the layout spaces it out.
                IMindMapNode lowestChild = container.ChildNodes.OrderByDescending(existingChild => existingChild.Position.Y).FirstOrDefault();
                if (lowestChild?.Position.Y is double bottomEnd)
                    child.Position = new Point(child.Position.X, bottomEnd + 1);

                container.LeftChildNodesCollapsed = container.RightChildNodesCollapsed = false;
            }



            this.RebuildMindMapNodes(new List<ContentItem>() { child });
        }
        

        /// <summary>
        /// Removes a given container from the mind map, also removes all child containers
        /// if removeChilds is set, as well as the mind map connectors created by/between
        /// the container.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="removeChildren"></param>
        private void RemoveContainerFromMindMap(MetaContainer container, bool removeChildren = true)
        {
            if (container is IMindMapNode mindMapNode)
            {
                if (removeChildren)
                {
                    // The loop runs from the end so it still holds if clearing a child shrinks
                    // ChildNodes during the pass. Clearing SemanticType first sends each child
                    // through OnContentItemPropertyChanged, which removes its own subtree.
                    for (int i = mindMapNode.ChildNodes.Count - 1; i >= 0; i--)
                    {
                        if (mindMapNode.ChildNodes[i] is ViewerContainer child)
                        {
                            child.Item.SemanticType = null;
                            child.Item.Parent = null;
                        }
                    }
                }

                this.MindMapCanvas.Remove(container);
                // The connectors are removed before ParentNode is cleared.
                mindMapNode.ParentNode = null;
            }
        }


        /// <summary>
        /// Main method of this class, reconstructs the mind map.
        /// Creates a child/parent relationship between a given item and its parent -> this should contain 
        /// all relevant calls (the methods called by this method should rarely be called by themselves)
        /// </summary>
        /// <param name="newItemsThatHaveContainers"></param>
        private void RebuildMindMapNodes(IEnumerable<ContentItem> newItemsThatHaveContainers)
        {
            IMindMapNode updatedSubTreeItem = null;
            // update mind map by recreating mind map node nodes
            // needed for setting/removing new parent
            // (in case of user transformation parent is already updated)
            foreach (ContentItem contentItem in newItemsThatHaveContainers)
            {
                    IEnumerable<ContentItem> containerItems = null;
                    // For a stack every card in it is linked to the parent. Only the last linked
                    // container is laid out, and empty input lays out nothing.
                    if (contentItem is ItemStack stack)
                        containerItems = stack.Stack;
                    else
                        containerItems = new List<ContentItem>() { contentItem };

                    foreach (ContentItem containerItem in containerItems)
                {
                    var container = GetViewerContainer(containerItem);
                    if (container != null)
                    {
                        if (SemanticTypes.IsMindmapItem(containerItem))
                        {
                            if (containerItem.Parent != null &&
                                SemanticTypes.IsMindmapItem(containerItem.Parent))
                            {
                                MetaContainer parentContainer = GetViewerContainer(containerItem.Parent);
                                // A parent container that isn't an IMindMapNode sets ParentNode to
                                // null.
                                container.ParentNode = parentContainer as IMindMapNode;


                                if (parentContainer is IMindMapNode)
                                {
                                    MindMapCanvas.Add(parentContainer, container);
                                }
                                 updatedSubTreeItem = container;
                            }
                        }

                    }
                }
            }
            // The parent is given here, to avoid a reference to the updated node model item. This would 
            // need to be externally updated.
            UpdateMindMapLayout(updatedSubTreeItem);
        }


        /// <summary>
        /// Updates the layout of the tree / mind map structure, this method is key, as it
        /// triggers the actual tree layout generation and the arrangement of nodes.
        /// To save computation time the form-based flag can be set to partial 
        /// </summary>
        /// <param name="anyNode"></param>
        /// <param name="partial"></param>
        private static void UpdateMindMapLayout(IMindMapNode anyNode, bool partial = false)
        {
            // A null node is a no-op, so callers may pass unresolved containers.
            if (anyNode != null)
            {
                var algo = new WalserMaierTreeLayoutAlgorithm();

                // Checks if the node is first level (i.e. child of a root node)
                // If parent of the node is set to null, no alignment
                bool right = true;
                var firstLevel = anyNode.FindFirstLevel();
                if (firstLevel != null)
                {
                    // The whole branch is laid out on the side its first-level node sits on
                    // relative to the root. With partial set, only the subtree from anyNode is
                    // laid out.
                    right = firstLevel.IsRightOf(firstLevel.ParentNode);
                    algo.GenerateLayout(partial ? anyNode : firstLevel, right, partial);
                }
                else
                {
                    // Drilling down
                    foreach (IMindMapNode child in anyNode.ChildNodes)
                    {
                        right = child.IsRightOf(child.ParentNode);
                        algo.GenerateLayout(child, right, partial);
                    }
                }
            }
        }


        #endregion

        public ObservableCollection<MetaContainer> ObservedContainers { get; } = new ObservableCollection<MetaContainer>();
    }


    public class MindMapNodeProperties : BindableObject
    {
        /// <summary>
        /// This is static and mutable. Changing it affects only instances created afterwards.
        /// </summary>
        public static double DEFAULT_VERTICAL_MARGIN = 15;

        private double _verticalMargin;
        private int _level;
        private double _requiredVerticalSpace = -1;


        public MindMapNodeProperties()
        {
            this.VerticalMargin = DEFAULT_VERTICAL_MARGIN;
        }

        public double VerticalMargin
        {
            get { return _verticalMargin; }
            set { _verticalMargin = value; OnPropertyChanged("VerticalMargin"); }
        }
        public double RequiredSpaceY
        {
            get { return _requiredVerticalSpace; }
            set { _requiredVerticalSpace = value; OnPropertyChanged("RequiredSpaceY"); }
        }
        public int Level
        {
            get { return _level; }
            set { _level = value; OnPropertyChanged("Level"); }
        }
    }
}
