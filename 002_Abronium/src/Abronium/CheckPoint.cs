/*
 * Implements a hidden checkpoint that adds itself to the match's effect pool during SetUp and
 * remembers its position there. The pool's selectedIndex names the checkpoint currently targeted,
 * and DrawMarkers tints that checkpoint's inner overlay green and all others red. On a
 * CHECKPOINTFREE map, a live ship touching the targeted checkpoint scores and spawns a hit effect.
 * The target then moves to another random checkpoint, or to -1 once the round is over. LoadContent
 * and UnloadContent register and release the shared hit effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

using AbroniumData;
using GameTypes;
using Microsoft.Xna.Framework.Net;

namespace Abronium
{
    public sealed class CheckPoint : WorldMapObject
    {
        private int indexMain;
        private int indexOverlayInner;
        private int indexOverlayOutter;

        private int index;

        /// <summary>
        /// Shared by all checkpoints and null until LoadContent runs, and again after
        /// UnloadContent; Touch checks it before spawning.
        /// </summary>
        public static ParticleEffectManager ParticleManager;

        private static bool loaded = false;

        public CheckPoint()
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
            return new CheckPoint();
        }

        public override void SetUp(ProjectileSpawner mapObject, PlayerShip p)
        {
            base.SetUp(mapObject, p);

            isLocked = false;
            isSelected = false;
            isMovable = false;
            isSolid = false;
            isHighlighted = false;
            isVisible = false;

            // The index is read right after the add, so it records this checkpoint's slot in the
            // pool for comparison with selectedIndex.
            GameSession.Match.effectPool.Add(this);
            index = GameSession.Match.effectPool.IndexOf(this);

            // -1 marks a missing tile; DrawMarkers draws nothing while any tile is missing.
            indexMain = -1;
            if (Context.tileIndexMap.ContainsKey(3))
            {
                indexMain = Context.tileIndexMap[3];
            }

            indexOverlayInner = -1;
            if (Context.tileIndexMap.ContainsKey(2))
            {
                indexOverlayInner = Context.tileIndexMap[2];
            }

            indexOverlayOutter = -1;
            if (Context.tileIndexMap.ContainsKey(4))
            {
                indexOverlayOutter = Context.tileIndexMap[4];
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void DrawMarkers(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {
            if (indexMain < 0 || indexOverlayInner < 0 || indexOverlayOutter < 0)
                return;
            Color overlayCol = Color.Red;
            // Only the checkpoint whose stored index equals selectedIndex shows green; with
            // selectedIndex at -1, every checkpoint is red.
            if (index == GameSession.Match.effectPool.selectedIndex)
            {
                overlayCol = Color.Green;
            }

            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexMain].SourceRectangle, 0f, Position, GetSize(), Color.White, camera);

            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexOverlayInner].SourceRectangle, 0f, Position, GetSize(), overlayCol, camera);

            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexOverlayOutter].SourceRectangle, 0f, Position, GetSize(), Color.White, camera);
        }

        public override void Update(float timeDelta)
        {
            base.Update(timeDelta);
        }

        public override bool Touch(PhysicsItem _this)
        {
            // Scoring only runs on CHECKPOINTFREE map types and ignores ships that are dying.
            if (_this is PlayerShip && GameSession.Match.map.MapType == MapTypes.CHECKPOINTFREE && !((PlayerShip)_this).IsDying)
            {
                // The old target is kept so the reroll below can be forced to land elsewhere.
                int oldTarget = GameSession.Match.effectPool.selectedIndex;
                // Touching a checkpoint that is not the target does nothing. A hit on the target
                // always raises the ship's RoundDeaths.
                if (oldTarget == index)
                {
                    ((PlayerShip)_this).RoundDeaths++;

                    // The team scores only when the ship has a GameContext. The combo hit that
                    // follows always adds 600 points with an empty sound name.
                    if (((PlayerShip)_this).GameContext != null)
                    {
                        ((PlayerShip)_this).GameContext.Score += 1;
                    }

                    ((PlayerShip)_this).GetCombo().RegisterHit(600, 0f, string.Empty);

                    if (ParticleManager != null)
                    {
                        ParticleManager.SpawnEffect((int)GameTypes.ParticleEffectType.CheckPointTargetHit, Position, ((PlayerShip)_this).GetTeamColor());
                    }

                    // Once the round is over no checkpoint stays targeted, so further touches
                    // score nothing.
                    if (MatchRules.IsRoundOver(null, GameSession.Match.players, GameSession.Match.teams, GameSession.Match.map.TeamMatch))
                    {
                        GameSession.Match.effectPool.selectedIndex = -1;
                    }
                    else
                    {
                        // Random indexes are drawn until one differs from the old target, so the
                        // same checkpoint is never picked twice in a row.
                        while (oldTarget == GameSession.Match.effectPool.selectedIndex)
                        {
                            GameSession.Match.effectPool.selectedIndex = GameSession.Match.effectPool.GetRandomIndex();
                        }
                    }
                }
            }

            return false;
        }

        public override void Die(PhysicsItem killer, bool force)
        {
            base.Die(killer, force);
        }

        #endregion

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {

            // The loaded guard makes any later call skip registration and keep the first manager.
            if (!loaded)
            {
                ParticleManager = _particles;

                ParticleManager.RegisterParticleEffect((int)GameTypes.ParticleEffectType.CheckPointTargetHit, GameTypes.ParticleEffectType.CheckPointTargetHit.ToString(), (int)ParticleSystemType.BombTrail);

                loaded = true;
            }
        }

        public static void UnloadContent()
        {
            if (ParticleManager != null)
            {
                // The effect is unregistered before the reference is dropped, so a later
                // LoadContent can register it again.
                ParticleManager.UnregisterParticleEffect((int)GameTypes.ParticleEffectType.CheckPointTargetHit);
                ParticleManager = null;
            }

            loaded = false;
        }
    }
}
