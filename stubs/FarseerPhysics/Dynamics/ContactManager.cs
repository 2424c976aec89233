// Stand-in for the physics library: finds overlapping fixtures and raises the contact callbacks.
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class ContactManager
    {
        public PreSolveDelegate PreSolve;
        public BeginContactDelegate BeginContact;

        private Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        /// <summary>
        /// Pairs of enabled fixtures whose bounding boxes overlap, that pass the filter and of
        /// which at least one body is dynamic, are in contact. BeginContact is asked once when a
        /// pair first touches; a refused pair stays refused until it parts. PreSolve follows at
        /// every step for accepted pairs.
        /// </summary>
        internal void Collide(List<Body> bodies)
        {
            List<Fixture> fixtures = new List<Fixture>();
            List<Vector2> lowers = new List<Vector2>();
            List<Vector2> uppers = new List<Vector2>();
            foreach (Body body in bodies)
            {
                if (!body.Enabled)
                {
                    continue;
                }
                foreach (Fixture fixture in body.Fixtures)
                {
                    Vector2 lower, upper;
                    fixture.GetBounds(out lower, out upper);
                    fixtures.Add(fixture);
                    lowers.Add(lower);
                    uppers.Add(upper);
                }
            }
            Dictionary<long, Contact> current = new Dictionary<long, Contact>();
            for (int i = 0; i < fixtures.Count; i++)
            {
                for (int j = i + 1; j < fixtures.Count; j++)
                {
                    Fixture a = fixtures[i];
                    Fixture b = fixtures[j];
                    if (a.Body == b.Body || (a.Body.BodyType != BodyType.Dynamic && b.Body.BodyType != BodyType.Dynamic))
                    {
                        continue;
                    }
                    if (lowers[i].X > uppers[j].X || lowers[j].X > uppers[i].X || lowers[i].Y > uppers[j].Y || lowers[j].Y > uppers[i].Y || !CollisionFilter.ShouldCollide(a, b))
                    {
                        continue;
                    }
                    long key = ((long)Math.Min(a.Id, b.Id) << 32) | (long)Math.Max(a.Id, b.Id);
                    Contact contact;
                    bool isNew = !contacts.TryGetValue(key, out contact);
                    if (isNew)
                    {
                        contact = new Contact(a, b);
                    }
                    current[key] = contact;
                    Vector2 normal = contact.FixtureB.WorldCentre() - contact.FixtureA.WorldCentre();
                    contact.manifold.LocalNormal = normal == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(normal);
                    if (isNew)
                    {
                        contact.Touching = BeginContact == null || BeginContact(contact);
                    }
                    if (contact.Touching && PreSolve != null)
                    {
                        PreSolve(contact, ref contact.manifold);
                    }
                }
            }
            contacts = current;
        }
    }
}
