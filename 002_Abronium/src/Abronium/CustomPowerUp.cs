/*
 * A pickup that applies an effect to the player ship touching it, chosen by the message type in
 * setting key 15, then shows an in-game message through the static GameState that LoadContent
 * sets. SetUp marks it highlighted and locked and resolves two tile indices, using -1 for
 * unmapped. Update runs a rest timer that sets Pulsed once more than ten seconds have passed, and
 * the timer restarts whenever speed exceeds 2. DrawMarkers stacks the two tiles from the context
 * material.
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
	public sealed class CustomPowerUp : PowerUp
	{
		public Boolean Pulsed;
		/// <summary>
		/// The shared message manager is null until LoadContent runs, and Touch uses it on every
		/// ship contact.
		/// </summary>
		public static IngameMessageManager GameState;
		
		protected static Boolean isPowerUpLoaded = false;
		public static Boolean IsContentLoaded() { return isPowerUpLoaded; }
		public static void SetContentLoaded(Boolean value) { isPowerUpLoaded = value; }

		//time after which power up will be activated
		const float activateTime = 10f;
		//our timer
		private float activeCounter;
		private Int32 tile1;
		private Int32 tile2;
		
		public CustomPowerUp() : base() { }

		public override void SetUp(ProjectileSpawner data, PlayerShip owner)
		{
		    base.SetUp(data, owner);
		    
			isHighlighted = true;
			isLocked = true;
		    
			tile1 = -1;
			tile2 = -1;
			
			if (Context.tileIndexMap.ContainsKey(0))
			    tile1 = Context.tileIndexMap[0];
		    
			if (Context.tileIndexMap.ContainsKey(3))
			    tile2 = Context.tileIndexMap[3];
		}
		
		public override PhysicsItem NewInstance() {
		    return new CustomPowerUp();
		}
		
		
		public override void Update(Single elapsed)
		{
			//if our timer > activateTime - activate power up
			if (activeCounter > activateTime)
			{
				// Pulsed is set here and never cleared in this class, and the counter starts again
				// from zero.
				Pulsed = true;
				activeCounter = 0;
			}
		    
			//increase our timer
			activeCounter += elapsed;
			// Any speed above 2 resets the counter, so only a nearly still pickup pulses. With
			// elapsed 1/60, about 601 still updates pass before the counter exceeds 10.
			if (Velocity.Length() > 2f) {
				activeCounter = 0;
			}
			base.Update(elapsed);
		}

		/// <summary>
		/// Nothing is drawn unless both tiles are mapped and a Material is set.
		/// </summary>
		public override void DrawMarkers(Single elapsed, SpriteBatch spriteBatch, Camera camera)
		{
			if (tile1 < 0 || tile2 < 0 || Context.Material == null)
				return;
			// The first tile is offset by -5 on X and +10 on Y, and the second is drawn at
			// Position itself.
			Vector2 offsetPos = new Vector2(Position.X - 5f, Position.Y + 10);
			base.Draw(elapsed, spriteBatch, Context.Material.Texture, 
				new Nullable<Rectangle>(Context.Material.Tiles[tile1].SourceRectangle), GetRotationInternal(), 
				offsetPos, GetSize(), Color.White, camera);
			offsetPos = Position;
			base.Draw(elapsed, spriteBatch, Context.Material.Texture, 
				new Nullable<Rectangle>(Context.Material.Tiles[tile2].SourceRectangle), GetRotationInternal(), 
				offsetPos, GetSize(), Color.White, camera);
		}

		public override Boolean Touch(PhysicsItem other)
		{
			if (other is PlayerShip)
			{
			    // The sound needs key 14, but key 15 is read with no presence check, so every ship
			    // contact depends on it.
			    if (Context.settings.ContainsKey(14)) {
			    	SoundManager.PlayCueAt(EventCategory.Ingame_Pickups, (String)Context.settings[14], this);
			    }
				
			    IngameMessageType powerupType = (IngameMessageType)Context.settings[15];
				switch (powerupType)
				{
					case IngameMessageType.InvisiblePowerUp:
						((PlayerShip)other).tractorTimer = 11f;
						break;
					case(IngameMessageType.BigPowerUp):
					{
						PlayerShip ship = (PlayerShip)other;
						ship.ApplySizeEffect(true, 10f);
					}
						break;
					case(IngameMessageType.BoostPowerUp):
					{
						PlayerShip ship = (PlayerShip)other;
						ship.Explode();
					}
						break;
					case(IngameMessageType.EnergyPowerUp):
					{
						PlayerShip ship = (PlayerShip)other;
						ship.SetHealth(100f);
					}
						break;
					case(IngameMessageType.SmallPowerUp):
					{
						PlayerShip ship = (PlayerShip)other;
						ship.ApplySizeEffect(false, 10f);
					}
						break;
					case(IngameMessageType.ShieldPowerUp):
					{
						PlayerShip ship = (PlayerShip)other;
						ship.SetShield(100f);
					}
						break;
					case(IngameMessageType.CustomWeapon):
					{
						// Key 16 indexes the match's factions. That spawner builds weapons bound
						// to the touching ship, and the message shows the primary weapon's ammo
						// cost.
						var weaponID = (Int32)Context.settings[16];
						ConnectedWeapons weapon = GameSession.Match.factions[weaponID].CreateConnectedWeapons((PlayerShip)other);
						((PlayerShip)other).GetWeapons().AddWeapon(weapon);
						GameState.ShowMessageWithCount(powerupType, Position, weapon.PrimaryWeapon.GetAmmoCost());
					}
						break;
				}
				// Runs for every type, including CustomWeapon, which has already shown a counted
				// message, and types with no case.
				GameState.ShowMessage(powerupType, Position);
			}
			
			// Base handling still runs for ships and for every other contact.
			return base.Touch(other);
		}
		
		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
			// The flag is set before the content check, so it reads true even when the check
			// throws.
			isPowerUpLoaded = true;
			
		    if (root.GetContent() == null)
		        throw new ArgumentNullException(StringDecoder.GetString(279174098));
		    
			GameState = messages;
		}
		
		public static void UnloadContent() {
			isPowerUpLoaded = false;
		}
	}
}
