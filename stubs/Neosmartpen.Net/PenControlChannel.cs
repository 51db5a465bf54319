// Control channel of the pen device stand-in: a line protocol on 127.0.0.1, port 8732 or the one the
// environment variable PEN_STANDIN_PORT names, opened when the SDK stand-in is first used. Commands:
//   on <address> <name> v1|v2 [paired] [password=<pin>] [maxforce=<n>]   a pen switches on in range
//   off <address>                                                        the pen switches off
//   dots <address> <section.owner.note.page> <x,y,force> ...             the pen writes one stroke
//   battery <address> <percent>                                          the battery level changes
//   show <address>                                                       the pen's state
// Each command is answered with one line: "ok", the state, or "error: ...".
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Neosmartpen.Net
{
    internal static class PenControlChannel
    {
        public static void Start()
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("PEN_STANDIN_PORT"), out var p) ? p : 8732;
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Trace.TraceError($"Pen stand-in: cannot open the control channel on port {port}: {e.Message}");
                return;
            }

            Trace.TraceInformation($"Pen stand-in: control channel on 127.0.0.1:{port}");
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var args = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    string reply;
                    try
                    {
                        reply = args.Length < 2 ? "error: expected <command> <address> ..." : StandInPen.Execute(args);
                    }
                    catch (Exception e)
                    {
                        reply = $"error: {e.Message}";
                    }

                    Trace.TraceInformation($"Pen stand-in: {line} -> {reply}");
                    writer.WriteLine(reply);
                }
            }
        }
    }
}
