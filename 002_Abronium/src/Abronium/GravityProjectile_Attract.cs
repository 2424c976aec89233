/*
 * Sensor beam of the attracting gun. Each frame it copies the owner's aim and velocity and sits in
 * front of the selected primary weapon. When it touches a selected item other than the owner, it
 * links that item to the gun through a GravityTether stored in the gun's attractedTargets. The gun
 * is always reached through the owner's selected SecondaryWeapon, so that slot must hold a
 * GravityGun_Attract for links to form. The beam deals no damage, and if its 40-unit lifetime runs
 * out it plays a lost-magnet cue as it dies.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.SceneItems;

using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework.Audio;

namespace Abronium
{
    /// <summary>
    /// attractive projectile
    /// </summary>
    public sealed class GravityProjectile_Attract : Projectile
    {
        /// <summary>
        /// Shared by all instances; null until LoadContent runs and again after UnloadContent.
        /// </summary>
        private static Texture2D projectileTexture;

        //shows the sprite if primary beam
        public bool IsPrimary = true;

        //var to check whether this class is ready
        protected static bool IsLoaded = false;

        public GravityProjectile_Attract()
        {
        }

        /// <summary>
        /// readonly var whether this class is ready
        /// </summary>
        /// <returns>If loaded</returns>
        public static bool IsContentLoaded()
        {
            return IsLoaded;
        }

        /// <summary>
        /// privately loads / unloads this class
        /// while setting IsLoaded to true
        /// </summary>
        /// <param name="_isAbleToUseClass">If loaded or unloaded</param>
        public static void SetContentLoaded(bool _isAbleToUseClass)
        {
            IsLoaded = _isAbleToUseClass;
        }

        #region Sounds

        protected Cue SoundCue;

        #endregion

        public override void SetUp(ProjectileSpawner weaponData, PlayerShip player, Vector2 moveDirection)
        {
            base.SetUp(weaponData, player, moveDirection);

            // With Projectile's default Speed of 1, this is just the direction vector. Update
            // overwrites it with the owner's velocity every frame.
            this.Velocity = Speed * moveDirection;
            this.SetLargestDimension(200f);
            this.SetMass(10f);

            this.IsEnabled = true;

            // Projectile.Update counts this down; when it reaches 0 it calls Die(null, false),
            // which plays the lost-magnet cue.
            MaxLifetime = 40f;
            Lifetime = MaxLifetime;

            // Zero damage and impact force are what Projectile.Die passes to
            // CollisionHandler.ApplyExplosion, and Touch here never reaches the damage code.
            Damage2 = 0f;
            HitsOwner = false;
            ImpactForce = 0f;

            // Adds half a turn to the rotation; Update sets the rotation to the aim angle again
            // each frame.
            base.SetRotationInternal(GetRotationInternal() + MathHelper.Pi);

            base.SetFixedRotation(true);
            this.SetIsSensor(true);
            base.SetBodyType(FarseerPhysics.Dynamics.BodyType.Static);
        }


        public override PhysicsItem NewInstance()
        {
            return new GravityProjectile_Attract();
        }

        public static void LoadContent(ContentManager contentManager)
        {
            SetContentLoaded(true);

            if (contentManager == null)
                throw new ArgumentNullException("contentManager");

            //Load content
            projectileTexture = contentManager.Load<Texture2D>("Graphics/Weapons/Gun/bolt");
        }

        public static void UnloadContent()
        {
            SetContentLoaded(false);

            projectileTexture = null;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Only beams faster than 100 drop their linear damping; at the default Speed of 1 the
            // damping stays as it is.
            if (Speed > 100)
                base.SetLinearDamping(0f);

        }

        public override void Render(float updateSpeed, SpriteBatch spriteBatch, Camera activeCamera)
        {
            // Only the primary beam is drawn; a secondary beam still handles touches.
            if(IsPrimary)
                base.Draw(updateSpeed, spriteBatch, projectileTexture, null, Color.White, activeCamera);
        }

        public override bool Touch(PhysicsItem other)
        {
            // Ignores every touch unless the owner's selected secondary weapon is a
            // GravityGun_Attract. This check also guards the casts below.
            if (other == null || !(Owner.GetWeapons().SelectedWeapon.SecondaryWeapon is GravityGun_Attract))
                return false;

            if (other is PlayerShip)
            {
                if (other == Owner)
                    return false;
            }

            // Items whose IsSelected() is false are never linked.
            if (!other.IsSelected())
            {
                return false;
            }

            GravityGun_Attract Gun = (GravityGun_Attract)Owner.GetWeapons().SelectedWeapon.SecondaryWeapon;

            int i;
            // Scans the first shotCount tethers for one whose source is this item. A match breaks
            // out of the loop; reaching the last index without a match adds a tether. For example,
            // with shotCount 3 and no match, i = 2 calls addMagnet.
            for(i=0;i<Gun.shotCount;i++)
            {
                if(((GravityTether)Gun.attractedTargets[i]).source == other)
                {
                    break;
                }
                if(i == Gun.shotCount - 1)
                {
                    addMagnet(other);
                    break;
                }
            }
            // With shotCount at 0 the loop body never runs, so this adds the first tether.
            if( Gun.shotCount == 0 )
                addMagnet(other);                

            // Returns false in every case, including after a link is made.
            return false;

        }
        /// <summary>
        /// Reuses a free tether of the gun, if there is any, or creates a new one.
        /// </summary>
        /// <param name="other">to which the tether will attach</param>
        private void addMagnet(PhysicsItem other)
        {
            // Re-attaches the first idle (not initialized) tether in attractedTargets, so the list
            // grows only when every entry is in use. The touched item is passed second, with the
            // owner in the other two slots.
            for (int i = 0; i < ((GravityGun_Attract)Owner.GetWeapons().SelectedWeapon.SecondaryWeapon).attractedTargets.Count; i++)
            {
                GravityTether gravMag = (GravityTether)((GravityGun_Attract)Owner.GetWeapons().SelectedWeapon.SecondaryWeapon).attractedTargets[i];
                if (!gravMag.IsInitialized)
                {
                    gravMag.Attach(Owner, other, Owner, false);
                    return;
                }
            }
            GravityTether magnet = new GravityTether(Owner, other, Owner, false);
            ((GravityGun_Attract)Owner.GetWeapons().SelectedWeapon.SecondaryWeapon).attractedTargets.Add(magnet);

        }

        public override void Die(PhysicsItem collider, bool cleanUp)
        {

            if (IsInitialized && !cleanUp)
            {

                // Only a real death plays the cue. Lifetime expiry in Projectile.Update calls
                // Die(null, false), while a cleanup call passes true and stays silent.
                SoundManager.PlayCueAt(EventCategory.Weapons_action, "use_magnet_lost", this);
            }

            base.Die(collider, cleanUp);
        }

        public override void Update(float updateSpeed)
        {
            // The beam follows the owner's aim and velocity each frame instead of flying on its
            // own.
            base.SetRotationInternal(Owner.GetAimAngle());
            Velocity = Owner.Velocity;

            Vector2 dir = new Vector2((float)Math.Sin(Owner.GetAimAngle()), -(float)Math.Cos(Owner.GetAimAngle()));
            if (dir != Vector2.Zero)
                dir.Normalize();

            if (IsPrimary)
            {
                // The primary beam's centre sits at the owner's position plus the aim direction
                // times both half extents. For example, half extents of 7.5 and 100 put it 107.5
                // units out.
                Position = Owner.Position + dir * (Owner.GetWeapons().SelectedWeapon.PrimaryWeapon.GetHalfExtent() + GetHalfExtent());
            }
            else
            {
                // The secondary beam goes 14 units further out along the same line, so with the
                // same numbers it sits 121.5 units out.
                Position = Owner.Position + dir * (Owner.GetWeapons().SelectedWeapon.PrimaryWeapon.GetHalfExtent() + 14 + GetHalfExtent());
            }

            base.Update(updateSpeed);
        }
    }
}
