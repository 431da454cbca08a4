using System;

namespace Helpers
{
    public interface IEvent
    {
        /// <summary>
        /// Gets the number of subscribers currently registered to this event
        /// </summary>
        int NumSubscribers { get; }

        /// <summary>
        /// Adds an event to the subscriber list
        /// <remarks>This method will not add a handler to the subscribers list if it is already listed.</remarks>
        /// </summary>
        /// <param name="handler">The handler to place in the list</param>
        void Add(Action handler);

        /// <summary>
        /// Removes an event from the subscriber list
        /// </summary>
        /// <param name="handler">The handler to remove</param>
        /// <returns>A boolean value indicating whether the handler has been removed</returns>
        bool Remove(Action handler);

        /// <summary>
        /// Removes all handlers from the list of subscribers
        /// </summary>
        void Clear();

        /// <summary>
        /// Notifies all subscribers by invoking each one
        /// </summary>
        void Notify();

    }
}
