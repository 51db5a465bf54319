/*
 * Starts a TrackingServer on loopback and connects a TCPClient to it. It checks that three text
 * lines the server sends arrive through DataReceived as typed objects, in the order sent. A second
 * test checks that Connect to a port with no listener leaves Connected false rather than throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using KinectNetworkLibrary;
using KinectTrackingServer;
using Xunit;

namespace Tests.Kinect
{
    // The tracking client (007) against the tracking server stand-in, in this process, on a free
    // loopback port.
    public class TrackingClientTests
    {
        [Fact]
        public void ClientReceivesPositionsAndLostUsersFromTheServer()
        {
            // Port 0 lets the system pick a free port, and server.Port reports the one actually
            // bound.
            using (var server = new TrackingServer(IPAddress.Loopback, 0))
            using (var joined = new ManualResetEventSlim())
            {
                // The sends below wait on this signal, so the server has registered the client
                // before it sends anything.
                server.ClientConnected += (s, count) => joined.Set();
                // The collection passes each received object to the test thread, and TryTake with
                // a timeout fails the test instead of blocking.
                var received = new BlockingCollection<object>();
                var client = new TCPClient("localhost", server.Port);
                client.Connect();
                client.DataReceived += (sender, args) => received.Add(args.Data);
                Assert.True(client.Connected);
                Assert.True(joined.Wait(TimeSpan.FromSeconds(10)));

                // After the keyword come the id and the values asserted as AbsoluteX, AbsoluteZ
                // and DistanceZ: 2, 0.25, 0.5 and 1830.5.
                server.Send("position 2 0.25 0.5 1830.5");
                server.Send("lostuser 2");
                server.Send("losttracking 3");

                Assert.True(received.TryTake(out object first, TimeSpan.FromSeconds(10)));
                var position = Assert.IsType<KinectPositionData>(first);
                Assert.Equal(2, position.ID);
                Assert.Equal(0.25, position.AbsoluteX);
                Assert.Equal(0.5, position.AbsoluteZ);
                Assert.Equal(1830.5, position.DistanceZ);
                Assert.True(received.TryTake(out object second, TimeSpan.FromSeconds(10)));
                Assert.Equal(2, Assert.IsType<KinectLostUserData>(second).ID);
                Assert.True(received.TryTake(out object third, TimeSpan.FromSeconds(10)));
                Assert.Equal(3, Assert.IsType<KinectLostTrackingData>(third).ID);

                client.Disconnect();
                Assert.False(client.Connected);
            }
        }

        [Fact]
        public void ConnectWithoutServerLeavesTheClientDisconnected()
        {
            // The port comes from a server that is disposed at once, so nothing listens on it when
            // the client connects.
            int port;
            using (var server = new TrackingServer(IPAddress.Loopback, 0))
            {
                port = server.Port;
            }

            var client = new TCPClient("localhost", port);
            client.Connect();

            Assert.False(client.Connected);
        }
    }
}
