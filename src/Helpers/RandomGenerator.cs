/*
 * Shares one lazily created Random across the game through static helpers, so every caller draws
 * from a single sequence seeded once by the default Random constructor.
 */
using System;
using Microsoft.Xna.Framework;

namespace Helpers
{
    // A singleton class that extends Random to give it some extra functionality
    class RandomGenerator : System.Random
    {
        static RandomGenerator inst = null;

        private RandomGenerator()
            : base()
        { }

        static private RandomGenerator Inst()
        {
            if (inst == null)
                inst = new RandomGenerator();
            return inst;
        }

        static public int GetInt()
        {
            return Inst().Next();
        }
        static public int GetInt(int maxValue)
        {
            return Inst().Next(maxValue);
        }
        static public int GetInt(int minValue, int maxValue)
        {
            return Inst().Next(minValue, maxValue);
        }

        static public double GetDouble()
        {
            return Inst().NextDouble();
        }

        /// <summary>
        /// Upper bounds are exclusive and the parts are whole numbers: GetVector2(0, 10, 5, 6)
        /// gives X from 0 to 9 and Y always 5.
        /// </summary>
        static public Vector2 GetVector2(int minX, int maxX, int minY, int maxY)
        {
            return new Vector2(GetInt(minX, maxX), GetInt(minY, maxY));
        }
    }
}
