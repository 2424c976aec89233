/*
 * A power-up that stays hidden and inert. It never reacts to touches, draws no markers and does
 * nothing when it dies. Its only job is to record two teams when it is set up. The first is the
 * owner's GameContext, returned by GetTeam. The second is the next team that the match's teams
 * object gives for that context, returned by GetScoringTeam. A static Loaded flag, shared by every
 * goal, is set by LoadContent and cleared by UnloadContent.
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

        public static bool IsContentLoaded()
        {
            return Loaded;
        }

        public static void SetContentLoaded(bool value)
        {
            Loaded = value;
        }

        public Team GetTeam()
        {
            // This returns the team taken from the owner at setup, not the scoring team.
            return initialTeam;
        }

        public Team GetScoringTeam()
        {
            return this.team;
        }

        public override PhysicsItem NewInstance()
        {
            return new SoccerGoal();
        }

        /// <summary>
        /// Call base.SetUp first, because it receives the owner that both team lookups read. The
        /// flags cleared afterward keep the goal hidden, inactive, unselected and still.
        /// </summary>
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
            // The flag is set before the content check, so it is already true when the check
            // throws.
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
}
