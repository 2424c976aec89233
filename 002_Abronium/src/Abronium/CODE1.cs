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
    /// <summary>
    /// Finish line for lap timing. It is never drawn, activated or selected, and it never dies, so
    /// one instance stays on the map for the whole round.
    /// </summary>
    public sealed class RACEFinishLine : PowerUp
    {
        public static IngameMessageManager Assets;
        public RACEFinishLine()
        {
        }

        protected static bool Loaded = false;

        public static bool IsSolid()
        {
            return Loaded;
        }

        public static void SetFixedRotation(bool value)
        {
            Loaded = value;
        }

        public override void SetUp(ProjectileSpawner map, PlayerShip owner)
        {
            base.SetUp(map, owner);

            IsBobbing = false;
            isVisible = false;
            isActive = false;
            isSelected = false;
        }

        public override PhysicsItem NewInstance()
        {
            return new RACEFinishLine();
        }

        public override void DrawMarkers(float gameTime, SpriteBatch spriteBatch, Camera cameraPosition)
        {
        }

        /// <summary>
        /// Records a lap only for a ship that has no finish time yet, is not spectating, has
        /// IsHidden set and is in a mode other than LAPRACE. Every other contact passes straight to
        /// the base class.
        /// </summary>
        public override bool Touch(PhysicsItem mo)
        {
            if (mo is PlayerShip)
            {
                PlayerShip player = (PlayerShip)mo;

                if (player.FinishTime.TotalSeconds <= 0 && !player.IsSpawnProtected() && player.IsHidden && AbroniumData.Map.currentGameMode != AbroniumData.MapTypes.LAPRACE)
                {
                    // When either config check holds, the lap time is also added to the context's
                    // running Time. Otherwise the finish time is only stored.
                    if ((GameHost.Config[2].SettingValue > 0) || (GameHost.Config[0].SettingValue == 4))
                    {
                        player.FinishTime = AbroniumData.Map.startTicks;
                        player.GameContext.Time += player.FinishTime;
                    }
                    else player.FinishTime = AbroniumData.Map.startTicks;

                    string timeToFinishText = string.Empty;

                    // The message shows part of the time string starting at character 3. For a
                    // string such as "00:01:23.4567890" (16 characters) this gives "01:23.45".
                    // Strings shorter than 11 characters take five characters and get "---"
                    // appended.
                    if (AbroniumData.Map.startTicks.ToString().Length >= 11)
                        timeToFinishText = AbroniumData.Map.startTicks.ToString().Substring(3, 8);
                    else timeToFinishText = AbroniumData.Map.startTicks.ToString().Substring(3, 5) + "---";

                    timeToFinishText = "You have finished lap! (" + timeToFinishText;

                    FloatingMessage pt = new FloatingMessage(timeToFinishText, player.Velocity);
                    pt.Position = Position;
                    pt.Initialize();
                    Assets.Messages.Add(pt);

                    SoundManager.PlayCueAt(EventCategory.Ingame_Events, "Track_Lap_Finished", this);
                }
            }

            return base.Touch(mo);
        }

        /// <summary>
        /// Sets Loaded before checking the content manager, so Loaded stays true even when the
        /// check throws.
        /// </summary>
        public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particleManager, AbroniumData.Map currentMap)
        {
            Loaded = true;

            if (game.GetContent() == null)
            {
                throw new ArgumentNullException("content");
            }

            Assets = messages;
        }

        public static void UnloadContent()
        {
            Loaded = false;
        }

        public override void Die(PhysicsItem killer, bool explode)
        {
        }
    }
    /// <summary>
    /// Grappling weapon. A magnet is fired on a chain of RopeLink objects; pLink is the number of
    /// live links. Links are pooled in the links collection and reused on each shot, so that
    /// collection only grows.
    /// </summary>
    public sealed class RopeGun : Weapon
    {
        private int pLink;
        private float timeSinceReleased;
        private float timeShoot;
        public bool ShortRope;
        protected static Material RopeMaterial;
        protected static int SpriteLayer;
        private int stretchLinks = 25;
        private float linkAdditionTime = 0.01f;
        private RopeMagnet mag;
        private BatchRemovalCollection<RopeLink> links;
        private bool intentionToFire;
        private float holdTime;
        private bool bRetracting = true;
        private bool firstTimeClickShoot = true;
        private bool wait;
        /// <summary>
        /// Stays -1 until LoadContent looks up the "ropePulled" tile. DrawWeapon indexes the tile
        /// list with it, so LoadContent must run before the first draw.
        /// </summary>
        private static int PULLED_INDEX = -1;

        public RopeGun()
        {
        }

        protected static bool Loaded = false;

        public static bool IsSolid()
        {
            return Loaded;
        }

        public static void SetFixedRotation(bool value)
        {
            Loaded = value;
        }

        public int GetLinkCount()
        {
            return this.pLink;
        }

        /// <summary>
        /// Returns the live link count, the same value as GetLinkCount. RopeMagnet uses it to find
        /// the last link.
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

        /// <summary>
        /// Starts at index 1, so link 0, which sits on the owner's position, is never drawn.
        /// </summary>
        public override void DrawWeapon(float gameTime, SpriteBatch spriteBatch, Camera cameraPosition)
        {
            for (int i = 1; i < this.links.Count; ++i)
            {
                if (this.links[i].IsInitialized)
                    this.links[i].Render(gameTime, spriteBatch, cameraPosition);
            }

            if (this.mag != null && this.mag.IsInitialized)
                this.mag.Render(gameTime, spriteBatch, cameraPosition);

            float angle = Owner.IsSensor();
            Vector2 position = Owner.Position;
            base.Draw(gameTime, spriteBatch, RopeMaterial.Texture, RopeMaterial.Tiles[PULLED_INDEX].SourceRectangle, angle, position, this.GetSize(), new Color(0.8f, 0.7f, 0.1f), cameraPosition);
        }

        /// <summary>
        /// Per-frame order matters. First the flight timer and input state are settled. Then the
        /// rope is extended or reeled in. Then the magnet and links update their velocities. Only
        /// after that are all positions integrated, so each link constrains against positions from
        /// the same frame.
        /// </summary>
        public override void Update(float delta)
        {
            // Attaching to something ends the flight phase at once.
            if (this.timeShoot > 0 && this.mag != null && this.mag.GetAttached() != null)
                this.timeShoot = 0;

            bool pullPhysics = true;

            // While timeShoot is counting down and the magnet still moves, the rope is in flight
            // (pullPhysics). A stopped magnet ends flight early.
            if (this.timeShoot >= 0 && this.mag != null && this.mag.IsInitialized)
            {
                this.timeShoot -= delta;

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

                // The first frame of a press sets wait, and the first frame of the next press
                // clears it. A double tap therefore toggles wait. Holding for more than one second
                // clears firstTimeClickShoot.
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

                // Releasing the trigger keeps intentionToFire true while wait is set, so the
                // magnet stays held after a single tap.
                if (this.wait)
                {
                    this.intentionToFire = true;
                }
                else this.intentionToFire = false;

                this.holdTime = 0;
                // Cooldown only counts down while no magnet is out.
                if (this.mag == null || !this.mag.IsInitialized)
                {
                    CooldownRemaining -= delta;
                    this.wait = false;
                }
            }

            if (this.mag != null && this.mag.GetAttached() != null)
            {
                if (!this.mag.GetAttached().IsInitialized || !this.mag.IsInitialized)
                    this.mag.Attach(null);
            }

            if (this.mag != null && this.mag.IsInitialized && !pullPhysics && this.intentionToFire)
            {
                this.bRetracting = false;
            }

            // A magnet with no links left is removed along with its target.
            if (this.mag != null && this.mag.IsInitialized && this.pLink == 0)
            {
                this.mag.Attach(null);
                this.mag.Die(null, true);
            }

            if (this.mag != null && this.mag.IsInitialized)
            {
                // Link 0 is pinned to the owner before the base update.
                if (this.links.Count > 0 && this.links[0].IsInitialized)
                {
                    this.links[0].Position = Owner.Position;
                    base.Update(delta);
                }

                // After flight, a magnet that caught nothing reels back in by itself. A tap-held
                // magnet with a target reels in until the first long hold.
                if (this.mag.GetAttached() == null && !pullPhysics)
                {
                    this.SetRotation(delta);

                    this.wait = false;
                }
                else if (!pullPhysics && this.wait && !Owner.GetInput().Use && this.firstTimeClickShoot)
                {
                    this.SetRotation(delta);
                }
            }

            // Aim up pays rope out and aim down reels it in, both at half speed. Reeling in by aim
            // needs an attached target and bRetracting cleared.
            if (Owner.GetInput().Aim.Y < -0.1f)
            {
                this.SetRotationInternal(delta * 0.5f);
            }
            else if (Owner.GetInput().Aim.Y > 0.1f && this.mag != null && this.mag.IsInitialized && this.mag.GetAttached() != null && this.bRetracting == false)
            {
                this.SetRotation(delta * 0.5f);
            }

            if (this.mag != null && this.mag.IsInitialized)
                this.mag.Update(delta);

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

        /// <summary>
        /// Launches a magnet along the owner's facing, with sin for x and -cos for y, so an angle
        /// of 0 fires toward negative y. Nothing happens while a magnet is already live.
        /// </summary>
        protected override void Fire3()
        {
            if (this.mag == null || !this.mag.IsInitialized)
            {
                Vector2 dir = new Vector2((float)System.Math.Sin(Owner.IsSensor()), -((float)System.Math.Cos(Owner.IsSensor())));

                if (this.mag == null)
                {
                    this.mag = new RopeMagnet();
                    this.mag.SetUp(null, Owner, dir);
                    this.mag.Reset(dir);
                }
                else this.mag.Reset(dir);

                // A short rope starts with a single link instead of 25. The flag is cleared after
                // every call, so it applies to one shot only.
                int tempUseStretchLinks = stretchLinks;
                if (this.ShortRope)
                    tempUseStretchLinks = 1;

                // Reuses pooled links when there are enough and creates the rest. Each link gets
                // its index so it can find its neighbours.
                for (int i = 0; i < tempUseStretchLinks; i++)
                {
                    RopeLink link = null;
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

                // pLink is set before anything is initialized, because the magnet and links read
                // it in their updates.
                this.pLink = (int)tempUseStretchLinks;

                this.mag.Initialize();

                for (int i = 0; i < tempUseStretchLinks; i++)
                {
                    RopeLink link = this.links[i];
                    link.Initialize();
                }

                // Gives 0.8 s of flight before the rope starts reeling in.
                this.timeShoot = 0.8f;
                this.firstTimeClickShoot = true;
            }
            this.ShortRope = false;
        }

        /// <summary>
        /// Pays out one link every linkAdditionTime (0.01 s), up to stretchLinks, and only while
        /// the magnet holds a target. With pLink at 0 the magnet and its target are dropped
        /// instead.
        /// </summary>
        public void SetRotationInternal(float delta)
        {
            if (this.timeSinceReleased <= 0)
            {
                if (this.mag != null && this.mag.IsInitialized && (this.mag.GetAttached() != null))
                {
                    if (this.pLink > 0)
                    {
                        if (this.pLink == stretchLinks || this.mag == null || !this.mag.IsInitialized)
                        {
                            this.timeSinceReleased += this.linkAdditionTime;
                            return;
                        }

                        // The new link starts at the previous link's position, so the chain does
                        // not jump.
                        RopeLink link = this.links[this.pLink];
                        link.Initialize();
                        link.Position = this.links[(int)(this.pLink - 1)].Position;

                        this.pLink++;
                        this.timeSinceReleased += this.linkAdditionTime;
                        return;
                    }

                    mag.Die(null, true);
                    mag.Attach(null);
                }

            }
            else if (this.mag != null && this.mag.IsInitialized && (this.mag.GetAttached() != null))
            {
                this.timeSinceReleased -= delta;
            }
        }

        /// <summary>
        /// Reels in one link every linkAdditionTime. For example, 25 links take about 0.25 s to
        /// retract.
        /// </summary>
        public void SetRotation(float delta)
        {
            if (this.timeSinceReleased <= 0)
            {
                if (pLink == 0)
                    return;

                // Once four links remain, a target that is neither highlighted nor a flag of the
                // owner's team ends the first-click hold mode.
                if (pLink == 4)
                {
                    if ((mag.GetAttached() == null) || (!mag.GetAttached().IsHighlighted()) && ((!(mag.GetAttached() is CTFFlag)) || ((CTFFlag)mag.GetAttached()).GetTeam() != Owner.GameContext))
                    {
                        firstTimeClickShoot = false;
                    }
                }

                // Removes the outermost live link while more than one remains.
                if (pLink != 1)
                {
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
                    // On the last link, a highlighted target or a flag of the owner's team is
                    // touched both ways and stopped. The rope is then torn down. Any other target
                    // stays on the last link.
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

            SpriteLayer = -1;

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
    /// <summary>
    /// One rope segment. It is a kinematic sensor that collides with nothing; its position is set
    /// directly by the chain constraint.
    /// </summary>
    public sealed class RopeLink : Projectile
    {
        public int LinkIndex;
        private static Material mat;
        private static int[] item;
        private float rotationAngle;
        protected Cue linkSound;

        public RopeLink()
        {
        }

        protected static bool Loaded = false;

        public static bool IsSolid()
        {
            return Loaded;
        }

        public static void SetFixedRotation(bool value)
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
            // Adds pi to the rotation so the sprite faces back along the firing direction.
            SetRotationInternal(GetRotationInternal() + 3.14159274f);
            SetIsSensor(true);
            SetLinearDamping(0);
            base.SetFixedRotation(true);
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

        /// <summary>
        /// Link 0 takes the owner's velocity when its squared distance from the origin differs from
        /// the owner's by more than 16000.
        /// </summary>
        public override void Update(float delta)
        {
            if (LinkIndex == 0)
            {
                Vector2 pos = Position;

                if (pos.LengthSquared() < Owner.Position.LengthSquared() - 16000f
                    || pos.LengthSquared() > Owner.Position.LengthSquared() + 16000f)
                {
                    Velocity = Owner.Velocity;
                }
            }
            else
            {
                // Other links sit at GetSize().X from the previous link, in the direction they
                // already lie in. Their velocity is cleared when either neighbour drifts beyond
                // two half extents. The last link's outer neighbour is the magnet.
                BatchRemovalCollection<RopeLink> links = Owner.GetRopeGun().GetLinks();

                RopeLink previous = links[LinkIndex - 1];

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

                // Coincident links keep a zero direction, so the link lands exactly on its
                // neighbour.
                if (zero != Vector2.Zero)
                    zero.Normalize();

                Vector2 zero2 = new Vector2(Position.X - next.Position.X, Position.Y - next.Position.Y);

                float dispDiff2 = zero2.LengthSquared();

                Position = new Vector2(previous.Position.X + zero.X * GetSize().X, previous.Position.Y + zero.Y * GetSize().X);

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

            // Even links past the first use the second tile at size 10. Links 0 and the odd links
            // use the first tile at size 15.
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

        /// <summary>
        /// Guarded by Loaded, so repeated calls do nothing until UnloadContent runs.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            if (Loaded)
                return;

            Loaded = true;

            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            RopeLink.mat = SceneManager.ActiveScene.GetMaterial("_MaterialItems");
            RopeLink.item = new int[2];
            RopeLink.item[0] = (int)RopeLink.mat.GetTileByName("ropeConnect").TileIndex;

            RopeLink.item[1] = (int)RopeLink.mat.GetTileByName("ropeConnect2").TileIndex;
        }

        public static void UnloadContent()
        {
            Loaded = false;
            RopeLink.mat = null;
        }
    }

    /// <summary>
    /// Rope head. It hooks a target on contact and pulls it along behind the chain.
    /// </summary>
    public sealed class RopeMagnet : Projectile
    {
        private PhysicsItem connectedTarget;
        public static ParticleEffectManager particles;

        protected PersonalParticleEmittor trail;
        protected Cue magnetSound;

        public RopeMagnet()
        {
        }

        protected static bool Loaded = false;

        public static bool IsSolid()
        {
            return Loaded;
        }

        public static void SetFixedRotation(bool value)
        {
            Loaded = value;
        }

        public PhysicsItem GetAttached()
        {
            return this.connectedTarget;
        }

        /// <summary>
        /// Releasing a target clears its sensor flag, which Touch set when the target was hooked.
        /// </summary>
        public void Attach(PhysicsItem per)
        {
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

        /// <summary>
        /// Hooks only while the trigger is held, only targets whose IsLocked is true, and only when
        /// nothing is hooked. An object that some other player's magnet already holds is skipped.
        /// Returns false in every case, so contact itself has no effect.
        /// </summary>
        public override bool Touch(PhysicsItem mo)
        {
            if (Owner.GetRopeGun().IsHeld() && mo.IsLocked())
            {
                if (this.connectedTarget == null || !connectedTarget.IsInitialized)
                {
                    if (mo is WorldMapObject && ((WorldMapObject)mo).IsSolid() != null && ((WorldMapObject)mo).IsSolid().GetRopeGun() != null && ((WorldMapObject)mo).IsSolid().GetRopeGun().GetMagnet() != null && ((WorldMapObject)mo).IsSolid().GetRopeGun().GetMagnet().connectedTarget == mo)
                        return false;

                    this.connectedTarget = mo;
                    mo.SetSensor(true);

                    if (mo is WorldMapObject)
                        ((WorldMapObject)mo).SetOwner(base.IsSolid());
                }
            }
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

            // Reads the link at pLink - 1, so at least one live link must exist while the magnet
            // updates.
            RopeLink lastLink = Owner.GetRopeGun().GetLinks()[Owner.GetRopeGun().IsMovable() - 1];

            Vector2 toMagnet = Vector2.Zero;
            toMagnet.X = Position.X - lastLink.Position.X;
            toMagnet.Y = Position.Y - lastLink.Position.Y;

            float distanceSquared = toMagnet.LengthSquared();

            if (toMagnet != Vector2.Zero)
                toMagnet.Normalize();

            // Keeps the magnet exactly one link half extent plus its own half extent beyond the
            // last link.
            Position = new Vector2(lastLink.Position.X + toMagnet.X * (lastLink.GetHalfExtent() + GetHalfExtent()), lastLink.Position.Y + toMagnet.Y * (lastLink.GetHalfExtent() + GetHalfExtent()));

            if (distanceSquared > (lastLink.GetHalfExtent() + GetHalfExtent()) * (lastLink.GetHalfExtent() + GetHalfExtent()))
                Velocity = Vector2.Zero;

            if (!Owner.GetRopeGun().IsHeld() && this.connectedTarget != null)
                this.Attach(null);

            if (this.connectedTarget != null)
            {
                Vector2 toTarget = Vector2.Zero;
                toTarget.X = Position.X - this.connectedTarget.Position.X;
                toTarget.Y = Position.Y - this.connectedTarget.Position.Y;

                // Lets go beyond 350 units, since 350 squared is 122500.
                if (toTarget.LengthSquared() > 122500f && this.connectedTarget != null)
                {
                    this.Attach(null);
                    return;
                }

                // Lets go once a world object's owner is no longer this magnet's owner.
                if (this.connectedTarget is WorldMapObject && ((WorldMapObject)this.connectedTarget).IsSolid() != Owner)
                {
                    this.Attach(null);
                    return;
                }

                if (toTarget != Vector2.Zero)
                    toTarget.Normalize();

                Vector2 goal = Vector2.Zero;
                goal.X = Position.X - toTarget.X * (GetHalfExtent() + this.connectedTarget.GetHalfExtent());
                goal.Y = Position.Y - toTarget.Y * (GetHalfExtent() + this.connectedTarget.GetHalfExtent());

                // Pulls the target toward the magnet's edge with velocity ten times the gap. For
                // example, a gap of 5 units gives a speed of 50.
                this.connectedTarget.Velocity = new Vector2((goal.X - this.connectedTarget.Position.X) * 10f, (goal.Y - this.connectedTarget.Position.Y) * 10f);
            }
        }
    }
    /// <summary>
    /// Dictionary that writes and reads its entries as item/key/value elements, using XmlSerializer
    /// for each key and value.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        #region IXmlSerializable Members
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // An empty element holds no entries, so there is nothing to read.
            reader.MoveToContent();
            bool wasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (wasEmpty)
                return;
                
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key in the input.
                this.Add(key, value);

                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Entries are wrapped in a "d" element. ReadXml consumes that wrapper with its first
            // ReadStartElement.
            writer.WriteStartElement("d");

            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
    }
    /// <summary>
    /// Soccer goal. initialTeam is the owner's team and team is the team GetNextTeamA returns for
    /// it. The goal is invisible, inert and never dies.
    /// </summary>
    public sealed class SoccerGoal : PowerUp
    {
        protected static bool Loaded;
        private Team initialTeam;
        private Team team;
        public SoccerGoal()
        {
        }

        static SoccerGoal()
        {
        }

        public static bool IsSolid()
        {
            return Loaded;
        }

        public static void SetFixedRotation(bool value)
        {
            Loaded = value;
        }

        public Team GetTeam()
        {
            return initialTeam;
        }

        public Team IsMovable()
        {
            return this.team;
        }

        public override PhysicsItem NewInstance()
        {
            return new SoccerGoal();
        }

        public override void SetUp(ProjectileSpawner map, PlayerShip owner)
        {
            base.SetUp(map, owner);
            this.initialTeam = owner.GameContext;
            this.team = GameSession.Match.teams.GetNextTeamA(owner.GameContext);

            IsBobbing = false;
            isVisible = false;
            isActive = false;
            isSelected = false;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void DrawMarkers(float gameTime, SpriteBatch spriteBatch, Camera cameraPosition)
        {
        }

        public override bool Touch(PhysicsItem mo)
        {
            return false;
        }

        public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particleManager, AbroniumData.Map currentMap)
        {
            Loaded = true;

            if (game.GetContent() == null)
            {
                throw new ArgumentNullException("content");
            }
        }

        public static void UnloadContent()
        {
            Loaded = false;
        }

        public override void Die(PhysicsItem killer, bool explode)
        {
        }
    }
    /// <summary>
    /// Unit-diameter UV sphere with 16 latitude bands and 32 longitudes. That gives 1 + 15 * 32 + 1
    /// = 482 vertices and 2 * 32 + 14 * 32 * 2 = 960 triangles.
    /// </summary>
    public sealed class SpherePrimitive : GeometricPrimitive
    {
        public SpherePrimitive()
        {
        }

        public override void SetUp(ProjectileSpawner map, PlayerShip owner)
        {
            base.SetUp(map, owner);

            float diameter = 1;
            int tessellation = 16;

            if (tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            int verticalSegments = tessellation;
            int horizontalSegments = tessellation * 2;

            float radius = diameter / 2;

            // Start with a single vertex at the bottom of the sphere.
            AddVertex(Vector3.Down * radius, Vector3.Down);

            // Create rings of vertices at progressively higher latitudes.
            for (int i = 0; i < verticalSegments - 1; i++)
            {
                // Rings run from just above the south pole to just below the north pole. The poles
                // themselves are the single vertices added before and after the rings.
                float latitude = ((i + 1) * MathHelper.Pi /
                                            verticalSegments) - MathHelper.PiOver2;

                float dy = (float)System.Math.Sin(latitude);
                float dxz = (float)System.Math.Cos(latitude);

                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;

                    float dx = (float)System.Math.Cos(longitude) * dxz;
                    float dz = (float)System.Math.Sin(longitude) * dxz;

                    Vector3 normal = new Vector3(dx, dy, dz);

                    AddVertex(normal * radius, normal);
                }
            }

            // Finish with a single vertex at the top of the sphere.
            AddVertex(Vector3.Up * radius, Vector3.Up);

            // Create a fan connecting the bottom vertex to the bottom latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                AddIndex(0);

                // Each ring starts at vertex 1, after the bottom pole. The modulo wraps the last
                // segment back to the ring's first vertex.
                AddIndex(1 + (i + 1) % horizontalSegments);
                AddIndex(1 + i);
            }

            // Fill the sphere body with triangles joining each pair of latitude rings.
            for (int i = 0; i < verticalSegments - 2; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int nextI = i + 1;
                    int nextJ = (j + 1) % horizontalSegments;

                    AddIndex(1 + i * horizontalSegments + j);
                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);

                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);
                }
            }

            // Create a fan connecting the top vertex to the top latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                // The top fan counts back from IsSolid(): the last vertex is the top pole, and the
                // ring before it is the top ring.
                AddIndex(IsSolid() - 1);

                AddIndex(IsSolid() - 2 - (i + 1) % horizontalSegments);
                AddIndex(IsSolid() - 2 - i);
            }
        }

        public override PhysicsItem NewInstance()
        {
            return new SpherePrimitive();
        }

        public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particleManager, AbroniumData.Map currentMap)
        {
            GeometricPrimitive.isPrepared = true;
            GeometricPrimitive.graphicsDevice = game.ux();
        }

        public static void UnloadContent()
        {
            GeometricPrimitive.isPrepared = false;
            GeometricPrimitive.graphicsDevice = null;
        }
    }
}
