using System;
using System.Runtime;

namespace InputFramework.MultiUserControls.Utilities
{
    public static class GarbageCollectionHelper
    {
        /// <summary>
        /// Frees what a large document left behind: a full collection that also compacts the large
        /// object heap, the finalizers, and a second collection for what they released.
        /// </summary>
        public static void DeepCleanManagedMemory()
        {
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
