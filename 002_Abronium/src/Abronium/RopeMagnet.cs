/*
 * Provides the rope's tip: a static sensor that follows the last live RopeLink, grabs locked items
 * it touches while the rope is held, and pulls the grabbed item toward itself. The target lives in
 * connectedTarget and changes only through Touch and Attach, and the target's sensor flag is on
 * while it is held. Update keeps the magnet at contact distance from the last link and then steers
 * the target by setting its velocity. It lets go when the target dies, the rope is released, the
 * target is over 350 units away, or a WorldMapObject target gets a new owner. A particle trail
 * follows the magnet from Initialize until Die.
 */
using System;
using System.Collections.Generic;
using FloodedRenderEngine;
using AbroniumData;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using System.Xml;
using GameTypes;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics;
using System.Xml.Serialization;

namespace Abronium
{
    public sealed class RopeMagnet : Projectile
    {
        private PhysicsItem connectedTarget;
        /// <summary>
        /// RopeGun.LoadContent sets this; while it is null, Initialize creates no trail.
        /// </summary>
        public static ParticleEffectManager particles;

        protected PersonalParticleEmittor trail;
        protected Cue magnetSound;

        public RopeMagnet()
        {
        }

        protected static bool Loaded = false;

        public static bool IsContentLoaded()
        {
            return Loaded;
        }

        public static void SetContentLoaded(bool value)
        {
            Loaded = value;
        }

        public PhysicsItem GetAttached()
        {
            return this.connectedTarget;
        }

        public void Attach(PhysicsItem per)
        {
            // Letting go turns the old target's sensor flag off, undoing what Touch turned on.
            if (per == null && this.connectedTarget != null)
            {
                this.connectedTarget.SetSensor(false);
            }

            this.connectedTarget = per;
        }

        public override void SetUp(ProjectileSpawner map, PlayerShip owner, Vector2 dir)
        {
            base.SetUp(map, owner, dir);

            Speed = 650f;
            Velocity = Speed * dir;

            SetLargestDimension(15f);
            SetMass(10f);
            IsEnabled = true;
            IsSolid2 = false;
            MaxLifetime = 40f;
            Lifetime = MaxLifetime;
            Damage2 = 0;
            HitsOwner = false;
            ImpactForce = 0;
            base.SetRotationInternal(GetRotationInternal() + 3.14159274f);
            SetLinearDamping(0);
            // Collides with everything except the obstacle category.
            SetCollidesWith(Category.All & ~(Category)GameProgress.obstacleCategory);
            SetIsSensor(true);
            base.SetBodyType(BodyType.Static);
        }

        public override PhysicsItem NewInstance()
        {
            return new RopeMagnet();
        }

        public static void LoadContent(ContentManager content)
        {
            if (Loaded)
                return;

            Loaded = true;

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
        }

        public static void UnloadContent()
        {
            Loaded = false;
        }

        public override void Initialize()
        {
            // The trail is created on the first initialization and only resumed on later ones, so
            // the same emitter is reused across shots.
            if (!IsInitialized && RopeMagnet.particles != null)
            {
                if (this.trail == null)
                    this.trail = new PersonalParticleEmittor(60f, particles.GetParticleSystem((int)ParticleSystemType.RopeMagnet), Position, Velocity, false);
                else this.trail.Resume();
            }

            base.Initialize();

            SetIsBullet(false);
        }

        public override void Render(float deltaTime, SpriteBatch spriteBatch, Camera camera)
        {
        }

        public override bool Touch(PhysicsItem mo)
        {
            // Grabs happen only while the owner's rope is held, only on locked items, and only
            // when the magnet holds nothing alive.
            if (Owner.GetRopeGun().IsHeld() && mo.IsLocked())
            {
                if (this.connectedTarget == null || !connectedTarget.IsInitialized)
                {
                    // A WorldMapObject that its own owner's magnet is already holding cannot be
                    // taken.
                    if (mo is WorldMapObject && ((WorldMapObject)mo).GetOwner() != null && ((WorldMapObject)mo).GetOwner().GetRopeGun() != null && ((WorldMapObject)mo).GetOwner().GetRopeGun().GetMagnet() != null && ((WorldMapObject)mo).GetOwner().GetRopeGun().GetMagnet().connectedTarget == mo)
                        return false;

                    this.connectedTarget = mo;
                    mo.SetSensor(true);

                    // Taking over ownership means a magnet that held the object before sees a
                    // different owner in its Update and lets go.
                    if (mo is WorldMapObject)
                        ((WorldMapObject)mo).SetOwner(base.GetOwner());
                }
            }
            // Always false, so the magnet never reports a contact as handled.
            return false;
        }

        public override void Die(PhysicsItem killer, bool explode)
        {
            if (IsInitialized)
            {
                if (this.trail != null)
                {
                    this.trail.Stop();
                }
            }

            base.Die(killer, explode);
        }

        public override void Update(float delta)
        {
            if (this.trail != null)
            {
                this.trail.Position = Position;
                this.trail.Velocity = Velocity;
                this.trail.Update(delta);
            }

            if (this.connectedTarget != null && !this.connectedTarget.IsInitialized)
                this.Attach(null);

            // Assumes at least one live link; RopeGun removes the magnet when pLink reaches 0.
            RopeLink lastLink = Owner.GetRopeGun().GetLinks()[Owner.GetRopeGun().GetLinkCount() - 1];

            Vector2 toMagnet = Vector2.Zero;
            toMagnet.X = Position.X - lastLink.Position.X;
            toMagnet.Y = Position.Y - lastLink.Position.Y;

            float distanceSquared = toMagnet.LengthSquared();

            if (toMagnet != Vector2.Zero)
                toMagnet.Normalize();

            // The magnet sits one sum of half extents beyond the last link, on the side it was
            // already on.
            Position = new Vector2(lastLink.Position.X + toMagnet.X * (lastLink.GetHalfExtent() + GetHalfExtent()), lastLink.Position.Y + toMagnet.Y * (lastLink.GetHalfExtent() + GetHalfExtent()));

            // Farther than contact distance before snapping means the rope is taut, so the magnet
            // stops.
            if (distanceSquared > (lastLink.GetHalfExtent() + GetHalfExtent()) * (lastLink.GetHalfExtent() + GetHalfExtent()))
                Velocity = Vector2.Zero;

            if (!Owner.GetRopeGun().IsHeld() && this.connectedTarget != null)
                this.Attach(null);

            if (this.connectedTarget != null)
            {
                Vector2 toTarget = Vector2.Zero;
                toTarget.X = Position.X - this.connectedTarget.Position.X;
                toTarget.Y = Position.Y - this.connectedTarget.Position.Y;

                // 122500 is 350 squared, so a target more than 350 units from the magnet is
                // dropped.
                if (toTarget.LengthSquared() > 122500f && this.connectedTarget != null)
                {
                    this.Attach(null);
                    return;
                }

                if (this.connectedTarget is WorldMapObject && ((WorldMapObject)this.connectedTarget).GetOwner() != Owner)
                {
                    this.Attach(null);
                    return;
                }

                if (toTarget != Vector2.Zero)
                    toTarget.Normalize();

                Vector2 goal = Vector2.Zero;
                goal.X = Position.X - toTarget.X * (GetHalfExtent() + this.connectedTarget.GetHalfExtent());
                goal.Y = Position.Y - toTarget.Y * (GetHalfExtent() + this.connectedTarget.GetHalfExtent());

                // The velocity is ten times the gap to the goal, a point at contact distance on
                // the target's side. For example, a target 20 units from the goal moves toward it
                // at 200 units per second, and slows as it gets closer.
                this.connectedTarget.Velocity = new Vector2((goal.X - this.connectedTarget.Position.X) * 10f, (goal.Y - this.connectedTarget.Position.Y) * 10f);
            }
        }
    }
}
