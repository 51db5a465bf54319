// Stand-in for the Kinect tracking server: the device (a Kinect with its own tracking PC) is not
// rebuilt. This server accepts TCP clients and sends each message it is given to all of them, in
// the line format of KinectNetworkLibrary.TrackingWireFormat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace KinectTrackingServer
{
    public class TrackingServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly List<StreamWriter> _clients = new List<StreamWriter>();

        /// <summary>
        /// Listens on the given address and port (port 0: a free port, see Port).
        /// </summary>
        public TrackingServer(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
            _listener.Start();
            Task.Run(AcceptClientsAsync);
        }

        /// <summary>
        /// Raised on the accepting thread after a client has joined, with the client count.
        /// </summary>
        public event EventHandler<int> ClientConnected;

        public int Port
        {
            get
            {
                return ((IPEndPoint)_listener.LocalEndpoint).Port;
            }
        }

        /// <summary>
        /// Sends one message line to every client; a client that has gone is dropped.
        /// </summary>
        public void Send(string line)
        {
            lock (_clients)
            {
                foreach (var client in _clients.ToArray())
                {
                    try
                    {
                        client.WriteLine(line);
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                    {
                        _clients.Remove(client);
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Dispose();
                }
                _clients.Clear();
            }
        }

        private async Task AcceptClientsAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException || e is InvalidOperationException)
                {
                    // The listener was stopped.
                    return;
                }

                int count;
                lock (_clients)
                {
                    _clients.Add(new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" });
                    count = _clients.Count;
                }
                ClientConnected?.Invoke(this, count);
            }
        }
    }
}
