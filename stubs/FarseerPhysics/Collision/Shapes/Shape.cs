// Stand-in for the physics library: a fixture's shape, either a circle or a polygon, with its mass.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
    public struct MassData
    {
        public float Mass;
    }

    public class Shape
    {
        /// <summary>
        /// A field, so that callers can write shape.MassData.Mass directly.
        /// </summary>
        public MassData MassData;

        // Polygon corners in body space; null for a circle.
        internal readonly Vector2[] Points;
        // The bounding circle in body space (for a circle, the circle itself).
        internal readonly Vector2 Centre;
        internal readonly float Radius;
        private readonly float area;
        private float density;

        internal Shape(float radius, float density)
        {
            Radius = radius;
            area = MathHelper.Pi * radius * radius;
            Density = density;
        }

        internal Shape(Vector2[] points, float density)
        {
            Points = points;
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 next = points[(i + 1) % points.Length];
                area += points[i].X * next.Y - next.X * points[i].Y;
                Centre += points[i] / points.Length;
            }
            area = Math.Abs(area) * 0.5f;
            foreach (Vector2 point in points)
            {
                Radius = Math.Max(Radius, Vector2.Distance(point, Centre));
            }
            Density = density;
        }

        /// <summary>
        /// Setting the density recomputes the mass from the area.
        /// </summary>
        public float Density
        {
            get { return density; }
            set
            {
                density = value;
                MassData.Mass = area * value;
            }
        }
    }
}
