/*
 * Implements a capture-the-flag flag that belongs to the team of the ship passed to SetUp and
 * draws as a white main tile under a team-coloured overlay. It scores when it touches a
 * CTFFlagBase of another team. Touch settles ownership: the ship whose rope magnet holds the flag
 * keeps it, and otherwise the last enemy ship, or the firer of a gravity projectile, to touch it
 * takes over. Update raises ReadyToReturn after the flag has moved at speed 2 or less for more
 * than 20 seconds. LoadContent must run before any capture, because Touch shows its message
 * through the shared GameRef.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

using AbroniumData;
using GameTypes;
using Microsoft.Xna.Framework.Net;

namespace Abronium
{
    public sealed class CTFFlag : PowerUp
    {
        private int indexMain;
        private int indexOverlay;

        /// <summary>
        /// Shared by every flag; LoadContent sets it and Touch uses it for the capture message.
        /// </summary>
        public static IngameMessageManager GameRef;

        public bool ReadyToReturn;

        /// <summary>
        /// Seconds the flag has spent at speed 2 or less, compared against overlooked, the
        /// 20-second limit shared by all flags.
        /// </summary>
        private float stuckCount;

        private static float overlooked = 20f;

        private Team team;

        protected static bool loaded = false;

        public CTFFlag()
        { }

        public static bool IsContentLoaded()
        {
            return loaded;
        }

        public static void SetContentLoaded(bool value)
        {
            loaded = value;
        }

        #region Implementation of GameEmitable

        public Team GetTeam()
        {
            return this.team;
        }

        public override PhysicsItem NewInstance()
        {
            return new CTFFlag();
        }

        public override void SetUp(ProjectileSpawner mapObject, PlayerShip p)
        {
            base.SetUp(mapObject, p);
            // The team comes from the ship the flag is set up for and is compared by TeamNr
            // against bases and ships in Touch.
            team = p.GameContext;

            IsBobbing = false;
            isSolid = true;
            isLocked = true;
            isSelected = true;

            // Tile keys 3 and 2 give the main and overlay tiles; each index stays -1 when the
            // material lacks its key.
            indexMain = -1;
            if (Context.tileIndexMap.ContainsKey(3))
            {
                indexMain = Context.tileIndexMap[3];
            }

            indexOverlay = -1;
            if (Context.tileIndexMap.ContainsKey(2))
            {
                indexOverlay = Context.tileIndexMap[2];
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            Velocity = Vector2.Zero;
        }

        public override void DrawMarkers(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {

            // Draw main.
            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexMain].SourceRectangle, Color.White, camera);

            // Draw overlayBase.
            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexOverlay].SourceRectangle, team.Color, camera);
        }

        public override void Update(float timeDelta)
        {
            // The limit is tested before this frame's time is added. With 0.5 s steps the count
            // reaches 20.5 after 41 updates, the flag is raised on the 42nd, and counting restarts
            // from zero.
            if (stuckCount > overlooked)
            {
                ReadyToReturn = true;
                stuckCount = 0f;
            }
            stuckCount += timeDelta;

            // Any speed above 2 clears the count, so only a flag that stays slow for the whole
            // span is flagged.
            if (Velocity.Length() > 2f)
            {
                stuckCount = 0f;
            }

            base.Update(timeDelta);
        }

        public override bool Touch(PhysicsItem _this)
        {
            if (_this is CTFFlagBase)
            {
                CTFFlagBase otherBase = (CTFFlagBase)_this;

                // Only a base of another team counts as a capture; a flag touching its own base
                // falls through to the checks below.
                if (otherBase.GetTeam().TeamNr != team.TeamNr)
                {
                    SoundManager.PlayCueAt(EventCategory.Ingame_Events, "", this);

                    // The base's team scores, not the flag's team.
                    otherBase.GetTeam().Score += 1;
                    GameRef.ShowMessage(IngameMessageType.CTFFlag, otherBase.Position);

                    // The two tests exclude each other: an Owner from the flag's own team loses
                    // 500 combo points, and an Owner from another team gains 1000.
                    if (GetTeam().TeamNr == Owner.GameContext.TeamNr)
                    {
                        Owner.GetCombo().RegisterHit(-500, 0f, AbroniumRes.Sounds.CTF_MinusPointForCarrierCarrier);
                        Owner.RoundAssists++;
                    }
                    if (GetTeam().TeamNr != Owner.GameContext.TeamNr)
                    {
                        Owner.GetCombo().RegisterHit(1000, 1f, AbroniumRes.Sounds.CTF_PointForCarrier);
                        Owner.RoundDeaths++;
                    }

                    // The flag is released from the Owner's magnet before it dies, so the magnet
                    // stops holding it.
                    if (Owner.GetRopeGun().GetMagnet() != null && Owner.GetRopeGun().GetMagnet().GetAttached() == this)
                    {
                        Owner.GetRopeGun().GetMagnet().Attach(null);
                    }

                    // base.Die is called directly because the Die override below passes a death on
                    // only for ships of the flag's own team.
                    base.Die(otherBase, false);
                }
            }

            // An enemy ship that is towing this flag gets false here, before the general
            // enemy-ship branch below could reassign ownership.
            if (_this is PlayerShip && ((PlayerShip)_this).GameContext != GetTeam() && ((PlayerShip)_this).GetRopeGun().GetMagnet() != null && ((PlayerShip)_this).GetRopeGun().GetMagnet().GetAttached() == this)
            {
                return false;
            }
            if (_this is RopeMagnet)
            {
                return false;
            }
            // Team membership here compares GameContext by reference. Ownership passes to the ship
            // that touches the flag unless the current Owner's magnet holds it, so a towing ship
            // keeps the flag until it lets go.
            if (_this is PlayerShip && ((PlayerShip)_this).GameContext != GetTeam())
            {
                if (Owner == null || Owner.GetRopeGun().GetMagnet() == null || Owner.GetRopeGun().GetMagnet().GetAttached() != this)
                {
                    Owner = (PlayerShip)_this;
                }
                return true;
            }
            // A gravity shot hands ownership to the ship that fired it, under the same towing
            // rule, and the shot never collides with the flag.
            if (_this is GravityProjectile_Attract || _this is GravityProjectile_Repelle)
            {
                if (Owner == null || Owner.GetRopeGun().GetMagnet() == null || Owner.GetRopeGun().GetMagnet().GetAttached() != this)
                {
                    Owner = ((Projectile)_this).GetOwner();
                }
                return false;
            }

            return base.Touch(_this);
        }

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {
            loaded = true;
            // Make sure we loaded the needed content
            if (_root.GetContent() == null)
                throw new ArgumentNullException(StringDecoder.GetString(279174098));

            // Each call replaces the reference, so all flags report to the manager passed last.
            CTFFlag.GameRef = _messages;
        }

        public static void UnloadContent()
        {
            loaded = false;
        }

        public override void Die(PhysicsItem killer, bool force)
        {
            // Deaths caused by anything other than a ship of the flag's own team are ignored, so
            // only such a ship reaches base.Die through this path.
            if (killer is PlayerShip)
            {
                PlayerShip p = (PlayerShip)killer;

                //my own team touched the flag
                if (p.GameContext.TeamNr == team.TeamNr)
                {
                    base.Die(killer, force);
                }
            }
        }
        #endregion
    }
}
