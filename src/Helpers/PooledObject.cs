/*
 * Base for objects that are reused instead of allocated during play (bullets, trail segments).
 * Each type T has one pool: Acquire takes an unused instance, growing the pool unless it is locked,
 * and Release runs ReleaseInternal, fires OnReleased and hands the instance back.
 */
using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// The constraint makes T the concrete subclass itself, so Release can cast this to T and the
    /// pool can create instances with new T().
    /// </summary>
    public abstract class PooledObject<T> : IPooledObject where T : PooledObject<T>, new()
    {
        /// <summary>
        /// Static in a generic class, so each closed type T, such as Bullet, gets its own separate
        /// pool.
        /// </summary>
        private static readonly ObjectPool pool = new ObjectPool();
        private readonly FireOnceEvent<IPooledObject> onReleased = new FireOnceEvent<IPooledObject>();

        public static IObjectPool<T> Pool
        {
            get { return pool; }
        }

        public static T Acquire()
        {
            return pool.Acquire();
        }

        public FireOnceEvent<IPooledObject> OnReleased
        {
            get { return onReleased; }
        }

        public PooledObjectState PoolState { get; private set; }

        public void Release()
        {
            // Only an acquired instance is released: a second Release, or one made from
            // ReleaseInternal or an OnReleased handler while Releasing, returns here, so no
            // instance is pushed onto the stack twice.
            if (PoolState != PooledObjectState.Acquired)
                return;

            PoolState = PooledObjectState.Releasing;
            // Cleanup and handlers run before the instance goes back on the stack, so none of them
            // can see it acquired again by someone else.
            ReleaseInternal();
            onReleased.Notify(this);
            PoolState = PooledObjectState.Available;
            pool.Return((T)this);
        }

        protected virtual void ReleaseInternal()
        {
        }

        private sealed class ObjectPool : IObjectPool<T>
        {
            private readonly Stack<T> available = new Stack<T>();
            private int capacity;

            public bool Locked { get; set; }

            public int Capacity
            {
                get { return capacity; }
            }

            public int NumAvailableInstances
            {
                get { return available.Count; }
            }

            public void InitPool(int initialSize)
            {
                // Grows only up to initialSize: with capacity 5, InitPool(8) adds 3 instances and
                // InitPool(3) adds none.
                while (capacity < initialSize)
                {
                    available.Push(new T());
                    capacity++;
                }
            }

            public void InitPoolAndLock(int initialSize)
            {
                InitPool(initialSize);
                Locked = true;
            }

            public T Acquire()
            {
                if (available.Count == 0)
                {
                    // A locked, empty pool answers null instead of growing, so callers must check
                    // the result.
                    if (Locked)
                        return null;
                    available.Push(new T());
                    capacity++;
                }

                T instance = available.Pop();
                instance.PoolState = PooledObjectState.Acquired;
                return instance;
            }

            public void Return(T instance)
            {
                available.Push(instance);
            }

            public void Flush()
            {
                if (Locked)
                    return;
                // Capacity counts acquired instances too; only the idle ones are dropped, so
                // capacity 10 with 4 available leaves capacity 6.
                capacity -= available.Count;
                available.Clear();
            }

            public void CleanUp()
            {
                Locked = false;
                Flush();
            }
        }
    }
}
