/*
 * Implements a non-solid marker that latches onto the first ship to touch it and copies that
 * ship's position and velocity on every update. While it rides a ship, each update adds the
 * frame's time to the ship's FinishTime and to its team's Time, slows the ship, and passes a
 * countdown under ten seconds to MatchRules.SetPhase. For three seconds after a capture isChasing
 * stays true, which reddens the tint and fades in two rings spinning in opposite directions. After
 * that window another ship may take the marker. Separately, timerElapsed is raised after more than
 * ten seconds at speed 2 or less.
 */
using System;
using System.Linq;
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

namespace Abronium
{
    public sealed class ChaseObj : PowerUp
    {
        /// <summary>
        /// Update raises this flag, and nothing in this class clears it.
        /// </summary>
        public bool timerElapsed;
        private float idleTime;
        private float chaseTime;
        public bool isChasing;
        public PhysicsItem chaseTarget;
        private float spin;
        private float ringAlpha;
        private Color tint = Color.White;

        protected static bool loaded = false;
        private static float idleLimit = 10f;
        /// <summary>
        /// Seconds after a capture during which isChasing stays true and no other ship can take the
        /// marker.
        /// </summary>
        private static float chaseDuration = 3f;

        public ChaseObj()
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

        public override PhysicsItem NewInstance()
        {
            return new ChaseObj();
        }

        public override void SetUp(ProjectileSpawner mapObject, PlayerShip p)
        {
            base.SetUp(mapObject, p);

            IsBobbing = false;
            Layer = 4;
            isSolid = false;
            isLocked = false;
            isSelected = false;
        }

        public override void DrawMarkers(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {

            if (ringAlpha > 0)
            {
                Vector2 origin = new Vector2(200);
                Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[Context.tileIndexMap[4]].SourceRectangle, spin, Position, origin, Color.White * ringAlpha, camera);
                Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[Context.tileIndexMap[5]].SourceRectangle, -spin, Position, origin, Color.White * ringAlpha, camera);
            }

            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[Context.tileIndexMap[3]].SourceRectangle, spin, Position, GetSize(), tint, camera);
        }

        #endregion

        public override void Update(float timeDelta)
        {
            if (idleTime > idleLimit)
            {
                timerElapsed = true;
                idleTime = 0f;
            }
            idleTime += timeDelta;

            if (isChasing)
            {
                if(tint.G != 150)
                {
                    // Green and blue drop toward 150 at 510 per second while red stays, so from
                    // white the tint reaches its chasing colour in about 0.2 s. ringAlpha reaches
                    // 1 in a third of a second.
                    tint.G = (byte)Math.Max(150f, tint.G - timeDelta * 2f * 255f);
                    tint.B = tint.G;
                }
                ringAlpha = Math.Min(1f, ringAlpha + timeDelta * 3f);
            }
            else
            {
                if(tint.G != 255)
                {
                    tint.G = (byte)Math.Min(255f, tint.G + timeDelta * 2f * 255f);
                    tint.B = tint.G;
                }
                ringAlpha = Math.Max(0f, ringAlpha - timeDelta * 3f);
            }
            spin += timeDelta;

            if (Velocity.Length() > 2f)
            {
                idleTime = 0f;
            }

            // The phase is reset to 0 on every update. It is set again below only while a ship
            // carries the marker with less than ten seconds left.
            MatchRules.SetPhase(0);

            if (chaseTarget != null)
            {
                // The carrier's times grow by this frame's duration. Its velocity is scaled by
                // 0.99 on each update, a slowdown that depends on how often Update runs.
                if (chaseTarget is PlayerShip)
                {
                    ((PlayerShip)chaseTarget).FinishTime += TimeSpan.FromSeconds(timeDelta);

                    ((PlayerShip)chaseTarget).GameContext.Time += TimeSpan.FromSeconds(timeDelta);

                    ((PlayerShip)chaseTarget).Velocity = ((PlayerShip)chaseTarget).Velocity * 0.99f;

                    int curCountDown = 0;
                    if (GameSession.Match.map.TeamMatch)
                    {
                        // Team matches count down from the team's accumulated Time and other
                        // matches from the ship's FinishTime. The cast truncates, so a 120 s limit
                        // with 112.4 s used gives 7.
                        curCountDown = (int)(MatchRules.TimeLimit.TotalSeconds - ((PlayerShip)chaseTarget).GameContext.Time.TotalSeconds);
                    }
                    else
                    {
                        curCountDown = (int)(MatchRules.TimeLimit.TotalSeconds - ((PlayerShip)chaseTarget).FinishTime.TotalSeconds);
                    }
                    // Only countdowns from 1 to 9, or below 0, reach SetPhase.
                    if (curCountDown != 0 && curCountDown < 10)
                        MatchRules.SetPhase(curCountDown);
                }

                chaseTime += timeDelta;

                // The marker keeps following its target after the chase window ends, because
                // chaseTarget is not cleared here.
                Position = chaseTarget.Position;
                Velocity = chaseTarget.Velocity;

                if (chaseTime < chaseDuration)
                {
                    isChasing = true;
                }
                else
                {
                    isChasing = false;
                }
            }
            else
            {
                isChasing = false;
            }

            base.Update(timeDelta);
        }

        public override bool Touch(PhysicsItem _this)
        {
            if (_this is PlayerShip)
            {
                PlayerShip p = (PlayerShip)_this;
                // The ship already carrying the marker cannot recapture it, and no ship can take
                // it while isChasing is true.
                if (p != chaseTarget && isChasing == false)
                {
                    chaseTime = 0;
                    isChasing = true;
                    // The owner and target switch to the toucher, and the chase window restarts
                    // from zero.
                    Owner = p;
                    chaseTarget = p;
                    Position = chaseTarget.Position;
                    Velocity = chaseTarget.Velocity;
                }
            }

            // Always returns false, whether or not a capture happened.
            return false;
        }

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {
            loaded = true;

            if (_root.GetContent() == null)
                throw new ArgumentNullException(StringDecoder.GetString(279174098));
        }

        public static void UnloadContent()
        {
            loaded = false;
        }

        public override void Die(PhysicsItem killer, bool force)
        {

        }
    }
}
