using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.SceneItems;

using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework.Input;

using AbroniumData;

namespace Abronium
{
    /// <summary>
    /// basic abronium projectile
    /// </summary>
    public abstract class Projectile : PhysicsItem
    {
        protected PlayerShip Owner;

        protected float Damage2;
        protected float BlastRadius;
        protected float ImpactForce;
        protected float Lifetime;
        protected float MaxLifetime;

        protected ProjectileSpawner Settings;

        /// <summary>
        /// called when trying to draw the projectile
        /// </summary>
        /// <param name="updateSpeed">game-time passed since last draw-call will be x</param>
        /// <param name="spriteBatch">active spritebatch which will draw - don't call any Begin! methods
        /// within this object while calling this method</param>
        /// <param name="activeCamera">the cache camera</param>
        public abstract void Render(float updateSpeed, SpriteBatch spriteBatch, Camera activeCamera);
        
        protected bool HitsOwner = true;

        protected bool IgnoresTeam = true;

        protected float Speed = 1f;

        public bool IsEnabled = true;

        public bool IsSolid2 = true;

        public bool IsTracked = true;

        protected Projectile()
        {
        }

        /// <summary>
        /// getter method for projectile shooter
        /// </summary>
        /// <returns></returns>
        public PlayerShip GetOwner()
        {
            return Owner;
        }

        /// <summary>
        /// returns the slot id of the projectile's settings
        /// </summary>
        /// <returns></returns>
        public int GetSlot()
        {
            // Returns -1 when the projectile was spawned without settings.
            if (Settings == null)
                return -1;

            return Settings.Id;
        }

        #region Public Overloads

        /// <summary>
        /// Initializes the abronium body to the right position
        /// </summary>
        /// <param name="weaponData"></param>
        /// <param name="player"></param>
        /// <param name="moveDirection"></param>
        public virtual void SetUp(ProjectileSpawner weaponData, PlayerShip player, Vector2 moveDirection)
        {
            this.Configure(weaponData, player, moveDirection, true);
        }

        /// <summary>
        /// Initializes the abronium body to the right position
        /// </summary>
        /// <param name="weaponData"></param>
        /// <param name="player"></param>
        /// <param name="moveDirection"></param>
        /// <param name="onPlayerCol"></param>
        public virtual void SetUp(ProjectileSpawner weaponData, PlayerShip player, Vector2 moveDirection, bool onPlayerCol)
        {
            this.Configure(weaponData, player, moveDirection, onPlayerCol);
        }

        /// <summary>
        /// resets the velocity of the projectile
        /// </summary>
        /// <param name="dir"></param>
        public virtual void Reset(Vector2 dir)
        {
            //no velocity given by the shooter
            if (Speed < 100)
            {
                // Slow projectiles (Speed under 100) ignore dir and fire along the owner's
                // rotation.
                dir = new Vector2((float)Math.Sin(Owner.GetRotation()), -(float)Math.Cos(Owner.GetRotation()));
            }

            Velocity = Speed * dir;

            Lifetime = MaxLifetime;
            SetAngularVelocity(0);

            Position = Owner.Position;
            
            // The angle comes from dot(UnitY, dir); acos only gives 0 to π, so the sign is
            // restored from dir.X and then half a turn is added. For example, dir (1, 0) gives
            // π/2, which becomes -π/2, which becomes π/2.
            SetRotationInternal((float)Math.Acos(Vector2.Dot(Vector2.UnitY, dir)));

            if (dir.X > 0)
                SetRotationInternal(GetRotationInternal() * -1);

            SetRotationInternal(GetRotationInternal() + 3.14159265f);

        }

        #endregion


        /// <summary>
        /// method to initialize this projectile
        /// </summary>
        /// <param name="_weaponData">the datasheet with all properties of this projectile</param>
        /// <param name="_player">the shooter of this projectile</param>
        /// <param name="_moveDirection">the direction in which this projectile will move</param>
        /// <param name="_onPlayerCol">if it collide with players</param>
        private void Configure(ProjectileSpawner _weaponData, PlayerShip _player, Vector2 _moveDirection, bool _onPlayerCol)
        {
            // Owner is required: Reset, Touch and Initialize all read it.
            if (_player == null)
                throw new ArgumentNullException("player");

            this.Settings = _weaponData;

            // False here means walls are ignored, applied later in Initialize.
            this.IsSolid2 = _onPlayerCol;
            Owner = _player;

            this.SetIsSensor(true);
        }

        /// <summary>
        /// Initializes the projectile
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            //fast projectiles use continuous collision
            if (Speed >= 100 && !(this is RopeMagnet))
            {
                // Fast projectiles use continuous collision so they do not tunnel through thin
                // bodies; RopeMagnet never does.
                this.SetIsBullet(true);
            } else
            {
                this.SetIsBullet(false);
            }

            // The shooter's own fixture is always ignored by physics, whatever HitsOwner is set
            // to.
            if (Owner != null && fixture != null)
                fixture.CollisionFilter.IgnoreCollisionWith(Owner.GetFixture());

            if (!this.IsSolid2)
            {
                this.SetCollidesWith(Category.All & ~GameProgress.wallCategory);
            }
        }

        public override void Update(float updateSpeed)
        {
            // A Lifetime of 0 or less never counts down, so that projectile does not expire by
            // time.
            if (this.Lifetime > 0)
            {
                this.Lifetime -= updateSpeed;
                if (this.Lifetime <= 0)
                    this.Die(null, false);
            }

            base.Update(updateSpeed);
        }

        public override bool Touch(PhysicsItem other)
        {
            if (!IsInitialized) return false;

            if (other == null)
                return false;

            //do not touch some certain objects
            if (other is PowerUp)
            {
                return false;
            }

            if (other is Spark2)
            {
                return false;
            }

            //check if the thingy wants to collide
            if (!other.IsActive())
            {
                return false;
            }

            //abort when both are on a team but shouldn't attack their teammates
            if (!IgnoresTeam && Map.currentTeamMatch)
                if (other is PlayerShip)
                    if (((PlayerShip)other).GameContext.TeamNr == this.Owner.GameContext.TeamNr)
                        return false;

            //dont touch projectiles of the same shooter
            Projectile p = other as Projectile;
            // Projectiles from the same shooter pass through each other.
            if (p != null)
                if (p.GetOwner() == this.GetOwner())
                return false;

            if (other is PlayerShip)
            {
                if (!HitsOwner && other == this.Owner)
                {
                    return false;
                }

                //Calculating the angle of the force...
                Vector2 touchDir = other.Position;
                touchDir = Vector2.Subtract(touchDir, this.Position);
                touchDir.Normalize();

                // The push strength is the larger of half the damage and half the impact force,
                // capped at 15, then scaled by 200; at most 3000.
                touchDir = Vector2.Multiply(touchDir, Math.Min(Math.Max(this.Damage2 * 0.5f, this.ImpactForce * 0.5f), 15f));

                touchDir *= 200f; //Multiply so that he will reach the place afterwards

                // Targets already moving faster than 2000 get no extra push.
                if (other.Velocity.Length() < 2000)
                {
                    other.GetBody().ApplyForce(touchDir);
                }
            }
            // A projectile with zero damage still dies on a hit, but Damage is never called.
            if (Damage2 == 0)
            {
                Die(other, false);
                return true;
            }
            other.Damage(this, Damage2);
            Die(other, false);

            return true;
        }

        public override void Die(PhysicsItem collider, bool cleanUp)
        {
            // The explosion is applied only on a natural hit or expiry, not when cleaning up.
            if (IsInitialized && !cleanUp)
            {
                CollisionHandler.ApplyExplosion(this, collider, Damage2, BlastRadius, Position, ImpactForce, HitsOwner);
            }

            base.Die(collider, cleanUp);
        }
    }
}
