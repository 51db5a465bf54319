using System;
using System.Collections.Generic;

namespace RemoteCollaboration
{
    /// <summary>
    /// Marks items while a change received from the network is applied to them, so the local
    /// change events this raises are recognised (IsProcessing) and not sent back out. An id counts
    /// as processing for the whole Track call, also when calls for one id nest.
    /// </summary>
    public class ChangeTracker
    {
        private readonly Dictionary<string, int> _processing = new Dictionary<string, int>();

        public bool IsProcessing(string id)
        {
            lock (_processing)
            {
                return id != null && _processing.ContainsKey(id);
            }
        }

        public void Track(string id, Action action)
        {
            lock (_processing)
            {
                _processing.TryGetValue(id, out int count);
                _processing[id] = count + 1;
            }

            try
            {
                action();
            }
            finally
            {
                lock (_processing)
                {
                    if (--_processing[id] == 0)
                    {
                        _processing.Remove(id);
                    }
                }
            }
        }
    }
}
