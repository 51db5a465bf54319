/*
 * Declares saving a subscriber, finding one by name, and listing all registered subscribers.
 */
using StrokeServiceLib.DataAccessLayer.Domain;
using System.Collections.Generic;

namespace StrokeServiceLib.DataAccessLayer.SQLite
{
    public interface ISubscriberDao
    {
        void InsertOrUpdateSubscriber(Subscriber subscriber);

        Subscriber GetSubscriber(string name);

        List<Subscriber> GetAllSubscribers();
    }
}
