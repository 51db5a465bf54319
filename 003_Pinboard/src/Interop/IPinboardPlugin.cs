using System;

namespace Pinboard.Interop
{
    /// <summary>
    /// A plug-in: a public class in a dll of the plug-in folder. The plug-in manager makes it, hands
    /// itself to Initialize, and disposes it when the app ends or the plug-in is unloaded.
    /// </summary>
    public interface IPinboardPlugin : IDisposable
    {
        void Initialize(IPinboardPluginManager manager);
    }
}
