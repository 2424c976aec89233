/*
 * Builds an invisible, immovable solid map object. It blocks contacts while alive and, every 0.1
 * time units, emits ten particles in a line along its longer axis. It closes for good once
 * MatchRules.ScoreCaps[0] reaches the count read from spawner setting 19. SetUp takes particle
 * system 1 from the manager stored by LoadContent, and DrawMarkers draws the texture that
 * LoadContent loaded, so LoadContent must run first.
 */
using System;
using System.Linq;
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

namespace Abronium
{
	sealed class ForceField : WorldMapObject
	{
		/// <summary>
		/// Never decremented; Update compares it against ScoreCaps[0] each update.
		/// </summary>
		int ticksTilClose = 0;
		bool alive = false;

		float fxTime = 0.0F;
		static Texture2D texture;

        #region Particlesystem information
        static ParticleEffectManager _particles;
        FloodedRenderEngine.ParticleSystem forceFieldPS;
        #endregion

		public ForceField(){ }

		/// <summary>
		/// checks if all content is loaded
		/// </summary>
		protected static bool isContentLoaded = false;

		/// <summary>
		/// Checks if all content is loaded
		/// </summary>
		/// <returns>The value isContentLoaded : bool</returns>
		public static bool IsContentLoaded()
		{
			return isContentLoaded;
		}

		/// <summary>
		/// Sets the content loaded value
		/// </summary>
		public static void SetContentLoaded(bool a_value)
		{
			isContentLoaded = a_value;
		}

		public override void SetUp(ProjectileSpawner _data, PlayerShip _owner)
		{
			base.SetUp(_data, _owner);

			ticksTilClose = (int)_data.settings[19];
			this.alive = true;

			isVisible = false;
			isActive = true;
			isSolid = true;
			isMovable = false;

            forceFieldPS = _particles.GetParticleSystem(1);
		}

		/// <summary>
		/// Creates a new instance of ForceField class.
		/// </summary>
		/// <returns></returns>
		public override PhysicsItem NewInstance()
		{
			return new ForceField();
		}

		/// <summary>
		/// Updates the force field along with the effect timer.
		/// </summary>
		/// <param name="timeSpan"></param>
		public override void Update(float timeSpan)
		{			
			// Once alive is false, only a new SetUp sets it back to true.
			if(MatchRules.ScoreCaps[0] >= ticksTilClose)
			{
				alive = false;
			}

			// An fxTime of exactly zero triggers emission; otherwise it counts down and is clamped
			// at 0 so it can reach zero again.
			if(fxTime == 0.0F && alive)
			{
				float yValue = 0.0F;
				float xValue = 0.0F;

                for (int i = 0; i < 10; i++)
                {                    
                    // Particles are spaced a tenth of the length apart from the near end. For a
                    // width of 100: x = -50, -40, ..., 40, with y kept at 0.
                    if(size.X > size.Y){
                        xValue = (-size.X/2)+i*(0.1F*size.X);
                    }
                    else
                    {
                        yValue = (-size.Y / 2) + i * (0.1F * size.Y);
                    }
					forceFieldPS.AddParticle(new Vector3(Position.X+xValue,Position.Y+yValue,0), new Vector3(Velocity * 1.0F, 0.0F));
                }

				fxTime = 0.1F;
			}
			else{
				fxTime = Math.Max(0.0F,fxTime-timeSpan);
			}

			base.Update(timeSpan);
		}
		
		public override void DrawMarkers(float gameTime, SpriteBatch spriteBatch, FloodedRenderEngine.SceneItems.Camera camera)
		{
			// World to screen is (world - camera) * zoom + screen centre, starting from the
			// top-left corner. For example, centre X 200, width 100, camera X 100, zoom 1 and
			// screen centre 640 give left = (150 - 100) + 640 = 690.
			spriteBatch.Draw(texture
				,  new Rectangle(
					(int)(((Position.X - size.X / 2) - camera.Position.X) * camera.Zoom.X + camera.ScreenCenter.X),
					(int)(((Position.Y - size.Y / 2) - camera.Position.Y) * camera.Zoom.Y + camera.ScreenCenter.Y),
					(int)(size.X * camera.Zoom.X),
					(int)(size.Y * camera.Zoom.Y))
				, Color.White);
			return;
		}

		/// <summary>
		/// Returning true makes contacts collide, so the field stops blocking once it has closed.
		/// </summary>
		public override bool Touch(PhysicsItem _other)
		{
			if (alive)
			{
				return true;
			}
			return false;
		}

		public static void LoadContent(
			GameRoot contentManager,
			IngameMessageManager messageManager,
			FloodedRenderEngine.ParticleEffectManager _particles,
			AbroniumData.Map _world
			)
		{
			if (contentManager.GetContent() == null)
				throw new ArgumentNullException("contentManager is null");

			ForceField._particles = _particles;

			texture = contentManager.GetContent().Load<Texture2D>("Sprites/TorlaRa/Items/tile_forcefield");
			isContentLoaded = true;
		}

		public static void UnloadContent()
		{
			isContentLoaded = false;

			texture = null;
			_particles = null;

		}

		/// <summary>
		/// Left empty, so a death call does not remove the field or stop its particles.
		/// </summary>
		public override void Die(PhysicsItem _other, bool _explode)
		{
		}

	}
}
