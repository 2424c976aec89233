/*
 * Implements a gravity weapon that, while fire is held and health is high enough, places two
 * attract projectiles in a line ahead of its owner. Each update it pulls every tether's source
 * toward its target. Fire3 reuses uninitialised projectiles from the owner's list or creates new
 * ones. Releasing fire or dropping below the threshold kills both projectiles and all tethers. The
 * setUp flag links the two: Fire3 acts only while it is false, and Update's teardown clears it.
 * LoadContent must run first so GetMaterial and GetAmmoCost have their tile data.
 */
using System;
using System.Collections.Generic;
using GameTypes;
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Collision;

using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;

using Camera = FloodedRenderEngine.SceneItems.Camera;
using SceneItem = FloodedRenderEngine.SceneItem;
using FloodedRenderEngine.SceneItems;

namespace Abronium
{
	public sealed class GravityGun_Attract : Weapon
	{
		protected static Material tileMaterial;
		/// <summary>
		/// GetAmmoCost returns this tile index, not an amount.
		/// </summary>
		protected static int groundTileIndex;
		private bool setUp;
		public int shotCount = 0;

		public GravityProjectile_Attract primaryProjectile;
		public GravityProjectile_Attract secondaryProjectile;
		/// <summary>
		/// Update iterates these as GravityTether, so every entry must be one or the foreach cast
		/// fails.
		/// </summary>
		public List<PhysicsItem> attractedTargets = new List<PhysicsItem>();

		public GravityGun_Attract()
		{

		}
		
		protected static bool isContentLoaded = false;

		public static bool IsContentLoaded()
		{
			return isContentLoaded;
		}

		public static void SetContentLoaded(bool a_value)
		{
			isContentLoaded = a_value;
		}

		public override Material GetMaterial()
		{
			return tileMaterial;
		}

		public override int GetAmmoCost()
		{
			return groundTileIndex;
		}

		public bool IsFiring()
		{
			return setUp;
		}

		/// <summary>
		/// Sets up the values of this weapon.
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_owner"></param>
		public override void SetUp(ProjectileSpawner _data, PlayerShip _owner)
		{
			base.SetUp(_data, _owner);

			// Ammo serves as a health amount: Fire3 needs health of at least 20 and adds 20 to it,
			// and Update tears down below 20.
			Ammo = 20;
			SetLargestDimension(15);
			CooldownTime = 0.5F;
			FireSound = StringDecoder.GetString(279171252);

			return;
		}

		public override PhysicsItem NewInstance()
		{
			return new GravityGun_Attract();
		}

		public override void DrawWeapon(float gameTime, SpriteBatch spriteBatch, FloodedRenderEngine.SceneItems.Camera camera)
		{
		}

		/// <summary>
		/// Fires a gravity projectile
		/// </summary>
		protected override void Fire3()
		{
			if (Owner.GetHealth() < Ammo)
			{
				return;
			}
			Owner.SetHealth(Owner.GetHealth() + Ammo);

			// Casts the owner's selected primary weapon to GravityGun_Repelle, which throws if it
			// is another type. Setup happens only when that gun is not tethered and this one is
			// not already set up.
			if (!((GravityGun_Repelle)Owner.GetWeapons().SelectedWeapon.PrimaryWeapon).IsTethered() && !setUp)
			{
			
				// An aim angle of 0 gives (0, -1) and π/2 gives (1, 0); the result is already unit
				// length.
				Vector2 direction = new Vector2((float)Math.Sin(Owner.GetAimAngle()), -(float)Math.Cos(Owner.GetAimAngle()));
				if (direction != Vector2.Zero) direction.Normalize();
				primaryProjectile = null;
				for (int i = 0; i < Owner.GetProjectiles().Count; i++)
				{
					Projectile pt = ((List<Projectile>)Owner.GetProjectiles())[i];
					if (!pt.IsInitialized && pt is GravityProjectile_Attract)
					{
						primaryProjectile = (GravityProjectile_Attract)pt;
						primaryProjectile.Reset(direction);
						break;
					}
				}
				if (primaryProjectile == null)
				{
					primaryProjectile = new GravityProjectile_Attract();
					primaryProjectile.SetUp((ProjectileSpawner)null,Owner,direction);
					primaryProjectile.Reset(direction);
					((List<Projectile>)Owner.GetProjectiles()).Add(primaryProjectile);
				}
				primaryProjectile.Initialize();
				// The primary sits just ahead of the gun, with the two half extents touching along
				// the aim direction.
				primaryProjectile.Position = Owner.Position + direction * (GetHalfExtent() + primaryProjectile.GetHalfExtent());
				primaryProjectile.IsSolid2 = false; 
				primaryProjectile.IsPrimary = true;
				
				secondaryProjectile = null;
				for (int i = 0; i < Owner.GetProjectiles().Count; i++)
				{
					Projectile pt = ((List<Projectile>)Owner.GetProjectiles())[i];
					if (!pt.IsInitialized && pt is GravityProjectile_Attract)
					{
						secondaryProjectile = (GravityProjectile_Attract)pt;
						secondaryProjectile.Reset(direction);
						break;
					}
				}
				if (secondaryProjectile == null)
				{
					secondaryProjectile = new GravityProjectile_Attract();
					secondaryProjectile.SetUp((ProjectileSpawner)null,Owner,direction);
					secondaryProjectile.Reset(direction);
					((List<Projectile>)Owner.GetProjectiles()).Add(secondaryProjectile);
				}
				// The secondary is enlarged to 200 and placed directly beyond the primary, again
				// edge to edge along the direction.
				secondaryProjectile.SetLargestDimension(200);
				secondaryProjectile.Initialize();
				secondaryProjectile.IsPrimary = false;
				secondaryProjectile.IsSolid2 = false;
				secondaryProjectile.Position = primaryProjectile.Position + direction * (primaryProjectile.GetHalfExtent() + secondaryProjectile.GetHalfExtent());
				
				setUp = true;
			}
		}

		public override void Update(float gameTime)
		{
			if (!Owner.GetInput().Fire || Owner.GetHealth() < Ammo)
			{
				// Teardown runs once per release: it kills both projectiles and all tethers with
				// explosion, empties the list and resets shotCount.
				if (setUp)
				{
					primaryProjectile.Die(null,true);
					secondaryProjectile.Die(null,true);
					primaryProjectile = null;
					secondaryProjectile = null;
					foreach (GravityTether pair in attractedTargets)
					{
						pair.Die(null, true);
					}
					attractedTargets.Clear();
					shotCount = 0;
					setUp = false;
				}
			}
			
			// Forces apply only while the primary exists: ships get 2200 and other items 1200
			// along the unit vector to the target. A zero vector is left unnormalised so it stays
			// zero rather than becoming NaN.
			if (primaryProjectile != null)
			{
				foreach (GravityTether pair in attractedTargets)
				{
					Vector2 force = pair.target.Position - pair.source.Position;
					if (force != Vector2.Zero) force.Normalize();

					if (pair.source is PlayerShip)
					{
						pair.source.GetBody().ApplyForce(force * 2200);
					}
					else
					{
						pair.source.GetBody().ApplyForce(force * 1200); 
					}
					pair.Update(gameTime);
				}
			}
			base.Update(gameTime);
		}

		public static void LoadContent(
		GameRoot contentManager,
		IngameMessageManager messageManager,
		FloodedRenderEngine.ParticleEffectManager _particles,
		AbroniumData.Map _world
		)
		{
			// The flag is set before the content check; the material comes from the active scene
			// cast to SceneBase, and the projectile's content is loaded too.
			isContentLoaded = true;

			if (contentManager.GetContent() == null)
				throw new ArgumentNullException("contentManager is null");

			GravityGun_Attract.tileMaterial = ((SceneBase)SceneManager.ActiveScene).GetMaterial("Tiles-Test");
			
			GravityGun_Attract.groundTileIndex = GravityGun_Attract.tileMaterial.GetTileByName("gravgun-attract").TileIndex;

			GravityProjectile_Attract.LoadContent(contentManager.GetContent());
		}

		public static void UnloadContent()
		{
			// Only the flag is cleared; the material and tile index stay set.
			isContentLoaded = false;
		}


	}
}
