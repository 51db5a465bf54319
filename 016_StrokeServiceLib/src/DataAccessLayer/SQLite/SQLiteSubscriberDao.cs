using SQLite;
using StrokeServiceLib.DataAccessLayer.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace StrokeServiceLib.DataAccessLayer.SQLite
{
    public class SQLiteSubscriberDao : ISubscriberDao
    {
        private SQLiteConnection _connection;
        /// <summary>
        /// Null means stale. It is rebuilt on the next GetAllSubscribers call.
        /// </summary>
        List<Subscriber> _subscriberCache;

        public SQLiteSubscriberDao(SQLiteConnection connection)
        {
            _connection = connection;
            _connection.CreateTable<Subscriber>();
        }

        // Synchronized with GetAllSubscribers: a list read before an update must not be cached after it.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InsertOrUpdateSubscriber(Subscriber subscriber)
        {
            // Name is unique, so at most one row can match.
            Subscriber subscriberOnDisk = GetSubscriber(subscriber.Name);
            if (subscriberOnDisk != null)
            {
                // Instruct SQLite to use the columns we want so we don't delete another client's registration!
                subscriberOnDisk.LastTimeActive = subscriber.LastTimeActive;
                subscriberOnDisk.AutoStartStartRange = subscriber.AutoStartStartRange;
                subscriberOnDisk.AutoStartEndRange = subscriber.AutoStartEndRange;
                subscriberOnDisk.ExeName = subscriber.ExeName;
                subscriberOnDisk.Target = subscriber.Target;
                subscriberOnDisk.WorkingDir = subscriber.WorkingDir;
                // Updating the row already on disk keeps its Id, so PenEvent rows that refer to it
                // through SubscriberId stay attached.
                _connection.Update(subscriberOnDisk);
            }
            else
            {
                // Only reached when no row has this Name. The unique constraint would reject a
                // second insert with the same Name.
                _connection.Insert(subscriber);
            }
            // Invalidate list so it will be recreated on the next request
            _subscriberCache = null;
        }

        public Subscriber GetSubscriber(string name)
        {
            Subscriber subscriber = null;

            var subscribers = _connection.Table<Subscriber>().Where(s => s.Name.Equals(name));
            // Null is returned both when there is no row and when the count is not exactly one.
            if (subscribers.Count() == 1)
            {
                subscriber = subscribers.First();
            }
            return subscriber;
        }

        // We want an in memory cache of subscribers, so that the database
        // is only read again after a subscriber has been inserted or updated.
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<Subscriber> GetAllSubscribers()
        {
            if (_subscriberCache == null)
            {
                _subscriberCache = _connection.Table<Subscriber>().ToList();
            }
            // Callers share this same list instance until the next insert or update.
            return _subscriberCache;
        }
    }
}
