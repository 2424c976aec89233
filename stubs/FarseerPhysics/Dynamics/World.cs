// Stand-in for the physics library: the set of bodies, stepping and ray casts.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class World
    {
        private readonly Vector2 gravity;
        private readonly List<Body> added = new List<Body>();
        private readonly List<Body> removed = new List<Body>();

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
            ContactManager = new ContactManager();
            BodyList = new List<Body>();
        }

        public ContactManager ContactManager { get; private set; }

        /// <summary>
        /// The live bodies. Added and removed bodies join or leave it at the next Step.
        /// </summary>
        public List<Body> BodyList { get; private set; }

        internal void AddBody(Body body)
        {
            added.Add(body);
        }

        public void RemoveBody(Body body)
        {
            if (!added.Remove(body))
            {
                removed.Add(body);
            }
        }

        /// <summary>
        /// Applies pending additions and removals, moves the enabled bodies, then updates the
        /// contacts. A zero step moves nothing.
        /// </summary>
        public void Step(float dt)
        {
            foreach (Body body in removed)
            {
                BodyList.Remove(body);
            }
            removed.Clear();
            BodyList.AddRange(added);
            added.Clear();
            foreach (Body body in BodyList)
            {
                if (body.Enabled)
                {
                    body.Integrate(dt, gravity);
                }
            }
            // Contacts only raise the callbacks here, so overlapping bodies are never pushed
            // apart; Farseer's solver separates touching bodies.
            ContactManager.Collide(BodyList);
        }

        /// <summary>
        /// Reports the fixtures of enabled bodies whose bounding circles the segment crosses,
        /// nearest first.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            Vector2 ray = point2 - point1;
            float length2 = ray.LengthSquared();
            if (length2 == 0f)
            {
                return;
            }
            List<Tuple<float, Fixture, Vector2>> hits = new List<Tuple<float, Fixture, Vector2>>();
            foreach (Body body in BodyList)
            {
                if (!body.Enabled)
                {
                    continue;
                }
                foreach (Fixture fixture in body.Fixtures)
                {
                    // Polygons are tested as their bounding circles too, so hits and normals on
                    // them differ from Farseer, which casts against the exact shape.
                    Vector2 centre = fixture.WorldCentre();
                    Vector2 offset = point1 - centre;
                    float b = Vector2.Dot(offset, ray);
                    float c = offset.LengthSquared() - fixture.Shape.Radius * fixture.Shape.Radius;
                    float discriminant = b * b - length2 * c;
                    if ((c > 0f && b > 0f) || discriminant < 0f)
                    {
                        continue;
                    }
                    // A segment that starts inside a circle is reported at fraction 0, whereas
                    // Farseer reports no hit for a shape containing the start.
                    float fraction = Math.Max(0f, (-b - (float)Math.Sqrt(discriminant)) / length2);
                    if (fraction <= 1f)
                    {
                        hits.Add(Tuple.Create(fraction, fixture, centre));
                    }
                }
            }
            hits.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            float maxFraction = 1f;
            foreach (Tuple<float, Fixture, Vector2> hit in hits)
            {
                if (hit.Item1 > maxFraction)
                {
                    break;
                }
                Vector2 point = point1 + ray * hit.Item1;
                Vector2 normal = point - hit.Item3;
                normal = normal == Vector2.Zero ? -ray : normal;
                normal.Normalize();
                float result = callback(hit.Item2, point, normal, hit.Item1);
                if (result == 0f)
                {
                    return;
                }
                if (result > 0f && result < maxFraction)
                {
                    maxFraction = result;
                }
            }
        }
    }
}
