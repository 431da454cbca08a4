namespace Helpers
{
    public interface IPooledObject
    {
        /// <summary>
        /// Represents the event that gets fired when this object is released back to the pool
        /// </summary>
        FireOnceEvent<IPooledObject> OnReleased { get; }

        /// <summary>
        /// Returns the pooled object to the pool once the instance is no longer
        /// needed - either this, or in some cases the static IPooledObject.Release method, must be called
        /// when a pooled instance is no longer needed.
        /// </summary>
        void Release();

        /// <summary>
        /// Gets the current pool state of this poolable object - either Available, Acquired or Releasing
        /// </summary>
        PooledObjectState PoolState { get; }

    }

    public interface IPooledObject<T>
    {
        /// <summary>
        /// Represents the event that gets fired when this object is released back to the pool
        /// </summary>
        FireOnceEvent<IPooledObject<T>> OnReleased { get; }

        /// <summary>
        /// Returns the pooled object to the pool once the instance is no longer
        /// needed - either this, or in some cases the static IPooledObject.Release method, must be called
        /// when a pooled instance is no longer needed.
        /// </summary>
        void Release();

        /// <summary>
        /// Gets the current pool state of this poolable object - either Available, Acquired or Releasing
        /// </summary>
        PooledObjectState PoolState { get; }

    }
}
