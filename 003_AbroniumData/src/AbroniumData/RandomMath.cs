using System;
using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// The random numbers shared by the whole game.
    /// </summary>
    public static class RandomMath
    {
        public static Random Random = new Random();

        /// <summary>
        /// A float from min up to max.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)Random.NextDouble() * (max - min);
        }

        /// <summary>
        /// An int from min up to and including max.
        /// </summary>
        public static int RandomBetween(int min, int max)
        {
            return Random.Next(min, max + 1);
        }

        /// <summary>
        /// A vector of length 1 in a random direction.
        /// </summary>
        public static Vector2 RandomDirection()
        {
            float angle = RandomBetween(0f, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
