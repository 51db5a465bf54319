/*
 * Declares pen event storage: queuing inserts and flushing them, reading events one at a time, in
 * batches, in full or per subscriber, deleting them, and purging events older than a given age.
 */
using StrokeServiceLib.Domain;
using System;
using System.Collections.Generic;

namespace StrokeServiceLib.DataAccessLayer
{
    public interface IPenEventDao
    {
        bool InsertPenEvent(PenEvent penEvent);

        bool WriteToDatabase();

        PenEvent GetAndDeleteNextPenEvent();

        PenEvent GetAndTagNextPenEventOfSubscriber(int subscriberId);

        IEnumerable<PenEvent> GetAndDeleteAllPenEvents();

        IEnumerable<PenEvent> GetAllEventsOfSubscriber(int subscriberId);

        int DeleteAllEventsOfSubscriber(int subscriberId);

        IEnumerable<PenEvent> GetAndDeleteNextBulkPenEvents();

        int PurgeOldData(TimeSpan maxDataAge);
    }
}
