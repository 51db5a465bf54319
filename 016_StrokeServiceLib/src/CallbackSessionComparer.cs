namespace StrokeServiceLib
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;

    /// <summary>
    /// Knows a subscriber's callback by its session: Mono hands out a new callback object on every
    /// GetCallbackChannel call of the same session, and gives a closed channel a new session id, so
    /// each callback object keeps the id it had when first seen.
    /// </summary>
    internal class CallbackSessionComparer : IEqualityComparer<IPenEventCallback>
    {
        private readonly ConditionalWeakTable<IPenEventCallback, string> sessionIds = new ConditionalWeakTable<IPenEventCallback, string>();

        public bool Equals(IPenEventCallback x, IPenEventCallback y)
        {
            return this.SessionId(x) == this.SessionId(y);
        }

        public int GetHashCode(IPenEventCallback callback)
        {
            return this.SessionId(callback).GetHashCode();
        }

        private string SessionId(IPenEventCallback callback)
        {
            return this.sessionIds.GetValue(callback, c => ((IContextChannel)c).SessionId);
        }
    }
}
