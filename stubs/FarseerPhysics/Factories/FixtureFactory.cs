// Stand-in for the physics library: each call makes a new body at the origin with one fixture.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Factories
{
    public static class FixtureFactory
    {
        /// <summary>
        /// A box of the full width and height, centred on the body.
        /// </summary>
        public static Fixture CreateRectangle(World world, float width, float height, float density)
        {
            float x = width * 0.5f;
            float y = height * 0.5f;
            return Create(world, new Shape(new Vector2[] { new Vector2(-x, -y), new Vector2(x, -y), new Vector2(x, y), new Vector2(-x, y) }, density));
        }

        /// <summary>
        /// An ellipse approximated by a polygon with the given number of edges.
        /// </summary>
        public static Fixture CreateEllipse(World world, float xRadius, float yRadius, int edges, float density)
        {
            Vector2[] points = new Vector2[edges];
            for (int i = 0; i < edges; i++)
            {
                float angle = MathHelper.TwoPi * i / edges;
                points[i] = new Vector2(xRadius * (float)Math.Cos(angle), yRadius * (float)Math.Sin(angle));
            }
            return Create(world, new Shape(points, density));
        }

        public static Fixture CreateCircle(World world, float radius, float density)
        {
            return Create(world, new Shape(radius, density));
        }

        public static Fixture CreatePolygon(World world, Vertices vertices, float density)
        {
            return Create(world, new Shape(vertices.ToArray(), density));
        }

        private static Fixture Create(World world, Shape shape)
        {
            Body body = new Body();
            Fixture fixture = new Fixture(body, shape);
            body.ResetMassData();
            world.AddBody(body);
            return fixture;
        }
    }
}
