// Stand-in for the physics library: the contact normal and an axis-aligned box.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    /// <summary>
    /// Holds only the normal, unlike Farseer's Manifold, which also carries the contact points.
    /// </summary>
    public struct Manifold
    {
        public Vector2 LocalNormal;
    }

    public struct AABB
    {
        private Vector2 lowerBound;
        private Vector2 upperBound;

        public AABB(ref Vector2 lower, ref Vector2 upper)
        {
            lowerBound = lower;
            upperBound = upper;
        }

        public bool Contains(ref Vector2 point)
        {
            return point.X >= lowerBound.X && point.X <= upperBound.X && point.Y >= lowerBound.Y && point.Y <= upperBound.Y;
        }
    }
}
