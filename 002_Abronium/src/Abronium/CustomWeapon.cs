/*
 * A weapon configured from its spawner. SetUp reads its tile, the projectile spawner it fires (a
 * faction index in key 16), heat, size, cooldown, fire sound and colour. Fire3 takes health for
 * small heat values and reuses a free pooled projectile with the matching slot, or creates and
 * pools a new one. It then emits a particle burst at the ship's edge. DrawWeapon draws the tile at
 * the owner's position, rotated to the aim angle.
 */
using System;
using FloodedRenderEngine;
using FloodedRenderEngine.ExtensionMethods;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GameTypes;
using AbroniumData;
namespace Abronium
{
	public sealed class CustomWeapon : Weapon
    {
		private Int32 tile;
		private Color col = Color.White;
		private ProjectileSpawner projectileDP;
		
        public static ParticleEffectManager ParticleManager;

		public CustomWeapon() : base() { }

		protected static Boolean isWeaponLoaded = false;
		public static Boolean IsContentLoaded() { return isWeaponLoaded; }
		public static void SetContentLoaded(Boolean value) { isWeaponLoaded = value; }
		public override Material GetMaterial() { return Context.Material; }
		/// <summary>
		/// Returns the tile index, which CustomPowerUp shows as the count in its pickup message.
		/// </summary>
		public override Int32 GetAmmoCost() { return tile; }
		
		public override void SetUp(ProjectileSpawner data, PlayerShip owner)
		{
			base.SetUp(data, owner);

			// Context is replaced with this spawner before the material and label lookup, so its
			// Material must be non-null here.
			Context = data;
			tile = Context.Material.GetTileByName(Context.Label).TileIndex;
			projectileDP = GameSession.Match.factions[(Int32)data.settings[16]];
			// The weapon is armed only when the fired projectile's key 28, its damage setting, is
			// positive.
			if (projectileDP.settings.ContainsKey(28) && 
			    (Int32)projectileDP.settings[28] > 0) {
				Armed = true;
			}
			
			//save heat to decrease amount on shot
			Ammo = 0;
			if (data.settings.ContainsKey(44)) {
				Ammo = (Int32)data.settings[44];
			}
			
			// Defaults to 2.5 by 15. Keys 2 and 56 override each axis in tenths, so 30 gives 3.
			size = new Vector2(2.5f, 15);
			if (data.settings.ContainsKey(2)) {
				size.X = (Int32)data.settings[2] * 0.1f;
			}

			if (data.settings.ContainsKey(56)) {
				size.Y = (Int32)data.settings[56] * 0.1f;
			}
			CooldownTime = 0.15f;
			if (data.settings.ContainsKey(23)) {
				CooldownTime = (Single)data.settings[23];
			}
			//sound when i shot
			FireSound = String.Empty;
			if (data.settings.ContainsKey(14)) {
				FireSound = (String)data.settings[14];
			}
			if (data.settings.ContainsKey(24))
				col = (Color)data.settings[24];
		}
		
		public override PhysicsItem NewInstance() {
		    return new CustomWeapon();
		}

		public override void DrawWeapon(Single elapsed, SpriteBatch spriteBatch, Camera camera)
		{
			if (Context.Material != null)
			{
				Single t = Owner.GetAimAngle();
				Vector2 offsetPos = Owner.Position;
				// Drawing needs a non-empty tile map and reads the tile stored at key 3.
				if (Context.tileIndexMap.Count > 0)
				{
					base.Draw(elapsed, spriteBatch, Context.Material.Texture, 
					          new Nullable<Rectangle>(Context.Material.Tiles[Context.tileIndexMap[3]].SourceRectangle), t, offsetPos, GetSize(), col, camera);
				}
			}
		}

		protected override void Fire3()
		{

			//pokud mame heat property, sniz ammo...
			if (Ammo > 0 && Ammo < 5)
			{
				if (Owner.GetHealth() > 0f) {
					PlayerShip ship = Owner;
					ship.SetHealth(ship.GetHealth() - Ammo);
				} else {
					CooldownRemaining = CooldownTime * 2;
				}
			}

			// Turns the aim angle into a unit direction, so angle 0 gives (0, -1).
			Vector2 newDir = new Vector2((Single)Math.Sin(Owner.GetAimAngle()), -(Single)Math.Cos(Owner.GetAimAngle()));
			Projectile tempBullets = null;
			// Takes the first uninitialized projectile whose slot equals the spawner's Id. Reset,
			// then Initialize, brings it back into play.
			for (Int32 i = 0; i < Owner.GetProjectiles().Count; i++)
			{
				Projectile _tempBullets = Owner.GetProjectiles()[i];
				if (!_tempBullets.IsInitialized && _tempBullets.GetSlot() == projectileDP.Id)
				{
					_tempBullets.Reset(newDir);
					_tempBullets.Initialize();
					tempBullets = _tempBullets;
					break;
				}
			}
			//pokud nebyl uspech
			if (tempBullets == null)
		    {
				// With no free match, a new projectile is created, initialized and added to the
				// pool so it can be reused later.
				tempBullets = projectileDP.CreateProjectile(Owner, newDir);
				tempBullets.Initialize();
				Owner.GetProjectiles().Add(tempBullets);
			}

			if (Context.settings.ContainsKey(33) && ParticleManager != null)
		    {
				ParticleSystem sEmittor = ParticleManager.GetParticleSystem((Int32)Context.settings[33]);
				Int32 sCount = (Int32)Context.settings[34];
		    	
				// Particles start at the owner's position plus its half extent along the
				// projectile's direction, and they move with the projectile's velocity.
				Vector2 offsetVelocity = tempBullets.Velocity;
				offsetVelocity.Normalize();
				offsetVelocity *= Owner.GetHalfExtent();
				offsetVelocity += Owner.Position;
				for (Int32 i = 0; i < sCount; i++) {
				    sEmittor.AddParticle(new Vector3(offsetVelocity, 0f), new Vector3(tempBullets.Velocity, 0f));
				}
		    }

		}
		
		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
			isWeaponLoaded = true;
			
			ParticleManager = particles;
		}
		
		public static void UnloadContent() {
			isWeaponLoaded = false;
		    ParticleManager = null;
		}
	}
}
