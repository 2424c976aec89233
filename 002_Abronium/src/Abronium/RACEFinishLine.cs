/*
 * Places an invisible, inactive marker that records a lap when a ship touches it. Touch checks the
 * ship's state and the game mode, stores the lap time on the ship, and can add that time to the
 * ship's context total. It then adds a floating text message to the shared message manager and
 * plays a cue. LoadContent must run first, because it is what sets the static Assets field that
 * Touch uses.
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
    public sealed class RACEFinishLine : PowerUp
    {
        /// <summary>
        /// Static, so every finish line posts to the same message manager that LoadContent stores.
        /// </summary>
        public static IngameMessageManager Assets;
        public RACEFinishLine()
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

        public override void SetUp(ProjectileSpawner map, PlayerShip owner)
        {
            base.SetUp(map, owner);

            // These flags are set after base.SetUp so they replace whatever defaults the base
            // class gave, leaving the marker unseen and unselectable.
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

                // FinishTime is later set from startTicks, so a ship whose recorded time is
                // positive fails this test on later contacts and its lap is counted once.
                if (player.FinishTime.TotalSeconds <= 0 && !player.IsSpawnProtected() && player.IsHidden && AbroniumData.Map.currentGameMode != AbroniumData.MapTypes.LAPRACE)
                {
                    // When either config check passes, the lap time is also added to the ship's
                    // GameContext.Time running total; otherwise only FinishTime is set.
                    if ((GameHost.Config[2].SettingValue > 0) || (GameHost.Config[0].SettingValue == 4))
                    {
                        player.FinishTime = AbroniumData.Map.startTicks;
                        player.GameContext.Time += player.FinishTime;
                    }
                    else player.FinishTime = AbroniumData.Map.startTicks;

                    string timeToFinishText = string.Empty;

                    // Both branches yield eight characters: a text of 11 or more characters keeps
                    // characters 3 to 10, and a shorter text keeps characters 3 to 7 plus three
                    // dashes, so the message width does not change.
                    if (AbroniumData.Map.startTicks.ToString().Length >= 11)
                        timeToFinishText = AbroniumData.Map.startTicks.ToString().Substring(3, 8);
                    else timeToFinishText = AbroniumData.Map.startTicks.ToString().Substring(3, 5) + "---";

                    timeToFinishText = "You have finished lap! (" + timeToFinishText;

                    FloatingMessage pt = new FloatingMessage(timeToFinishText, player.Velocity);
                    // The message appears at the finish line, not at the ship, and drifts with the
                    // ship's velocity.
                    pt.Position = Position;
                    pt.Initialize();
                    Assets.Messages.Add(pt);

                    SoundManager.PlayCueAt(EventCategory.Ingame_Events, "Track_Lap_Finished", this);
                }
            }

            return base.Touch(mo);
        }

        public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particleManager, AbroniumData.Map currentMap)
        {
            Loaded = true;

            if (game.GetContent() == null)
            {
                throw new ArgumentNullException("content");
            }

            // Assets is set only after the null check passes.
            Assets = messages;
        }

        public static void UnloadContent()
        {
            Loaded = false;
        }

        /// <summary>
        /// Empty, so kills and explosions never remove the finish line.
        /// </summary>
        public override void Die(PhysicsItem killer, bool explode)
        {
        }
    }
}
