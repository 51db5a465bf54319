using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KinectNetworkLibrary
{
    /// <summary>
    /// Client of the Kinect tracking server. Connect opens the TCP connection and starts a reader
    /// thread; every message line (see TrackingWireFormat) is raised as DataReceived on that
    /// thread, with the KinectPositionData, KinectLostUserData or KinectLostTrackingData as Data.
    /// A failed connection is traced and leaves Connected false.
    /// </summary>
    public class TCPClient
    {
        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;
        private Thread _readerThread;

        public TCPClient(string host, int port)
        {
            _host = host;
            _port = port;
        }

        public event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// True while the connection to the server is open.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _client != null && _client.Connected;
            }
        }

        public void Connect()
        {
            var client = new TcpClient();
            try
            {
                client.Connect(_host, _port);
            }
            catch (SocketException e)
            {
                Trace.TraceWarning("TCPClient: cannot connect to {0}:{1}: {2}", _host, _port, e.Message);
                client.Close();
                return;
            }

            _client = client;
            _readerThread = new Thread(() => ReadMessages(client))
            {
                IsBackground = true,
                Name = "KinectNetworkLibrary.TCPClient"
            };
            _readerThread.Start();
        }

        public void Disconnect()
        {
            var client = _client;
            _client = null;
            if (client != null)
            {
                // Closing the socket ends the reader thread's blocking read.
                client.Close();
            }
        }

        private void ReadMessages(TcpClient client)
        {
            try
            {
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }

                        var message = TrackingWireFormat.Parse(line);
                        if (message == null)
                        {
                            Trace.TraceWarning("TCPClient: ignored the line '{0}'", line);
                            continue;
                        }

                        DataReceived?.Invoke(this, new DataReceivedEventArgs(message));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // Disconnect closed the socket, or the server went away.
            }
            finally
            {
                client.Close();
            }
        }
    }
}
