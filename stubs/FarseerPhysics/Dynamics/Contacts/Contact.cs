// Stand-in for the physics library: two fixtures in contact.
using FarseerPhysics.Collision;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        internal Manifold manifold;
        // False once BeginContact refused the pair.
        internal bool Touching;

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
        }

        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }

        /// <summary>
        /// Holds the unit normal from FixtureA's centre towards FixtureB's.
        /// </summary>
        public Manifold Manifold
        {
            get { return manifold; }
        }

        public bool IsTouching()
        {
            return Touching;
        }
    }
}
