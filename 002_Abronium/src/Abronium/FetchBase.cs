/*
 * A hidden, inactive drop-off point owned by the team of the owner passed to SetUp. FetchObj
 * detects it on contact and credits that team. It draws the whole material texture as a rectangle,
 * converted to screen space and tinted in the team colour. Touch always returns false and Die does
 * nothing.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using AbroniumData;

namespace Abronium
{
	public sealed class FetchBase : PowerUp
    {
		//activated static bool variable
		protected static Boolean isFetchBaseLoaded;

		private Team team;
		
        static FetchBase()
        {
        }

        public static Boolean IsContentLoaded() { return isFetchBaseLoaded; }
        public static void SetContentLoaded(Boolean value) { isFetchBaseLoaded = value; }
        /// <summary>
        /// team that owns this base
        /// </summary>
        public Team GetTeam() { return team; }

        public override void SetUp(ProjectileSpawner data, PlayerShip owner)
		{
			base.SetUp(data, owner);
			// The team is captured once here, so owner must be non-null.
			team = owner.GameContext;
			IsBobbing = false;
			isVisible = false;
			isActive = false;
			isSelected = false;
		}
		
		public override PhysicsItem NewInstance() {
		    return new FetchBase();
		}

		public override void DrawMarkers(Single elapsed, SpriteBatch spriteBatch, Camera camera)
		{
			if (Context.Material != null) {
				// Screen X is (world X − half width − camera X) × zoom + screen centre. Position
				// 100, width 20, camera 50, zoom 2 and centre 400 give 480.
				spriteBatch.Draw(Context.Material.Texture, 
					new Rectangle((Int32)((Position.X - size.X * 0.5f - ((SceneItem)camera).Position.X) * camera.Zoom.X + camera.ScreenCenter.X), 
					(Int32)((Position.Y - size.Y * 0.5f - ((SceneItem)camera).Position.Y) * camera.Zoom.Y + camera.ScreenCenter.Y), 
					(Int32)(size.X * camera.Zoom.X), (Int32)(size.Y * camera.Zoom.Y)), team.Color);
			}
		}
		
		public override Boolean Touch(PhysicsItem other)
		{
			return false;
		}
		
		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
			isFetchBaseLoaded = true;
			
		    if (root.GetContent() == null)
		        throw new ArgumentNullException(StringDecoder.GetString(279174098));
		}
		
		public static void UnloadContent() {
			isFetchBaseLoaded = false;
		}
		
		/// <summary>
		/// Empty, so calling Die on a base neither removes it nor runs base handling.
		/// </summary>
		public override void Die(PhysicsItem killer, Boolean silent)
		{
			
		}
	}
}
