/*
 * Base for pickups in the world. SetUp fills in a default size and damping when the spawner data
 * lacks them, and it makes the item non-solid and selected. While IsBobbing is set, Update and
 * Draw make the item pulse in size and spin. Update also caps very high speed and positive spin.
 * Touch removes the item when a player ship touches it, gives ownership to the shooter of any
 * gravity beam that touches it, and ignores other power-ups.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.SceneItems;
using FarseerPhysics.Dynamics;

namespace Abronium
{
    /// <summary>
    /// basic abronium power-up
    /// </summary>
    public abstract class PowerUp : WorldMapObject
    {
        private float hoverRadius;
        private float hoverTimer;
        private float hoverRotation;
        protected bool IsBobbing = true;

        /// <summary>
        /// default ctor
        /// </summary>
        protected PowerUp()
        {
        }

        public override void SetUp(ProjectileSpawner weaponData, PlayerShip player)
        {
            base.SetUp(weaponData, player);

            //load default when not set
            if (weaponData == null || !weaponData.settings.ContainsKey(2))
                this.SetLargestDimension(20);
            
            // The starting hover radius is half the width; Update replaces it every frame while
            // bobbing.
            this.hoverRadius = this.size.X * 0.5f;

            // Damping 0.4 is used only when the spawner data is null or has no entry under key 74,
            // in the same way key 2 decides the default size of 20 above.
            if (weaponData == null || !weaponData.settings.ContainsKey(74))
                this.SetLinearDamping(0.4f);

            

            isSolid = false;
            isSelected = true;
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                // The pickup cue plays only on the first Initialize, while IsInitialized is still
                // false; its name comes from StringDecoder.
                SoundManager.PlayCueAt(EventCategory.Ingame_Pickups, StringDecoder.GetString(279174086), this);
            }

            base.Initialize();
        }
        
        public override void Draw(
          float updateSpeed,
          SpriteBatch spriteBatch,
          Texture2D texture,
          Rectangle? sourceRectangle,
          Color color,
          Camera activeCamera)
        {
          // Fills in the item's own rotation, position and size, then passes them to the overload
          // below.
          this.Draw(updateSpeed, spriteBatch, texture, sourceRectangle, GetRotationInternal(), Position, GetSize(), color, activeCamera);
        }

        public override void Draw(
          float updateSpeed,
          SpriteBatch spriteBatch,
          Texture2D texture,
          Rectangle? sourceRectangle,
          float rotation,
          Vector2 origin,
          Vector2 scale,
          Color color,
          Camera activeCamera)
        {
          // While bobbing, the passed scale is replaced by the pulsing diameter. The hover spin is
          // added to the rotation either way.
          if (IsBobbing)
            scale = new Vector2(this.hoverRadius * 2f);
          base.Draw(updateSpeed, spriteBatch, texture, sourceRectangle, this.hoverRotation + rotation, origin, scale, color, activeCamera);
        }
        
        public override void Update(float updateSpeed)
        {
            if (IsBobbing)
            {
                this.hoverRadius = GetHalfExtent();
                this.hoverRotation += 2f * updateSpeed;
                this.hoverTimer += updateSpeed;
                // Pulses by ±10%: with a half extent of 10, the radius swings between 9 and 11.
                // The sine completes a cycle every 2π × 0.1 ≈ 0.63 units of hoverTimer, while the
                // spin grows by 2 radians per unit.
                this.hoverRadius *= 1f + 0.1f * (float)Math.Sin( (double)(this.hoverTimer / 0.1f) );
            }
            
            //Power-ups spawning near other objects can have a high velocity, let's limit it for now
            if (Math.Abs(Velocity.X) > 2000 || Math.Abs(Velocity.Y) > 2000)
                Velocity = new Vector2(MathHelper.Clamp(Velocity.X, -50, 50), MathHelper.Clamp(Velocity.Y, -50, 50));
            
            //limit angular velocity
            if (GetAngularVelocity() > 5)
                SetAngularVelocity(5);
            
            // Before this, a velocity with either component beyond ±2000 has both components
            // clamped to ±50, so (3000, 10) becomes (50, 10), and angular velocity above 5 is set
            // to 5.
            base.Update(updateSpeed);
        }

        public override bool Touch(PhysicsItem other)
        {
            PlayerShip p = other as PlayerShip;
            if (p != null)
            {
                //remove PowerUp
                Die(other, false);
                // A ship's touch always removes the pickup and reports false.
                return false;
            }
            if (other is GravityProjectile_Attract || (other is GravityProjectile_Repelle))
            {
                // A gravity beam's touch makes that beam's shooter the owner, then falls through
                // to the base Touch.
                Owner = ((Projectile)other).GetOwner();
            }
            if (other is PowerUp)
            {
                // Power-ups never react to each other.
                return false;
            }

            return base.Touch(other);
        }
    }
}
