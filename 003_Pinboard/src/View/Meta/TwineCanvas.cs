/*
 * Draws twine between connectable containers on a canvas. Loose twine is a temporary shape kept
 * per origin container, while permanent twine is a Connection created and tracked by a
 * center-to-center ConnectionStrategy, whose TightTwine shape is added to the canvas children. To
 * make lines follow their ends, the canvas subscribes to PropertyChanged of each connected item,
 * and to HullChanged of viewer containers, keeping one container per item GUID. Size, position,
 * scale or visibility changes then refresh positions through the strategy and recompute whether a
 * connection is hidden: when either end is invisible, when both ends overlap on the canvas, or
 * when both ends are the same item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.DataModel;
using Pinboard.Utilities;
using Pinboard.View.Viewer;

namespace Pinboard.View
{
    /// <summary>
    /// Canvas for twine. Handles twine connects
    /// between containers. Canvas must have same
    /// dimensions as its container.
    /// </summary>
    public class TwineCanvas : Canvas
    {
        /// <summary>
        /// At most one loose twine shape per origin container; AddLooseTwine replaces any existing
        /// one.
        /// </summary>
        private readonly Dictionary<IConnectable, Shape> _looseTwine = new Dictionary<IConnectable, Shape>();
        /// <summary>
        /// Item GUID to the container whose item's PropertyChanged is currently subscribed; holds
        /// at most one container per GUID.
        /// </summary>
        private readonly Dictionary<Guid, IConnectable> _itemIdConnectables = new Dictionary<Guid, IConnectable>();

        public TwineCanvas()
        {
            Strategy = new CenterToCenterCS();
            Strategy.VisualReference = this;
        }

        public ConnectionStrategy Strategy { get; }

        /// <summary>
        /// Adds loose twine starting from the given container.
        /// </summary>
        public void AddLooseTwine(Point from, Point to, IConnectable origin)
        {
            // Removing any previous loose twine first keeps one per origin; without it
            // Dictionary.Add below would throw for a duplicate origin.
            CutLooseTwine(origin);

            // A Connection is built only to obtain its LooseTwine shape; this canvas keeps just
            // the shape, not the Connection.
            var looseTwine = new Connection(ViewModelManager.Instance.ActiveViewModel, this, null, origin.Item, null, from, to, null, null).LooseTwine;

            _looseTwine.Add(origin, looseTwine);
            Children.Add(looseTwine);
        }

        public void CutLooseTwine(IConnectable origin)
        {
            if (_looseTwine.ContainsKey(origin))
            {
                var twine = _looseTwine[origin];
                Children.Remove(twine);
                _looseTwine.Remove(origin);
            }
        }

        /// <summary>
        /// Red marks an active loose twine and gray an inactive one; the call does nothing when the
        /// container has no loose twine.
        /// </summary>
        public void SetLooseTwineStatus(IConnectable container, bool active)
        {
            if (_looseTwine.ContainsKey(container))
            {
                var twine = _looseTwine[container];
                if (active)
                {
                    twine.Stroke = Brushes.Red;
                }
                else
                {
                    twine.Stroke = Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// Adds twine between the given containers if there isn't already twine between them.
        /// </summary>
        public void AddPermanentTwine(ItemConnection itemConnection, ContentItem originItem, IConnectable origin, ContentItem targetItem, IConnectable target)
        {
            // If the strategy already has a connection between these two containers the call does
            // nothing, including no registration.
            if (!Strategy.ConnectionExists(origin, target))
            {
                // Both ends are registered before the connection exists, so later size or position
                // changes of either item refresh this twine.
                RegisterConnectable(originItem.GUID, origin);
                RegisterConnectable(targetItem.GUID, target);

                var connection = Strategy.CreateConnection(itemConnection, originItem, origin, targetItem, target);
                var tightTwine = connection.TightTwine;
                // Visibility is computed before the shape enters the canvas, so an overlapping or
                // hidden pair is never drawn even briefly.
                UpdateConnectionVisibility(connection);
                Children.Add(tightTwine);
            }
        }

        public void CutPermanentTwine(ItemConnection itemConnection)
        {
            if (itemConnection == null)
            {
                throw new ArgumentNullException("itemConnection");
            }

            var connection = Strategy.GetConnection(itemConnection);
            if (connection != null)
            {
                // Unregistering runs before RemoveConnection, so the strategy still counts this
                // connection: an end with two connections reports 2 and stays subscribed, while an
                // end with only this one reports 1 and is unsubscribed.
                UnregisterConnectable(connection.ItemConnection.OriginGUID, false);
                UnregisterConnectable(connection.ItemConnection.TargetGUID, false);

                Children.Remove(connection.TightTwine);
                Strategy.RemoveConnection(connection);
            }
            else
            {
                System.Diagnostics.Trace.TraceWarning($"CutPermanentTwine: Connection for ItemConnection {itemConnection} was not found");
            }
        }

        /// <summary>
        /// Returns a list of Connections that are crossed by the given stroke.
        /// </summary>
        public List<Connection> GetCrossedConnections(Stroke stroke)
        {
            if (stroke == null)
            {
                throw new ArgumentNullException("stroke");
            }

            var crossedConnections = new List<Connection>();

            // Each connection's yarn line is tested against the ink stroke; the result is in
            // strategy order and empty when nothing is crossed.
            foreach (var connection in Strategy.Connections)
            {
                var yarn = connection.YarnLine();
                if (InkUtilities.GetIntersection(stroke, yarn))
                {
                    crossedConnections.Add(connection);
                }
            }

            return crossedConnections;
        }

        /// <summary>
        /// Updates what this canvas listens to if the
        /// given container was somehow changed. Call
        /// this after containers have been added or
        /// moved into groups.
        /// </summary>
        public void UpdateNewConnectables(IConnectable addedContainer)
        {
            if (addedContainer == null)
            {
                throw new ArgumentNullException("addedContainer");
            }

            if (addedContainer.Item == null)
            {
                System.Diagnostics.Trace.TraceError("UpdateNewConnectables with null item. Ignored.");
                return;
            }

            var connections = Strategy.GetConnections(addedContainer);

            // Only containers that already take part in a connection are registered; for a new
            // container of an already known item, RegisterConnectable moves the subscription over
            // to it.
            if (connections != null && connections.Count > 0)
            {
                RegisterConnectable(addedContainer.Item.GUID, addedContainer);
            }
        }

        /// <summary>
        /// Removes all twines from this canvas.
        /// </summary>
        public void CleanUp()
        {
            // Keys are copied with ToArray because UnregisterConnectable removes entries from the
            // dictionary being looped over; force ignores connection counts so every subscription
            // is dropped.
            Children.Clear();
            foreach (var itemId in _itemIdConnectables.Keys.ToArray())
            {
                UnregisterConnectable(itemId, true);
            }
            _itemIdConnectables.Clear();

            Strategy.RemoveAllConnections();
        }

        /// <summary>
        /// Updates the twine position of the given component.
        /// </summary>
        public void Update(IConnectable container)
        {
            if (container.Item == null)
            {
                return;
            }

            // For an ItemStack, each item in its Stack is repositioned as well as the stack
            // itself.
            Strategy.UpdatePosition(container.Item);
            if (container.Item is ItemStack group)
            {
                foreach (var item in group.Stack)
                {
                    Strategy.UpdatePosition(item);
                }
            }
        }

        /// <summary>
        /// Registers a new connectable for PropertyChange events.
        /// It's only registered if there is no  "old"  connectable
        /// for the given item.
        /// </summary>
        private void RegisterConnectable(Guid item, IConnectable container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            // Three cases: an unknown GUID is subscribed; a known GUID with a different container
            // moves the subscription from the old container's item to the new one; the same
            // container changes nothing.
            if (!_itemIdConnectables.ContainsKey(item))
            {
                container.Item.PropertyChanged += OnItemPropertyChanged;
                _itemIdConnectables.Add(item, container);
            }
            else if (_itemIdConnectables.ContainsKey(item) && !_itemIdConnectables[item].Equals(container))
            {
                _itemIdConnectables[item].Item.PropertyChanged -= OnItemPropertyChanged;
                _itemIdConnectables[item] = container;
                container.Item.PropertyChanged += OnItemPropertyChanged;
            }

            // This HullChanged handler is attached whenever the container is a ViewerContainer,
            // whichever branch above ran.
            if (container is ViewerContainer viewerContainer)
            {
                viewerContainer.AddHandler(ImagePresenter.HullChangedEvent, new RoutedEventHandler(OnHullChanged));
            }
        }

        private void UnregisterConnectable(Guid itemId, bool force)
        {
            if (_itemIdConnectables.TryGetValue(itemId, out IConnectable connectable))
            {
                // With force false a container stays subscribed while the strategy reports more
                // than one connection for it.
                if (force || Strategy.GetConnections(connectable).Count <= 1)
                {
                    connectable.Item.PropertyChanged -= OnItemPropertyChanged;
                    _itemIdConnectables.Remove(itemId);

                    if (connectable is ViewerContainer viewer && viewer != null)
                    {
                        viewer.RemoveHandler(ImagePresenter.HullChangedEvent, (RoutedEventHandler)OnHullChanged);
                    }
                }
            }
        }

        /// <summary>
        /// A viewer's hull change only refreshes twine positions; visibility is not recomputed
        /// here.
        /// </summary>
        private void OnHullChanged(object sender, RoutedEventArgs e)
        {
            Update((ViewerContainer)sender);
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these five property names trigger work; any other notification is ignored.
            if (e.PropertyName == "Width" || e.PropertyName == "Height" ||
                e.PropertyName == "Position" || e.PropertyName == "ScaleFactor" || e.PropertyName == "IsVisible")
            {
                if (sender is ContentItem item)
                {
                    // The item is matched against registered containers with Equals in a linear
                    // scan; unregistered items are ignored.
                    IConnectable container = GetConnectable(item);
                    if (container != null)
                    {
                        Update(container);
                        foreach (var connection in Strategy.GetConnections(container))
                        {
                            // Connections missing either end are skipped, because visibility needs
                            // both items.
                            if (connection.Target != null && connection.Origin != null)
                            {
                                UpdateConnectionVisibility(connection);
                            }
                        }
                    }
                }
            }
        }

        private void UpdateConnectionVisibility(Connection c)
        {
            if (c.Origin == null || c.Target == null)
            {
                return;
            }

            // Example: both items visible but their corner polygons overlap, so the connection is
            // hidden; the same applies when an item is linked to itself.
            c.GenerallyInvisible = (!c.Origin.IsVisible) || (!c.Target.IsVisible) || AreIntersecting(c.Origin, c.Target) || c.Origin.Equals(c.Target);
        }

        private IConnectable GetConnectable(ContentItem item)
        {
            foreach (var container in _itemIdConnectables.Values)
            {
                if (item.Equals(container.Item))
                {
                    return container;
                }
            }

            return null;
        }

        private bool AreIntersecting(ContentItem origin, ContentItem target)
        {
            // The containers are looked up through the wall view, not from the registered ones; if
            // either is missing, or either corner list is null, the items count as not
            // intersecting.
            var o = MainView.Instance.uxWallView.GetIConnectable(origin);
            var t = MainView.Instance.uxWallView.GetIConnectable(target);

            if (o != null && t != null)
            {
                // Both corner lists are taken relative to this canvas, so the two polygons share
                // one coordinate space.
                var l1 = o.GetCornerCoordinates(this);
                var l2 = t.GetCornerCoordinates(this);
                if (l1 == null || l2 == null)
                {
                    return false;
                }
                return AreIntersecting(l1, l2);
            }

            return false;
        }

        private bool AreIntersecting(List<Point> l1, List<Point> l2)
        {
            if (l1 == null || l2 == null)
            {
                return false;
            }

            var region1 = new PolygonRegion(l1);
            var region2 = new PolygonRegion(l2);

            return region1.IntersectsWith(region2);
        }
    }
}
