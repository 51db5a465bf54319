/*
 * Keeps pins in step with a collection of connections by counting, for each registered
 * connectable, the active connections that touch its item. The first count switches the pin on
 * with ConnectPin, and removing the last switches it off with DisconnectPin. Counts change when
 * connections are added to or removed from the collection, and when a connection's Active property
 * changes. They also change when a connectable registers and is matched against the model by item
 * GUID. SetConnectionModel must run before RegisterConnectables or CleanUp, because both of them
 * walk the model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Pinboard.DataModel;
using System.Collections.Specialized;

namespace Pinboard.View
{
    public class PinManager
    {
        /// <summary>
        /// Current model; its collection event and each connection's PropertyChanged are hooked
        /// while it is set.
        /// </summary>
        private ObservableCollection<ItemConnection> _connectionModel;
        /// <summary>
        /// Active connections counted per connectable; an entry exists only while its count is at
        /// least 1.
        /// </summary>
        private Dictionary<IConnectable, int> _connectedPins;
        /// <summary>
        /// Registered connectables, searched in order by item GUID.
        /// </summary>
        private List<IConnectable> _connectables;

        public PinManager()
        {
            _connectables = new List<IConnectable>();
            _connectedPins = new Dictionary<IConnectable, int>();
        }

        public void SetConnectionModel(ObservableCollection<ItemConnection> connections)
        {
            // The old handlers are detached first, so the previous collection no longer drives
            // these counts.
            if (_connectionModel != null)
            {
                _connectionModel.CollectionChanged -= OnConnectionCollectionChanged;
                foreach (var connection in _connectionModel)
                {
                    connection.PropertyChanged -= OnConnectionPropertyChanged;
                }
            }

            _connectionModel = connections;
            _connectionModel.CollectionChanged += OnConnectionCollectionChanged;

            foreach (var connection in _connectionModel)
            {
                connection.PropertyChanged += OnConnectionPropertyChanged;
                // Connections that are already active are counted straight away; inactive ones
                // wait for their Active change.
                if (connection.Active)
                {
                    ConnectConnection(connection);
                }
            }
        }

        public void RegisterConnectables(IConnectable connectable)
        {
            _connectables.Add(connectable);
            // Counts, once per connection, the active connections already in the model that
            // involve this item. Ends whose connectable was missing were skipped when those
            // connections were counted.
            FindConnectionForConnectable(connectable);
        }

        public void UnregisterConnectables(IConnectable connectable)
        {
            _connectables.Remove(connectable);
            // The count is dropped without calling DisconnectPin, so the pin's state is left as it
            // is.
            _connectedPins.Remove(connectable);
        }

        public void CleanUp()
        {
            // Active connections are counted down one by one before the collection is cleared.
            // Clear raises Reset, which the collection handler ignores, so nothing is counted down
            // twice.
            foreach (var connection in _connectionModel)
            {
                connection.PropertyChanged -= OnConnectionPropertyChanged;
                if (connection.Active)
                {
                    DisconnectConnection(connection);
                }
            }
            _connectionModel.Clear();
            // The views register their connectables again for the next model.
            _connectables.Clear();
        }

        //
        // Event handlers
        //

        private void OnConnectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change counts; Replace, Move and Reset are ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewItems != null)
                    {
                        // New items are hooked even when inactive, so a later Active change is
                        // seen.
                        foreach (ItemConnection item in e.NewItems)
                        {
                            item.PropertyChanged += OnConnectionPropertyChanged;
                            if (item.Active)
                            {
                                ConnectConnection(item);
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    if (e.OldItems != null)
                    {
                        foreach (ItemConnection item in e.OldItems)
                        {
                            item.PropertyChanged -= OnConnectionPropertyChanged;
                            // Only active connections were counted, so only those are counted
                            // down.
                            if (item.Active)
                            {
                                DisconnectConnection(item);
                            }
                        }
                    }
                    break;
            }
        }

        private void OnConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == "Active")
            {
                ConnectOrDisconnect((ItemConnection)sender);
            }
        }

        //
        // connecting & disconnecting
        //

        private void ConnectOrDisconnect(ItemConnection itemConnection)
        {
            if (itemConnection.Active)
            {
                ConnectConnection(itemConnection);
            }
            else
            {
                DisconnectConnection(itemConnection);
            }
        }

        private void FindConnectionForConnectable(IConnectable connectable)
        {
            foreach (var itemConnection in _connectionModel)
            {
                if (itemConnection.Active && (itemConnection.OriginGUID == connectable.Item.GUID || itemConnection.TargetGUID == connectable.Item.GUID))
                {
                    ConnectConnectionEndpoint(connectable);
                }
            }
        }

        private void ConnectConnection(ItemConnection itemConnection)
        {
            // Each end is counted separately. An end whose connectable is not registered yet is
            // skipped and is picked up when that connectable registers.
            IConnectable origin = GetConnectable(itemConnection.OriginGUID);
            if (origin != null)
            {
                ConnectConnectionEndpoint(origin);
            }
            IConnectable target = GetConnectable(itemConnection.TargetGUID);

            if (target != null)
            {
                ConnectConnectionEndpoint(target);
            }
        }

        private void ConnectConnectionEndpoint(IConnectable container)
        {
            // Only the first count calls ConnectPin: two active connections on one item give a
            // count of 2 and a single ConnectPin call.
            if (!_connectedPins.ContainsKey(container))
            {
                _connectedPins.Add(container, 1);
                container.PinControl.ConnectPin();
            }
            else
            {
                _connectedPins[container]++;
            }
        }

        /// <summary>
        /// Removes the connection from the view. It is never deleted though.
        /// </summary>
        /// <param name="itemConnection"></param>
        private void DisconnectConnection(ItemConnection itemConnection)
        {
            IConnectable origin = GetConnectable(itemConnection.OriginGUID);
            if (origin != null)
            {
                DisconnectConnectionEndpoint(origin);
            }
            IConnectable target = GetConnectable(itemConnection.TargetGUID);
            if (target != null)
            {
                DisconnectConnectionEndpoint(target);
            }
        }

        private void DisconnectConnectionEndpoint(IConnectable container)
        {
            // An unknown connectable is ignored, so disconnecting an end that was never counted
            // does nothing.
            if (_connectedPins.ContainsKey(container))
            {
                // A count of 2 drops to 1 and the pin stays connected; at 1 the entry is removed
                // and DisconnectPin runs.
                if (_connectedPins[container] > 1)
                {
                    _connectedPins[container]--;
                }
                else
                {
                    _connectedPins.Remove(container);
                    container.PinControl.DisconnectPin();
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first match, or null when no registered connectable holds
        /// that item.
        /// </summary>
        private IConnectable GetConnectable(Guid guid)
        {
            foreach (IConnectable connectable in _connectables)
            {
                if (connectable.Item.GUID == guid)
                {
                    return connectable;
                }
            }
            return null;
        }
    }
}
