using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteCollaboration
{
    /// <summary>
    /// Counts the messages this client sent to the collaboration server and their latencies
    /// (request to answer, in milliseconds): the average over the whole run and the standard
    /// deviation over the latest messages. The image uploads are recorded here.
    /// </summary>
    public class RemoteQueueStatistics
    {
        /// <summary>
        /// How many of the latest latencies the current standard deviation covers.
        /// </summary>
        private const int CurrentWindow = 100;

        private readonly object _lock = new object();
        private readonly Queue<double> _latestLatencies = new Queue<double>();
        private long _totalMessagesSent;
        private double _totalLatency;

        public static RemoteQueueStatistics Instance { get; } = new RemoteQueueStatistics();

        public long TotalMessagesSent
        {
            get
            {
                lock (_lock)
                {
                    return _totalMessagesSent;
                }
            }
        }

        /// <summary>
        /// The average latency of all messages in milliseconds, 0 before the first.
        /// </summary>
        public double TotalAverageLatency
        {
            get
            {
                lock (_lock)
                {
                    return _totalMessagesSent == 0 ? 0 : _totalLatency / _totalMessagesSent;
                }
            }
        }

        /// <summary>
        /// The standard deviation of the latest latencies in milliseconds, 0 before the first.
        /// </summary>
        public double CurrentLatencyStandardDeviation
        {
            get
            {
                lock (_lock)
                {
                    if (_latestLatencies.Count == 0)
                    {
                        return 0;
                    }

                    double mean = _latestLatencies.Average();
                    return Math.Sqrt(_latestLatencies.Sum(l => (l - mean) * (l - mean)) / _latestLatencies.Count);
                }
            }
        }

        internal void AddMessage(TimeSpan latency)
        {
            lock (_lock)
            {
                _totalMessagesSent++;
                _totalLatency += latency.TotalMilliseconds;
                _latestLatencies.Enqueue(latency.TotalMilliseconds);
                if (_latestLatencies.Count > CurrentWindow)
                {
                    _latestLatencies.Dequeue();
                }
            }
        }
    }
}
