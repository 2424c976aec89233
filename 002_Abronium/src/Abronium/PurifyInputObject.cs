using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.SceneItems;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics;

using Microsoft.Xna.Framework.Input;
using AbroniumData;

namespace Abronium
{
    /// <summary>
    /// This wall purifies a paign-monster with a game pad button
    /// </summary>
    internal sealed class PurifyInputObject : PurifyObject
    {
        //var to check whether this class is ready
        private static bool isAbleToUseClass = false;

        /// <summary>
        /// readonly var whether this class is ready
        /// </summary>
        /// <returns>If loaded</returns>
        public static new bool IsContentLoaded()
        {
            return isAbleToUseClass;
        }

        /// <summary>
        /// privately loads / unloads this class
        /// while setting isAbleToUseClass to true
        /// </summary>
        /// <param name="_isAbleToUseClass">If loaded or unloaded</param>
        public static new void SetContentLoaded(bool _isAbleToUseClass)
        {
            isAbleToUseClass = _isAbleToUseClass;
        }

        public PurifyInputObject() : base()
        {

        }

        /// <summary>
        /// Initialize the map element.
        /// </summary>
        public override void SetUp(ProjectileSpawner weaponData, PlayerShip player)
        {
            // The player passed in is dropped; the base always receives null.
            base.SetUp(weaponData, null);
        }

        public override PhysicsItem NewInstance()
        {
            return new PurifyInputObject();
        }

        public override void DrawMarkers(float updateSpeed, SpriteBatch spriteBatch, Camera activeCamera)
        {
            this.DrawOverlay(updateSpeed, Context.Material, Context.tileIndexMap, spriteBatch, activeCamera);
        }

        public static void LoadContent(GameRoot LoadingManager, IngameMessageManager messageManager, ParticleEffectManager particleManager, Map mc)
        {
            // The shared purify content is loaded before the class is marked usable.
            PurifyObject.LoadContent(LoadingManager.GetFont(), particleManager);

            // Load the class
            SetContentLoaded(true);
        }

        public static void UnloadContent()
        {
            // Shared content is released first, then the class is marked unloaded.
            PurifyObject.UnloadContent();

            // Unoad the class
            SetContentLoaded(false);
        }
    }
}
