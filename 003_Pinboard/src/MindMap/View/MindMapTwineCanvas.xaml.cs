/*
 * Draws the parent-to-child connections of a mind map and lets users restyle or remove them by
 * touch. Add creates one MindMapEdge per child container, binds its colour, thickness, dash and
 * arrowheads to the child's item, and keeps it in a child-keyed map used by Remove,
 * GetEdgeByChild, GetCrossedConnections and Clear. Touching an edge opens an arrowhead menu or a
 * style menu in ContextMenuPanel, at most one per user; opening starts that user's history batch
 * and collapsing ends it. Menu events write the item's ParentEdge properties, which the bindings
 * carry back to the edge.
 */
using InputFramework.MultiUserControls.Ink;
using InputFramework.WPFDevices;
using Pinboard.DataModel;
using Pinboard.MindMap.Twine;
using Pinboard.Undo;
using Pinboard.Converter;
using Pinboard.Utilities;
using Pinboard.View;
using Pinboard.View.Connect;
using Pinboard.View.ContextMenu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Pinboard.MindMap.View
{
    /// <summary>
    /// Interaction logic for MindMapTwineCanvas.xaml
    /// </summary>
    public partial class MindMapTwineCanvas : UserControl
    {
        /// <summary>
        /// Keyed by child container, so each child has at most one incoming edge; Add enforces this
        /// by removing any old edge first.
        /// </summary>
        private Dictionary<MetaContainer, MindMapEdge> _childToEdgeMap = new Dictionary<MetaContainer, MindMapEdge>();
        /// <summary>
        /// The menu each user currently has open; a history batch is begun for the user just before
        /// an entry is added here and ended when it is removed.
        /// </summary>
        private Dictionary<InteractingUser, IConnectionHandle> _openConnectionMenus = new Dictionary<InteractingUser, IConnectionHandle>();
        /// <summary>
        /// Set while Clear runs so that menus collapsing during it leave _openConnectionMenus and
        /// the history batches to Clear.
        /// </summary>
        private bool _clearIsRunning;

        public MindMapTwineCanvas()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// These converters are static, so one instance of each serves the bindings of every edge
        /// on every canvas.
        /// </summary>
        private static readonly ConnectionColorSchemeIdToBrushConverter _conColorToBrush =
           new ConnectionColorSchemeIdToBrushConverter();

        private static readonly ConnectionStyleIdToStrokeThicknessConverter _conStyleToThickness =
           new ConnectionStyleIdToStrokeThicknessConverter();

        private static readonly ConnectionDashStyleIdToStrokeDashStyleConverter _conDashStyleToDash =
           new ConnectionDashStyleIdToStrokeDashStyleConverter();

        private static readonly ConnectionStyleIdToArrowHeadSizeConverter _conStyleToArrowHead =
           new ConnectionStyleIdToArrowHeadSizeConverter();

        private static readonly ArrowHeadStringToPathGeometryConverter _arrowHeadToGeometry =
                  new ArrowHeadStringToPathGeometryConverter();

        /// <summary>
        /// Hosts the connection menus; touch points and edge ends are measured in its coordinates,
        /// so it must be set before an edge is touched.
        /// </summary>
        public static readonly DependencyProperty ContextMenuPanelProperty =
            DependencyProperty.Register("ContextMenuPanel", typeof(Panel), typeof(MindMapTwineCanvas), new UIPropertyMetadata(null));

        public Panel ContextMenuPanel
        {
            get { return (Panel)GetValue(ContextMenuPanelProperty); }
            set { SetValue(ContextMenuPanelProperty, value); }
        }
        
        public Func<ContentItem, ViewerContainer> GetViewerContainer { get; set; }

        public void Add(MetaContainer parent, MetaContainer child)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (child == null)
                throw new ArgumentNullException("child");

            // The edge runs from the parent container to the child container and takes its look
            // from the child's ParentEdge properties.
            var newEdge = new MindMapEdge(this);
            newEdge.Start = parent;
            newEdge.End = child;

            if (child.MetaViewer != null)
                newEdge.DataContext = child.MetaViewer.Item;

            // Each binding starts at the child container and follows the MetaViewer.Item path, so
            // a replaced viewer or item is picked up when change notification is raised.
            var bindCol = new Binding("MetaViewer.Item.ParentEdgeColorID")
            {
                Source    = child,
                Converter = _conColorToBrush
            };
            newEdge.SetBinding(MindMapEdge.StrokeProperty, bindCol);

            var bindStyle = new Binding("MetaViewer.Item.ParentEdgeStyleID")
            {
                Source    = child,
                Converter = _conStyleToThickness
            };
            newEdge.SetBinding(MindMapEdge.StrokeThicknessProperty, bindStyle);

            // The same style ID drives both stroke thickness and arrowhead size, through different
            // converters.
            var bindArrow = new Binding("MetaViewer.Item.ParentEdgeStyleID")
            {
                Source    = child,
                Converter = _conStyleToArrowHead
            };
            newEdge.SetBinding(MindMapEdge.ArrowHeadSizeProperty, bindArrow);

            var bindDash = new Binding("MetaViewer.Item.ParentEdgeDashStyleID")
            {
                Source    = child,
                Converter = _conDashStyleToDash
            };
            newEdge.SetBinding(MindMapEdge.DashStyleProperty, bindDash);

            var bindIconOrigin = new Binding("MetaViewer.Item.ParentEdgeOriginIcon")
            {
                Source    = child,
                Converter = _arrowHeadToGeometry
            };
            newEdge.SetBinding(MindMapEdge.StartArrowProperty, bindIconOrigin);

            var bindIconTarget = new Binding("MetaViewer.Item.ParentEdgeTargetIcon")
            {
                Source    = child,
                Converter = _arrowHeadToGeometry
            };
            newEdge.SetBinding(MindMapEdge.EndArrowProperty, bindIconTarget);

            newEdge.TouchDown += OnEdgeTouchDown;

            // Dropping any existing edge of this child first keeps the Dictionary.Add below from
            // throwing on a duplicate key.
            Remove(child);

            _childToEdgeMap.Add(child, newEdge);

            uxRoot.Children.Add(newEdge);

            //Check whether this edge now has to starts at the target child...
            foreach(var element in uxRoot.Children)
            {
                // Hidden edges whose start container shows the same item as the new child are
                // re-anchored to the child, so they start from the container just added.
                var edge = element as MindMapEdge;
                if (edge == null || edge.IsVisible || edge.Start == null || child.MetaViewer == null || edge.Start.MetaViewer.Item != child.MetaViewer.Item)
                    continue;

                edge.Start = child;
            }
        }

        public void Remove(MetaContainer child)
        {
            // Children without an edge are ignored, which lets Add call this unconditionally.
            if (!_childToEdgeMap.ContainsKey(child))
                return;

            MindMapEdge edge = _childToEdgeMap[child];
            // The edge is disposed, taken off the canvas and out of the map, and its touch handler
            // detached, so the canvas no longer tracks or listens to it.
            edge.Dispose();

            uxRoot.Children.Remove(edge);
            _childToEdgeMap.Remove(child);

            edge.TouchDown -= OnEdgeTouchDown;
        }

        public MindMapEdge GetEdgeByChild(MetaContainer childItem)
        {
            // Returns null when the child has no edge.
            return _childToEdgeMap.ContainsKey(childItem) ? _childToEdgeMap[childItem] : null;
        }

        public void Clear()
        {
            _clearIsRunning = true;
            try
            {
                _childToEdgeMap.Clear();
                uxRoot.Children.Clear();
                // If closing a menu raises its collapsing event, the flag keeps
                // OnRemoveConnectionMenu from changing this dictionary during the loop; Clear ends
                // each user's batch itself instead.
                foreach (var connectionHandle in _openConnectionMenus)
                {
                    connectionHandle.Value.Close();
                    HistoryManager.Instance.EndBatch(connectionHandle.Key);
                }
                _openConnectionMenus.Clear();
            }
            finally
            {
                _clearIsRunning = false;
            }
        }

        public List<MindMapEdge> GetCrossedConnections(Stroke stroke)
        {
            if (stroke == null)
                throw new ArgumentNullException("stroke");

            var result = new List<MindMapEdge>();
            foreach (var child2edgePair in _childToEdgeMap)
            {
                // An edge counts as crossed when InkUtilities reports an intersection between the
                // stroke and the edge path at the edge's stroke thickness; the result follows map
                // order and is empty when nothing is hit.
                if (InkUtilities.GetIntersection(stroke, child2edgePair.Value.uxPath.Data, child2edgePair.Value.StrokeThickness))
                {
                    result.Add(child2edgePair.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// A squared distance, compared with LengthSquared so no square root is needed; a touch
        /// within about 14.1 units of an edge end counts as hitting its arrowhead.
        /// </summary>
        private const double ARROWHEADS_HITAREA_SQUARED = 200;

        private void OnEdgeTouchDown(object sender, TouchEventArgs e)
        {
            var mindMapEdge = sender as MindMapEdge;

            if(mindMapEdge != null)
            {
                //Get touch point
                var point     = e.TouchDevice.GetTouchPoint(ContextMenuPanel).Position;
                // Both edge ends are translated from this canvas into ContextMenuPanel coordinates
                // so they match the touch point.
                var startDist = point - this.TranslatePoint(mindMapEdge.StartPosition, ContextMenuPanel);
                var endDist   = point - this.TranslatePoint(mindMapEdge.EndPosition,   ContextMenuPanel);

                // The nearer end decides, and a tie goes to the end point. Example: a touch 10
                // units from the start and 30 from the end gives 100 < 900 and 100 < 200, so the
                // origin arrowhead menu opens; at 15 units, 225 is not below 200, so the style
                // menu opens.
                if (startDist.LengthSquared < endDist.LengthSquared)
                {
                    if (startDist.LengthSquared < ARROWHEADS_HITAREA_SQUARED)
                        CreateConnectionArrowHeadMenu(point, true, mindMapEdge.DataContext as ContentItem);
                    else
                        CreateConnectionContextMenu(point, mindMapEdge.DataContext as ContentItem);
                }
                else
                {
                    if (endDist.LengthSquared < ARROWHEADS_HITAREA_SQUARED)
                        CreateConnectionArrowHeadMenu(point, false, mindMapEdge.DataContext as ContentItem);
                    else
                        CreateConnectionContextMenu(point, mindMapEdge.DataContext as ContentItem);
                }


                // Marking the event handled stops the touch from routing further up the tree.
                e.Handled = true;
            }            
        }

        #region Connection Menu events
        private void OnArrowheadChange(object sender, ChangeArrowheadEventArgs e)
        {
            // Menu handlers take the target item from the menu's DataContext, set when the menu
            // was created, and ignore senders without one; they write the same properties Add
            // bound the edge to.
            var item = GetContentItemFromDataContext(sender);
            if (item == null)
                return; 

            // Origin selects the start arrowhead; otherwise the end arrowhead is changed.
            if (e.Origin)
            {
                item.ParentEdgeOriginIcon = e.ArrowheadName;
                return;
            }
            item.ParentEdgeTargetIcon = e.ArrowheadName;
        }

        private void OnColorConnection(object sender, ChangeColorEventArgs e)
        {
            var item = GetContentItemFromDataContext(sender);
            if (item == null)
                return;

            item.ParentEdgeColorID = e.ColorId;
        }

        private void OnThickenConnection(object sender, ChangeStyleEventArgs e)
        {
            var item = GetContentItemFromDataContext(sender);
            if (item == null)
                return;

            item.ParentEdgeStyleID = e.StyleId;
        }

        private void OnDashConnection(object sender, ChangeDashEventArgs e)
        {
            var item = GetContentItemFromDataContext(sender);
            if (item == null)
                return;

            item.ParentEdgeDashStyleID = e.DashStyleId;
        }

        private void PushStyleChangesToChildren(ContentItem item)
        {
            foreach (var childNode in this.GetViewerContainer(item).ChildNodes)
            {
                var twineViewer = childNode as ViewerContainer;
                if (twineViewer == null)
                    continue;

                twineViewer.Item.ParentEdgeColorID     = item.ParentEdgeColorID;
                twineViewer.Item.ParentEdgeDashStyleID = item.ParentEdgeDashStyleID;
                twineViewer.Item.ParentEdgeStyleID     = item.ParentEdgeStyleID;
                twineViewer.Item.ParentEdgeOriginIcon  = item.ParentEdgeOriginIcon;
                twineViewer.Item.ParentEdgeTargetIcon  = item.ParentEdgeTargetIcon;

                PushStyleChangesToChildren(twineViewer.Item); // recurs
            }
        }

        private void OnRemoveConnection(object sender, DeviceEventArgs deviceUidEventArgs)
        {
            var item = GetContentItemFromDataContext(sender);
            if (item == null)
                return;

            // Detaching the item from its parent and resetting every edge style value removes the
            // connection in the data; this handler does not touch the canvas edge itself.
            item.Parent = null;
            
            item.ParentEdgeColorID     = -1;
            item.ParentEdgeDashStyleID = -1;
            item.ParentEdgeStyleID     = -1;
            item.ParentEdgeTargetIcon  = null;
            item.ParentEdgeOriginIcon  = null;
        }

        private void OnArrowheadConnectionMenuCollapsing(object sender, EventArgs e)
        {
            OnRemoveConnectionMenu(sender);
        }

        private void OnConnectionMenuCollapsing(object sender, EventArgs eventArgs)
        {
            OnRemoveConnectionMenu(sender);
        }

        private void OnRemoveConnectionMenu(object sender)
        {
            // The menu is always taken out of the panel; outside Clear, every user mapped to this
            // menu also has their batch ended and their entry dropped, with ToList copying the
            // keys first so removal does not disturb the query.
            if (sender is UIElement && sender is IConnectionHandle)
            {
                ContextMenuPanel.Children.Remove(sender as UIElement);
                if (!_clearIsRunning)
                {
                    foreach (var user in _openConnectionMenus.Where(userMenuPair => userMenuPair.Value == sender).Select(userMenuPair => userMenuPair.Key).ToList())
                    {
                        HistoryManager.Instance.EndBatch(user);
                        _openConnectionMenus.Remove(user);
                    }
                }
            }
            else
            {
                // Senders that are not both a UIElement and an IConnectionHandle are rejected with
                // an exception.
                throw new ArgumentOutOfRangeException("Sender has to be of the type UIElement and must implemted the interface IConnectionHandle");
            }
        }
        #endregion

        private void CreateConnectionContextMenu(Point position, ContentItem dataContext)
        {
            // The user's previous menu is closed first, because OpenConnectionMenu uses
            // Dictionary.Add, which throws if the user still has an entry when the new menu is
            // added.
            CloseOpenConnectionMenuOfCurrentUser();
            // Every change made through this menu falls into one history batch for the current
            // user, ended when the menu collapses or the canvas is cleared.
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            //Create handle
            var connectionHandle = new ConnectionHandle(dataContext.ParentEdgeColorID, dataContext.ParentEdgeStyleID, dataContext.ParentEdgeDashStyleID);
            // DataContext carries the target item to the event handlers through
            // GetContentItemFromDataContext.
            connectionHandle.DataContext = dataContext;
            connectionHandle.ContextMenuCollapsing += OnConnectionMenuCollapsing;
            connectionHandle.RemoveConnection      += OnRemoveConnection;
            connectionHandle.ColorConnection       += OnColorConnection;
            connectionHandle.ThickenConnection     += OnThickenConnection;
            connectionHandle.DashConnection        += OnDashConnection;

            //Translate 
            connectionHandle.RenderTransform = new TranslateTransform(position.X - (connectionHandle.Width / 2d), position.Y - (connectionHandle.Width / 2d));

            //Register and open
            ConnectionHandleManager.Instance.AddConnectionHandle(UserContext.CurrentDevice, connectionHandle);
            // The handle is registered for the current device and then shown in ContextMenuPanel,
            // shifted by half its width on both axes around the touch point.
            OpenConnectionMenu(connectionHandle);
        }

        private void CreateConnectionArrowHeadMenu(Point position, bool origin, ContentItem dataContext)
        {
            CloseOpenConnectionMenuOfCurrentUser();
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            //Create handle
            var connectionHandle = new ConnectionArrowheadHandle(origin ? dataContext.ParentEdgeOriginIcon : dataContext.ParentEdgeTargetIcon, origin);
            // The menu starts from the icon of the chosen end, and the origin flag travels with it
            // so OnArrowheadChange knows which end to update.
            connectionHandle.DataContext = dataContext;
            connectionHandle.ArrowHeadChange            += OnArrowheadChange;
            connectionHandle.ContextMenuCollapsing      += OnArrowheadConnectionMenuCollapsing;

            //Translate 
            connectionHandle.RenderTransform = new TranslateTransform(position.X - (connectionHandle.Width / 2d), position.Y - (connectionHandle.Width / 2d));

            //Register and open
            ConnectionHandleManager.Instance.AddConnectionHandle(UserContext.CurrentDevice, connectionHandle);
            OpenConnectionMenu(connectionHandle);
        }

        private void CloseOpenConnectionMenuOfCurrentUser()
        {
            if (_openConnectionMenus.ContainsKey(UserContext.CurrentUser))
            {
                // The entry is not removed here; it leaves _openConnectionMenus only through
                // OnRemoveConnectionMenu or Clear.
                _openConnectionMenus[UserContext.CurrentUser].Close();
            }
        }

        private void OpenConnectionMenu(IConnectionHandle menu)
        {
            // The menu must be a UIElement to be placed in the panel; it is then recorded as the
            // current user's open menu.
            if (!(menu is UIElement))
                throw new ArgumentOutOfRangeException("menu", "Menu has to be a UIElement");

            ContextMenuPanel.Children.Add((UIElement)menu);
            _openConnectionMenus.Add(UserContext.CurrentUser, menu);
        }
        
        private ContentItem GetContentItemFromDataContext(object sender)
        {
            // Returns null when the sender is not a FrameworkElement or its DataContext is not a
            // ContentItem.
            var sendingElement = sender as FrameworkElement;
            if (sendingElement == null)
                return null;

            var sourceItem = sendingElement.DataContext as ContentItem;
            if (sourceItem == null)
                return null;

            return sourceItem;
        }
    }
}
