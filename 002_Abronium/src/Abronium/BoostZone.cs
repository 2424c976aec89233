/*
 * Runs an invisible, unselectable map zone that raises the speed cap of any PlayerShip touching it
 * to 1500. A static flag, set by LoadContent and cleared by UnloadContent, is what IsContentLoaded
 * reports.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems;

namespace Abronium
{
    public sealed class BoostZone : WorldMapObject
    {
        protected static bool BoostActive;

        public static bool IsContentLoaded()
        {
            return BoostActive;
        }

        public static void SetContentLoaded(bool value)
        {
            BoostActive = value;
        }

        public override PhysicsItem NewInstance()
        {
            return new BoostZone();
        }

        public override void SetUp(ProjectileSpawner spawner, PlayerShip owner)
        {
            base.SetUp(spawner, owner);
            // The zone is hidden and unselectable from setup on, and DrawMarkers below is empty,
            // so it draws no markers.
            isVisible = false;
            isSelected = false;
        }

        public override void DrawMarkers(float elapsedTime, SpriteBatch spriteBatch, Camera camera)
        {
        }

        public override bool Touch(PhysicsItem other)
        {
            PlayerShip ship = other as PlayerShip;
            // Nothing in this class lowers the cap again when the ship leaves the zone.
            if (ship != null)
                ship.SpeedCap = 1500f;

            return base.Touch(other);
        }

        public static void LoadContent(GameRoot game, IngameMessageManager messages, FloodedRenderEngine.ParticleEffectManager particles, AbroniumData.Map map)
        {
            BoostActive = true;
            if (game.GetContent() == null)
                throw new ArgumentNullException(StringDecoder.GetString(279174098));
        }

        public static void UnloadContent()
        {
            BoostActive = false;
        }

        /// <summary>
        /// Empty override, so whatever the base Die does never runs for this zone.
        /// </summary>
        public override void Die(PhysicsItem killer, bool silent)
        {
        }
    }
}
