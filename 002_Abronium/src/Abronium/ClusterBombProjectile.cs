/*
 * Implements two projectiles: a cluster bomb built from spawner settings, and the fragments it
 * scatters when it dies. The bomb spins its overlay tile and trails particles. On an unforced
 * death it places seven fragments along a short diagonal, first reusing idle fragments from its
 * owner's projectile list and then creating new ones. Fragments have fixed stats, return true from
 * Touch for their first half second, and burst into blast and debris particles when they die.
 * ClusterBombProjectile.LoadContent gives both classes the particle manager, registers the trail
 * system and loads the fragment material, so it must run before either class is used.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using FarseerPhysics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics.Contacts;

using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

using AbroniumData;
using GameTypes;
using Microsoft.Xna.Framework.GamerServices;

namespace Abronium
{
    public sealed class ClusterBombProjectile :
        Projectile
    {
        /// <summary>
        /// Tile from this projectile's own Settings at key 3, or -1 when the key is absent, which
        /// stops Render from drawing.
        /// </summary>
        private int overlayIndex;

        public static ParticleEffectManager ParticleManager;
        protected PersonalParticleEmittor emitter;

        /// <summary>
        /// Extra rotation in radians added in Render; it grows by 2 per second.
        /// </summary>
        private float iMat;
        protected Cue loopSound;

        protected static bool loaded = false;

        public ClusterBombProjectile()
        {}

        public static bool IsContentLoaded()
        {
            return loaded;
        }

        public static void SetContentLoaded(bool value)
        {
            loaded = value;
        }

        #region Implementation of GameEmitable

        public override void SetUp(ProjectileSpawner artillery, PlayerShip owner, Vector2 direction)
        {
            base.SetUp(artillery, owner, direction);
            // The private overload fills in the remaining stats after base.SetUp has run.
            SetUp(artillery, direction);
        }

        public override PhysicsItem NewInstance()
        {
            return new ClusterBombProjectile();
        }
        #endregion

        #region Implementatio of Projectile
        private void SetUp(ProjectileSpawner artillery, Vector2 direction)
        {
            // Most values come from the spawner's settings table by numeric key, while MaxLifetime
            // and the tile come from this projectile's own Settings.
            Speed = (int)artillery.settings[0];
            Velocity = Speed * direction;
            MaxLifetime = (int)Settings.settings[27];
            Lifetime = MaxLifetime;
            // The value is cast to int and then scaled by 0.1, so 40 becomes 4. Without key 56 the
            // projectile is square.
            size.X = (int)artillery.settings[2] * 0.1f;
            if (artillery.settings.ContainsKey(56))
            {
                size.Y = (int)artillery.settings[56] * 0.1f;
            }
            else
            {
                size.Y = size.X;
            }

            SetMass((float)artillery.settings[1]);

            Damage2 = (int)artillery.settings[28];
            ImpactForce = (int)artillery.settings[29];
            HitsOwner = (bool)artillery.settings[30];
            IgnoresTeam = (bool)artillery.settings[31];

            overlayIndex = -1;
            if (Settings.tileIndexMap.ContainsKey(3))
            {
                overlayIndex = Settings.tileIndexMap[3];
            }

            iMat = 0;

            IsTracked = false;

            SetIsSensor(false);
        }

        public override void Reset(Vector2 direction)
        {
            base.Reset(direction);
        }

        public override void Initialize()
        {
            // The emitter is created only while the bomb is not yet initialized, and only if a
            // particle manager has been set.
            if (!IsInitialized)
            {
                if (ParticleManager != null)
                {
                    emitter = new PersonalParticleEmittor(30, ParticleManager.GetParticleSystem((int)GameTypes.ParticleSystemType.BombTrail), Position, Velocity, false);
                }
            }

            base.Initialize();

            // This is applied after base.Initialize; only shots faster than 100 lose linear
            // damping.
            if (Speed > 100f)
                body.LinearDamping = 0f;
        }

        public override void Update(float timeDelta)
        {
            base.Update(timeDelta);

            // The emitter follows the position and velocity that base.Update has just produced.
            if (ParticleManager != null && emitter != null)
            {
                emitter.Position = Position;
                emitter.Velocity = Velocity;
                emitter.Update(timeDelta);
            }

            iMat += timeDelta * 2;
        }

        public override void Render(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {
            if (Settings.Material != null && overlayIndex >= 0)
            {
                // iMat is added to the body's rotation, so the overlay turns steadily on top of
                // the physics rotation.
                Draw(timeDelta, _spriteBatch, Settings.Material.Texture, Settings.Material.Tiles[overlayIndex].SourceRectangle, GetRotationInternal() + iMat, Position, GetSize(), Color.White, camera);
            }
        }

        public override void Die(PhysicsItem killer, bool force)
        {
            if (IsInitialized)
            {
                // A forced death only cleans up; the sound and fragments come only from ordinary
                // deaths.
                if (!force)
                {
                    SoundManager.PlayCueAt(EventCategory.Weapons_action, "", this);

                    // Each fragment starts 2.8 units further along the diagonal, so the offsets
                    // run -10, -7.2, -4.4, -1.6, 1.2, 4.0 and 6.8 on both axes.
                    Vector2 distance = new Vector2(-10f, -10f);
                    for (int i = 0; i < 7; i++)
                    {
                        Vector2 direction = RandomMath.RandomDirection();
                        bool found = false;
                        int count = Owner.GetProjectiles().Count;
                        // Searches for an idle fragment to reuse. The count is read once, and new
                        // fragments are added only after this loop ends.
                        for (int j = 0; j < count; j++)
                        {
                            Projectile projectile = Owner.GetProjectiles()[j];
                            if (!projectile.IsInitialized && projectile is ClusterParticleProjectile)
                            {
                                // A pooled fragment gets the new direction, is moved and is
                                // reinitialized, and its Initialize resumes its stopped emitter.
                                projectile.Reset(direction);
                                projectile.Position = Position + distance;
                                projectile.Initialize();
                                found = true;
                                break;
                            }
                        }
                        // With no idle fragment found, a new one is set up without a spawner and
                        // added to the owner's list so it can be reused later.
                        if (!found)
                        {
                            ClusterParticleProjectile bullet = new ClusterParticleProjectile();
                            bullet.SetUp(null, Owner, direction);
                            bullet.Position = Position + distance;
                            bullet.Initialize();
                            Owner.GetProjectiles().Add(bullet);
                        }

                        distance.X += 2.8f;
                        distance.Y += 2.8f;
                    }
                }

                if (loopSound != null)
                {
                    loopSound.Stop(AudioStopOptions.Immediate);
                    loopSound.Dispose();
                    loopSound = null;
                }

                if (emitter != null)
                {
                    // Unlike a fragment, the bomb drops its emitter reference instead of stopping
                    // it.
                    emitter = null;
                }
            }

            // base.Die runs on every call, whether or not the bomb was initialized.
            base.Die(killer, force);
        }

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {
            loaded = true;

            // Both fields are assigned first because the registration below goes through the field
            // just set.
            ClusterBombProjectile.ParticleManager = _particles;
            ClusterParticleProjectile.ParticleManager = _particles;

            ParticleManager.RegisterParticleSystem((int)ParticleSystemType.BombTrail, ParticleSystemType.BombTrail.ToString());

            // Fragment content is loaded from here, by the bomb's loader, and only if it is not
            // already loaded.
            if (!ClusterParticleProjectile.IsContentLoaded())
                ClusterParticleProjectile.LoadContent(_root.GetContent());
        }

        public static void UnloadContent()
        {
            loaded = false;

            // Unloading the bomb also unloads the fragment content, which clears the fragments'
            // shared material.
            ClusterParticleProjectile.UnloadContent();
        }

        #endregion
    }

    public sealed class ClusterParticleProjectile :
        Projectile
    {
        public static ParticleEffectManager ParticleManager;
        protected PersonalParticleEmittor emitter;

        private static Material mat;
        private static int index;

        protected Cue loopSound;

        /// <summary>
        /// Remaining grace time in seconds; Initialize resets it to 0.5 and Update counts it down.
        /// </summary>
        private float overlooked;

        protected static bool loaded = false;

        public ClusterParticleProjectile()
        {}

        public static bool IsContentLoaded()
        {
            return loaded;
        }

        public static void SetContentLoaded(bool value)
        {
            loaded = value;
        }

        #region Implementation of GameEmitable

        public override void SetUp(ProjectileSpawner artillery, PlayerShip owner, Vector2 direction)
        {
            base.SetUp(artillery, owner, direction);

            // Fragments take fixed stats instead of spawner settings; the bomb passes a null
            // spawner. Lifetime is random between 0.5 and 1.5 seconds.
            Speed= 150f;
            Velocity = Speed * direction;
            SetLargestDimension(4f);
            SetMass(10f);
            MaxLifetime = 0.5f + RandomMath.RandomBetween(0f,1f);
            Lifetime = MaxLifetime;

            Damage2 = 20f;
            HitsOwner = false;
            ImpactForce = 100f;

            // Turns the fragment half a turn from the rotation left by base.SetUp.
            SetRotationInternal(GetRotationInternal() + MathHelper.Pi);

            isVisible = false;
            isSelected = true;
        }

        public override PhysicsItem NewInstance()
        {
            return new ClusterParticleProjectile();
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                if (ParticleManager != null)
                {
                    // A reused fragment keeps the emitter from its earlier life, which Die only
                    // stopped, so it is resumed instead of replaced.
                    if (emitter == null)
                        emitter = new PersonalParticleEmittor(10, ParticleManager.GetParticleSystem((int)GameTypes.ParticleSystemType.BombTrail), Position, Velocity, false);
                    else
                    {
                        emitter.Resume();
                    }
                }
            }

            base.Initialize();

            overlooked = 0.5f;
            // Fragments sit in Cat30 and collide only with the categories built on the next line.
            SetCollisionCategories(Category.Cat30);
            SetCollidesWith(GameProgress.wallCategory | GameProgress.obstacleCategory & ~Category.Cat30);
        }

        public override void Reset(Vector2 direction)
        {
            base.Reset(direction);
        }

        public override void Update(float timeDelta)
        {
            base.Update(timeDelta);

            if (ParticleManager != null && emitter != null)
            {
                emitter.Position = Position;
                emitter.Velocity = Velocity;
                emitter.Update(timeDelta);
            }

            overlooked -= timeDelta;
        }

        public override void Render(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {
            // Uses the static material and tile index, so it depends on LoadContent having run.
            Draw(timeDelta, _spriteBatch, mat.Texture, mat.Tiles[index].SourceRectangle, Color.White, camera);
        }

        public override bool Touch(PhysicsItem _this)
        {
            // During the grace time every touch returns true without reaching base.Touch.
            if (overlooked > 0f)
                return true;

            return base.Touch(_this);
        }

        public override void Die(PhysicsItem killer, bool force)
        {
            if (IsInitialized)
            {
                if (!force)
                {
                    SoundManager.PlayCueAt(EventCategory.Weapons_action, "", this);

                    if (ClusterParticleProjectile.ParticleManager != null)
                    {
                        ParticleSystem explode = ClusterParticleProjectile.ParticleManager.GetParticleSystem((int)ParticleSystemType.Blast01);
                        int count = 15;
                        int count2 = 25;
                        // Full-screen mode cuts both particle counts by 30% with truncation, so 15
                        // becomes 10 and 25 becomes 17.
                        if (GameProgress.fullScreen)
                        {
                            count = (int)(count * 0.7);
                            count2 = (int)(count2 * 0.7);
                        }
                        for (int i = 0; i < count; i++)
                        {
                            explode.AddParticle(new Vector3(Position, 0), new Vector3((Velocity) * 0.05f, 0));
                        }

                        ParticleSystem ring = ClusterParticleProjectile.ParticleManager.GetParticleSystem((int)ParticleSystemType.Debris01);
                        for (int i = 0; i < count2; i++)
                        {
                            ring.AddParticle(new Vector3(Position, 0), new Vector3(Velocity * 0.05f, 0));
                        }
                    }
                }

                if (loopSound != null)
                {
                    loopSound.Stop(AudioStopOptions.Immediate);
                    loopSound.Dispose();
                    loopSound = null;
                }

                if (emitter != null)
                {
                    // The emitter is stopped, not discarded, so Initialize can resume it when the
                    // fragment is reused.
                    emitter.Stop();
                }
            }

            base.Die(killer, force);
        }

        #endregion

        public static void LoadContent(ContentManager _content)
        {
            loaded = true;
            // Make sure we loaded the needed content
            if (_content == null)
                throw new ArgumentNullException(StringDecoder.GetString(279174098));

            // The material and tile are looked up in the active scene, which must already hold a
            // material with these names.
            mat = ((SceneBase)SceneManager.ActiveScene).GetMaterial("projectiles");
            index = mat.GetTileByName("cluster").TileIndex;
        }

        public static void UnloadContent()
        {
            loaded = false;
            mat = null;
        }
    }
}
