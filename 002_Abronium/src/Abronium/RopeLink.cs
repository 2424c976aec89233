/*
 * Provides one segment of the rope chain that RopeGun pools and moves. Link 0 tracks the owner,
 * and every other link places itself at a fixed spacing from the link before it, along the line
 * from that link to itself. It stops when it is too far from the link before or after it. Links
 * are kinematic sensors that collide with nothing and ignore touches, so their motion comes only
 * from Update and the position steps RopeGun runs each frame. Rendering alternates two tiles that
 * LoadContent looks up.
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
    public sealed class RopeLink : Projectile
    {
        /// <summary>
        /// Position in the owner's RopeGun pool; Update uses it to find its neighbours, so it must
        /// match the link's index in GetLinks().
        /// </summary>
        public int LinkIndex;
        private static Material mat;
        private static int[] item;
        private float rotationAngle;
        protected Cue linkSound;

        public RopeLink()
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

        public override void SetUp(ProjectileSpawner map, PlayerShip owner, Vector2 dir)
        {
            base.SetUp(map, owner, dir);

            Speed = 650f;
            Velocity = Speed * dir;

            SetLargestDimension(5f);
            SetMass(10f);
            IsEnabled = false;
            IsSolid2 = false;
            MaxLifetime = 40f;
            Lifetime = MaxLifetime;
            Damage2 = 0;
            HitsOwner = false;
            ImpactForce = 0;
            // 3.14159274f is pi as a float, so the starting rotation is turned by half a turn.
            SetRotationInternal(GetRotationInternal() + 3.14159274f);
            SetIsSensor(true);
            SetLinearDamping(0);
            base.SetFixedRotation(true);
            // With no collision categories and a kinematic body, links never push or get pushed by
            // other bodies.
            SetCollidesWith(Category.None);
            base.SetCollisionCategories(Category.None);
            base.SetBodyType(BodyType.Kinematic);
        }

        public override PhysicsItem NewInstance()
        {
            return new RopeLink();
        }

        public override void Initialize()
        {
            IsInitialized = true;

            base.Initialize();

            SetIsBullet(false);
        }

        public override void Update(float delta)
        {
            if (LinkIndex == 0)
            {
                Vector2 pos = Position;

                // These are the squared distances of the link and of the owner from the world
                // origin, not from each other. Only when they differ by more than 16000 does the
                // link take the owner's velocity; RopeGun also pins its position to the owner each
                // frame.
                if (pos.LengthSquared() < Owner.Position.LengthSquared() - 16000f
                    || pos.LengthSquared() > Owner.Position.LengthSquared() + 16000f)
                {
                    Velocity = Owner.Velocity;
                }
            }
            else
            {
                BatchRemovalCollection<RopeLink> links = Owner.GetRopeGun().GetLinks();

                RopeLink previous = links[LinkIndex - 1];

                // The pool can be longer than the live rope, so the next entry may be a dead link;
                // the magnet is used only past the end of the pool.
                PhysicsItem next;
                if (links.Count > LinkIndex + 1)
                {
                    next = links[LinkIndex + 1];
                }
                else
                {
                    next = Owner.GetRopeGun().GetMagnet();
                }

                Vector2 zero = Vector2.Zero;
                zero.X = Position.X - previous.Position.X;
                zero.Y = Position.Y - previous.Position.Y;

                float dispDiff1 = zero.LengthSquared();

                // Normalizing a zero vector in XNA gives NaN, so links that overlap keep a zero
                // direction and are placed on top of the previous link.
                if (zero != Vector2.Zero)
                    zero.Normalize();

                Vector2 zero2 = new Vector2(Position.X - next.Position.X, Position.Y - next.Position.Y);

                float dispDiff2 = zero2.LengthSquared();

                // The spacing is the link's X size, measured from the previous link along the
                // direction computed above.
                Position = new Vector2(previous.Position.X + zero.X * GetSize().X, previous.Position.Y + zero.Y * GetSize().X);

                // Squared distances are compared with (2 × half extent) squared; when either
                // neighbour is farther than that, the rope is taut and the link stops.
                if (dispDiff1 > GetHalfExtent() * 2 * (GetHalfExtent() * 2) || dispDiff2 > GetHalfExtent() * 2 * (GetHalfExtent() * 2))
                    Velocity = Vector2.Zero;
            }

            if (Velocity.Length() <= 0)
                Velocity = Vector2.Zero;
        }

        public override void Render(float deltaTime, SpriteBatch spriteBatch, Camera camera)
        {
            Vector2 itemPos = Vector2.Zero;
            int texture = 0;

            // Even links after the first use the second tile at size 10; link 0 and odd links use
            // the first tile at size 15.
            if (LinkIndex > 0 && LinkIndex % 2 == 0)
            {
                texture = 1;
                itemPos = new Vector2(10);
            }
            else
            {
                itemPos = new Vector2(15);
            }


            base.Draw(deltaTime, spriteBatch, RopeLink.mat.Texture, RopeLink.mat.Tiles[RopeLink.item[texture]].SourceRectangle, rotationAngle, Position, itemPos, Color.White, camera);
        }

        public override bool Touch(PhysicsItem mo)
        {
            return false;
        }

        public override void Die(PhysicsItem killer, bool explode)
        {
            base.Die(killer, explode);
        }

        public static void LoadContent(ContentManager content)
        {
            // RopeGun.LoadContent calls this each time, so the guard makes later calls do nothing.
            if (Loaded)
                return;

            Loaded = true;

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            RopeLink.mat = SceneManager.ActiveScene.GetMaterial("_MaterialItems");
            RopeLink.item = new int[2];
            // Index 0 and 1 of item match the texture choice made in Render.
            RopeLink.item[0] = (int)RopeLink.mat.GetTileByName("ropeConnect").TileIndex;

            RopeLink.item[1] = (int)RopeLink.mat.GetTileByName("ropeConnect2").TileIndex;
        }

        public static void UnloadContent()
        {
            Loaded = false;
            RopeLink.mat = null;
        }
    }
}
