/*
 * Keeps subscribed names in a HashSet, so adding a name twice stores it once and removing an
 * absent name does nothing.
 */
using System.Collections.Generic;

namespace com.quararex.communications.client.things.events
{
    public class EventSubscriptionCollection : HashSet<string>
    {
        public void addSubscription(string name)
        {
            Add(name);
        }

         public void removeSubscription(string name)
        {
            Remove(name);
        }

         public bool isSubscribed(string name)
        {
            return Contains(name);
        }
    }
}
