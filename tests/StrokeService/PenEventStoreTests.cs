/*
 * Checks the stroke service's SQLite store rules on a new database file for each test, which the
 * constructor creates and Dispose deletes. The subscriber DAO is built directly, but the event
 * DAO's type is internal, so reflection creates it with the shared connection. Tests queue events
 * through the DAO, then count or read rows straight from the connection to see what actually
 * reached the table.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using StrokeServiceLib.DataAccessLayer;
using StrokeServiceLib.DataAccessLayer.Domain;
using StrokeServiceLib.DataAccessLayer.SQLite;
using StrokeServiceLib.Domain;
using Xunit;

namespace Tests.StrokeService
{
    // The stroke service's store rules, against a temporary database.
    public sealed class PenEventStoreTests : IDisposable
    {
        /// <summary>
        /// The Guid in the name keeps each test's database file separate.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "galrotix-strokes-" + Guid.NewGuid() + ".db");

        private readonly SQLiteConnection connection;

        private readonly IPenEventDao events;

        public PenEventStoreTests()
        {
            this.connection = new SQLiteConnection(this.path, false);
            // The event store is internal to the service; it is made as DALFactory makes it.
            this.events = (IPenEventDao)Activator.CreateInstance(typeof(IPenEventDao).Assembly.GetType("StrokeServiceLib.DataAccessLayer.SQLite.SQLitePenEventDao"), this.connection);
        }

        public void Dispose()
        {
            // The connection is closed first so that the database file is released before it is
            // deleted.
            this.connection.Dispose();
            File.Delete(this.path);
        }

        /// <summary>
        /// Each time becomes one NewCoordinate event for the subscriber; insertion order is the
        /// order of the arguments.
        /// </summary>
        private void Queue(int subscriberId, params long[] times)
        {
            foreach (long time in times)
            {
                this.events.InsertPenEvent(new PenEvent { SubscriberId = subscriberId, Time = time, PenEventType = PenEventType.NewCoordinate });
            }
        }

        private static long Milliseconds(DateTime time)
        {
            // Milliseconds from 1970-01-01 of the given value; for example, one second past that
            // moment gives 1000.
            return (long)(time - new DateTime(1970, 1, 1)).TotalMilliseconds;
        }

        [Fact]
        public void SubscriberIsUpdatedByNameKeepingItsIdAndTheListFollows()
        {
            var subscribers = new SQLiteSubscriberDao(this.connection);
            subscribers.InsertOrUpdateSubscriber(new Subscriber { Name = "paper", ExeName = "old" });
            int id = subscribers.GetSubscriber("paper").Id;
            Assert.Equal("old", subscribers.GetAllSubscribers().Single().ExeName);

            // The same name updates the row found by name instead of adding a second subscriber,
            // so Id stays the same while the other fields change.
            subscribers.InsertOrUpdateSubscriber(new Subscriber { Name = "paper", ExeName = "new", AutoStartStartRange = "1.1.1.1" });

            var stored = subscribers.GetAllSubscribers().Single();
            Assert.Equal(id, stored.Id);
            Assert.Equal("new", stored.ExeName);
            Assert.Equal("1.1.1.1", stored.AutoStartStartRange);
        }

        [Fact]
        public void QueuedEventsReachTheTableOnlyWhenWrittenOrRead()
        {
            this.Queue(1, 10, 20);
            // Inserted events are held back and the table is still empty at this point.
            Assert.Equal(0, this.connection.Table<PenEvent>().Count());

            // The read writes the queued events out, then returns them in time order.
            Assert.Equal(new long[] { 10, 20 }, this.events.GetAllEventsOfSubscriber(1).Select(e => e.Time));
            Assert.Equal(2, this.connection.Table<PenEvent>().Count());
        }

        [Fact]
        public void TaggingHandsOutEachEventOfTheSubscriberOnceAndKeepsTheRows()
        {
            this.Queue(1, 10, 20);
            this.Queue(2, 30);

            // Each call hands out the subscriber's oldest untagged event. Subscriber 2's event is
            // never handed out here, the third call returns null, and all three rows remain.
            Assert.Equal(10, this.events.GetAndTagNextPenEventOfSubscriber(1).Time);
            Assert.Equal(20, this.events.GetAndTagNextPenEventOfSubscriber(1).Time);
            Assert.Null(this.events.GetAndTagNextPenEventOfSubscriber(1));
            Assert.Equal(3, this.connection.Table<PenEvent>().Count());
        }

        [Theory]
        [InlineData(250, 100)]
        [InlineData(42, 42)]
        [InlineData(0, 0)]
        public void BulkFetchReturnsAtMostHundredOldestAndDeletesThem(int stored, int returned)
        {
            // The times run from 1 to stored, so the oldest events are the lowest times. With 250,
            // times 1 to 100 are returned and 150 rows remain; with 0, nothing is returned.
            this.Queue(1, Enumerable.Range(1, stored).Select(i => (long)i).ToArray());

            var bulk = this.events.GetAndDeleteNextBulkPenEvents().ToList();

            Assert.Equal(Enumerable.Range(1, returned).Select(i => (long)i), bulk.Select(e => e.Time));
            Assert.Equal(stored - returned, this.connection.Table<PenEvent>().Count());
        }

        [Fact]
        public void PurgeDeletesEventsOlderThanTheMaximumAgeButNotUntimedOnes()
        {
            // Three events: time 0, one three hours old and one current.
            this.Queue(1, 0, Milliseconds(DateTime.Now - TimeSpan.FromHours(3)), Milliseconds(DateTime.Now));

            // With a maximum age of two hours, only the three-hour-old event goes; time 0 is kept,
            // which is what First then reads.
            Assert.Equal(1, this.events.PurgeOldData(TimeSpan.FromHours(2)));
            Assert.Equal(2, this.connection.Table<PenEvent>().Count());
            Assert.Equal(0, this.connection.Table<PenEvent>().First().Time);
        }

        [Fact]
        public void DeletingASubscribersEventsLeavesTheOthers()
        {
            this.Queue(1, 10, 20);
            this.Queue(2, 30);

            // The return value is the number of rows deleted; subscriber 2's event is the only row
            // left.
            Assert.Equal(2, this.events.DeleteAllEventsOfSubscriber(1));
            Assert.Equal(30, this.connection.Table<PenEvent>().Single().Time);
        }
    }
}
