using System;
using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// A list of subscribers that are all invoked, in the order they were added, on Notify.
    /// </summary>
    public class Event<T> : IEvent<T>
    {
        private readonly List<Action<T>> subscribers = new List<Action<T>>();

        public int NumSubscribers
        {
            get { return subscribers.Count; }
        }

        public void Add(Action<T> handler)
        {
            if (!subscribers.Contains(handler))
                subscribers.Add(handler);
        }

        public bool Remove(Action<T> handler)
        {
            return subscribers.Remove(handler);
        }

        public void Clear()
        {
            subscribers.Clear();
        }

        public virtual void Notify(T args)
        {
            foreach (Action<T> handler in subscribers.ToArray())
                handler(args);
        }
    }
}
