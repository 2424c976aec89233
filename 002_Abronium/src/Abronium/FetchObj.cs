/*
 * A collectable carried to a FetchBase. Touching one scores a point for that base's team, adjusts
 * the owner's combo and round counters, detaches it from the owner's rope magnet and removes it
 * through base.Die. SetUp makes it solid, locked and selected, and in COLLECT mode it raises the
 * first score limit. Update runs a rest timer that sets PulseReady after more than ten seconds.
 * GameState is the shared message manager from LoadContent.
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
	public sealed class FetchObj : PowerUp
	{
		private Int32 tile;
		
		public static IngameMessageManager GameState;
		public Boolean PulseReady;
		
		protected static Boolean isFetchObjLoaded = false;
		public static Boolean IsContentLoaded() { return isFetchObjLoaded; }
		public static void SetContentLoaded(Boolean value) { isFetchObjLoaded = value; }

		//time after which power up will be activated
		const float activateTime = 10f;
		//our timer
		private float activeCounter;

		public FetchObj() : base() { }

		public override void SetUp(ProjectileSpawner data, PlayerShip owner)
		{
			base.SetUp(data, owner);
			IsBobbing = false;
			isSolid = true;
			isLocked = true;
			isSelected = true;

			// Each object set up in COLLECT mode adds one to ScoreLimits[0], so the limit grows
			// with the number of objects.
			if (AbroniumData.Map.currentGameMode == MapTypes.COLLECT)
				MatchRules.ScoreLimits[0]++;
			
			tile = -1;
			
			if (Context.tileIndexMap.ContainsKey(3))
			    tile = Context.tileIndexMap[3];
		}
		
		public override PhysicsItem NewInstance() {
		    return new FetchObj();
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
			//if our timer > activateTime - activate power up
			if (activeCounter > activateTime)
			{
				PulseReady = true;
				activeCounter = 0;
			}
		    
			//increase our timer
			activeCounter += elapsed;
			// Any speed above 2 restarts the timer, so PulseReady needs about ten seconds nearly
			// still.
			if (Velocity.Length() > 2f) {
				activeCounter = 0;
			}

			base.Update(elapsed);
		}
		//when player collide with base, gain many stuff and delete me :)
		public override Boolean Touch(PhysicsItem other)
		{
			if (other is FetchBase)
			{
				var fetchBase = (FetchBase) other;
				
				SoundManager.PlayCueAt(EventCategory.Ingame_Events, StringDecoder.GetString(279168542), this);
                
				// The point goes to the base's team, whoever carried the object.
				fetchBase.GetTeam().Score += 1;
				
				GameState.ShowMessage(IngameMessageType.CTFFlag, Position);
				
				if (Owner != null)
				{
					// The two checks exclude each other. A base of another team costs the owner
					// 200 and raises RoundAssists. The owner's own base gives 300, with 1 as the
					// second argument, and raises RoundDeaths.
					if (fetchBase.GetTeam().TeamNr != Owner.GameContext.TeamNr) {
						Owner.GetCombo().RegisterHit(-200, 0f, StringDecoder.GetString(279168555));
						Owner.RoundAssists++;
					}
					
					if (fetchBase.GetTeam().TeamNr == Owner.GameContext.TeamNr) {
						Owner.GetCombo().RegisterHit(300, 1f, String.Empty);
						Owner.RoundDeaths++;
					}
					
					// The magnet is released only when it holds this object.
					if (Owner.GetRopeGun().GetMagnet() != null && Owner.GetRopeGun().GetMagnet().GetAttached() == this) {
						Owner.GetRopeGun().GetMagnet().Attach(null);
					}
				}
				
				// Calls base.Die directly because this class's own Die override is empty.
				// Execution then continues to the checks below.
				base.Die(fetchBase, false);
            }

			// Contact with a rope magnet skips base handling.
			if (other is RopeMagnet) {
				return false;
			}
			
			return base.Touch(other);
		}

		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
			isFetchObjLoaded = true;
			
		    if (root.GetContent() == null)
		        throw new ArgumentNullException(StringDecoder.GetString(279174098));
		    
			GameState = messages;
		}
		
		public static void UnloadContent() {
			isFetchObjLoaded = false;
			GameState = null;
		}
		
		/// <summary>
		/// Empty, so Die calls from other code leave the object in place. Touch reaches base
		/// handling through its direct base.Die call.
		/// </summary>
		public override void Die(PhysicsItem killer, Boolean silent)
		{
			
		}
		
	}
}
