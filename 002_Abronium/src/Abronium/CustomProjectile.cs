/*
 * A projectile whose speed, lifetime, size, mass, damage, impact force and hit flags come from its
 * spawner's settings. Both SetUp overloads call base and then SetupProperties. Initialize starts a
 * fire sound, an attached effect and a trailing emitter, and it can run again when CustomWeapon
 * reuses a pooled projectile after Reset. Update spins the sprite and carries the emitter along.
 * Touch filters hits within a group and applies blast-radius scoring to ships. Die emits impact
 * particles, possibly a shock wave and fragments, then releases the sound and effects.
 */
using System;
using System.Text;
using FloodedRenderEngine;
using FloodedRenderEngine.Particles;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine.ExtensionMethods;
using Microsoft.Xna.Framework.Storage;

using GameTypes;
using AbroniumData;


namespace Abronium
{
	public sealed class CustomProjectile : Projectile
    {
		private Color col = Color.White;
		private int tile;
        
        public static ParticleEffectManager ParticleManager;

		protected ParticleEffect Effect;
		protected PersonalParticleEmittor Emitter;

		private Boolean hasEmittor;
        private Single numRotation;
        private Single rotTimer;
        protected Cue Sound;

        /// <summary>
        /// -1 means ungrouped. Projectiles that share any other value ignore each other in Touch.
        /// </summary>
        public Int32 GroupId = -1;

		public CustomProjectile() : base() { }

		protected static Boolean isProjectileLoaded = false;
		public static Boolean IsContentLoaded() { return isProjectileLoaded; }
		public static void SetContentLoaded(Boolean value) { isProjectileLoaded = value; }
        
		public override void SetUp(ProjectileSpawner data, PlayerShip owner, Vector2 direction)
		{
			base.SetUp(data, owner, direction);

            //calculate properties
			SetupProperties(data, direction);
		}

		public override void SetUp(ProjectileSpawner data, PlayerShip owner, Vector2 direction, Boolean needUpdate)
		{
			base.SetUp(data, owner, direction, needUpdate);
			
			SetupProperties(data, direction);
		}
		
		public override PhysicsItem NewInstance() {
		    return new CustomProjectile();
		}
		
        /// <summary>
        /// Keys 0, 1, 2 and 28–31 are read without presence checks, and each value is unboxed to
        /// the exact type it was stored as.
        /// </summary>
        private void SetupProperties(ProjectileSpawner data, Vector2 direction) 
        {
			Speed = (Int32)data.settings[0];
			Velocity = Speed * direction;
			MaxLifetime = (Int32)Settings.settings[27];
			Lifetime = MaxLifetime;
			// Sizes are stored in tenths, so 25 gives 2.5. Height falls back to width when key 56
			// is absent.
			size.X = (Int32)data.settings[2] * 0.1f;
			
			if (data.settings.ContainsKey(56)) {
				size.Y = (Int32)data.settings[56] * 0.1f;
			} else {
				size.Y = size.X;
			}
		    
			SetMass((Single)data.settings[1]);
			Damage2 = (Int32)data.settings[28];
			ImpactForce = (Int32)data.settings[29];
			HitsOwner = (Boolean)data.settings[30];
			IgnoresTeam = (Boolean)data.settings[31];
		    
			if (Settings.settings.ContainsKey(20))
				BlastRadius = (Single)data.settings[20];
		    
			if (Settings.settings.ContainsKey(55))
		    	GroupId = (Int32)(data.settings[55]);
		    
			if (Settings.settings.ContainsKey(24))
				col = (Color)data.settings[24];
		    
			if (Settings.settings.ContainsKey(26))
				numRotation = (Single)data.settings[26];
		    
			// -1 leaves Render drawing nothing.
			tile = -1;
			if (Settings.tileIndexMap.ContainsKey(3))
			    tile = Settings.tileIndexMap[3];

			// Cleared on every setup, and Initialize sets it again when key 33 is configured.
			hasEmittor = false;
		}
		
		public override void Reset(Vector2 newdir) {
			base.Reset(newdir);
		}

		public override void Initialize()
		{
			// Sound, effect and emitter start only when the projectile is not yet initialized. The
			// base initialization, the owner collision exclusion and the damping run on every
			// call.
			if (!IsInitialized) {
				if (Settings.settings.ContainsKey(14)) {
					Sound = SoundManager.GetCue2(EventCategory.Weapons_action, (String)Settings.settings[14]);
					if (Sound != null) {
						Sound.Play();
					}
				}
			    
				if (Settings.settings.ContainsKey(32) && ParticleManager != null) {
					// The key 76 value is negated before it is passed as the spawn offset.
					Single offsetMod = 0f;
					if (Settings.settings.ContainsKey(76))
						offsetMod = (Single)Settings.settings[76];
					if (Settings.settings.ContainsKey(24)) {
						Effect = ParticleManager.SpawnEffect((Int32)Settings.settings[32], 
						                                             (SceneItem)this, col, -offsetMod);
					} else {
						Effect = ParticleManager.SpawnEffect((Int32)Settings.settings[32], (SceneItem)this, -offsetMod);
					}
				}
			    
				if (Settings.settings.ContainsKey(33) && ParticleManager != null)
				{
					hasEmittor = true;
					// An emitter kept from an earlier life is resumed instead of recreated,
					// because Die only stops it.
					if (Emitter == null) {
						Emitter = new PersonalParticleEmittor((Single)(Int32)Settings.settings[34], 
						                                              ParticleManager.GetParticleSystem((Int32)Settings.settings[33]), 
						                                              Position, Velocity, false);
					} else {
						Emitter.Resume();
					}
				}
			}
		    
			base.Initialize();
		    
			// The projectile never collides with its owner's fixture, so Owner must be set before
			// Initialize.
			fixture.CollisionFilter.IgnoreCollisionWith(Owner.GetFixture());
		    
			// Projectiles faster than 100 get no linear damping.
			if (Speed > 100f)
			    SetLinearDamping(0f);
		}

        public override void Update(Single elapsed)
        {
            // A positive spin rate accumulates the draw angle: rate 2 over 0.5 s adds 1. Otherwise
            // the angle follows the physics rotation.
            if (numRotation > 0f) {
                rotTimer += elapsed * numRotation;
            } else {
                rotTimer = GetRotationInternal();
            }

			// hasEmittor is true only when Initialize has created or resumed Emitter in this life.
			if (hasEmittor) {
				Emitter.Position = Position;
				Emitter.Velocity = Velocity;
				Emitter.Update(elapsed);
			}
		    
			base.Update(elapsed);
        }
		public override void Render(Single elapsed, SpriteBatch spriteBatch, Camera camera)
		{
			if (Settings.Material != null && tile >= 0) {
				base.Draw(elapsed, spriteBatch, Settings.Material.Texture, 
					new Nullable<Rectangle>(Settings.Material.Tiles[tile].SourceRectangle), rotTimer, Position, GetSize(), col, camera);
			}
		}

        public override Boolean Touch(PhysicsItem other)
        {
            // A pooled projectile that is not initialized takes part in no contact.
            if (!IsInitialized) {
            	return false;
            }

			if (other is CustomProjectile) {
				if (GroupId != -1 && ((CustomProjectile)other).GroupId == GroupId) {
					return false;
				}
			}
			
			// Blast-radius projectiles pass through power-ups and spare their owner unless
			// HitsOwner is set. They set the ship's ghostTimer to the radius value.
			if (BlastRadius > 0f) {
				if (other is PowerUp) {
					return false;
				}
				
				if (other is PlayerShip) {
					if (other == Owner && !HitsOwner) {
						return false;
                    }
					
					((PlayerShip)other).ghostTimer = BlastRadius;
					// Spawn-protected ships get the ghost timer but no score change.
					if (!((PlayerShip)other).IsSpawnProtected()) {
						((PlayerShip)other).GetCombo().RegisterHit(-30, 0f, StringDecoder.GetString(279172369));
			    
						// The victim always loses 30. In a team match a teammate hit, unless
						// IgnoresTeam is set, also costs the owner 30 and returns true without
						// base handling. Any other hit gives the owner 100.
						if (!IgnoresTeam && AbroniumData.Map.currentTeamMatch && ((PlayerShip)other).GameContext.TeamIndex == Owner.GameContext.TeamIndex) {
							Owner.GetCombo().RegisterHit(-30, 0f, StringDecoder.GetString(279172389));
							return true;
						}
						Owner.GetCombo().RegisterHit(100, 0.5f, String.Empty);
					}
                }
			}
		    
		    return base.Touch(other);
		}

        public override void Die(PhysicsItem other, Boolean silent)
        {
            // An uninitialized projectile releases nothing. A non-silent death also needs
            // ParticleManager for the particles, the shock wave, the fragments and the death
            // sound.
            if (IsInitialized) {
				if (!silent && ParticleManager != null) {
				    if (Settings.settings.ContainsKey(58)) {
				    	ParticleSystem dieEmittor = ParticleManager.GetParticleSystem((Int32)Settings.settings[58]);
						// When running slowly each burst is cut to 70% and truncated, so 10
						// becomes 7 and 3 becomes 2.
						Int32 particleCnt = (Int32)Settings.settings[60];
						if (GameProgress.isRunningSlowly)
							particleCnt = (Int32)(particleCnt*0.7);
				    	
				        // Every particle starts at the death point with a tenth of the
				        // projectile's velocity.
				        for (Int32 i = 0; i < particleCnt; i++) {
							dieEmittor.AddParticle(new Vector3(Position, 0f), new Vector3(Velocity * 0.1f, 0f));
						}
				    }
				    
				    if (Settings.settings.ContainsKey(57)) {
				    	ParticleSystem hitEmittor = ParticleManager.GetParticleSystem((Int32)Settings.settings[57]);
						Int32 particleCnt = (Int32)Settings.settings[59];
						if (GameProgress.isRunningSlowly)
							particleCnt = (Int32)(particleCnt*0.7);
						
				    	for (Int32 i = 0; i < particleCnt; i++) {
							hitEmittor.AddParticle(new Vector3(Position, 0f), new Vector3(Velocity * 0.1f, 0f));
						}
				    }
					
				    if (Settings.settings.ContainsKey(77)) {
				    	ParticleSystem hitEmittor = ParticleManager.GetParticleSystem((Int32)Settings.settings[77]);
						Int32 particleCnt = (Int32)Settings.settings[78];
						if (GameProgress.isRunningSlowly)
							particleCnt = (Int32)(particleCnt*0.7);
						
				        for (Int32 i = 0; i < particleCnt; i++) {
							hitEmittor.AddParticle(new Vector3(Position, 0f), new Vector3(Velocity * 0.1f, 0f));
						}
				    }
				    
					//don't make effect when optimized
					if (!GameProgress.isRunningSlowly && Damage2 > 50f && ImpactForce > 20f)
					{
						//shock
						PlayerShip.ShockWaveLayer.ShockWaves.Add(new AShockWave(0f, Position, ImpactForce * 0.5f, 4f));
						
					    // The fragment count is ImpactForce × 0.07, truncated, so force 30 gives 2
					    // and force 21 gives 1. Each fragment moves opposite the projectile and is
					    // tied to the hit item's fixture, or to the owner's fixture when there is
					    // none.
					    for (Int32 i = 0; i < (Int32)(ImpactForce * 0.07f); i++) {
					        if (other != null) {
					        	GameSession.Match.projectileStore.Spawn(Position, Velocity * -1f, other.GetFixture());
					        } else if (Owner != null) {
								GameSession.Match.projectileStore.Spawn(Position, Velocity * -1f, Owner.GetFixture());
							}
					    }
					}

					if (Settings.settings.ContainsKey(35)) {
						SoundManager.PlayCueAt(EventCategory.Weapons_action, (String)Settings.settings[35], this);
					}
				}
				
				// The fire sound is stopped and disposed on every death of an initialized
				// projectile, silent or not.
				if (Sound != null) {
					Sound.Stop(AudioStopOptions.Immediate);
					Sound.Dispose();
					Sound = null;
				}
			    
				if (Effect != null) {
					Effect.Stop(false);
					Effect = null;
				}
			    
				// The emitter is stopped but kept, so Initialize can resume it when the projectile
				// is reused.
				if (Emitter != null) {
					Emitter.Stop();
				}

            }
			
            base.Die(other, silent);
        }
		
		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) 
		{
			// The flag is set before the content check, so it reads true even if the check throws.
			isProjectileLoaded = true;
			
		    if (root.GetContent() == null)
		        throw new ArgumentNullException(StringDecoder.GetString(279174098));
		    
			ParticleManager = particles;
		}
		
		public static void UnloadContent() {
			isProjectileLoaded = false;
			ParticleManager = null;
		}
	}
}
