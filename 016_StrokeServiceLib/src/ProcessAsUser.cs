namespace StrokeServiceLib
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Starts a registered application for the signed-in user. The Windows build creates the
    /// process in the user's session (the interop types in OpenEWS.cs); here it is a plain start.
    /// </summary>
    internal static class ProcessAsUser
    {
        public static bool Launch(string target)
        {
            try
            {
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = false }).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
