namespace StrokeServiceHost
{
    using System;
    using System.ServiceModel;

    using StrokeServiceLib;

    /// <summary>
    /// Hosts the stroke service until standard input ends or reads "quit". Its argument is the
    /// service's TCP address. Each input line plays the pen on the driver stand-in ("legacy ..."
    /// on the legacy one), or locks/unlocks the session for auto-start.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            StrokeService.RemoteHostString = args.Length > 0 ? args[0] : "net.tcp://127.0.0.1:47016/jalnezo.strokeservice";
            ServiceHost host = StrokeService.Create();
            Console.WriteLine("stroke service " + host.State);

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                try
                {
                    if (line == "lock" || line == "unlock")
                    {
                        StrokeService.SetSessionLock(line == "lock");
                    }
                    else if (line.StartsWith("legacy "))
                    {
                        EvmetixGenericStreamer.PenManager.Play(line.Substring(7));
                    }
                    else if (!DPMainController.DPPenManagerClass.Play(line))
                    {
                        Console.WriteLine("unknown: " + line);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(line + ": " + e.Message);
                }
            }

            StrokeService.Destroy(host);
        }
    }
}
