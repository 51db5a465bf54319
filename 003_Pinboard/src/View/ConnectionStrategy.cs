using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Pinboard.DataModel;

namespace Pinboard.View
{
    /// <summary>
    /// Keeps the connections of a twine canvas and decides where their twine runs; a subclass
    /// gives the end points of a connection between two connectables.
    /// </summary>
    public abstract class ConnectionStrategy
    {
        private readonly List<Connection> _connections = new List<Connection>();

        /// <summary>
        /// The element whose coordinates the twine is drawn in.
        /// </summary>
        public UIElement VisualReference { get; set; }

        public IEnumerable<Connection> Connections => _connections.ToList();

        public bool ConnectionExists(IConnectable origin, IConnectable target)
        {
            return _connections.Any(c => Equals(c.OriginConnectable, origin) && Equals(c.TargetConnectable, target));
        }

        public Connection CreateConnection(ItemConnection itemConnection, ContentItem originItem, IConnectable origin, ContentItem targetItem, IConnectable target)
        {
            var endPoints = GetEndPoints(origin, target);
            var connection = new Connection(ViewModelManager.Instance.ActiveViewModel, VisualReference, itemConnection,
                                            originItem, origin, endPoints.Item1, endPoints.Item2, targetItem, target);
            _connections.Add(connection);
            return connection;
        }

        public Connection GetConnection(ItemConnection itemConnection)
        {
            return _connections.FirstOrDefault(c => ReferenceEquals(c.ItemConnection, itemConnection));
        }

        /// <summary>
        /// The connections that end at the connectable.
        /// </summary>
        public List<Connection> GetConnections(IConnectable connectable)
        {
            return _connections.Where(c => Equals(c.OriginConnectable, connectable) || Equals(c.TargetConnectable, connectable)).ToList();
        }

        public void RemoveConnection(Connection connection)
        {
            connection.Detach();
            _connections.Remove(connection);
        }

        public void RemoveAllConnections()
        {
            foreach (var connection in _connections)
            {
                connection.Detach();
            }

            _connections.Clear();
        }

        /// <summary>
        /// Re-routes the twine of every connection that ends at the item.
        /// </summary>
        public void UpdatePosition(ContentItem item)
        {
            foreach (var connection in _connections.Where(c => ReferenceEquals(c.Origin, item) || ReferenceEquals(c.Target, item)
                                                                || c.Origin?.GUID == item.GUID || c.Target?.GUID == item.GUID))
            {
                var endPoints = GetEndPoints(connection.OriginConnectable, connection.TargetConnectable);
                connection.SetEndPoints(endPoints.Item1, endPoints.Item2);
            }
        }

        /// <summary>
        /// The start and end point of the twine between origin and target, in VisualReference's
        /// coordinates.
        /// </summary>
        protected abstract System.Tuple<Point, Point> GetEndPoints(IConnectable origin, IConnectable target);
    }
}
