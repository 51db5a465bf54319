/*
 * Stores pen events in the PenEvents table over the shared SQLite connection, buffering new events
 * in memory first. InsertPenEvent only enqueues under a lock. WriteToDatabase swaps in an empty
 * queue and bulk-inserts the old one. Every read, delete and purge method calls WriteToDatabase
 * first, so queued events reach the table before the query runs. Consumers either remove events as
 * they read them, or, per subscriber, mark them fetched and leave them in the table.
 */
using SQLite;
using StrokeServiceLib.Domain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StrokeServiceLib.DataAccessLayer.SQLite
{
    class SQLitePenEventDao : IPenEventDao
    {
        private SQLiteConnection _connection;
        private readonly object _insertLock = new object();
        /// <summary>
        /// The queue is replaced rather than cleared during a flush, so the lock is held only for
        /// the swap and never during the database insert.
        /// </summary>
        private Queue<PenEvent> _insertCache = new Queue<PenEvent>();

        public SQLitePenEventDao(SQLiteConnection connection)
        {
            _connection = connection;
            _connection.CreateTable<PenEvent>();
        }

        // Events are only queued here; WriteToDatabase stores them with one bulk insert.
        public bool InsertPenEvent(PenEvent penEvent)
        {
            lock (_insertLock)
            {
                _insertCache.Enqueue(penEvent);
            }
            return true;
        }

        public bool WriteToDatabase()
        {
            IEnumerable<PenEvent> copyOfCache = null;
            lock (_insertLock)
            {
                // After the swap, new InsertPenEvent calls fill the fresh queue while the old
                // queue is written outside the lock.
                copyOfCache = _insertCache;
                _insertCache = new Queue<PenEvent>();
            }
            // Returns true when there was nothing to write, or when the insert stored at least one
            // row.
            return (copyOfCache.Any() == false) || (_connection.InsertAll(copyOfCache, typeof(PenEvent)) > 0);
        }


        public PenEvent GetAndDeleteNextPenEvent()
        {
            WriteToDatabase();
            TableQuery<PenEvent> events = _connection.Table<PenEvent>();
            // Returns null for an empty table. Otherwise it deletes the returned row by its Id, so
            // each event is handed out once.
            if (events.Count() > 0)
            {
                var nextEvent = events.First();
                _connection.Delete<PenEvent>(nextEvent.Id);
                return nextEvent;
            }
            else
                return null;
        }

        public IEnumerable<PenEvent> GetAndDeleteNextBulkPenEvents()
        {
            WriteToDatabase();
            List<PenEvent> returnEvents = new List<PenEvent>();
            TableQuery<PenEvent> eventsQuery = _connection.Table<PenEvent>();
            int totalCount = eventsQuery.Count();
            // Example: 250 stored rows gives 250 / 100 = 2, so exactly 100 events are taken. 42
            // rows gives 0, so 42 % 100 = 42 events are taken. Zero rows returns an empty list.
            if (totalCount / 100 > 0)
            {
                for (int i = 0; i < 100; i++)
                {
                    // First is queried again on each pass and finds a different row, because the
                    // previous row was just deleted.
                    var nextEvent = eventsQuery.First();
                    returnEvents.Add(nextEvent);
                    _connection.Delete<PenEvent>(nextEvent.Id);
                }
                return returnEvents;
            }
            else
            {
                for (int i = 0; i < (totalCount % 100); i++)
                {
                    var nextEvent = eventsQuery.First();
                    returnEvents.Add(nextEvent);
                    _connection.Delete<PenEvent>(nextEvent.Id);
                }
                return returnEvents;
            }
        }


        public IEnumerable<PenEvent> GetAndDeleteAllPenEvents()
        {
            WriteToDatabase();
            // All rows are copied into a list before DeleteAll runs, so the returned events still
            // exist after the table is emptied.
            List<PenEvent> events = _connection.Table<PenEvent>().ToList();
            _connection.DeleteAll<PenEvent>();
            return events;
        }

        public IEnumerable<PenEvent> GetAllEventsOfSubscriber(int subscriberId)
        {
            WriteToDatabase();

            // Here, we could think of bulk loading/limiting the number of events fetched at a time,
            // but we'll recognize once the service duration gets up to some hours, it's active the
            // whole time, and then somebody requests something :)
            TableQuery<PenEvent> events = _connection.Table<PenEvent>().Where(e => e.SubscriberId == subscriberId);
            // The TableQuery is deferred, so rows are read when the caller enumerates it, not when
            // this method returns.
            return events;
        }

        public PenEvent GetAndTagNextPenEventOfSubscriber(int subscriberId)
        {
            WriteToDatabase();
            // Only events not yet marked IsFetched match. Repeated calls therefore walk through a
            // subscriber's events one by one without deleting any.
            TableQuery<PenEvent> events = _connection.Table<PenEvent>().Where(e => e.SubscriberId == subscriberId && e.IsFetched == false);
            if (events.Count() > 0)
            {
                var nextEvent = events.First();
                // Saving the flag with Update makes the next call skip this event, while the row
                // stays available to GetAllEventsOfSubscriber.
                nextEvent.IsFetched = true;
                _connection.Update(nextEvent);
                return nextEvent;
            }
            else
                return null;
        }

        public int PurgeOldData(TimeSpan maxDataAge)
        {
            WriteToDatabase();
            // The cutoff is DateTime.Now minus maxDataAge, turned into milliseconds by
            // ConvertToUnixTimestamp.
            long unixTimestamp = ConvertToUnixTimestamp(DateTime.Now - maxDataAge);
            var tableMap = _connection.GetMapping(typeof(PenEvent));
            // The table name comes from the PenEvent mapping, so the statement follows the [Table]
            // name. The cutoff is bound as the only parameter.
            string sqlQuery = string.Format("delete from \"{0}\" where \"Time\" > \"0\" and \"Time\" < ?", tableMap.TableName);
            var deletedRows = _connection.Execute(sqlQuery, unixTimestamp);
            return deletedRows;
        }

        public int DeleteAllEventsOfSubscriber(int subscriberId)
        {
            WriteToDatabase();
            var tableMap = _connection.GetMapping(typeof(PenEvent));
            // "SubscriberId is annotated as [Indexed]
            string sqlQuery = string.Format("delete from \"{0}\" where \"SubscriberId\" = ?", tableMap.TableName);
            // Execute returns the number of rows it removed, and that count is passed back to the
            // caller.
            var deletedRows = _connection.Execute(sqlQuery, subscriberId);
            return deletedRows;
        }

        private static long ConvertToUnixTimestamp(DateTime date)
        {
            // The subtraction ignores DateTimeKind, so a local time is counted from local midnight
            // at the epoch. Example: one and a half seconds after the epoch gives 1500.0
            // milliseconds, which the cast keeps as 1500.
            DateTime baseDAte = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan diff = date - baseDAte;
            return (long)diff.TotalMilliseconds;
        }
    }
}
