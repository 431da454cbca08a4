/*
 * One game-wide registry of services keyed by type, kept in MonoGame's GameServiceContainer, so any
 * class can reach the state manager, input, content, renderer and the play-session objects. Adding
 * a service replaces any earlier one of the same type; asking for one that is not there gives null.
 */
using Microsoft.Xna.Framework;

namespace Helpers
{
    static class GameServices
    {
        private static GameServiceContainer container = new GameServiceContainer();

        public static void AddService<T>(T service)
        {
            container.RemoveService(typeof(T));
            container.AddService(typeof(T), service);
        }

        public static T GetService<T>()
        {
            return (T)container.GetService(typeof(T));
        }

        public static void RemoveService<T>()
        {
            container.RemoveService(typeof(T));
        }
    }
}
