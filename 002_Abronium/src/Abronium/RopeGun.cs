/*
 * Fires a magnet tipped rope, drives it from the owner's input each frame, and draws it. Fire3
 * resets a pool of RopeLink objects and the one RopeMagnet and brings them to life. Update turns
 * the Use button into tap or hold states, pays links out or reels them in, then updates the
 * magnet, then the links from last to first, and finally moves each by velocity times delta. pLink
 * counts the live links at the front of the pool. Reeling shortens the chain, and since the magnet
 * follows the last live link and pulls its target toward itself, the target is dragged toward the
 * ship.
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
    public sealed class RopeGun : Weapon
    {
        /// <summary>
        /// Number of live links; links[0] to links[pLink - 1] form the rope, and pool entries past
        /// that are kept for reuse.
        /// </summary>
        private int pLink;
        /// <summary>
        /// Throttle shared by PayOutLink and ReelInLink: each step adds linkAdditionTime, and no
        /// further step happens until later calls have counted it back to zero or below.
        /// </summary>
        private float timeSinceReleased;
        /// <summary>
        /// Flight window that Fire3 sets to 0.8 seconds; while it is positive and the magnet is
        /// moving, Update treats the magnet as still in flight.
        /// </summary>
        private float timeShoot;
        public bool ShortRope;
        protected static Material RopeMaterial;
        protected static int SpriteLayer;
        /// <summary>
        /// Full rope length in links for a normal shot, and also the upper limit for PayOutLink.
        /// </summary>
        private int stretchLinks = 25;
        private float linkAdditionTime = 0.01f;
        private RopeMagnet mag;
        private BatchRemovalCollection<RopeLink> links;
        private bool intentionToFire;
        private float holdTime;
        private bool bRetracting = true;
        /// <summary>
        /// Stays true for a tap-fired shot until the rope is held longer than one second or reeling
        /// stops at four links; while true, a released tap keeps reeling an attached target in.
        /// </summary>
        private bool firstTimeClickShoot = true;
        /// <summary>
        /// Set by a tap and kept after the button is released, so the rope still counts as held; a
        /// second press clears it again.
        /// </summary>
        private bool wait;
        private static int PULLED_INDEX = -1;

        public RopeGun()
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

        public int GetLinkCount()
        {
            return this.pLink;
        }

        /// <summary>
        /// Returns the live link count, the same value as GetLinkCount.
        /// </summary>
        public int IsMovable()
        {
            return this.pLink;
        }

        public override Material GetMaterial()
        {
            return RopeMaterial;
        }

        public override int GetAmmoCost()
        {
            return SpriteLayer;
        }

        public RopeMagnet GetMagnet()
        {
            return this.mag;
        }

        public BatchRemovalCollection<RopeLink> GetLinks()
        {
            return this.links;
        }

        public bool IsHeld()
        {
            return this.intentionToFire;
        }

        public bool IsSwingAllowed()
        {
            return this.bRetracting;
        }

        public override void SetUp(ProjectileSpawner map, PlayerShip owner)
        {
            base.SetUp(map, owner);
            this.pLink = 0;
            this.links = new BatchRemovalCollection<RopeLink>();
            this.SetLargestDimension(0);
            CooldownTime = 0.15f;
            FireSound = "ROPEGUN";
            this.holdTime = 0;
            this.wait = false;
            size = new Vector2(2.5f, 11f);
            this.ShortRope = false;
        }

        public override PhysicsItem NewInstance()
        {
            return new RopeGun();
        }

        public override void DrawWeapon(float gameTime, SpriteBatch spriteBatch, Camera cameraPosition)
        {
            // Starts at 1, so link 0, which sits on the owner, is never drawn.
            for (int i = 1; i < this.links.Count; ++i)
            {
                if (this.links[i].IsInitialized)
                    this.links[i].Render(gameTime, spriteBatch, cameraPosition);
            }

            if (this.mag != null && this.mag.IsInitialized)
                this.mag.Render(gameTime, spriteBatch, cameraPosition);

            float angle = Owner.GetTurretAngle();
            Vector2 position = Owner.Position;
            // The gun sprite uses the ropePulled tile, so LoadContent must have run; PULLED_INDEX
            // is -1 until then.
            base.Draw(gameTime, spriteBatch, RopeMaterial.Texture, RopeMaterial.Tiles[PULLED_INDEX].SourceRectangle, angle, position, this.GetSize(), new Color(0.8f, 0.7f, 0.1f), cameraPosition);
        }

        public override void Update(float delta)
        {
            // Once the magnet has caught something, the flight window ends at once.
            if (this.timeShoot > 0 && this.mag != null && this.mag.GetAttached() != null)
                this.timeShoot = 0;

            bool pullPhysics = true;

            if (this.timeShoot >= 0 && this.mag != null && this.mag.IsInitialized)
            {
                this.timeShoot -= delta;

                // A magnet that has stopped is no longer in flight, even if time is left in the
                // window.
                if (this.mag.Velocity == Vector2.Zero)
                {
                    this.timeShoot = 0;
                    pullPhysics = false;
                }
            }
            else
            {
                this.timeShoot = 0;
                pullPhysics = false;
            }

            if (Owner.GetInput().Use)
            {
                this.intentionToFire = true;

                // Only the first frame of a press gets here, because holdTime is still 0: a press
                // with no tap pending starts one, and a press while a tap is pending cancels it.
                // Later frames of the same press skip both branches.
                if (this.holdTime == 0 && !this.wait)
                {
                    this.wait = true;
                }
                else if (this.holdTime == 0 && this.wait)
                {
                    this.wait = false;
                }
                else if (this.holdTime > 1)
                {
                    this.firstTimeClickShoot = false;
                }

                this.holdTime += delta;
            }
            else
            {
                this.bRetracting = true;

                // A pending tap keeps the rope held after release until the magnet is gone, and
                // then wait is cleared below.
                if (this.wait)
                {
                    this.intentionToFire = true;
                }
                else this.intentionToFire = false;

                this.holdTime = 0;
                if (this.mag == null || !this.mag.IsInitialized)
                {
                    // The cooldown counts down only while the button is up and no magnet is alive.
                    CooldownRemaining -= delta;
                    this.wait = false;
                }
            }

            if (this.mag != null && this.mag.GetAttached() != null)
            {
                if (!this.mag.GetAttached().IsInitialized || !this.mag.IsInitialized)
                    this.mag.Attach(null);
            }

            // Once the magnet has stopped and the rope is held, swinging is allowed, and aim-down
            // reeling below is turned on.
            if (this.mag != null && this.mag.IsInitialized && !pullPhysics && this.intentionToFire)
            {
                this.bRetracting = false;
            }

            // A magnet with no live links is removed, since RopeMagnet.Update anchors itself to
            // links[pLink - 1].
            if (this.mag != null && this.mag.IsInitialized && this.pLink == 0)
            {
                this.mag.Attach(null);
                this.mag.Die(null, true);
            }

            if (this.mag != null && this.mag.IsInitialized)
            {
                if (this.links.Count > 0 && this.links[0].IsInitialized)
                {
                    // Link 0 is pinned to the ship each frame, and the rest of the chain is laid
                    // out from it.
                    this.links[0].Position = Owner.Position;
                    base.Update(delta);
                }

                // An empty magnet that has finished flying reels itself in, one link per throttle
                // step, until ReelInLink removes it.
                if (this.mag.GetAttached() == null && !pullPhysics)
                {
                    this.ReelInLink(delta);

                    this.wait = false;
                }
                else if (!pullPhysics && this.wait && !Owner.GetInput().Use && this.firstTimeClickShoot)
                {
                    this.ReelInLink(delta);
                }
            }

            // Aim up pays rope out and aim down reels it in, each at half speed, so one step needs
            // twice as many calls to clear the throttle.
            if (Owner.GetInput().Aim.Y < -0.1f)
            {
                this.PayOutLink(delta * 0.5f);
            }
            else if (Owner.GetInput().Aim.Y > 0.1f && this.mag != null && this.mag.IsInitialized && this.mag.GetAttached() != null && this.bRetracting == false)
            {
                this.ReelInLink(delta * 0.5f);
            }

            if (this.mag != null && this.mag.IsInitialized)
                this.mag.Update(delta);

            // The magnet and each link compute their velocity before any positions move; the loops
            // then advance positions by velocity times delta.
            for (int i = this.links.Count - 1; i >= 0; --i)
            {
                RopeLink link = this.links[i];
                if (link.IsInitialized)
                    link.Update(delta);
            }

            if (this.mag != null && this.mag.IsInitialized)
                this.mag.Position = this.mag.Position + this.mag.Velocity * delta;

            for (int i = this.links.Count - 1; i >= 0; --i)
            {
                RopeLink link = this.links[i];
                if (link.IsInitialized)
                    link.Position = link.Position + link.Velocity * delta;
            }
        }

        protected override void Fire3()
        {
            if (this.mag == null || !this.mag.IsInitialized)
            {
                // The direction is (sin a, -cos a) for turret angle a, so an angle of 0 points
                // toward negative Y, and a = pi/2 gives (1, 0).
                Vector2 dir = new Vector2((float)System.Math.Sin(Owner.GetTurretAngle()), -((float)System.Math.Cos(Owner.GetTurretAngle())));

                if (this.mag == null)
                {
                    this.mag = new RopeMagnet();
                    this.mag.SetUp(null, Owner, dir);
                    this.mag.Reset(dir);
                }
                else this.mag.Reset(dir);

                // A short rope starts with 1 link instead of 25; ShortRope is cleared at the end
                // of every call, so it applies to one shot only.
                int tempUseStretchLinks = stretchLinks;
                if (this.ShortRope)
                    tempUseStretchLinks = 1;

                for (int i = 0; i < tempUseStretchLinks; i++)
                {
                    RopeLink link = null;
                    // Links already in the pool are reused and reset, and new ones are created
                    // only when the pool is shorter than needed.
                    if (i < this.links.Count)
                    {
                        link = this.links[i];
                        link.Reset(dir);
                    }
                    else
                    {
                        link = new RopeLink();
                        link.SetUp(null, Owner, dir);
                        link.Reset(dir);

                        this.links.Add(link);
                    }

                    link.LinkIndex = i;
                }

                this.pLink = (int)tempUseStretchLinks;

                // Everything is initialized only after every link has been reset and given its
                // index.
                this.mag.Initialize();

                for (int i = 0; i < tempUseStretchLinks; i++)
                {
                    RopeLink link = this.links[i];
                    link.Initialize();
                }

                this.timeShoot = 0.8f;
                this.firstTimeClickShoot = true;
            }
            // This runs even when no shot was fired because a magnet was still alive.
            this.ShortRope = false;
        }

        public void PayOutLink(float delta)
        {
            // Only an attached magnet pays out; otherwise the call does nothing and the throttle
            // is left as it is.
            if (this.timeSinceReleased <= 0)
            {
                if (this.mag != null && this.mag.IsInitialized && (this.mag.GetAttached() != null))
                {
                    if (this.pLink > 0)
                    {
                        // The rope stops growing at stretchLinks links, and the throttle is still
                        // charged so the limit is tested only at the throttle's pace.
                        if (this.pLink == stretchLinks || this.mag == null || !this.mag.IsInitialized)
                        {
                            this.timeSinceReleased += this.linkAdditionTime;
                            return;
                        }

                        // A pool filled by a short rope lacks this link, so it is created as in
                        // Fire3.
                        if (this.pLink == this.links.Count)
                        {
                            RopeLink added = new RopeLink();
                            added.SetUp(null, Owner, Vector2.Zero);
                            added.LinkIndex = this.pLink;
                            this.links.Add(added);
                        }

                        RopeLink link = this.links[this.pLink];
                        link.Initialize();
                        // The new link starts on top of the previous one, and RopeLink.Update
                        // pushes it out to its spacing.
                        link.Position = this.links[(int)(this.pLink - 1)].Position;

                        this.pLink++;
                        this.timeSinceReleased += this.linkAdditionTime;
                        return;
                    }

                    // An attached magnet with no live links is removed and lets go.
                    mag.Die(null, true);
                    mag.Attach(null);
                }

            }
            else if (this.mag != null && this.mag.IsInitialized && (this.mag.GetAttached() != null))
            {
                this.timeSinceReleased -= delta;
            }
        }

        public void ReelInLink(float delta)
        {
            // Example with linkAdditionTime 0.01 and delta 0.016: a step sets the throttle to
            // 0.01, the next call counts it to -0.006, and the call after that steps again, so one
            // link goes every second call; at half delta, every third call.
            if (this.timeSinceReleased <= 0)
            {
                if (pLink == 0)
                    return;

                // At four links the click-shoot auto reel stops unless the target is highlighted
                // or is a CTFFlag whose GetTeam equals the owner's GameContext; && binds tighter
                // than || here.
                if (pLink == 4)
                {
                    if ((mag.GetAttached() == null) || (!mag.GetAttached().IsHighlighted()) && ((!(mag.GetAttached() is CTFFlag)) || ((CTFFlag)mag.GetAttached()).GetTeam() != Owner.GameContext))
                    {
                        firstTimeClickShoot = false;
                    }
                }

                if (pLink != 1)
                {
                    // The last live link is removed, and the magnet then follows the new last
                    // link.
                    int useRope = (int)(pLink - 1);

                    if ((int)links.Count > useRope)
                    {
                        RopeLink link = links[useRope];
                        link.Die(null, true);
                        pLink--;
                    }
                }
                else
                {
                    // On the final link the rope either finishes the pull or ends.
                    if (mag.GetAttached() != null)
                    {
                        bool isPlayer = true;
                        if (!mag.GetAttached().IsHighlighted())
                        {
                            if (mag.GetAttached() is CTFFlag)
                            {
                                CTFFlag flag = (CTFFlag)mag.GetAttached();
                                if (flag.GetTeam() != Owner.GameContext)
                                    isPlayer = false;
                            }
                            else isPlayer = false;
                        }

                        // A highlighted target, or a flag matching the owner's context, is
                        // delivered: ship and target touch each other, the target stops, and the
                        // link and magnet are removed. Other targets leave the rope at one link.
                        if (isPlayer)
                        {
                            Owner.Velocity.Normalize();
                            Owner.Touch(mag.GetAttached());
                            mag.GetAttached().Touch(Owner);
                            mag.GetAttached().Velocity = Vector2.Zero;
                            links[0].Die(null, true);
                            mag.Die(null, true);
                            mag.Attach(null);
                            pLink = 0;
                        }
                    }
                    else
                    {
                        mag.Die(null, true);
                        mag.Attach(null);
                        links[0].Die(null, true);
                        pLink = 0;
                    }
                }

                timeSinceReleased += linkAdditionTime;
            }
            else
                timeSinceReleased -= delta;

        }

        /// <summary>
        /// Must run before the first shot or draw. It sets the material, the pulled tile index, the
        /// magnet's particle manager and the ROPE_ATTATCH particle system, and loads RopeLink and
        /// RopeMagnet content.
        /// </summary>
        public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particleManager, AbroniumData.Map currentMap)
        {
            Loaded = true;

            if (game.GetContent() == null)
            {
                throw new ArgumentNullException("content");
            }

            RopeMaterial = SceneManager.ActiveScene.GetMaterial("_MaterialItems");
            PULLED_INDEX = (int)RopeMaterial.GetTileByName("ropePulled").TileIndex;

            // GetAmmoCost returns this value.
            SpriteLayer = -1;

            // The static particle manager is what lets RopeMagnet.Initialize build its trail
            // emitter.
            RopeMagnet.particles = particleManager;

            particleManager.RegisterParticleSystem((int)GameTypes.ParticleSystemType.RopeMagnet, GameTypes.ParticleSystemType.RopeMagnet.ToString());

            RopeLink.LoadContent(game.GetContent());
            RopeMagnet.LoadContent(game.GetContent());
        }

        public static void UnloadContent()
        {
            Loaded = false;
        }

    }
}
