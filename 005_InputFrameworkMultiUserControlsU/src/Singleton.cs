/*
 * Lazily creates one S per closed generic type. Racing threads may each construct an S, but
 * CompareExchange publishes only the first, and a losing thread drops its copy and forces a
 * garbage collection.
 */
using System.Threading;

namespace InputFramework.MultiUserControls.Utilities
{
    public class Singleton<S> where S : class, new()
    {
        private static S _instance;
        public static S Instance
        {
            get
            {
                if (_instance == null)
                {
                    var s = new S();
                    Interlocked.CompareExchange(ref _instance, s, null);
                    if (_instance != s)
                    {
                        s = null;
                        System.GC.Collect();
                    }
                }
                return _instance;
            }
        }
    }
}
