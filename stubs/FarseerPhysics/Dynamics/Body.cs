// Stand-in for the physics library: a rigid body moved by its velocity, forces and impulses.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public class Body
    {
        // The most a body may travel in one step, in physics units.
        private const float MaxTranslation = 2f;

        internal readonly List<Fixture> Fixtures = new List<Fixture>();
        private Vector2 force;

        public Vector2 Position { get; set; }
        public Vector2 LinearVelocity { get; set; }
        public float Rotation { get; set; }
        public float AngularVelocity { get; set; }
        public float AngularDamping { get; set; }
        public float LinearDamping { get; set; }
        public BodyType BodyType { get; set; }
        public bool Enabled { get; set; }
        public bool FixedRotation { get; set; }
        public bool IsBullet { get; set; }
        public float Mass { get; private set; }
        public object UserData { get; set; }

        public bool IsStatic
        {
            get { return BodyType == BodyType.Static; }
        }

        internal Body()
        {
            Enabled = true;
        }

        /// <summary>
        /// Sums the masses stored in the shapes; a body without mass weighs 1.
        /// </summary>
        public void ResetMassData()
        {
            Mass = 0f;
            foreach (Fixture fixture in Fixtures)
            {
                Mass += fixture.Shape.MassData.Mass;
            }
            if (Mass <= 0f)
            {
                Mass = 1f;
            }
        }

        /// <summary>
        /// Adds a force at the centre; forces act over the next step and are then cleared.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            this.force += force;
        }

        public void ApplyLinearImpulse(ref Vector2 impulse)
        {
            if (BodyType == BodyType.Dynamic)
            {
                LinearVelocity += impulse / Mass;
            }
        }

        /// <summary>
        /// The game always pushes at the body's position, so the impulse acts at the centre.
        /// </summary>
        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            ApplyLinearImpulse(ref impulse);
        }

        internal void Integrate(float dt, Vector2 gravity)
        {
            if (BodyType == BodyType.Dynamic)
            {
                LinearVelocity += (gravity + force / Mass) * dt;
                LinearVelocity *= 1f / (1f + dt * LinearDamping);
                AngularVelocity *= 1f / (1f + dt * AngularDamping);
            }
            force = Vector2.Zero;
            if (BodyType == BodyType.Static || dt == 0f)
            {
                return;
            }
            float travel = LinearVelocity.Length() * dt;
            if (travel > MaxTranslation)
            {
                LinearVelocity *= MaxTranslation / travel;
            }
            Position += LinearVelocity * dt;
            if (!FixedRotation)
            {
                Rotation += AngularVelocity * dt;
            }
        }
    }
}
