/*
 * Sensor beam of the repelling gun, claimed in pairs by GravityGun_Repelle.Fire3. Each frame it
 * follows the owner's aim and sits in front of the selected primary weapon. When it touches a
 * selected item other than the owner, it links that item to the gun through a GravityTether in the
 * gun's Tethers list, and the gun's Update then pushes each linked target. The gun is reached
 * through the owner's selected PrimaryWeapon, so that slot must hold a GravityGun_Repelle for
 * links to form. The beam deals no damage, and if its 10-unit lifetime runs out it plays a
 * lost-magnet cue as it dies.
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
    /// repelling projectile
    /// </summary>
    public sealed class GravityProjectile_Repelle : Projectile
    {
        /// <summary>
        /// Shared by all instances; null until LoadContent runs and again after UnloadContent.
        /// </summary>
        private static Texture2D projectileTexture;

        //shows the sprite if primary beam
        public bool IsPrimary = true;

        //var to check whether this class is ready
        protected static bool IsLoaded = false;

        public GravityProjectile_Repelle()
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
            // replaces it with the owner's velocity every frame.
            this.Velocity = Speed * moveDirection;
            this.SetLargestDimension(200f);
            this.SetMass(10f);

            this.IsEnabled = true;

            // Shorter than the attract beam's 40. Fire3 calls Reset, which restores it whenever a
            // beam is reused, and at 0 Projectile.Update calls Die(null, false).
            MaxLifetime = 10f;
            Lifetime = MaxLifetime;

            Damage2 = 0f;
            HitsOwner = false;
            ImpactForce = 0f;

            // Adds half a turn; Update sets the rotation to the aim angle again each frame.
            base.SetRotationInternal(GetRotationInternal() + MathHelper.Pi);

            base.SetFixedRotation(true);
            this.SetIsSensor(true);
            base.SetBodyType(FarseerPhysics.Dynamics.BodyType.Static);
        }

        public override PhysicsItem NewInstance()
        {
            return new GravityProjectile_Repelle();
        }

        public static void LoadContent(ContentManager contentManager)
        {
            SetContentLoaded(true);

            if (contentManager == null)
                throw new ArgumentNullException("contentManager");

            //load needed objects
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
            // Damping is cleared only above a Speed of 100, which the default Speed of 1 does not
            // reach.
            if (Speed > 100)
                base.SetLinearDamping(0f);

        }

        public override void Render(float updateSpeed, SpriteBatch spriteBatch, Camera activeCamera)
        {
            // The secondary beam is never drawn but still takes part in touches.
            if(IsPrimary)
                base.Draw(updateSpeed, spriteBatch, projectileTexture, null, Color.White, activeCamera);
        }

        public override bool Touch(PhysicsItem other)
        {
            //Checks if not null and if the repelling gun is mounted
            if (other == null || !(Owner.GetWeapons().SelectedWeapon.PrimaryWeapon is GravityGun_Repelle))
                return false;
           
            // The owner's own ship is never linked.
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


            GravityGun_Repelle Gun = (GravityGun_Repelle)Owner.GetWeapons().SelectedWeapon.PrimaryWeapon;

            int i;
            // Looks among the first LinkCount tethers for one whose target is this item. A match
            // breaks out of the loop; reaching the last index without one adds a tether. For
            // example, with LinkCount 2 and no match, i = 1 calls addMagnet.
            for (i = 0; i < Gun.LinkCount; i++)
            {
                if (((GravityTether)Gun.Tethers[i]).target == other)
                {
                    break;
                }
                if (i == Gun.LinkCount - 1)
                {
                    addMagnet(other);
                    break;
                }
            }
            // With LinkCount at 0 the loop body never runs, so this adds the first tether.
            if (Gun.LinkCount == 0)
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
            // Re-attaches the first tether that is not initialized, so Tethers grows only when
            // every entry is in use. The touched item is passed last, in the slot Touch compares
            // against target, and the final argument is true.
            for (int i = 0; i < ((GravityGun_Repelle)Owner.GetWeapons().SelectedWeapon.PrimaryWeapon).Tethers.Count; i++)
            {
                GravityTether gravMag = (GravityTether)((GravityGun_Repelle)Owner.GetWeapons().SelectedWeapon.PrimaryWeapon).Tethers[i];
                if (!gravMag.IsInitialized)
                {
                    gravMag.Attach(Owner, Owner, other, true);
                    return;
                }
            }
            GravityTether magnet = new GravityTether(Owner, Owner, other, true);
            ((GravityGun_Repelle)Owner.GetWeapons().SelectedWeapon.PrimaryWeapon).Tethers.Add(magnet);

        }

        public override void Die(PhysicsItem collider, bool cleanUp)
        {

            // Release in the gun passes cleanUp as true, so letting go of fire is silent; only
            // lifetime expiry through Projectile.Update plays the cue.
            if (IsInitialized && !cleanUp)
            {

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

            // Returns early when the owner or its selected primary weapon is missing, because the
            // offset below reads that weapon's half extent. Rotation and velocity are already set
            // by then, but base.Update, with its lifetime countdown, is skipped for that frame.
            if (Owner == null || Owner.GetWeapons() == null || Owner.GetWeapons().SelectedWeapon == null || Owner.GetWeapons().SelectedWeapon.PrimaryWeapon == null)
                return;

            if (IsPrimary)
            {
                // The primary beam's centre is placed at the weapon's half extent plus its own
                // half extent along the aim line.
                Position = Owner.Position + dir * (Owner.GetWeapons().SelectedWeapon.PrimaryWeapon.GetHalfExtent() + GetHalfExtent());
            }
            else
            {
                // The secondary beam sits 14 units beyond where a primary beam of the same size
                // would be.
                Position = Owner.Position + dir * (Owner.GetWeapons().SelectedWeapon.PrimaryWeapon.GetHalfExtent() + 14 + GetHalfExtent());
            }
            

            base.Update(updateSpeed);
        }
    }
}
