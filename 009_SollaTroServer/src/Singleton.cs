/*
 * Gives each class S one lazily created shared instance. Threads racing on first access may each
 * construct an S, but CompareExchange publishes only the first one and the others' objects are
 * discarded.
 */
using System.Threading;

namespace SollaTroServer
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
                    S tNew = new S();
                    if (Interlocked.CompareExchange(ref _instance, tNew, null) != null)
                    {
                        tNew = null;
                        System.GC.Collect();
                    }
                }
                return _instance;
            }
        }
    }
}
