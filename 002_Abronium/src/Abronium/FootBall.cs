/*
 * Runs a physics-driven ball power-up. When it is moving slowly, it ray-casts a short distance in
 * four directions for static surfaces and pushes itself away from the nearest one. Touching a goal
 * scores for that goal's team, and touching a ship or a gravity projectile hands it a new owner.
 * It draws three stacked tiles turned by an angle taken from its speed. The static LoadContent
 * must run before instances score goals or spawn their glow, and Die stops the glow that
 * Initialize started.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using GameTypes;

namespace Abronium
{
	public sealed class FootBall : PowerUp
	{
		public FootBall ()
		{
		}

		private int texture_tile_0;

		private int texture_tile_1;

		private int texture_tile_2;

		/// <summary>
		/// Set by LoadContent and cleared by UnloadContent; Touch calls it on every goal contact,
		/// so goals need LoadContent to have run.
		/// </summary>
		public static IngameMessageManager gameContext;

		/// <summary>
		/// Set to true by Update once the ball has stayed slow for longer than reTargetValue;
		/// nothing in this class sets it back to false.
		/// </summary>
		public bool cycleElapsed;

		/// <summary>
		/// Counts time while the ball is slow; Update zeroes it whenever the speed exceeds 2.
		/// </summary>
		private float reTargetingTimer;

		/// <summary>
		/// A drawing angle in radians only; it does not rotate the physics body.
		/// </summary>
		private float m_gfxRotation;

		private float Trail_ChangeColorTimer;

		public static FloodedRenderEngine.ParticleEffectManager particleManager;

		protected FloodedRenderEngine.ParticleEffect glowEffect;

		/// <summary>
		/// Countdown that throttles findTarget: a search runs only when this is zero or below, and
		/// then sets it to 0.2.
		/// </summary>
		private float LastTargetSearch;

		/// <summary>
		/// Vector2.Zero means "no target", both here and in the ray-cast callback's closest-hit
		/// test.
		/// </summary>
		private Vector2 TargetPosition = Vector2.Zero;

		/// <summary>
		/// Shared by every FootBall; LoadContent sets it and UnloadContent clears it, and
		/// IsContentLoaded/SetContentLoaded only read and write this flag.
		/// </summary>
		protected static bool isContentLoaded = false;

		private static float reTargetValue = 10.0F;

		public static bool IsContentLoaded()
		{
			return isContentLoaded;
		}

		public static void SetContentLoaded( bool a_value )
		{
			isContentLoaded = a_value;
		}

		public override void SetUp(ProjectileSpawner _data, PlayerShip _owner)
		{
			base.SetUp(_data, _owner);
			IsBobbing = false;
			// A restitution above 1 makes rebounds faster than the impact, while the damping slows
			// the ball between hits.
			this.SetLinearDamping(0.8F);
			this.SetRestitution(1.15F);

			SetMass(10.0F);
			isSolid = true;
			isSelected = true;

			// Tile indices come from tileIndexMap keys 0, 2 and 3 and are left at -1 when a key is
			// absent; DrawMarkers indexes Tiles with all three.
			texture_tile_0 = -1;
			if (Context.tileIndexMap.ContainsKey(0))
			{
				texture_tile_0 = Context.tileIndexMap[0];
			}
			texture_tile_1 = -1;
			if (Context.tileIndexMap.ContainsKey(2))
			{
				texture_tile_1 = Context.tileIndexMap[2];
			}
			texture_tile_2 = -1;
			if (Context.tileIndexMap.ContainsKey(3))
			{
				texture_tile_2 = Context.tileIndexMap[3];
			}
			
			return;
		}

		/// <summary>
		/// Creates a new instance of FootBall class.
		/// </summary>
		/// <returns></returns>
		public override PhysicsItem NewInstance()
		{
			return new FootBall();
		}

		public override void Initialize()
		{
			// The glow spawns only when setting 32 exists and LoadContent supplied a particle
			// manager, so glowEffect can stay null; Update and Die check for that.
			if (Context.settings.ContainsKey(32) && particleManager != null)
			{
				glowEffect = particleManager.SpawnEffect((int)Context.settings[32],Position,Color.White);
				
			}

			base.Initialize();
		}

		public override void DrawMarkers(float gameTime, SpriteBatch spriteBatch, FloodedRenderEngine.SceneItems.Camera camera)
		{
			Color workColor = Color.White;
			
			if (Owner != null)
			{
				workColor = Owner.GameContext.Color;
			}
			// Draw order sets the layering: the first tile is drawn in white, offset 5 left and 10
			// down; the second is tinted with the owner's colour; the third is drawn on top in
			// white.
			Vector2 optionsPos = new Vector2(Position.X-5.0F,Position.Y+10.0F);
			base.Draw(gameTime, spriteBatch, Context.Material.Texture, Context.Material.Tiles[texture_tile_0].SourceRectangle, m_gfxRotation, optionsPos , GetSize(), Color.White, camera);
			base.Draw(gameTime, spriteBatch, Context.Material.Texture, Context.Material.Tiles[texture_tile_1].SourceRectangle, m_gfxRotation, this.Position, GetSize(), workColor, camera);
			base.Draw(gameTime, spriteBatch, Context.Material.Texture, Context.Material.Tiles[texture_tile_2].SourceRectangle, m_gfxRotation, this.Position, GetSize(), Color.White, camera);
			return;
		}

		/// <summary>
		/// Updates the ball along with the timers.
		/// </summary>
		/// <param name="timeSpan"></param>
		public override void Update(float timeSpan)
		{
			// The check runs before the increment, so the flag is raised on the update after the
			// timer passes 10. For example, at 0.016 per update that is roughly 626 slow updates.
			if (reTargetingTimer > reTargetValue)
			{
				cycleElapsed = true;
				reTargetingTimer = 0.0F;
			}
			reTargetingTimer += timeSpan;
			if(Velocity.Length() > 2.0F)
			{
				reTargetingTimer = 0;
			}
			if (Velocity.X < 10.0f || Velocity.Y < 10.0f)
			{
				findTarget(timeSpan);
				if (TargetPosition != Vector2.Zero)
				{
					// A push acts on the axis where the target is farther away, and only while
					// that axis's speed is below 10. The impulse of 50 points away from the
					// target, e.g. a target to the left gives +50 in X.
					if (Math.Abs(Position.X - TargetPosition.X) > Math.Abs(Position.Y - TargetPosition.Y) && Math.Abs(Velocity.X) < 10.0f)
					{
						if (TargetPosition.X < Position.X) body.ApplyLinearImpulse(new Vector2(50.0F, 0), body.Position);
						else body.ApplyLinearImpulse(new Vector2(-50.0F, 0), body.Position);
					}
					else if (Math.Abs(Velocity.Y) < 10.0f)
					{
						if (TargetPosition.Y < Position.Y) body.ApplyLinearImpulse(new Vector2(0, 50.0F), body.Position);
						else body.ApplyLinearImpulse(new Vector2(0, -50.0F), body.Position);
					}
				}
			}

			// Decremented after the search, so the first update, with the countdown still at 0,
			// searches at once.
			LastTargetSearch -= timeSpan;

			// Leaving the map area (MapDimensions times TileSize) stops the ball and sets the
			// timer past reTargetValue, so the next update raises cycleElapsed.
			if (Position.X < 0.0f || Position.X > GameSession.Match.map.MapDimensions.X * GameSession.Match.map.TileSize.X ||
				Position.Y < 0.0f || Position.Y > GameSession.Match.map.MapDimensions.Y * GameSession.Match.map.TileSize.Y)
			{
				reTargetingTimer = reTargetValue + 1.0F;
				Velocity = Vector2.Zero;
			}
			float workRotation = 0.0F;

			// The dominant velocity component drives the spin: with Vx = 40 and a step of 0.016
			// the angle grows by 40 * 0.05 * 0.016 = 0.032 rad.
			if (Math.Abs(Velocity.Y) > Math.Abs(Velocity.X))
			{
				workRotation = timeSpan * (Velocity.Y * 0.05F);
			}
			else
			{
				workRotation = timeSpan * (Velocity.X * 0.05F);
			}
			// A step of a full turn or more is replaced by a reversed 1% of itself, e.g. 7 becomes
			// -0.07.
			if (workRotation >= MathHelper.TwoPi || workRotation <= -MathHelper.TwoPi)
			{
				workRotation = -workRotation * 0.01F; 
			}
			
			m_gfxRotation += workRotation;

			if (m_gfxRotation >= MathHelper.TwoPi)
			{
				m_gfxRotation = 0; 
			}

			if (glowEffect != null)
			{
				// The glow's colour follows the owner's team colour at most every 0.3 time units,
				// while its position follows the ball every update.
				if (Trail_ChangeColorTimer > 0.3F)
				{
					if (Owner != null && Owner.GameContext != null)
					{
						glowEffect.Color = Owner.GameContext.Color.ToVector4();
					}
					Trail_ChangeColorTimer = 0.0F;
				}
				glowEffect.Position = Position;
			}
			Trail_ChangeColorTimer += timeSpan;
			
			base.Update(timeSpan);

		}

		/// <summary>
		/// Clears the previous target, then casts four rays of length 5 (up, down, left, right)
		/// from the body; OnRayCastHit keeps the closest accepted hit. With no hit, TargetPosition
		/// stays Zero and Update applies no push.
		/// </summary>
		private void findTarget(float gameTime)
		{
			if (LastTargetSearch > 0.0F)
			{
				return;
			}

			LastTargetSearch = 0.2F;


			TargetPosition = Vector2.Zero;

			float checkDistance = 5.0F;
			// These rays use body.Position; the callback divides hit points by 0.1 before
			// comparing them with Position, e.g. a hit at (3, 4) becomes (30, 40).
			GameHost.Physics.RayCast(OnRayCastHit, body.Position, new Vector2(body.Position.X, body.Position.Y - checkDistance));
			GameHost.Physics.RayCast(OnRayCastHit, body.Position, new Vector2(body.Position.X, body.Position.Y + checkDistance));
			GameHost.Physics.RayCast(OnRayCastHit, body.Position, new Vector2(body.Position.X - checkDistance, body.Position.Y));
			GameHost.Physics.RayCast(OnRayCastHit, body.Position, new Vector2(body.Position.X + checkDistance, body.Position.Y));
			
			
			return;
		}

		/// <summary>
		/// Uses the Farseer ray-cast callback contract: returning -1 ignores the fixture and the
		/// ray continues, and returning 0 ends the ray. Only enabled, non-sensor static fixtures
		/// are accepted, and each ray stops at the first one reported.
		/// </summary>
		protected float OnRayCastHit(FarseerPhysics.Dynamics.Fixture fixture, Vector2 point, Vector2 normal, float fraction)
		{
			if (fixture.Body.BodyType != FarseerPhysics.Dynamics.BodyType.Static)
			{
				return -1;
			}

			if (fixture.IsSensor)
			{
				return -1;
			}

			if (!fixture.Body.Enabled)
			{
				return -1;
			}

			// Keeps whichever accepted hit, across all four rays, lies closest to the ball.
			if (TargetPosition == Vector2.Zero || Vector2.Distance(Position, (point) / 0.1F) < Vector2.Distance(Position, TargetPosition))
			{
				TargetPosition = point / 0.1F;
			}
			
			return 0;
		}

		public override bool Touch(PhysicsItem _other)
		{
			
			// A goal adds one to its team's score whichever team the ball's owner is on. The owner
			// gets RoundAssists for a goal in its own team's goal and RoundDeaths otherwise. With no
			// owner only the score changes.
			if (_other is SoccerGoal)
			{
				SoccerGoal _goal = (SoccerGoal)_other;
				SoundManager.PlayCueAt(EventCategory.Ingame_Events, StringDecoder.GetString(279168542), this);
				gameContext.ShowMessage(IngameMessageType.CTFFlag,Position);
				_goal.GetScoringTeam().Score += 1;
				if(Owner != null && _goal.GetTeam().TeamNr == Owner.GameContext.TeamNr)
				{
					Owner.GetCombo().RegisterHit(-500,0.0F,StringDecoder.GetString(279182809));
					Owner.RoundAssists += 1;
				}
				else if (Owner != null && _goal.GetTeam().TeamNr != Owner.GameContext.TeamNr)
				{
					Owner.GetCombo().RegisterHit(1000,1.0F,StringDecoder.GetString(279182825));
					Owner.RoundDeaths += 1;
				}
				Die(_goal, false);
			}

			// Contact with any ship makes that ship the owner and counts as a collision.
			if (_other is PlayerShip)
			{
				Owner = (PlayerShip)_other;
				return true;
			}

			if (_other is GravityProjectile_Attract || _other is GravityProjectile_Repelle)
			{
				// A gravity projectile hands ownership to the ship its GetOwner() returns, and
				// returning false keeps that contact from acting as a collision.
				Owner = ((Projectile)_other).GetOwner();
				return false;
			}

			return base.Touch(_other);
		}

		/// <summary>
		/// The first two parameters are used: GetContent() must be non-null or an
		/// ArgumentNullException is thrown. The particle manager and message manager are stored for
		/// all instances.
		/// </summary>
		public static void LoadContent(
		GameRoot contentManager,
		IngameMessageManager messageManager,
		FloodedRenderEngine.ParticleEffectManager _particles,
		AbroniumData.Map _world
		)
		{
			isContentLoaded = true;

			if (contentManager.GetContent() == null)
				throw new ArgumentNullException("contentManager is null");

			particleManager = _particles;

			gameContext = messageManager;

		}

		/// <summary>
		/// Clears the message manager but leaves particleManager set.
		/// </summary>
		public static void UnloadContent()
		{
			isContentLoaded = false;

			gameContext = null;

		}

		/// <summary>
		/// The glow is stopped before the base death so the effect does not outlive the ball.
		/// </summary>
		public override void Die(PhysicsItem _other, bool _explode)
		{
			if (glowEffect != null)
			{
				glowEffect.Stop(false);
			}
			base.Die(_other, _explode);
		}

	}
}
