namespace Helpers
{
    public interface IObjectPool
    {
        /// <summary>
        /// Cleans up the pool so that it is ready to be shut down.
        /// Can also help ensure that once our game is over, we don't
        /// consume any addtional memory.
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Initializes the pool with a specific capacity - will not lock the pool
        /// </summary>
        /// <param name="initialSize">The inital capacity you would like the pool to start with</param>
        void InitPool(int initialSize);

        /// <summary>
        /// Initializes the pool with a specific capacity and locks the pool so that it can't be
        /// resized.
        /// </summary>
        /// <param name="initialSize">The number of poolable objects to create</param>
        void InitPoolAndLock(int initialSize);

        /// <summary>
        /// Flushes the pool so that any unused objects are removed from the collection of pooled objects.
        /// NOTE: This method will do nothing to the pool if the 'Locked' property is set to true
        /// </summary>
        void Flush();

        /// <summary>
        /// Gets or sets a bool value that determines if the pool should be locked, thereby preventing
        /// any modifications to the pool size.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Gets the maximum number of poolable objects this pool currently has
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// Gets the number of unused instances this pool currently has
        /// </summary>
        int NumAvailableInstances { get; }

    }
}
