/*
 * Lifecycle states a pooled object moves through: available, acquired, releasing.
 */
namespace Helpers
{
    public enum PooledObjectState
    {
        Available,
        Acquired,
        Releasing
    }
}
