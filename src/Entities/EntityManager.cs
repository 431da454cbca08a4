/*
 * Holds the live entities and updates each one once per frame, skipping the whole frame while the
 * game is paused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using States.Game;

namespace Entities
{
    class EntityManager
    {
        List<Entity> entities = new List<Entity>();

        public EntityManager()
        {
        }

        //methods
        public void Update(float timeInSeconds)
        {
            if (GameState.GamePaused)
                return;

            // Count is read on every pass, so an entity added during an update is also updated in
            // the same frame.
            for (int i = 0; i < entities.Count; i++)
            {   
                entities[i].Update(timeInSeconds);
            }
        }

        public void AddEntity(Entity entity)
        {
            entities.Add(entity);
        }

        /// <summary>
        /// Removes only the first matching entry, and AddEntity does not block duplicates.
        /// </summary>
        public void RemoveEntity(Entity entity)
        {
            entities.Remove(entity);
        }

        public void WriteNumberOfEntities()
        {
            System.Console.WriteLine("");
            System.Console.WriteLine("Number of entities: " + entities.Count);
            System.Console.WriteLine("");
        }
    }
}
