using System;
using System.ServiceModel.Channels;

namespace TelroFen
{
    /// <summary>
    /// Where the pen service listens and how server and clients talk to it: net.tcp with text
    /// encoding on this machine. The port is 8731 unless the environment variable SOLLATRO_PORT
    /// names another one; server and clients must see the same value.
    /// </summary>
    public static class ServiceConnectionDetails
    {
        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("SOLLATRO_PORT"), out var port) ? port : 8731;

        public static string ServiceBaseUri => $"net.tcp://127.0.0.1:{Port}";

        public static Binding Binding => new CustomBinding(new TextMessageEncodingBindingElement(), new TcpTransportBindingElement())
        {
            OpenTimeout = TimeSpan.FromSeconds(10),
            // Pairing waits for the pen to connect.
            SendTimeout = TimeSpan.FromSeconds(30),
            CloseTimeout = TimeSpan.FromSeconds(1),
            // A client may stay connected without calling for days.
            ReceiveTimeout = TimeSpan.FromDays(24)
        };
    }
}
