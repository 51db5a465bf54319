// Stand-in for the Kinect tracking server (see TrackingServer.cs). Usage:
//   KinectTrackingServer [port] [address]
// The port comes from the argument, else from the setting "Port" in KinectTrackingServer.exe.config
// or the environment variable KINECT_TRACKING_PORT, else a free port is taken; the address is
// the second argument, else loopback. Each line on standard input is one message for every
// client: "position ID X Z D", "lostuser ID" or "losttracking ID".
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using KinectNetworkLibrary;

namespace KinectTrackingServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string portText = args.Length > 0
                ? args[0]
                : ConfigurationManager.AppSettings["Port"] ?? Environment.GetEnvironmentVariable("KINECT_TRACKING_PORT") ?? "0";
            var address = args.Length > 1 ? IPAddress.Parse(args[1]) : IPAddress.Loopback;

            using (var server = new TrackingServer(address, int.Parse(portText, CultureInfo.InvariantCulture)))
            {
                server.ClientConnected += (s, count) => Console.WriteLine("client connected ({0} clients)", count);
                Console.WriteLine("listening on {0}:{1}", address, server.Port);

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                    {
                        continue;
                    }

                    if (TrackingWireFormat.Parse(line) == null)
                    {
                        Console.Error.WriteLine("not a message: '{0}' (position ID X Z D | lostuser ID | losttracking ID)", line);
                        continue;
                    }

                    server.Send(line.Trim());
                }
            }

            return 0;
        }
    }
}
