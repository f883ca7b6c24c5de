using System.Collections;
using System.Threading;

namespace QuaveTo
{
    /// <summary>
    /// The subscriptions of a server. Lock and Unlock may nest on one thread.
    /// </summary>
    public class SubscriptionList
    {
        readonly ArrayList list = new ArrayList();

        public void Lock()
        {
            Monitor.Enter(list);
        }

        public void Unlock()
        {
            Monitor.Exit(list);
        }

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        public EventSubscription this[int index]
        {
            get { lock (list) return (EventSubscription)list[index]; }
        }

        /// <summary>A copy, safe to walk while subscriptions come and go.</summary>
        public EventSubscription[] GetAll()
        {
            lock (list) return (EventSubscription[])list.ToArray(typeof(EventSubscription));
        }

        public void Add(EventSubscription subscription)
        {
            lock (list) list.Add(subscription);
        }

        public void Remove(EventSubscription subscription)
        {
            lock (list) list.Remove(subscription);
        }
    }
}
