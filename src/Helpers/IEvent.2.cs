using System;

namespace Helpers
{
    public interface IEvent<T>
    {
        /// <summary>
        /// Gets the number of subscribers currently registered to this event
        /// </summary>
        int NumSubscribers { get; }

        /// <summary>
        /// Adds an event to the subscriber list
        /// </summary>
        /// <param name="handler">The handler to place in the list</param>
        void Add(Action<T> handler);

        /// <summary>
        /// Removes an event from the subscriber list
        /// </summary>
        /// <param name="handler">The handler to remove</param>
        /// <returns>A boolean value indicating whether the handler has been removed</returns>
        bool Remove(Action<T> handler);

        /// <summary>
        /// Removes all handlers from the list of subscribers
        /// </summary>
        void Clear();

        /// <summary>
        /// Notifies all subscribers by invoking each one, passing in the argument
        /// </summary>
        /// <param name="args">
        /// The msg object to pass to all subscribers when invoking the method.
        /// Should be either a built-in type such as an int, or a class that is
        /// derived from MsgArgs
        /// </param>
        void Notify(T args);

    }
}
