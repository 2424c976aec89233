/*
 * A map object that is configured from its spawner's settings. SetUp reads its visibility,
 * activity, colour, size and two tile indices from setting keys and tile-map keys. Initialize can
 * create a particle emitter and an attached effect through the shared static ParticleManager, and
 * Update advances the emitter. DrawMarkers draws up to two tiles from the context material, and
 * Die stops and releases the particle objects. Particles are created only after LoadContent has
 * stored the manager, and Touch always returns false.
 */
using System;
using System.Text;
using AbroniumData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.ExtensionMethods;
using GameTypes;

namespace Abronium
{
	public sealed class CustomObject : WorldMapObject
    {
		/// <summary>
		/// Shared by all instances. LoadContent sets it, and every use checks it for null first.
		/// </summary>
		public static ParticleEffectManager ParticleManager;

		protected PersonalParticleEmittor Emitter;
		protected ParticleEffect Effect;
		
		private Color col = Color.White;
		private float size = 10;
		private Int32 tile1;
		private Int32 tile2;

		public CustomObject() {}

		protected static Boolean isObjectLoaded = false;
		public static Boolean IsContentLoaded() { return isObjectLoaded; }
		public static void SetContentLoaded(Boolean value) { isObjectLoaded = value; }

		public override void SetUp(ProjectileSpawner data, PlayerShip owner) {
		    base.SetUp(data, owner);

			// A missing key switches the flag off, and a present key leaves whatever value the
			// base set up.
			if (!Context.settings.ContainsKey(36))
			    isVisible = false;
			
			if (!Context.settings.ContainsKey(37))
			    isActive = false;
		    
			if (Context.settings.ContainsKey(24))
				col = (Color)data.settings[24];
		    
			// This check runs after the key 24 check, so the owner's team colour overrides a
			// configured colour.
			if (Context.settings.ContainsKey(66))
				col = owner.GameContext.Color;
		    
			if (data.settings.ContainsKey(47))
				size = (Single)data.settings[47];
		    
			// -1 marks a tile as unmapped. DrawMarkers skips the first tile in that case and draws
			// the whole texture in place of the second.
			tile1 = -1;
			tile2 = -1;

			if (Context.tileIndexMap.ContainsKey(0))
			    tile1 = Context.tileIndexMap[0];
		    
			if (Context.tileIndexMap.ContainsKey(3))
			    tile2 = Context.tileIndexMap[3];
		}
		
		public override PhysicsItem NewInstance() {
		    return new CustomObject();
		}
		
		public override void Initialize()
		{
			if (Context.settings.ContainsKey(33) && ParticleManager != null) {
				// Key 34 is stored as an Int32, so it is unboxed to Int32 before conversion.
				// Unboxing it straight to Single would throw.
				Emitter = new PersonalParticleEmittor((Single)(Int32)Context.settings[34], 
					ParticleManager.GetParticleSystem((Int32)Context.settings[33]), Position, Velocity, false);
			}
		    
			if (Context.settings.ContainsKey(32) && ParticleManager != null)
		    {
				Effect = ParticleManager.SpawnEffect((Int32)Context.settings[32], 
					Position, col);
		    }
		    
			// Base initialization runs only when key 43 is present and true. IsInitialized is set
			// either way.
			if (Context.settings.ContainsKey(43) && (Boolean)Context.settings[43]) {
			    base.Initialize();
			}
		    
			IsInitialized = true;
		}
		
		public override void DrawMarkers(Single elapsed, SpriteBatch spriteBatch, Camera camera)
		{
			if (Context.Material != null) {
				if (tile1 != -1) {
					// Shifts the first tile by -size/2 on X and +size on Y. For example, size 10
					// at (100, 50) draws at (95, 60).
					Vector2 offsetOriPos = new Vector2(Position.X - size * 0.5f, Position.Y + size);
					base.Draw(elapsed, spriteBatch, Context.Material.Texture, 
						new Nullable<Rectangle>(Context.Material.Tiles[tile1].SourceRectangle), GetRotationInternal(), 
						offsetOriPos, GetSize(), Color.White, camera);
				}
			
				// The second tile is tinted with col. Without it, a null source rectangle draws
				// the whole texture.
				if (tile2 != -1) {
					base.Draw(elapsed, spriteBatch, Context.Material.Texture, 
						new Nullable<Rectangle>(Context.Material.Tiles[tile2].SourceRectangle), col, camera);
				} else {
					base.Draw(elapsed, spriteBatch, Context.Material.Texture, null, col, camera);
				}
			}
		}
		
		public override void Update(Single elapsed)
		{
			if (Emitter != null)
				Emitter.Update(elapsed);
		    
			base.Update(elapsed);
		}
		public override Boolean Touch(PhysicsItem other)
		{
			return false;
		}
		
		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
		    // The particle manager is stored only after this check passes.
		    if (root.GetContent() == null)
		        throw new ArgumentNullException(StringDecoder.GetString(279174098));
		    
			ParticleManager = particles;
		    
			isObjectLoaded = true;
		}
		
		public static void UnloadContent() {
			isObjectLoaded = false;
		}
		
		public override void Die(PhysicsItem killer, Boolean silent)
		{
			// Each reference is nulled after it is stopped, so a second Die call does not stop it
			// again.
			if (Emitter != null) {
				Emitter.Stop();
				Emitter = null;
			}
		    
		    if (Effect != null) {
		    	Effect.Stop(false);
		    	Effect = null;
		    }
		    
		    base.Die(killer, silent);
		}
	}
}
