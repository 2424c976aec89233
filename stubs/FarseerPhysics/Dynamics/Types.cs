// Stand-in for the physics library: body kinds, collision categories and the callback types.
using System;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }

    [Flags]
    public enum Category
    {
        None = 0,
        Cat1 = 1 << 0,
        Cat2 = 1 << 1,
        Cat3 = 1 << 2,
        Cat30 = 1 << 29,
        All = int.MaxValue,
    }

    public delegate void PreSolveDelegate(Contact contact, ref Manifold oldManifold);

    /// <summary>
    /// Returning false refuses the contact until the two fixtures part.
    /// </summary>
    public delegate bool BeginContactDelegate(Contact contact);

    /// <summary>
    /// Returning -1 skips the fixture, 0 ends the cast, and a fraction shortens the ray to it.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);
}
