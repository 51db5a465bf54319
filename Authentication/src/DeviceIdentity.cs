using System;
using System.IO;

namespace Authentication
{
    /// <summary>
    /// The identity of this device: a GUID made on first use and kept for all users of the machine, so items a
    /// device owns (e.g. the live paper pages it streams) can be told apart from other devices'.
    /// </summary>
    public static class DeviceIdentity
    {
        private static readonly Lazy<Guid> Device = new Lazy<Guid>(LoadOrCreate);

        public static Guid DeviceGuid
        {
            get
            {
                return Device.Value;
            }
        }

        private static Guid LoadOrCreate()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galrotix");
            var file = Path.Combine(folder, "DeviceId.txt");
            if (File.Exists(file) && Guid.TryParse(File.ReadAllText(file).Trim(), out var stored))
            {
                return stored;
            }

            var created = Guid.NewGuid();
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(file, created.ToString());
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // A machine-wide folder may be read-only for this user: the device keeps this identity for the session.
                System.Diagnostics.Trace.TraceWarning("DeviceIdentity: cannot store {0}: {1}", file, ex.Message);
            }
            return created;
        }
    }
}
