namespace Helpers
{
    public interface IObjectPool<T> : IObjectPool
    {
        /// <summary>
        /// Acquires a pooled instance - this method is guaranteed to not return
        /// a null object unless the 'Locked' property is set to true
        /// </summary>
        /// <returns>A poolable object to use</returns>
        T Acquire();
    }
}
