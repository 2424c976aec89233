// Stand-in for the physics library: a shape attached to a body, with its collision filter.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class Fixture
    {
        private static int lastId;
        internal readonly int Id = ++lastId;

        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        public CollisionFilter CollisionFilter { get; private set; }
        /// <summary>
        /// Nothing in this stub reads IsSensor, so sensors and solid fixtures behave alike; in
        /// Farseer a sensor reports contacts but never blocks bodies.
        /// </summary>
        public bool IsSensor { get; set; }
        /// <summary>
        /// Nothing in this stub reads Restitution, so bodies never bounce; in Farseer it sets how
        /// strongly a body rebounds from a contact.
        /// </summary>
        public float Restitution { get; set; }
        public object UserData { get; set; }

        internal Fixture(Body body, Shape shape)
        {
            Body = body;
            Shape = shape;
            CollisionFilter = new CollisionFilter();
            body.Fixtures.Add(this);
        }

        internal Vector2 WorldCentre()
        {
            return Body.Position + Vector2.Transform(Shape.Centre, Matrix.CreateRotationZ(Body.Rotation));
        }

        /// <summary>
        /// The world-space bounding box of the shape at the body's current position and rotation.
        /// </summary>
        internal void GetBounds(out Vector2 lower, out Vector2 upper)
        {
            if (Shape.Points == null)
            {
                Vector2 centre = WorldCentre();
                lower = centre - new Vector2(Shape.Radius);
                upper = centre + new Vector2(Shape.Radius);
                return;
            }
            Matrix transform = Matrix.CreateRotationZ(Body.Rotation) * Matrix.CreateTranslation(Body.Position.X, Body.Position.Y, 0f);
            lower = new Vector2(float.MaxValue);
            upper = new Vector2(float.MinValue);
            foreach (Vector2 point in Shape.Points)
            {
                Vector2 world = Vector2.Transform(point, transform);
                lower = Vector2.Min(lower, world);
                upper = Vector2.Max(upper, world);
            }
        }
    }

    public class CollisionFilter
    {
        private readonly List<Fixture> ignored = new List<Fixture>();

        public Category CollisionCategories { get; set; }
        public Category CollidesWith { get; set; }
        public short CollisionGroup { get; set; }

        internal CollisionFilter()
        {
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
        }

        public void IgnoreCollisionWith(Fixture fixture)
        {
            if (!ignored.Contains(fixture))
            {
                ignored.Add(fixture);
            }
        }

        public void RestoreCollisionWith(Fixture fixture)
        {
            ignored.Remove(fixture);
        }

        /// <summary>
        /// Ignored pairs never collide; a shared non-zero group decides next (positive always,
        /// negative never); otherwise each side's categories must be in the other's mask.
        /// </summary>
        internal static bool ShouldCollide(Fixture a, Fixture b)
        {
            CollisionFilter fa = a.CollisionFilter;
            CollisionFilter fb = b.CollisionFilter;
            if (fa.ignored.Contains(b) || fb.ignored.Contains(a))
            {
                return false;
            }
            if (fa.CollisionGroup != 0 && fa.CollisionGroup == fb.CollisionGroup)
            {
                return fa.CollisionGroup > 0;
            }
            return (fa.CollidesWith & fb.CollisionCategories) != 0 && (fb.CollidesWith & fa.CollisionCategories) != 0;
        }
    }
}
