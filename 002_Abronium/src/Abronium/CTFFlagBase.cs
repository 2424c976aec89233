/*
 * Implements an invisible, inactive team base that flags score against and that shows two blinking
 * notices. Every 0.2 seconds Update scans the match's players within 300 units. A same-team ship
 * towing another team's flag sets onBase, and another team's ship with nothing attached to its
 * magnet sets stolenFlag. Between scans these two values drive fades that rise or fall by one per
 * second, and a shared blink value swings between 0 and 1. DrawMarkers scales each notice tile's
 * colour by its fade times the blink, while Touch always returns false and Die does nothing.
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
    public sealed class CTFFlagBase : PowerUp
    {
        protected static bool loaded;

        private int indexMain;
        private int indexNotify;
        private int indexNotify2;

        private bool onBase;
        private float onBaseA;

        private bool stolenFlag;
        private float stolenFlagA;

        private bool blink;
        private float blinkCount;

        /// <summary>
        /// Seconds until the next player scan.
        /// </summary>
        private float checkForPlayer;

        private Team team;

        public CTFFlagBase()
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
            return new CTFFlagBase();
        }

        public override void SetUp(ProjectileSpawner mapObject, PlayerShip p)
        {
            base.SetUp(mapObject, p);
            // The team comes from the ship given to SetUp, and players are matched against it by
            // TeamNr.
            team = p.GameContext;

            IsBobbing = false;
            isVisible = false;
            isActive = false;
            isSelected = false;

            onBase = false;
            onBaseA = 0;

            stolenFlag = false;
            stolenFlagA = 0;
            blink = false;
            blinkCount = 0;

            checkForPlayer = 0;

            // Tile keys 3, 4 and 5 give the main tile and the two notice tiles; a missing key
            // leaves the index at -1.
            indexMain = -1;
            if (Context.tileIndexMap.ContainsKey(3))
            {
                indexMain = Context.tileIndexMap[3];
            }

            indexNotify = -1;
            if (Context.tileIndexMap.ContainsKey(4))
            {
                indexNotify = Context.tileIndexMap[4];
            }

            indexNotify2 = -1;
            if (Context.tileIndexMap.ContainsKey(5))
            {
                indexNotify2 = Context.tileIndexMap[5];
            }
        }

        public override void Update(float timeDelta)
        {
            // SetUp leaves checkForPlayer at 0, which fails this test, so the first scan happens
            // on the second update and later scans follow about every 0.2 seconds.
            if (checkForPlayer < 0)
            {
                // Both values are rebuilt from scratch on each scan and keep their results until
                // the next scan, so the fades go on moving in between.
                onBase = false;
                stolenFlag = false;

                //check if one of my team stands on this spot
                int count = GameSession.Match.players.Length;
                for (int i = 0; i < count; i++)
                {
                    // A player counts only if visible, with an initialized character that has
                    // weapons and stands closer than 300 units to the base.
                    if (GameSession.Match.players[i] != null && GameSession.Match.players[i].IsVisible && GameSession.Match.players[i].Character() != null && GameSession.Match.players[i].Character().IsInitialized && GameSession.Match.players[i].Character().GetWeapons() != null && Vector2.Distance(GameSession.Match.players[i].Character().Position, Position) < 300f)
                    {
                        PlayerShip p = GameSession.Match.players[i].Character();
                        
                        if (p.GameContext.TeamNr == team.TeamNr)
                        {
                            // This needs a live magnet holding a live CTFFlag whose team differs
                            // from this base's team.
                            if (p.GetRopeGun().GetMagnet() != null && p.GetRopeGun().GetMagnet().IsInitialized && p.GetRopeGun().GetMagnet().GetAttached() is CTFFlag && p.GetRopeGun().GetMagnet().GetAttached().IsInitialized && ((CTFFlag)p.GetRopeGun().GetMagnet().GetAttached()).GetTeam().TeamNr != team.TeamNr)
                            {
                                onBase = true;
                            }
                        }
                        else if(p.GameContext.TeamNr != team.TeamNr)
                        {
                            // The enclosing else-if tests the exact opposite of the if above, so
                            // it acts as a plain else. stolenFlag is set when any link of the
                            // magnet chain is missing: no magnet, an uninitialized magnet, nothing
                            // attached or an uninitialized attachment.
                            if (p.GetRopeGun().GetMagnet() == null || !p.GetRopeGun().GetMagnet().IsInitialized || p.GetRopeGun().GetMagnet().GetAttached() == null || !p.GetRopeGun().GetMagnet().GetAttached().IsInitialized)
                            {
                                stolenFlag = true;
                            }
                        }
                    }
                }
                checkForPlayer = 0.2f;
            }
            else
                checkForPlayer -= timeDelta;

            if (onBase)
            {
                // The fade rises at one unit per second and is capped at 1; for example, 0.4 plus
                // a 0.25 s step gives 0.65.
                onBaseA = Math.Min(1f, onBaseA + timeDelta);
            }
            else if (onBaseA > 0)
            {
                onBaseA = Math.Max(0f, onBaseA - timeDelta);
            }

            // The second notice grows only while onBase is false, so when both values hold, the
            // onBase notice wins and this one fades out.
            if (stolenFlag&&!onBase)
            {
                stolenFlagA = Math.Min(1f, stolenFlagA + timeDelta);
            }
            else if (stolenFlagA > 0)
            {
                stolenFlagA = Math.Max(0f, stolenFlagA - timeDelta);
            }

            // blinkCount climbs and falls at 2 per second between 0 and 1 and turns at the exact
            // bounds the clamps produce, so a full cycle takes about one second.
            if (blink)
            {
                blinkCount = Math.Min(1f, blinkCount + timeDelta*2f);
                if (blinkCount == 1f)
                {
                    blink = false;
                }

            }
            else
            {
                blinkCount = Math.Max(0f, blinkCount - timeDelta * 2f);
                if (blinkCount == 0f)
                {
                    blink = true;
                }
            }

            base.Update(timeDelta);
        }

        public override void DrawMarkers(float timeDelta, SpriteBatch _spriteBatch, Camera camera)
        {

            // The main tile always draws. A notice draws only while its fade is above zero, and at
            // a blink of 0 it is fully transparent even then.
            Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexMain].SourceRectangle, Color.White, camera);

            if (onBaseA > 0)
            {
                Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexNotify].SourceRectangle, new Color(1f,1f,1f) * (onBaseA*blinkCount), camera);
            }

            if (stolenFlagA > 0)
            {
                Draw(timeDelta, _spriteBatch, Context.Material.Texture, Context.Material.Tiles[indexNotify2].SourceRectangle, new Color(1f, 1f, 1f) * (stolenFlagA * blinkCount), camera);
            }
        }

        /// <summary>
        /// Nothing collides with the base; a flag detects the base from its own Touch.
        /// </summary>
        public override bool Touch(PhysicsItem _this)
        {
            return false;
        }

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {
            loaded = true;
        }

        public static void UnloadContent()
        {
            loaded = false;
        }

        public override void Die(PhysicsItem killer, bool force)
        {
         
        }

        #endregion
    }
}
