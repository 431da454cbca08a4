/*
 * Calls the base Notify and then Clear, so each notification is followed by a reset of the event.
 */
using Microsoft.Xna.Framework;

namespace Helpers
{
    public class FireOnceEvent<T> : Event<T>
    {
        public override void Notify(T args)
        {
            base.Notify(args);
            Clear();
        }
    }
}
