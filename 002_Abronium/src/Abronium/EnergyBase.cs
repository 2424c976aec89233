/*
 * A hidden, inactive, non-selected, immovable, non-solid map object that runs two particle
 * emitters at its position and draws one tile. LoadContent stores the shared manager and registers
 * particle systems 1, 18 and 19. Initialize creates emitters from systems 1 and 18 only while that
 * manager is present. Update drives both emitters, Touch always returns false, and Die drops the
 * emitters before base handling.
 */
using System;
using AbroniumData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.ExtensionMethods;
using GameTypes;

namespace Abronium
{
	public sealed class EnergyBase : WorldMapObject
    {
		protected static Boolean isEnergyLoaded = false;
		public static Boolean IsContentLoaded() { return isEnergyLoaded; }
		public static void SetContentLoaded(Boolean value) { isEnergyLoaded = value; }
		
		private Int32 tile;

		//particle managers for effects
		private static ParticleEffectManager particleManager;

		//emittors
		protected PersonalParticleEmittor primaryEmitter;
		protected PersonalParticleEmittor secondaryEmitter;

		public EnergyBase() : base() { }

		public override void SetUp(ProjectileSpawner data, PlayerShip owner) {
			base.SetUp(data, owner);
			
			isVisible = false;
			isActive = false;
			isSelected = false;
			isMovable = false;
			isSolid = false;
			
			// -1 makes DrawMarkers return without drawing.
			tile = -1;
			
			if (Context.tileIndexMap.ContainsKey(3))
			    tile = Context.tileIndexMap[3];
		}
		
		public override PhysicsItem NewInstance() {
		    return new EnergyBase();
		}
		
		public override void Initialize()
		{
			if (!IsInitialized && particleManager != null) {
				// The first arguments are 30 and 10. The emitters are created at most once per
				// object, because the IsInitialized check blocks later calls.
				primaryEmitter = new PersonalParticleEmittor(30f, particleManager.GetParticleSystem(1), Position, Velocity, false);
				secondaryEmitter = new PersonalParticleEmittor(10f, particleManager.GetParticleSystem(18), Position, Velocity, false);
			}
		    
			base.Initialize();
		}
		
		public override void DrawMarkers(Single elapsed, SpriteBatch spriteBatch, Camera camera)
		{
			if (tile < 0 || Context.Material == null)
				return;
			base.Draw(elapsed, spriteBatch, Context.Material.Texture, 
				new Nullable<Rectangle>(Context.Material.Tiles[tile].SourceRectangle), Color.White, camera);
		}
		
		public override void Update(Single elapsed)
		{
			// Both emitters are used without a null check, so Initialize must have created them
			// before the first update.
			secondaryEmitter.Update(elapsed);
			primaryEmitter.Update(elapsed);
		    
			base.Update(elapsed);
		}
		
		public override Boolean Touch(PhysicsItem other)
		{
			return false;
		}

		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
			isEnergyLoaded = true;
			
			particleManager = particles;
			
			// Initialize requests systems 1 and 18 under the IDs registered here.
			particleManager.RegisterParticleSystem(1, ParticleSystemType.EnergyBase.ToString());
			particleManager.RegisterParticleSystem(18, ParticleSystemType.ColorSmoke.ToString());
			particleManager.RegisterParticleSystem(19, ParticleSystemType.EnergyBaseDriveOver.ToString());
		}
		
		public static void UnloadContent(){
			isEnergyLoaded = false;
		}
		
		/// <summary>
		/// Drops the emitters and runs the base death handling.
		/// </summary>
		public override void Die(PhysicsItem killer, Boolean silent)
		{
			primaryEmitter = null;
			secondaryEmitter = null;
			base.Die(killer, silent);
		}
	}
}
