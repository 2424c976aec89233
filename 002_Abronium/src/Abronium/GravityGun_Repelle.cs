/*
 * Repelling gun. While fire is held and the owner's GetHealth() value is at least Ammo, Fire3
 * claims two GravityProjectile_Repelle sensor beams from the owner's projectile list, reusing idle
 * ones where it can, and lines them up along the aim direction. Each beam's Touch adds
 * GravityTether links to Tethers, and every frame Update pushes each live tether's target away
 * from its source. Releasing fire, or the health value dropping below Ammo, kills both beams and
 * every tether and clears the firing flag, so the next Fire3 can start again. LoadContent must run
 * before DrawWeapon, because it sets the shared material and tile index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine;

using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

using AbroniumData;

namespace Abronium
{
    /// <summary>
    /// class which repels bodies away
    /// </summary>
    public sealed class GravityGun_Repelle : Weapon
    {
        /// <summary>
        /// Index of the "projectile" tile in SpriteMaterial. LoadContent sets it and DrawWeapon
        /// draws it. It is static, so every instance shares it.
        /// </summary>
        private static int frame;
        /// <summary>
        /// Material taken from the active scene in LoadContent; it stays null until then, so
        /// DrawWeapon needs LoadContent to have run first.
        /// </summary>
        protected static Material SpriteMaterial;
        protected static int IconTileIndex;

        /// <summary>
        /// Tethers created by the beams' addMagnet. Release kills them but leaves them in the list,
        /// and addMagnet reuses any entry that is no longer initialized before it adds a new one.
        /// </summary>
        public List<PhysicsItem> Tethers = new List<PhysicsItem>();

        /// <summary>
        /// Set at the end of a completed Fire3 and cleared by the release in Update. While it is
        /// true, further Fire3 calls return early.
        /// </summary>
        private bool isFiring;
        /// <summary>
        /// Number of entries the beams' Touch scans for an existing target before adding a tether;
        /// Update resets it to 0 on release.
        /// </summary>
        public int LinkCount;
        /// <summary>
        /// Leading beam, drawn and placed right in front of the gun; null whenever the gun is not
        /// firing.
        /// </summary>
        public GravityProjectile_Repelle FirstBeam;
        /// <summary>
        /// Trailing beam, never drawn because IsPrimary is false, placed beyond FirstBeam along the
        /// aim line.
        /// </summary>
        public GravityProjectile_Repelle SecondBeam;

        /// <summary>
        /// var to check whether this class is ready
        /// </summary>
        protected static bool IsLoaded = false;
        
        /// <summary>
        /// readonly var whether this class is ready
        /// </summary>
        /// <returns></returns>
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


        #region inherited

        public override Material GetMaterial()
        {
            return SpriteMaterial;
        }

        public override int GetAmmoCost()
        {
            return IconTileIndex;
        }

        #endregion

        public GravityGun_Repelle()
        {
        }

        /// <summary>
        /// Mirrors isFiring: true from a successful Fire3 until Update releases the beams.
        /// </summary>
        public bool IsTethered()
        {
            return isFiring;
        }

        /// <summary>
        /// Initialize weapon settings
        /// </summary>
        /// <param name="data"></param>
        /// <param name="player"></param>
        public override void SetUp(ProjectileSpawner data, PlayerShip player)
        {
            base.SetUp(data, player);

            // Ammo is compared with the owner's GetHealth() value in Fire3 and Update. With 20,
            // both starting the beams and keeping them need a value of at least 20.
            Ammo = 20;

            this.SetLargestDimension(15f);
            CooldownTime = 0.5f;

            FireSound = "weapon_flamethrower";
            size = new Vector2(2.5f, 15f);
        }

        public override PhysicsItem NewInstance()
        {
            return new GravityGun_Repelle();
        }

        /// <summary>
        /// Draw the weapon
        /// </summary>
        /// <param name="updateSpeed"></param>
        /// <param name="spriteBatch"></param>
        /// <param name="activeCamera"></param>
        public override void DrawWeapon(float updateSpeed, SpriteBatch spriteBatch, Camera activeCamera)
        {
            // The sprite turns with the aim angle rather than the ship's rotation and is anchored
            // at the ship's position.
            float rotation = Owner.GetAimAngle();
            Vector2 origin = Owner.Position;

            base.Draw(updateSpeed, spriteBatch, SpriteMaterial.Texture, SpriteMaterial.Tiles[frame].SourceRectangle, rotation, origin, GetSize(), Color.White, activeCamera);
        }

        /// <summary>
        /// try to (re)fire
        /// </summary>
        protected override void Fire3()
        {
            // Fires only while the owner's value from GetHealth() is at least Ammo, and each shot
            // adds Ammo to it, e.g. 20 becomes 40 with Ammo at 20.
            if (Owner.GetHealth() < Ammo)
                return;

            Owner.SetHealth(Owner.GetHealth() + Ammo);

            //quit if the attracting gun is firing
            if (((GravityGun_Attract)Owner.GetWeapons().SelectedWeapon.SecondaryWeapon).IsFiring())
                return;

            // Only one pair of beams exists at a time, so a call while firing changes nothing.
            if (isFiring)
                return;

            // Unit vector of the aim angle: angle 0 gives (0, -1), and angle pi/2 gives (1, 0).
            Vector2 directionVector = new Vector2((float)Math.Sin(Owner.GetAimAngle()), -(float)Math.Cos(Owner.GetAimAngle()));
            if (directionVector != Vector2.Zero)
                directionVector.Normalize();


            //initialize the first beam in order to start magnetism
            FirstBeam = null;
            // Reuses the first idle GravityProjectile_Repelle in the owner's projectile list, so
            // repeated firing does not grow that list. Reset restores the beam's lifetime and
            // velocity.
            for (int i = 0; i < Owner.GetProjectiles().Count; i++)
            {
                Projectile currProj = Owner.GetProjectiles()[i];
                if (!currProj.IsInitialized && currProj is GravityProjectile_Repelle)
                {
                    FirstBeam = (GravityProjectile_Repelle)currProj;
                    FirstBeam.Reset(directionVector);
                    break;
                }
            }

            // No idle beam was found, so a new one is built and added to the owner's list, where
            // later calls can reuse it.
            if (FirstBeam == null)
            {
                FirstBeam = new GravityProjectile_Repelle();
                FirstBeam.SetUp(null, Owner, directionVector);
                FirstBeam.Reset(directionVector);
                Owner.GetProjectiles().Add(FirstBeam);
            }

            FirstBeam.Initialize();
            // Reset left the beam at the owner's position. This moves its centre out along the aim
            // by the gun's half extent plus its own, so the two shapes meet end to end.
            FirstBeam.Position = Owner.Position + directionVector * (GetHalfExtent() + FirstBeam.GetHalfExtent());

            FirstBeam.IsSolid2 = false;
            FirstBeam.IsPrimary = true;

            //initialize the second beam in order to use as collider
            SecondBeam = null;
            // This search skips initialized projectiles. It returns an instance other than
            // FirstBeam only because FirstBeam.Initialize() ran above, so that call must stay
            // before this loop.
            for (int i = 0; i < Owner.GetProjectiles().Count; i++)
            {
                Projectile currProj = Owner.GetProjectiles()[i];
                if (!currProj.IsInitialized && currProj is GravityProjectile_Repelle)
                {
                    SecondBeam = (GravityProjectile_Repelle)currProj;
                    SecondBeam.Reset(directionVector);
                    break;
                }
            }
            if (SecondBeam == null)
            {
                SecondBeam = new GravityProjectile_Repelle();
                SecondBeam.SetUp(null, Owner, directionVector);
                SecondBeam.Reset(directionVector);
                Owner.GetProjectiles().Add(SecondBeam);
            }
            // Both beams are resized to 100, replacing the 200 set in
            // GravityProjectile_Repelle.SetUp.
            SecondBeam.SetLargestDimension(100f);
            FirstBeam.SetLargestDimension(100f);

            SecondBeam.Initialize();
            SecondBeam.IsPrimary = false;
            SecondBeam.IsSolid2 = false;
            // Places the second beam directly beyond the first. GravityProjectile_Repelle.Update
            // then recomputes both positions every frame, putting the second one 14 units further
            // out.
            SecondBeam.Position = FirstBeam.Position + directionVector * (FirstBeam.GetHalfExtent() + SecondBeam.GetHalfExtent());

            // Set last, so every early return above leaves the gun able to try again.
            isFiring = true;
        }

        /// <summary>
        /// Update the weapon
        /// </summary>
        /// <param name="updateSpeed"></param>
        public override void Update(float updateSpeed)
        {

            //release beams and tethers when fire is let go or the gun is not loaded

            if (!Owner.GetInput().Fire || Owner.GetHealth() < Ammo)
            {
                // Passing cleanUp as true skips the lost-magnet cue and the explosion step in
                // Projectile.Die, both of which run only when cleanUp is false.
                if (isFiring)
                {
                    FirstBeam.Die(null, true);
                    SecondBeam.Die(null, true);
                    // Nulling the beams also skips the tether-force block below in this same
                    // frame.
                    FirstBeam = null;
                    SecondBeam = null;

                    foreach (GravityTether mag in Tethers)
                    {
                        mag.Die(null, true);
                    }

                    LinkCount = 0;
                    isFiring = false;
                }
            }

            //updates tethers
            if (FirstBeam != null)
            {
                // Only initialized tethers get a force, so tethers killed on release and waiting
                // to be reused are skipped.
                foreach (GravityTether mag in Tethers)
                {
                    if (mag.IsInitialized)
                    {
                        // The force points from source to target and is applied to the target,
                        // pushing it away. For example, source (0,0) and target (3,4) give (0.6,
                        // 0.8), and times 1200 that is (720, 960) for a target that is not a ship.
                        Vector2 force = mag.target.Position - mag.source.Position;
                        if (force != Vector2.Zero)
                            force.Normalize();
                        if (mag.target is PlayerShip)
                        {
                            // Player ships are pushed with 2200 instead of 1200.
                            mag.target.GetBody().ApplyForce(force * 2200);
                        }
                        else
                        {
                            mag.target.GetBody().ApplyForce(force * 1200);
                        }
                        mag.Update(updateSpeed);
                    }
                }
            }
            base.Update(updateSpeed);
        }

        public static void LoadContent(GameRoot LoadingManager, IngameMessageManager messageManager, ParticleEffectManager particleManager, Map mc)
        {
            SetContentLoaded(true);

            if (LoadingManager.GetContent() == null)
                throw new ArgumentNullException("contentManager");

            //load needed objects
            SpriteMaterial = SceneManager.ActiveScene.GetMaterial("Gun_Attract");

            frame = SpriteMaterial.GetTileByName("projectile").TileIndex;
            IconTileIndex = SpriteMaterial.GetTileByName("barrel").TileIndex;

            particleManager.RegisterParticleSystem((int)GameTypes.ParticleSystemType.fire_fireball, GameTypes.ParticleSystemType.fire_fireball.ToString());

            // GravityTether reads this static particle manager, so loading this gun sets it for
            // every tether.
            GravityTether.ParticleManager = particleManager;

            // Also loads the beam texture that GravityProjectile_Repelle.Render draws.
            GravityProjectile_Repelle.LoadContent(LoadingManager.GetContent());
        }

        public static void UnloadContent()
        {
            // Only clears the loaded flag; SpriteMaterial and the tile indexes keep their values.
            SetContentLoaded(false);
        }
    }
}
