/*
 * Simulates and renders one player-controlled ship on top of a Farseer physics body. Initialize
 * and RespawnAt set up weapons from faction settings; Update turns input into steering, boosting,
 * aiming and firing, then regeneration, dying and respawn, camera and effects. UpdateEffects
 * handles charge, linking, rumble, fading, size and ghost timers, and swaps between three prebuilt
 * physics bodies as the size changes. DrawIndicators runs between updates and clears and
 * recomputes the enemy and objective angles, which the next Update reads for auto-aim and the
 * turret. Static members hold the shared material, particle and shock-wave layers, and the
 * skin-index helpers that walk TeamColors.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Abronium;

/// <summary>
/// Most visible state changes go through setters that set IsDirty only when the value really
/// changes. Update must run after Initialize, because it uses TrailEmitter, weapons and
/// spinningShips[shipIndex] without checks.
/// </summary>
public sealed class PlayerShip : PhysicsItem
{
	/// <summary>
	/// Each size has its own prebuilt body and fixture, and SetSizeState swaps them in. Normal is
	/// the body the base class creates.
	/// </summary>
	private enum ShipSize
	{
		Small,
		Normal,
		Large
	}

	/// <summary>
	/// Aliases for the map types that DrawIndicators, Touch, Explode and Update compare against.
	/// SurvivalMode is the one that drives the respawn countdown.
	/// </summary>
	private const AbroniumData.MapTypes CaptureMode = AbroniumData.MapTypes.CTF;
	private const AbroniumData.MapTypes RaceMode = AbroniumData.MapTypes.RACE;
	private const AbroniumData.MapTypes RaceVariantMode = AbroniumData.MapTypes.LAPRACE;
	private const AbroniumData.MapTypes ChaseMode = AbroniumData.MapTypes.CHASE;
	private const AbroniumData.MapTypes AssaultMode = AbroniumData.MapTypes.FB;
	private const AbroniumData.MapTypes FetchMode = AbroniumData.MapTypes.FETCH;
	private const AbroniumData.MapTypes SurvivalMode = AbroniumData.MapTypes.DM;
	private const AbroniumData.MapTypes PurifyMode = AbroniumData.MapTypes.CLAIM;
	private const AbroniumData.MapTypes PurifyTeamMode = AbroniumData.MapTypes.RECLAIM;
	private const AbroniumData.MapTypes HuntMode = AbroniumData.MapTypes.CHECKPOINTFREE;
	private const AbroniumData.MapTypes ChaseVariantMode = AbroniumData.MapTypes.FLEE;
	private const AbroniumData.MapTypes FetchVariantMode = AbroniumData.MapTypes.COLLECT;

	/// <summary>
	/// Blending arguments passed to DrawingManager.DrawOnLayer and to the flash overlay in Draw.
	/// </summary>
	private const DrawingBlendingType LayerBlending = (DrawingBlendingType)2;
	private const DrawingBlendingType FlashBlending = (DrawingBlendingType)3;

	/// <summary>
	/// When GameProgress.difficulty equals this, DrawIndicators draws a small red marker at
	/// input.Spare.
	/// </summary>
	private const GameProgress.GameDifficulty AssistedDifficulty = GameProgress.GameDifficulty.Gamepad;
	/// <summary>
	/// DeathText is the entry Explode adds to FloatingTexts. NearbyBody is what Behavior emits when
	/// a fetch ball is within 300 units.
	/// </summary>
	private const OuterFixture DeathText = (OuterFixture)3;
	private const OuterBody NearbyBody = (OuterBody)0;

	/// <summary>
	/// Multiplies thrust for acceleration. It starts at baseSpeedFactor; Grow halves it, Shrink
	/// raises it by 1.4, and RestoreSize or the end of slowTimer set it back.
	/// </summary>
	private float speedFactor;
	private float drag;
	/// <summary>
	/// Zero means no target. DrawIndicators sets it to the heading of the closest enemy within 300
	/// units, and Update snaps aimAngle to it while the aim stick is idle.
	/// </summary>
	private float enemyAimAngle;
	/// <summary>
	/// Zero means no objective. DrawIndicators sets it for a nearby objective or a locked power-up,
	/// and Update uses it for turretAngle.
	/// </summary>
	private float objectiveAimAngle;
	/// <summary>
	/// baseMaxSpeed times baseSpeedFactor, so 1400 at factor 1. It is the per-axis velocity clamp
	/// and the SpeedCap while boosting.
	/// </summary>
	private float maxSpeed;
	/// <summary>
	/// Moves toward SpeedCap in Update (up at 4000 per second, down at 1000 per second) and sets
	/// how hard the stick accelerates the ship.
	/// </summary>
	private float thrust;
	/// <summary>
	/// 500 in normal flight. Update raises it to maxSpeed while boosting and sets it back to 500
	/// only if it still equals maxSpeed.
	/// </summary>
	public float SpeedCap;

	/// <summary>
	/// Spritesheet holding all ship tiles
	/// </summary>
	private static Material material;
	/// <summary>
	/// Indices into material.Tiles, filled by SetShipIndex. Body, shadow and ghost depend on
	/// shipIndex; the others are shared by every ship.
	/// </summary>
	private int bodyTile;
	private int shadowTile;
	private int colorTile;
	private int ghostTile;
	private int shieldTile;
	private int shieldFlashTile;
	private int arrowTile;
	private int arrowShadowTile;
	private int pointerTile;
	private int cloakTile;
	private int respawnTile;

	/// <summary>
	/// Shared by every ship and used without null checks in Initialize, RespawnAt and
	/// UpdateEffects, so it must be assigned before any ship initializes.
	/// </summary>
	public static ParticleEffectManager ParticleManager;
	/// <summary>
	/// Explode adds a shock wave here at the ship's position.
	/// </summary>
	public static ShockWaveEffect ShockWaveLayer;

	public FloatingTextManager FloatingTexts;
	public ParticleEmitter Behavior;

	protected ParticleEffect ThrustEffect;
	protected ParticleEffect ShieldEffect;
	protected ParticleEffect AuxEffect;
	protected PersonalParticleEmittor TrailEmitter;

	/// <summary>
	/// The partner in a link. Both ships point at each other, and isLinkLeader tells which one
	/// steers: the leader steers and the other aims.
	/// </summary>
	private PlayerShip linkedShip;
	public int ChargeDirection;
	public float ChargeLevel;
	private bool isLinked;
	private bool isLinkLeader;
	public int Kills;
	public float ReturnProgress;
	public bool IsRespawning;
	private bool isFinished;
	public int FetchScore;
	public int ObjectViewPortIndex;
	public int TargetScore;
	public bool IsHidden;
	/// <summary>
	/// Counts down in Update while positive. When it runs out, FinishTime is set to a large
	/// TimeSpan built from 99s.
	/// </summary>
	private float timeRemaining;
	/// <summary>
	/// Counts toward TargetScore in UpdateScore. SetDisplayedScore mirrors it into Label.
	/// </summary>
	private int displayedScore;
	private ComboCounter combo;
	public int TotalScore;
	public int PendingScore;
	public int AccumulatedScore;
	public int PendingPoints;
	public int RoundPoints;
	public int RoundKills;
	public int RoundDeaths;
	public int RoundAssists;
	/// <summary>
	/// Team record this ship belongs to. Its TeamIndex is 1-based, because DrawIndicators subtracts
	/// 1 to index objectives.
	/// </summary>
	public AbroniumData.Team GameContext;
	public PlayerIndex ControllerSlot;
	public byte TeamSlot;
	public int SquadId;
	public bool IsDisabled;
	public bool VibrationEnabled;
	private float shield;
	/// <summary>
	/// Damage sets this to 2 and Update decreases it every frame without a floor. Draw shows the
	/// shield flash only while it is positive.
	/// </summary>
	public int invulnerableFrames;
	public float FlashAlpha;
	public float ShieldAlpha;
	public bool IsDying;
	private WeaponSelection weapons;
	private Abronium.RopeGun ropeGun;
	private Camera shipCamera;
	public float BoostTarget;
	public float BoostValue;
	/// <summary>
	/// Seconds before health regeneration resumes. DelayHealthRegen sets it to 2.
	/// </summary>
	private float healthRegenDelay;
	/// <summary>
	/// Seconds before shield regeneration resumes. Damage sets it to 4.5.
	/// </summary>
	private float shieldRegenDelay;
	/// <summary>
	/// Seconds of protection left. While it is positive, Damage ignores all hits and Draw uses the
	/// flash shield tile.
	/// </summary>
	private float spawnProtection;
	/// <summary>
	/// Seconds of camera shake left. Explode sets it to 2.
	/// </summary>
	private float shakeTimer;
	private PhysicsItem lastAttacker;
	private AbroniumData.MapObject carriedObject;
	private Fixture smallFixture;
	private Fixture normalFixture;
	private Fixture largeFixture;
	private Body smallBody;
	private Body normalBody;
	private Body largeBody;
	/// <summary>
	/// input is the current frame's controls. A true latch flag means the button has been released
	/// since it last fired, which gives one action per press.
	/// </summary>
	private InputState2 input;
	private InputState2 inputLatch;
	public Vector2 MoveInput;
	private AbroniumData.LightSource light;
	/// <summary>
	/// True when SetShipIndex ran before the material was loaded. Update and Initialize then retry
	/// the tile lookup.
	/// </summary>
	private bool tilesPending;
	private float shieldRotation;
	private float aimAngle;
	private float turretAngle;
	private float spinAngle;
	private float heading;
	private float zoomCooldown;
	/// <summary>
	/// DrawIndicators clears it and sets it when a pointer target is close. While it is set, Update
	/// keeps the turret on objectiveAimAngle.
	/// </summary>
	private bool hasPointer;
	/// <summary>
	/// Runs in a 4-second cycle that shapes pulse; see the end of Update.
	/// </summary>
	private float pulseTimer;
	public float hitFlashTimer;
	private bool isLinking;
	public float linkCooldown;
	public float slowTimer;
	public float tractorTimer;
	public float shrinkTimer;
	public float growTimer;
	public float ghostTimer;
	/// <summary>
	/// Vibration strengths on a 0–100 scale. UpdateEffects decays them and divides by 100 for
	/// GamePad.SetVibration.
	/// </summary>
	private float rumbleLeft;
	private float rumbleRight;
	private float baseSpeedFactor = 1f;
	private float baseDrag = 0.1f;
	/// <summary>
	/// Survival-mode countdown in seconds before a dead ship is taken out. Explode and
	/// ResetRespawnTimer set it back to 20.
	/// </summary>
	private float respawnTimer = 20f;
	private float elapsedTime = 1f;
	private float baseMaxSpeed = 1400f;
	private float minEngineScale = 0.5f;
	public TimeSpan FinishTime = default(TimeSpan);
	public List<TimeSpan> LapTimes = new List<TimeSpan>();
	/// <summary>
	/// -1 before any checkpoint. It is passed as-is to GetNextRacePoint.
	/// </summary>
	public int NextRacePoint = -1;
	public string Label = StringDecoder.GetString(279173841);
	/// <summary>
	/// Set by every changing setter and by several timers so readers can tell the ship's visible
	/// state changed. Nothing in this class clears it.
	/// </summary>
	public bool IsDirty = true;
	/// <summary>
	/// Projectiles owned by this ship. Update advances the initialized ones, and Explode and Die
	/// kill and clear all of them.
	/// </summary>
	private BatchRemovalCollection<Abronium.Projectile> projectiles = new BatchRemovalCollection<Abronium.Projectile>();
	private float health = 100f;
	private Color trailColor = Color.White;
	private Color teamColor = Color.White;
	private float alpha = 1f;
	/// <summary>
	/// Starts at Normal because Initialize keeps the base body as normalBody and that body is
	/// active.
	/// </summary>
	private ShipSize sizeState = ShipSize.Normal;
	/// <summary>
	/// -1 means no ship model chosen yet. Initialize falls back to index 5.
	/// </summary>
	private int shipIndex = -1;
	/// <summary>
	/// Pointer animation value from 0 to 1. DrawPointer scales and fades pointers with it.
	/// </summary>
	private float pulse = 1f;

	#region Constructors - Initialzation
	/// <summary>
	/// Sets size and mass before Initialize builds the physics body. All latches start true so the
	/// first press of each button counts.
	/// </summary>
	public PlayerShip()
	{
		base.SetLargestDimension(34f);
		SetMass(51f);
		shipCamera = new Camera();
		combo = new ComboCounter();
		SpeedCap = 500f;
		isSelected = true;
		Layer = 5;
		inputLatch.Next = true;
		inputLatch.Previous = true;
		inputLatch.Action = true;
		inputLatch.Fire = true;
	}
	#endregion

	protected static bool isLoaded = false;

	// Ships whose body spins with the velocity
	private static bool[] spinningShips = new bool[] { true, true, false, true, true, true, true, false, false };

	/// <summary>
	/// Eighteen colours. Skin indices 0–17 in GetNextSkinIndex and GetPreviousSkinIndex are bounded
	/// by this length.
	/// </summary>
	public static readonly Color[] TeamColors = new Color[]
	{
		Color.Lime,
		Color.CornflowerBlue,
		Color.Fuchsia,
		Color.Red,
		Color.LightSeaGreen,
		Color.RosyBrown,
		Color.Gold,
		Color.ForestGreen,
		Color.LightSteelBlue,
		Color.LightPink,
		Color.Lavender,
		Color.OrangeRed,
		Color.Plum,
		Color.Tan,
		Color.YellowGreen,
		Color.Violet,
		Color.Aqua,
		Color.Salmon,
	};

	public static bool IsContentLoaded()
	{
		return isLoaded;
	}

	public static void SetContentLoaded(bool value)
	{
		isLoaded = value;
	}

	public float GetRespawnTimer()
	{
		return respawnTimer;
	}

	public void SetRespawnTimer(float value)
	{
		respawnTimer = value;
	}

	public float GetEnemyAngle()
	{
		return enemyAimAngle;
	}

	public void SetEnemyAngle(float value)
	{
		enemyAimAngle = value;
	}

	public float GetObjectiveAngle()
	{
		return objectiveAimAngle;
	}

	public void SetObjectiveAngle(float value)
	{
		objectiveAimAngle = value;
	}

	public PlayerShip GetLinkedShip()
	{
		return linkedShip;
	}

	public int GetChargeDirection()
	{
		return ChargeDirection;
	}

	/// <summary>
	/// Comparing first means per-frame writes of an unchanged value don't mark the ship dirty. The
	/// other flag setters below follow the same rule.
	/// </summary>
	public void SetChargeDirection(int value)
	{
		if (value != ChargeDirection)
		{
			ChargeDirection = value;
			IsDirty = true;
		}
	}

	public float GetChargeLevel()
	{
		return ChargeLevel;
	}

	public void SetChargeLevel(float value)
	{
		if (value != ChargeLevel)
		{
			ChargeLevel = value;
			IsDirty = true;
		}
	}

	public bool IsLinked()
	{
		return isLinked;
	}

	public bool GetIsRespawning()
	{
		return IsRespawning;
	}

	public void SetIsRespawning(bool value)
	{
		if (value != IsRespawning)
		{
			IsRespawning = value;
			IsDirty = true;
		}
	}

	public bool GetIsFinished()
	{
		return isFinished;
	}

	public void SetIsFinished(bool value)
	{
		if (value != isFinished)
		{
			isFinished = value;
			IsDirty = true;
		}
	}

	public float GetTimeRemaining()
	{
		return timeRemaining;
	}

	public void SetTimeRemaining(float value)
	{
		if (value != timeRemaining)
		{
			timeRemaining = value;
			IsDirty = true;
		}
	}

	public int GetDisplayedScore()
	{
		return displayedScore;
	}

	/// <summary>
	/// Label is rebuilt from the number, so the score text always matches displayedScore.
	/// </summary>
	public void SetDisplayedScore(int value)
	{
		if (value != displayedScore)
		{
			displayedScore = value;
			Label = displayedScore.ToString();
			IsDirty = true;
		}
	}

	public ComboCounter GetCombo()
	{
		return combo;
	}

	public void SetCombo(ComboCounter value)
	{
		combo = value;
	}

	public float GetShield()
	{
		return shield;
	}

	public void SetShield(float value)
	{
		if (value != shield)
		{
			shield = value;
			IsDirty = true;
		}
	}

	public WeaponSelection GetWeapons()
	{
		return weapons;
	}

	/// <summary>
	/// A null selection is rejected here. ResetForMatch writes null to the field directly without
	/// going through this setter.
	/// </summary>
	public void SetWeapons(WeaponSelection value)
	{
		if (value == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279174141));
		}
		weapons = value;
	}

	public Abronium.RopeGun GetRopeGun()
	{
		return ropeGun;
	}

	public Camera GetCamera()
	{
		return shipCamera;
	}

	public BatchRemovalCollection<Abronium.Projectile> GetProjectiles()
	{
		return projectiles;
	}

	public float GetHealth()
	{
		return health;
	}

	/// <summary>
	/// Negative values are clamped to 0 before comparing: health 0 set to -5 gives 0, so nothing
	/// changes and IsDirty stays as it was.
	/// </summary>
	public void SetHealth(float value)
	{
		if (value != health)
		{
			float newValue = System.Math.Max(0f, value);
			if (health != newValue)
			{
				health = newValue;
				IsDirty = true;
			}
		}
	}

	public bool IsSpawnProtected()
	{
		return spawnProtection > 0f;
	}

	/// <summary>
	/// Protection lasts 4 seconds, the same as after Initialize and RespawnAt.
	/// </summary>
	public void SetSpawnProtected(bool value)
	{
		if (value)
		{
			spawnProtection = 4f;
			return;
		}
		spawnProtection = 0f;
	}

	public Color GetTeamColor()
	{
		return teamColor;
	}

	public void SetTeamColor(Color value)
	{
		teamColor = value;
	}

	public float GetAlpha()
	{
		return alpha;
	}

	public void SetAlpha(float value)
	{
		alpha = value;
	}

	public PhysicsItem GetLastAttacker()
	{
		return lastAttacker;
	}

	public void SetCarriedObject(AbroniumData.MapObject value)
	{
		carriedObject = value;
	}

	public InputState2 GetInput()
	{
		return input;
	}

	public void SetInput(InputState2 value)
	{
		input = value;
	}

	/// <summary>
	/// Returns the same field as GetInput.
	/// </summary>
	public InputState2 GetCurrentInput()
	{
		return input;
	}

	public void SetLight(AbroniumData.LightSource value)
	{
		light = value;
	}

	public int GetShipIndex()
	{
		return shipIndex;
	}

	/// <summary>
	/// Setting the current value again does nothing, so Update and Initialize set shipIndex to -1
	/// first when they need to force the tile lookup to run again.
	/// </summary>
	public void SetShipIndex(int value)
	{
		if (value != shipIndex)
		{
			// The 0–8 range matches the nine entries of spinningShips.
			if (value < 0 || value >= 9)
			{
				throw new ArgumentOutOfRangeException(StringDecoder.GetString(279174141));
			}
			shipIndex = value;
			if (material != null)
			{
				// Ship tiles are looked up by a name prefix followed by the index, plus suffixes
				// for the ghost and shadow variants. The remaining tiles are fixed names.
				bodyTile = material.GetTileByName(StringDecoder.GetString(279174129) + shipIndex.ToString()).TileIndex;
				ghostTile = material.GetTileByName(StringDecoder.GetString(279174129) + shipIndex.ToString() + StringDecoder.GetString(279174021)).TileIndex;
				shadowTile = material.GetTileByName(StringDecoder.GetString(279174129) + shipIndex.ToString() + StringDecoder.GetString(279174042)).TileIndex;
				colorTile = material.GetTileByName(StringDecoder.GetString(279174060)).TileIndex;
				shieldTile = material.GetTileByName(StringDecoder.GetString(279174071)).TileIndex;
				shieldFlashTile = material.GetTileByName(StringDecoder.GetString(279173957)).TileIndex;
				arrowTile = material.GetTileByName(StringDecoder.GetString(279173998)).TileIndex;
				pointerTile = material.GetTileByName(StringDecoder.GetString(279174004)).TileIndex;
				arrowShadowTile = material.GetTileByName(StringDecoder.GetString(279173913)).TileIndex;
				cloakTile = material.GetTileByName(StringDecoder.GetString(279173944)).TileIndex;
				// A missing respawn tile is ignored, and respawnTile keeps its previous value (0
				// on a fresh ship).
				try
				{
					respawnTile = material.GetTileByName(StringDecoder.GetString(279173828)).TileIndex;
				}
				catch
				{
				}
				tilesPending = false;
				return;
			}
			// The material is not loaded yet, pick the tiles on the next update
			tilesPending = true;
		}
	}

	public float GetAimAngle()
	{
		return aimAngle;
	}

	public void SetAimAngle(float value)
	{
		aimAngle = value;
	}

	public float GetTurretAngle()
	{
		return turretAngle;
	}

	public void SetTurretAngle(float value)
	{
		turretAngle = value;
	}

	/// <summary>
	/// Returns null, so this type can't be created through the base class's instance factory.
	/// </summary>
	public override PhysicsItem NewInstance()
	{
		return null;
	}

	/// <summary>
	/// The block guarded by IsInitialized runs once per lifetime. The physics setup after it runs
	/// on every call.
	/// </summary>
	public override void Initialize()
	{
		if (!IsInitialized)
		{
			// Config entry 10 is used as an index into the two GameProgress arrays, which supply
			// the base speed factor and the drag.
			int speedLevel = (int)GameHost.Config[10].SettingValue;
			baseSpeedFactor = GameProgress.cameraZoomLevels[speedLevel];
			baseDrag = GameProgress.cameraZoomOffsets[speedLevel];
			speedFactor = baseSpeedFactor;
			drag = baseDrag;
			input = InputState2.GetIdle();
			heading = 0f;
			Velocity = Vector2.Zero;
			SetShield(100f);
			shieldRegenDelay = 0f;
			healthRegenDelay = 0f;
			shakeTimer = 0f;
			base.SetLargestDimension(34f);
			SpeedCap = 500f;
			thrust = 500f;
			maxSpeed = baseMaxSpeed * baseSpeedFactor;
			alpha = 1f;
			BoostTarget = 0f;
			FlashAlpha = 0f;
			ShieldAlpha = 0f;
			growTimer = 0f;
			ghostTimer = 0f;
			tractorTimer = 0f;
			rumbleLeft = 0f;
			rumbleRight = 0f;
			slowTimer = 0f;
			shrinkTimer = 0f;
			linkCooldown = 4f;
			NextRacePoint = -1;
			IsHidden = false;
			spawnProtection = 4f;

			// Faction setting 48 names the spawner for the starting weapons. Without it, the ship
			// gets an empty ConnectedWeapons selection.
			if (GameSession.Match.localFaction.settings.ContainsKey(48))
			{
				int weaponId = (int)GameSession.Match.localFaction.settings[48];
				ProjectileSpawner spawner = GameSession.Match.factions[weaponId];
				weapons = new WeaponSelection(spawner.CreateConnectedWeapons(this), this);
			}
			else
			{
				weapons = new WeaponSelection(new Abronium.ConnectedWeapons(null, null), this);
			}

			// Setting 49 names the rope-gun spawner. Without it, ropeGun stays null, and Update
			// and DrawIndicators skip it.
			if (GameSession.Match.localFaction.settings.ContainsKey(49))
			{
				int ropeId = (int)GameSession.Match.localFaction.settings[49];
				ProjectileSpawner ropeSpawner = GameSession.Match.factions[ropeId];
				ropeGun = (Abronium.RopeGun)ropeSpawner.CreateEntity(Position, this);
			}

			SetIsRespawning(false);
			Kills = 0;
			ReturnProgress = 0f;
			SoundManager.PlayCueAt(EventCategory.Ingame_Events, StringDecoder.GetString(279173865), this);
			// The thrust effect starts at minEngineScale. Update then lets it change by at most
			// 0.02 per frame.
			ThrustEffect = ParticleManager.SpawnEffect(0, this, teamColor);
			ThrustEffect.Scale = minEngineScale;
			TrailEmitter = new PersonalParticleEmittor(50f, ParticleManager.GetParticleSystem(0), Position, Velocity, true);
			linkedShip = null;
			SetChargeDirection(0);
			SetChargeLevel(0f);
			isLinked = false;
			isLinkLeader = false;
			isLinking = false;

			if (combo == null)
			{
				combo = new ComboCounter();
			}
			else
			{
				combo.ResetCombo();
			}
			combo.hasPlaced = false;

			shipCamera.Zoom = new Vector2(0.1f);
			Layer = 5;

			// Choosing a model here means Update never indexes spinningShips with -1.
			if (shipIndex < 0)
			{
				SetShipIndex(5);
			}
			else if (tilesPending)
			{
				int index = shipIndex;
				shipIndex = -1;
				SetShipIndex(index);
			}
		}

		// Everything below runs whether or not the first-run block did. ellipseSegments is set
		// before base.Initialize builds the default body.
		ellipseSegments = 7;
		base.Initialize();
		base.SetFixedRotation(true);
		base.SetCollisionCategories(GameProgress.obstacleCategory);
		base.SetCollisionGroup(0);
		base.SetLinearDamping(0f);
		base.SetBodyType(BodyType.Dynamic);

		// Prepare a small and a large body to swap in when the ship changes its size
		normalFixture = fixture;
		smallFixture = FixtureFactory.CreateEllipse(GameHost.Physics, 1.5f, 1.5f, ellipseSegments, 1f);
		largeFixture = FixtureFactory.CreateEllipse(GameHost.Physics, 9.5f, 9.5f, ellipseSegments, 1f);
		normalBody = body;
		smallBody = smallFixture.Body;
		largeBody = largeFixture.Body;
		smallFixture.Shape.Density = largeFixture.Shape.Density = normalFixture.Shape.Density;
		smallBody.ResetMassData();
		largeBody.ResetMassData();
		smallBody.FixedRotation = largeBody.FixedRotation = normalBody.FixedRotation;
		smallBody.UserData = largeBody.UserData = normalBody.UserData;
		smallBody.BodyType = largeBody.BodyType = normalBody.BodyType;
		smallBody.Enabled = largeBody.Enabled = false;
		smallFixture.CollisionFilter.CollisionCategories = largeFixture.CollisionFilter.CollisionCategories = normalFixture.CollisionFilter.CollisionCategories;
		smallFixture.CollisionFilter.CollisionGroup = largeFixture.CollisionFilter.CollisionGroup = normalFixture.CollisionFilter.CollisionGroup;
		smallFixture.UserData = largeFixture.UserData = normalFixture.UserData;
		smallBody.LinearDamping = largeBody.LinearDamping = normalBody.LinearDamping;
		// The three fixtures of this ship ignore one another, so a swapped-in body never collides
		// with the bodies it replaces.
		normalFixture.CollisionFilter.IgnoreCollisionWith(smallFixture);
		normalFixture.CollisionFilter.IgnoreCollisionWith(largeFixture);
		smallFixture.CollisionFilter.IgnoreCollisionWith(largeFixture);
		sizeState = ShipSize.Normal;
	}

	/// <summary>
	/// Turns the ship into a drifting wreck rather than removing it. IsDying stays set until
	/// RespawnAt clears it.
	/// </summary>
	public void Explode()
	{
		IsDying = true;
		SoundManager.PlayCueAt(EventCategory.Ingame_Events, StringDecoder.GetString(279173872), this);

		if (ThrustEffect != null)
		{
			ThrustEffect.Stop(false);
			ThrustEffect = null;
		}

		shrinkTimer = 0f;
		FlashAlpha = 1f;

		if (ParticleManager != null)
		{
			ParticleManager.SpawnEffect(2, Position, teamColor);
		}

		// Ten debris projectiles are spawned only when the game is not running slowly.
		if (!GameProgress.isRunningSlowly)
		{
			for (int i = 0; i < 10; i++)
			{
				GameSession.Match.projectileStore.Spawn(Position, Velocity * 0.1f, fixture);
			}
		}

		// The magnet and rope links die only when a magnet exists.
		if (ropeGun != null && ropeGun.GetMagnet() != null)
		{
			ropeGun.GetMagnet().Die(null, true);
			foreach (PhysicsItem link in ropeGun.GetLinks())
			{
				link.Die(null, true);
			}
		}

		// The selection is emptied and given a placeholder with no weapons, so later weapon calls
		// still have something to act on.
		weapons.Clear();
		weapons.SelectedWeapon = new Abronium.ConnectedWeapons(null, null);

		for (int i = 0; i < projectiles.Count; i++)
		{
			projectiles[i].Die(null, true);
		}
		projectiles.Clear();

		// The carried object's Powerup is cast to ChaseObj. It is released only while this ship is
		// its chase target.
		if (carriedObject != null && ((Abronium.ChaseObj)carriedObject.Powerup).chaseTarget == this)
		{
			((Abronium.ChaseObj)carriedObject.Powerup).SetOwner((PlayerShip)null);
			((Abronium.ChaseObj)carriedObject.Powerup).chaseTarget = null;
		}

		shakeTimer = 2f;
		respawnTimer = 20f;
		ShockWaveLayer.ShockWaves.Add(new AShockWave(0f, Position));

		// With LastStanding, each death spends one lap as a life. Once none are left, the ship is
		// marked as respawning and the dying branch in Update stops waiting for a base.
		if (MatchRules.LastStanding)
		{
			if (MatchRules.GetLaps() > 0)
			{
				MatchRules.SetLaps(System.Math.Max(0, MatchRules.GetLaps() - 1));
			}
			else
			{
				SetIsRespawning(true);
			}
		}

		// In survival mode, the death text is skipped once the quota is no more than PendingPoints
		// + 1.
		if (FloatingTexts != null && !GetIsRespawning() && !IsDisabled)
		{
			if (GameSession.Match.map.MapType != SurvivalMode || MatchRules.GetQuota() > PendingPoints + 1)
			{
				FloatingTexts.AddDefault(DeathText);
			}
		}

		// A leader tears down the link through its own Unlink. A non-leader asks its partner to do
		// it. Both sides then get their flags, charge and collision groups reset.
		if (isLinked || isLinking)
		{
			if (isLinkLeader)
			{
				Unlink();
			}
			if (linkedShip != null)
			{
				if (!isLinkLeader)
				{
					linkedShip.Unlink();
				}
				linkedShip.isLinked = false;
				linkedShip.isLinking = false;
				linkedShip.ChargeDirection = 0;
				linkedShip.SetChargeLevel(0f);
				linkedShip.isLinkLeader = false;
			}
			isLinking = false;
			SetChargeDirection(0);
			SetChargeLevel(0f);
			isLinked = false;
			isLinkLeader = false;
			isLinking = false;
			if (linkedShip != null)
			{
				linkedShip.fixture.CollisionFilter.CollisionGroup = 0;
			}
			fixture.CollisionFilter.CollisionGroup = 0;
			linkedShip = null;
		}

		IsDirty = true;
	}

	/// <summary>
	/// Brings the ship back to life at the given base position.
	/// </summary>
	public void RespawnAt(Vector2 basePosition)
	{
		if (!GetIsRespawning())
		{
			SetShield(100f);
			int weaponId;
			ProjectileSpawner spawner;
			if (GameSession.Match.localFaction.settings.ContainsKey(48))
			{
				weaponId = (int)GameSession.Match.localFaction.settings[48];
				spawner = GameSession.Match.factions[weaponId];
				weapons = new WeaponSelection(spawner.CreateConnectedWeapons(this), this);
			}
			else
			{
				weapons = new WeaponSelection(new Abronium.ConnectedWeapons(null, null), this);
			}
			spawnProtection = 4f;
			ThrustEffect = ParticleManager.SpawnEffect(0, this, teamColor);
			ThrustEffect.Scale = minEngineScale;
			IsDying = false;
			ParticleSystem system = ParticleManager.GetParticleSystem(19);
			for (int i = 0; i < 100; i++)
			{
				system.AddParticle(new Vector3(basePosition, 0f), Vector3.Zero);
			}
		}
	}

	/// <summary>
	/// The step size is per call, not per second. With displayed 0 and target 1000, one call adds
	/// 2, then 5 (gap still over 200), then 10 (gap still over 400), giving 17.
	/// </summary>
	public void UpdateScore(float elapsed)
	{
		if (combo != null)
		{
			combo.UpdateCombo(this, elapsed);
		}
		if (displayedScore == TargetScore)
		{
			return;
		}
		// Count the displayed score towards the real one, faster when far away
		if (displayedScore < TargetScore)
		{
			SetDisplayedScore(System.Math.Min(TargetScore, displayedScore + 2));
		}
		if (displayedScore < TargetScore && TargetScore - displayedScore > 200)
		{
			SetDisplayedScore(System.Math.Min(TargetScore, displayedScore + 5));
		}
		if (displayedScore < TargetScore && TargetScore - displayedScore > 400)
		{
			SetDisplayedScore(System.Math.Min(TargetScore, displayedScore + 10));
		}
		// Counting down uses a fixed step of 2 whatever the gap.
		if (displayedScore > TargetScore)
		{
			SetDisplayedScore(System.Math.Max(TargetScore, displayedScore - 2));
		}
	}

	/// <summary>
	/// The order matters: input and timers, then dying and respawn, boost, steering, aiming and
	/// firing, regeneration, weapons, camera, effects, and finally base.Update, which sees the
	/// velocity computed here.
	/// </summary>
	public override void Update(float elapsed)
	{
		MoveInput = input.Move;
		// A NaN rotation from the physics side is reset to 0 before any angle maths uses it.
		if (float.IsNaN(GetRotationInternal()))
		{
			base.SetRotationInternal(0f);
		}

		// Retries the tile lookup deferred by SetShipIndex once the material has been loaded.
		if (tilesPending)
		{
			int index = shipIndex;
			shipIndex = -1;
			SetShipIndex(index);
		}

		invulnerableFrames--;

		// Heading 0 gives forward (0,-1), which points up on a screen where Y grows downward.
		// right is forward turned 90° clockwise, so it is (1,0) at heading 0.
		Vector2 forward = new Vector2((float)System.Math.Sin((double)heading), -(float)System.Math.Cos((double)heading));
		Vector2 right = new Vector2(-forward.Y, forward.X);

		if (input.Special)
		{
			hitFlashTimer = 3f;
		}

		if (FloatingTexts != null)
		{
			FloatingTexts.UpdateEntries(elapsed);
		}

		if (Behavior != null)
		{
			Behavior.Update(elapsed);
		}

		if (timeRemaining > 0f)
		{
			SetTimeRemaining(GetTimeRemaining() - elapsed);
			if (timeRemaining <= 0f)
			{
				FinishTime = new TimeSpan(0, 99, 99, 99, 99);
				if (GameHost.Config[2].SettingValue > 0)
				{
					GameContext.Time = new TimeSpan(0, 99, 99, 99, 99);
				}
			}
		}

		elapsedTime += elapsed;
		UpdateScore(elapsed);

		// A wreck moving slower than 20 units per second respawns at the first energy base whose
		// centre lies within that base's half extent. Vector2.Zero also means no base was found.
		if (IsDying && !GetIsRespawning())
		{
			// Respawn when the wreck drifts slowly over a base
			if (Velocity.Length() < 20f)
			{
				Vector2 basePosition = Vector2.Zero;
				for (int i = 0; i < GameSession.Match.energies.Count; i++)
				{
					if (Vector2.Distance(GameSession.Match.energies[i].Position, Position) < GameSession.Match.energies[i].GetHalfExtent())
					{
						basePosition = GameSession.Match.energies[i].Position;
						break;
					}
				}
				if (basePosition != Vector2.Zero)
				{
					RespawnAt(basePosition);
				}
			}

			// The countdown clamps at 0 and fires once, because marking the ship as respawning
			// leaves this branch. Kills reset, and the combo gets a -1000 entry.
			if (IsDying && AbroniumData.Map.currentGameMode == SurvivalMode)
			{
				respawnTimer = System.Math.Max(respawnTimer - elapsed, 0f);
				if (respawnTimer == 0f)
				{
					SetIsRespawning(true);
					Kills = 0;
					combo.RegisterHit(-1000, 0f, StringDecoder.GetString(279173791));
				}
			}
		}
		else if (IsRespawning)
		{
			if (ReturnProgress < 1f)
			{
				IsDirty = true;
			}
			ReturnProgress = System.Math.Min(1f, ReturnProgress + elapsed);
		}

		// Wraps back to 0 once it passes 2π.
		shieldRotation += elapsed;
		if (shieldRotation >= 6.2831855f)
		{
			shieldRotation = 0f;
		}

		// Boost
		if (input.Sprint && BoostTarget > 0f && input.Move.LengthSquared() > 0f)
		{
			TrailEmitter.Position = Position;
			TrailEmitter.Velocity = Velocity;
			TrailEmitter.Resume();
			SpeedCap = maxSpeed;
			if (inputLatch.Sprint)
			{
				inputLatch.Sprint = false;
				SoundManager.PlayCueAt(EventCategory.Ingame_Pickups, StringDecoder.GetString(279173807), this);
			}
			// Drains 100 per second while thrust is still more than 100 below maxSpeed, then 25
			// per second. From 100 at the slower rate, that is 4 seconds.
			if (thrust < maxSpeed - 100f)
			{
				BoostTarget = System.Math.Max(0f, BoostTarget - 100f * elapsed);
			}
			else
			{
				BoostTarget = System.Math.Max(0f, BoostTarget - 25f * elapsed);
			}
		}
		else
		{
			// SpeedCap is reset only if it still holds the boost value, so any other cap is left
			// alone.
			if (SpeedCap == maxSpeed)
			{
				SpeedCap = 500f;
			}
			TrailEmitter.Stop();
			if (!input.Sprint)
			{
				inputLatch.Sprint = true;
			}
		}

		if (TrailEmitter != null)
		{
			TrailEmitter.Update(elapsed);
		}

		// BoostValue follows BoostTarget, falling at 200 per second and rising at 100 per second.
		// A drop from 100 to 0 takes 0.5 s.
		if (BoostValue != BoostTarget)
		{
			if (BoostValue > BoostTarget)
			{
				BoostValue = System.Math.Max(BoostTarget, BoostValue - elapsed * 100f * 2f);
			}
			else
			{
				BoostValue = System.Math.Min(BoostTarget, BoostValue + elapsed * 100f);
			}
			IsDirty = true;
		}

		// Steering
		if (!isLinked || isLinked && isLinkLeader)
		{
			// Stick Y points up while screen Y points down, so it is flipped in place in input
			// before use.
			input.Move.Y = input.Move.Y * -1f;
			if (input.Move.Length() > 0f)
			{
				Vector2 direction = Vector2.Normalize(input.Move);
				// acos of the dot product gives the angle between stick and nose, and the sign of
				// the dot with right picks the turn side. Turning is limited to 6 rad per second,
				// which is 0.1 rad per frame at 60 fps.
				float turn = (float)System.Math.Acos((double)Vector2.Dot(direction, forward));
				float side = Vector2.Dot(direction, right) > 0f ? 1f : -1f;
				if (turn > 0.001f)
				{
					heading += System.Math.Min(turn, side * elapsed * 6f);
				}

				// Acceleration is min(thrust·speedFactor, maxSpeed) times the stick. At thrust
				// 500, factor 1 and a full stick, that is 500 per second squared. Ghost mode uses
				// 100 instead of thrust.
				if (ghostTimer == 0f)
				{
					Velocity = new Vector2(
						Velocity.X + input.Move.X * (elapsed * System.Math.Min(thrust * speedFactor, maxSpeed)),
						Velocity.Y + input.Move.Y * (elapsed * System.Math.Min(thrust * speedFactor, maxSpeed)));
				}
				else
				{
					Velocity = new Vector2(
						Velocity.X + input.Move.X * (elapsed * System.Math.Min(100f * speedFactor, maxSpeed)),
						Velocity.Y + input.Move.Y * (elapsed * System.Math.Min(100f * speedFactor, maxSpeed)));
				}

				// Cap upper limit of the velocity
				if (System.Math.Abs(Velocity.X) > maxSpeed || System.Math.Abs(Velocity.Y) > maxSpeed)
				{
					Velocity = new Vector2(
						MathHelper.Clamp(Velocity.X, -maxSpeed, maxSpeed),
						MathHelper.Clamp(Velocity.Y, -maxSpeed, maxSpeed));
				}

				// Above 400 units per second, left rumble is speed/50, for example 12 at 600.
				// SetRumble keeps the larger of old and new.
				if (Velocity.Length() > 400f)
				{
					SetRumble(Velocity.Length() / 50f, 0f);
				}
			}

			// Drag removes a fraction elapsed·(drag + DefaultMargin) of the velocity each frame.
			// Ghost mode leaves out the margin. Below 2 units per second with no input, the ship
			// stops completely.
			if (Velocity.Length() > 0f)
			{
				if (ghostTimer == 0f)
				{
					Velocity = new Vector2(
						Velocity.X - Velocity.X * (elapsed * (drag + PhysicsItem.DefaultMargin)),
						Velocity.Y - Velocity.Y * (elapsed * (drag + PhysicsItem.DefaultMargin)));
				}
				else
				{
					Velocity = new Vector2(
						Velocity.X - Velocity.X * (elapsed * (drag + 0f)),
						Velocity.Y - Velocity.Y * (elapsed * (drag + 0f)));
				}

				if (Velocity.Length() <= 2f && input.Move.Length() == 0f)
				{
					Velocity = Vector2.Zero;
				}
			}

			// The spin comes from the larger velocity axis times 0.05. A step of at least a full
			// turn is reversed and scaled to 1%. spinAngle resets to 0 at 2π but has no lower
			// wrap.
			if (spinningShips[shipIndex])
			{
				float spin = 0f;
				if (System.Math.Abs(Velocity.Y) > System.Math.Abs(Velocity.X))
				{
					spin = elapsed * (Velocity.Y * 0.05f);
				}
				else
				{
					spin = elapsed * (Velocity.X * 0.05f);
				}

				if (spin >= 6.2831855f || spin <= -6.2831855f)
				{
					spin = -spin * 0.01f;
				}

				spinAngle += spin;
				if (spinAngle >= 6.2831855f)
				{
					spinAngle = 0f;
				}
			}
		}

		// Aiming and firing
		if (!isLinked || isLinked && !isLinkLeader)
		{
			input.Aim.Y = input.Aim.Y * -1f;
			// Dead zone: LengthSquared over 0.25 means stick length over 0.5. Aim turns at up to
			// 16 rad per second and is clamped so it doesn't pass the stick direction on either
			// side.
			if (input.Aim.LengthSquared() > 0.25f)
			{
				Vector2 aimForward = new Vector2((float)System.Math.Sin((double)aimAngle), -(float)System.Math.Cos((double)aimAngle));
				Vector2 aimRight = new Vector2(-aimForward.Y, aimForward.X);
				Vector2 aimDirection = Vector2.Normalize(input.Aim);
				float aimTurn = (float)System.Math.Acos((double)Vector2.Dot(aimDirection, aimForward));
				float aimSide = Vector2.Dot(aimDirection, aimRight) > 0f ? 1f : -1f;
				if (aimTurn > 0.001f)
				{
					if (aimSide < 0f)
					{
						aimAngle += System.Math.Max(-aimTurn, aimSide * elapsed * 16f);
					}
					else
					{
						aimAngle += System.Math.Min(aimTurn, aimSide * elapsed * 16f);
					}
				}
			}
			else if (enemyAimAngle != 0f)
			{
				aimAngle = enemyAimAngle;
			}

			// Fire starts and Action stops the weapons. Both are ignored while the rope gun is
			// held.
			if (input.Fire)
			{
				if (ropeGun == null || !ropeGun.IsHeld())
				{
					weapons.StartFiring();
				}
			}

			if (input.Action)
			{
				if (ropeGun == null || !ropeGun.IsHeld())
				{
					weapons.StopFiring();
				}
			}

			// On a linked non-leader, this ship's health is written into the leader's growTimer
			// every frame, which keeps the leader growing in UpdateEffects.
			if (isLinked)
			{
				linkedShip.growTimer = health;
			}

			if (!isLinked)
			{
				// The turret follows aimAngle when there is no objective angle or the stick is
				// pushed past 0.1, no pointer target is close, and the ship is not disabled
				// (unless there is no objective). Otherwise it locks to the objective.
				if ((objectiveAimAngle == 0f || input.Aim.Length() > 0.1f) && !hasPointer && (!IsDisabled || objectiveAimAngle == 0f))
				{
					turretAngle = aimAngle;
				}
				else if (objectiveAimAngle != 0f)
				{
					turretAngle = objectiveAimAngle;
				}

				if (ropeGun != null && input.Use && !IsDying)
				{
					ropeGun.Fire();
				}
			}
		}

		// The leader fires while linked. Fire and Action write opposite values into aimAngle
		// before starting the weapons.
		if (isLinked && isLinkLeader)
		{
			if (input.Fire)
			{
				Vector2 side = new Vector2(-forward.Y, forward.X);
				Vector2 along = forward;
				float sign = Vector2.Dot(along, side) > 0f ? 1f : -1f;
				aimAngle = sign;
				weapons.StartFiring();
			}
			else if (input.Action)
			{
				Vector2 side = new Vector2(-forward.Y, forward.X);
				Vector2 along = forward;
				float sign = Vector2.Dot(along, side) > 0f ? 1f : -1f;
				aimAngle = -sign;
				weapons.StartFiring();
			}
		}

		// Weapon cycling works on edges: each press of Previous or Next moves one step, and the
		// latch resets only on release.
		if (!isLinked)
		{
			if (input.Previous)
			{
				if (inputLatch.Previous)
				{
					weapons.SelectPrevious();
					inputLatch.Previous = false;
				}
			}
			else
			{
				inputLatch.Previous = true;
			}

			if (input.Next)
			{
				if (inputLatch.Next)
				{
					weapons.SelectNext();
					inputLatch.Next = false;
				}
			}
			else
			{
				inputLatch.Next = true;
			}

			// thrust approaches SpeedCap with no clamp. From 500 to a boost cap of 1400 takes
			// 900/4000 = 0.225 s.
			if (thrust != SpeedCap)
			{
				if (SpeedCap > thrust)
				{
					thrust += elapsed * 4000f;
				}
				else if (SpeedCap < thrust)
				{
					thrust -= elapsed * 1000f;
				}
			}
		}

		// Shield and health regeneration
		if (shieldRegenDelay > 0f && !IsDying)
		{
			shieldRegenDelay = System.Math.Max(shieldRegenDelay - elapsed, 0f);
		}
		if (shieldRegenDelay <= 0f && !IsDying && shield < 100f)
		{
			SetShield(System.Math.Min(100f, shield + 50f * elapsed));
		}
		if (healthRegenDelay > 0f && !IsDying)
		{
			healthRegenDelay = System.Math.Max(healthRegenDelay - elapsed, 0f);
		}
		if (healthRegenDelay <= 0f && !IsDying && !isLinked && health < 100f)
		{
			SetHealth(System.Math.Min(100f, health + 10f * elapsed));
		}

		// The hit flash fades out in 0.5 s. ShieldAlpha rises at 2 per second only while ghosted
		// and falls otherwise.
		if (FlashAlpha > 0f && !IsDying)
		{
			FlashAlpha = System.Math.Max(0f, FlashAlpha - elapsed * 2f);
		}

		if (ShieldAlpha < 1f && !IsDying && ghostTimer > 0f)
		{
			ShieldAlpha = System.Math.Min(1f, ShieldAlpha + elapsed * 2f);
		}
		else if (ShieldAlpha > 0f)
		{
			ShieldAlpha = System.Math.Max(0f, ShieldAlpha - elapsed * 2f);
		}

		if (weapons != null)
		{
			weapons.Update(elapsed);
		}

		if (ropeGun != null)
		{
			ropeGun.Update(elapsed);
		}

		if (spawnProtection > 0f)
		{
			spawnProtection = System.Math.Max(spawnProtection - elapsed, 0f);
		}

		// Only initialized projectiles are advanced.
		for (int i = 0; i < projectiles.Count; i++)
		{
			Abronium.Projectile projectile = projectiles[i];
			if (projectile.IsInitialized)
			{
				projectile.Update(elapsed);
			}
		}

		// Camera follows the ship and zooms with its speed
		if (!MapController.isEnabled)
		{
			((SceneItem)shipCamera).Position = Position;

			if (shakeTimer > 0f)
			{
				((SceneItem)shipCamera).Position = new Vector2(
					((SceneItem)shipCamera).Position.X + AbroniumData.RandomMath.RandomBetween(-5f, 5f),
					((SceneItem)shipCamera).Position.Y + AbroniumData.RandomMath.RandomBetween(-5f, 5f));

				shakeTimer -= elapsed;
			}

			// Zoom-out (0.8) above 600 and zoom-in (1.3) below 150 take effect only after 3 s away
			// from the middle band, or when that target is already active. In the middle band,
			// zoom returns to base and the 3 s cooldown restarts.
			if (Velocity.Length() > 600f)
			{
				if (zoomCooldown < 0f || shipCamera.ZoomTarget == shipCamera.BaseZoom * 0.8f)
				{
					shipCamera.ZoomTarget = shipCamera.BaseZoom * 0.8f;
				}
			}
			else if (Velocity.Length() < 150f)
			{
				if (zoomCooldown < 0f || shipCamera.ZoomTarget == shipCamera.BaseZoom * 1.3f)
				{
					shipCamera.ZoomTarget = shipCamera.BaseZoom * 1.3f;
				}
			}
			else
			{
				shipCamera.ZoomTarget = shipCamera.BaseZoom;
				zoomCooldown = 3f;
			}

			zoomCooldown -= elapsed;
		}
		else
		{
			zoomCooldown = 3f;
		}

		if (light != null)
		{
			light.MapPosition = Position;
		}

		// Effects run before the thrust scale below, so size changes made this frame are already
		// in GetHalfExtent.
		UpdateEffects(elapsed);

		if (ParticleManager != null && ThrustEffect != null)
		{
			// The base scale is halfExtent/34 (1 at normal size, ×1.7 when linked). It is
			// multiplied by speed·0.003·scale clamped to 0.5–1, then limited to ±0.02 of the
			// current scale. At speed 200 the target is 0.6, so a scale of 0.5 moves to 0.52.
			float scale = GetHalfExtent() / 34f;
			if (isLinked)
			{
				scale *= 1.7f;
			}
			scale = MathHelper.Clamp(scale * MathHelper.Clamp(System.Math.Abs(Velocity.Length()) * 0.003f * scale, minEngineScale, 1f), ThrustEffect.Scale - 0.02f, ThrustEffect.Scale + 0.02f);

			ThrustEffect.Scale = scale;

			Vector4 color = teamColor.ToVector4();
			color.W = alpha;
			ThrustEffect.Color = color;

			if (alpha < 0.4f)
			{
				ThrustEffect.UseUglyFixToMyShipAlpha = true;
			}
			else
			{
				ThrustEffect.UseUglyFixToMyShipAlpha = false;
			}
		}

		// Pulse of the pointers
		pulseTimer += elapsed * 1f;
		if (pulseTimer > 4f)
		{
			pulseTimer = 0f;
			pulse = 0f;
		}

		if (pulseTimer < 1f)
		{
			pulse = System.Math.Min(1f, pulse + elapsed * 2f);
			if (pulse == 1f && pulseTimer < 0.6f)
			{
				pulse = 0f;
			}
		}
		else
		{
			pulse = 1f;
		}

		base.Update(elapsed);
	}

	/// <summary>
	/// Resets every control to idle without replacing the input value. Spare is not touched.
	/// </summary>
	public void ClearInput()
	{
		input.Move = Vector2.Zero;
		input.Aim = Vector2.Zero;
		input.Special = false;
		input.Sprint = false;
		input.Fire = false;
		input.Action = false;
		input.Previous = false;
		input.Next = false;
		input.Confirm = false;
		input.Tool = false;
		input.Use = false;
	}

	/// <summary>
	/// Nothing is drawn until Load has set the material. Other players' views skip the ship when it
	/// is off-screen, and the ship's own view always draws it.
	/// </summary>
	public void Draw(float elapsed, SpriteBatch spriteBatch, Camera camera, bool ownView)
	{
		if (material == null)
		{
			return;
		}

		float rotation = heading;
		Vector2 drawPosition = Position;

		if (!ownView && !camera.OnScreen(drawPosition, GetSize()))
		{
			return;
		}

		float drawAlpha = alpha;

		// While cloaked, the owner still sees the ship at an alpha of at least 0.4, while others
		// see the faded alpha.
		if (tractorTimer > 0f)
		{
			if (ownView)
			{
				drawAlpha = System.Math.Max(alpha, 0.4f);
			}
		}

		Vector2 bodySize = GetSize() * 0.8f;

		if (spinningShips[shipIndex])
		{
			rotation = spinAngle;
		}

		// Shadow
		drawPosition = new Vector2(Position.X - 10f, Position.Y + 20f);
		base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[shadowTile].SourceRectangle, rotation, drawPosition, bodySize, Color.White * drawAlpha, camera);

		drawPosition = Position;

		if (ghostTimer > 0f)
		{
			base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[ghostTile].SourceRectangle, rotation, drawPosition, bodySize, Color.White * drawAlpha, camera);
		}
		else
		{
			base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[bodyTile].SourceRectangle, rotation, drawPosition, bodySize, Color.White * drawAlpha, camera);
		}

		// A team-tinted overlay drawn at the same size and rotation as the body.
		base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[colorTile].SourceRectangle, rotation, drawPosition, bodySize, teamColor * drawAlpha, camera);

		// Shield opacity scales with shield/100 times 0.9, so a half-full shield draws at 45%. The
		// flash tile replaces the normal one while spawn protection lasts.
		if (shield > 0f)
		{
			rotation = shieldRotation;

			if (spawnProtection > 0f)
			{
				base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[shieldFlashTile].SourceRectangle, rotation, drawPosition, GetSize(), teamColor * (0.9f * drawAlpha * (shield / 100f)), camera);
			}
			else
			{
				base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[shieldTile].SourceRectangle, rotation, drawPosition, GetSize(), teamColor * (0.9f * drawAlpha * (shield / 100f)), camera);
			}

			// Hit flash drawn with FlashBlending for the frames after Damage.
			if (invulnerableFrames > 0)
			{
				base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[shieldFlashTile].SourceRectangle, rotation, drawPosition, GetSize(), teamColor, FlashBlending, camera);
			}
		}

		// Cloak icon drawn only in the owner's view, on layer 3, offset up and to the right. The
		// layer is restored afterwards.
		if (tractorTimer > 0f)
		{
			if (ownView)
			{
				drawPosition = new Vector2(Position.X + 20f, Position.Y - 20f);

				int oldLayer = Layer;
				Layer = 3;

				bodySize = new Vector2(20f);
				base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[cloakTile].SourceRectangle, 0f, drawPosition, bodySize, Color.White, camera);

				Layer = oldLayer;
			}
		}
	}

	/// <summary>
	/// Draws the weapons and the pointers towards the objectives of the current match.
	/// </summary>
	public void DrawIndicators(SpriteBatch spriteBatch, float elapsed, Camera camera, AbroniumData.MapObject[][] objectives, int playerSlot, SpriteFont font, BitmapFont hudFont, bool teamGame, bool hideReturn)
	{
		hasPointer = false;

		if (weapons != null)
		{
			weapons.Draw(elapsed, spriteBatch, camera);
		}

		if (ropeGun != null && !IsDying)
		{
			ropeGun.DrawWeapon(elapsed, spriteBatch, camera);
		}

		if (GameProgress.difficulty == AssistedDifficulty)
		{
			Vector2 target = input.Spare;
			DrawingManager.DrawOnLayer(new DrawRequest(material.Texture, target, true, material.Tiles[shieldFlashTile].SourceRectangle, 0f, new Vector2(0.2f), new Vector2(0.5f), true, Color.Red, false, false, (SpriteFont)null), 2, LayerBlending);
		}

		SetObjectiveAngle(0f);
		SetEnemyAngle(0f);

		// While dying or flashing, only the pointer to the closest base and the respawn icon are
		// shown, faded with FlashAlpha. In survival mode the countdown is shown in whole seconds.
		if (IsDying || FlashAlpha > 0f)
		{
			if (!IsRespawning && !hideReturn)
			{
				Vector2 start = Position;
				Vector2 end = GameSession.Match.map.GetClosestBase(Position);

				DrawPointer(elapsed, spriteBatch, camera, start, end, true, false, Color.White * FlashAlpha);

				Vector2 zoom = shipCamera.BaseZoom;
				Rectangle source = material.Tiles[respawnTile].SourceRectangle;
				Vector2 iconPosition = new Vector2(shipCamera.ScreenCenter.X + source.Width * zoom.X * 0.8f, shipCamera.ScreenCenter.Y - source.Height * zoom.X * 0.8f);

				DrawingManager.DrawOnLayer(new DrawRequest(material.Texture, iconPosition, true, source, 0f, zoom, new Vector2(0.5f), true, Color.White * FlashAlpha, false, false, (SpriteFont)null), 1, LayerBlending);

				if (GameSession.Match.map.MapType == SurvivalMode)
				{
					iconPosition.X = iconPosition.X + 10f * zoom.X;
					iconPosition.Y = iconPosition.Y - 15f * zoom.Y;

					string text = NumberText.ToCachedText((int)respawnTimer);

					Vector2 origin = font.MeasureString(text) * 0.5f;

					DrawingManager.DrawOnLayer(new DrawRequest(font, text, iconPosition, origin, false, true, 0f, zoom * 0.8f, Color.White * FlashAlpha), 1, LayerBlending);
				}
			}
		}
		else
		{
			// Objectives are indexed [team index - 1][0] for a team's flag and [1] for its base.
			// The pointer leads to the flag of the team from GetNextTeamA until this ship's magnet
			// holds that flag, and then to its own base.
			if (GameSession.Match.map.MapType == CaptureMode)
			{
				if (GetRopeGun().GetMagnet() == null || GetRopeGun().GetMagnet().GetAttached() == null || (object)(Abronium.CTFFlag)objectives[GameSession.Match.teams.GetNextTeamA(GameContext).TeamIndex - 1][0].Powerup != GetRopeGun().GetMagnet().GetAttached())
				{
					if (objectives[GameSession.Match.teams.GetNextTeamA(GameContext).TeamIndex - 1][0].Powerup != null)
					{
						Vector2 start = Position;
						Vector2 end = ((Abronium.CTFFlag)objectives[GameSession.Match.teams.GetNextTeamA(GameContext).TeamIndex - 1][0].Powerup).Position;
						DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Red);
						if (Vector2.Distance(start, end) < 300f)
						{
							// atan2 plus 90° turns screen angle into heading form, where 0 points
							// up. A target straight above gives atan2(-1,0) + π/2 = 0.
							SetObjectiveAngle((float)System.Math.Atan2((double)(end.Y - start.Y), (double)(end.X - start.X)) + MathHelper.ToRadians(90f));
							hasPointer = true;
						}
					}
				}
				else
				{
					Vector2 start = Position;
					Vector2 end = objectives[GameContext.TeamIndex - 1][1].MapPosition;
					DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Blue);
				}
			}
			else if (GameSession.Match.map.MapType == FetchMode || GameSession.Match.map.MapType == FetchVariantMode)
			{
				// objectives[0] holds the balls. Each one not held by its owner's magnet gets a
				// small pointer, the closest also gets a large pulsing one, and one within 300
				// units sets the turret angle.
				if (GetRopeGun().GetMagnet() == null || GetRopeGun().GetMagnet().GetAttached() == null || !((object)GetRopeGun().GetMagnet().GetAttached() is Abronium.FetchObj))
				{
					Vector2 closestBallLocation = Vector2.Zero;
					float distance = 0f;

					foreach (AbroniumData.MapObject objective in objectives[0])
					{
						if (objective != null && objective.Powerup != null && ((Abronium.FetchObj)objective.Powerup).IsInitialized)
						{
							Abronium.WorldMapObject ball = (Abronium.WorldMapObject)(Abronium.FetchObj)objective.Powerup;
							if (ball.GetOwner() == null || ball.GetOwner().GetRopeGun().GetMagnet() == null || (object)ball.GetOwner().GetRopeGun().GetMagnet().GetAttached() != objective.Powerup)
							{
								Vector2 start = Position;
								Vector2 end = ((Abronium.FetchObj)objective.Powerup).Position;
								DrawPointer(elapsed, spriteBatch, camera, start, end, false, true, Color.Red);

								if (distance == 0f || Vector2.Distance(start, end) < distance)
								{
									distance = Vector2.Distance(start, end);
									closestBallLocation = end;
								}
							}
						}
					}

					DrawPointer(elapsed, spriteBatch, camera, Position, closestBallLocation, true, true, Color.Red);
					if (closestBallLocation != Vector2.Zero && Vector2.Distance(Position, closestBallLocation) < 300f)
					{
						Behavior.Emit(NearbyBody);
						SetObjectiveAngle((float)System.Math.Atan2((double)(closestBallLocation.Y - Position.Y), (double)(closestBallLocation.X - Position.X)) + MathHelper.ToRadians(90f));
						hasPointer = true;
					}
				}
				else
				{
					Vector2 start = Position;
					Vector2 end = objectives[1][GameContext.TeamIndex - 1].MapPosition;
					DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Blue);
				}
			}
			else if (GameSession.Match.map.MapType == PurifyMode || GameSession.Match.map.MapType == PurifyTeamMode)
			{
				Vector2 closestPurifyLocation = Vector2.Zero;
				float distance = 0f;

				Vector2 start = Position;

				foreach (AbroniumData.MapObject objective in objectives[0])
				{
					if (objective != null && objective.Powerup != null && objective.Powerup is Abronium.PurifyObject)
					{
						Abronium.WorldMapObject purifier = (Abronium.WorldMapObject)(Abronium.PurifyObject)objective.Powerup;
						// In solo claim mode only unowned objects count. The team variant also
						// counts objects owned by the other side: another team in team games,
						// another squad otherwise.
						if (purifier.GetOwner() == null || GameSession.Match.map.MapType == PurifyTeamMode && purifier.GetOwner() != null && (teamGame && purifier.GetOwner().GameContext.TeamNr != GameContext.TeamNr || !teamGame && purifier.GetOwner().SquadId != SquadId))
						{
							Vector2 end = ((Abronium.PurifyObject)objective.Powerup).Position;
							DrawPointer(elapsed, spriteBatch, camera, start, end, false, true, new Color(70, 70, 70) * 0.78f);

							if (distance == 0f || Vector2.Distance(start, end) < distance)
							{
								distance = Vector2.Distance(start, end);
								closestPurifyLocation = end;
							}
						}
					}
				}

				if (closestPurifyLocation != Vector2.Zero)
				{
					DrawPointer(elapsed, spriteBatch, camera, start, closestPurifyLocation, true, true, Color.Red);
				}
			}
			else if (GameSession.Match.map.MapType == RaceMode || GameSession.Match.map.MapType == RaceVariantMode)
			{
				Vector2 start = Position;
				Vector2 end = GameSession.Match.map.GetNextRacePoint(NextRacePoint).MapPosition;
				DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Blue);
			}
			else if (GameSession.Match.map.MapType == ChaseMode || GameSession.Match.map.MapType == ChaseVariantMode)
			{
				if (((Abronium.ChaseObj)objectives[0][0].Powerup).chaseTarget != this)
				{
					Vector2 start = Position;
					Vector2 end = ((Abronium.ChaseObj)objectives[0][0].Powerup).Position;
					DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Blue);
				}
			}
			else if (GameSession.Match.map.MapType == AssaultMode)
			{
				Vector2 start = Position;
				Vector2 end = objectives[0][GameSession.Match.teams.GetNextTeamA(GameContext).TeamIndex - 1].MapPosition;
				DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Red);
				// The blue pointer shows the power-up while it exists. Otherwise its timer is
				// drawn on the map, rounded down plus one.
				if (objectives[1][0] != null && objectives[1][0].Powerup != null && ((PhysicsItem)objectives[1][0].Powerup).IsInitialized)
				{
					start = Position;
					end = ((Abronium.PowerUp)objectives[1][0].Powerup).Position;
					DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Blue);
				}
				else if (objectives[1][0] != null)
				{
					string text = NumberText.ToCachedText((int)objectives[1][0].TimerValue() + 1);
					hudFont.DrawCenteredOnLayer(text, objectives[1][0].MapPosition, Color.White, 0.5f, false);
				}
			}
			else if (GameSession.Match.map.MapType == HuntMode && GameSession.Match.effectPool.selectedIndex >= 0)
			{
				Vector2 start = Position;
				Vector2 end = GameSession.Match.effectPool[GameSession.Match.effectPool.selectedIndex].Position;
				DrawPointer(elapsed, spriteBatch, camera, start, end, true, true, Color.Red);
			}

			// Turn the turret towards the closest free power up
			if (GetObjectiveAngle() == 0f)
			{
				Vector2 closestPowerUpLocation = Vector2.Zero;
				float distance = 0f;

				foreach (AbroniumData.MapObject mapObject in GameSession.Match.map.MapObjects)
				{
					if (mapObject.Powerup != null && ((PhysicsItem)mapObject.Powerup).IsInitialized && ((PhysicsItem)mapObject.Powerup).IsLocked() && !(mapObject.Powerup is Abronium.FetchObj) && !(mapObject.Powerup is Abronium.CTFFlag) && GetRopeGun() != null)
					{
						if (GetRopeGun().GetMagnet() == null || GetRopeGun().GetMagnet().GetAttached() == null)
						{
							Vector2 start = Position;
							Vector2 end = ((PhysicsItem)mapObject.Powerup).Position;

							if (distance == 0f || Vector2.Distance(start, end) < distance)
							{
								distance = Vector2.Distance(start, end);
								closestPowerUpLocation = end;
							}
						}
					}
				}

				if (closestPowerUpLocation != Vector2.Zero && Vector2.Distance(Position, closestPowerUpLocation) < 300f)
				{
					SetObjectiveAngle((float)System.Math.Atan2((double)(closestPowerUpLocation.Y - Position.Y), (double)(closestPowerUpLocation.X - Position.X)) + MathHelper.ToRadians(90f));
				}
			}

			// Aim at the closest visible enemy
			if (GetEnemyAngle() == 0f)
			{
				Vector2 closestEnemyLocation = Vector2.Zero;
				float distance = 0f;

				for (int i = 0; i < GameSession.Match.players.Length; i++)
				{
					PlayerProfile profile = GameSession.Match.players[i];
					if (i != playerSlot && profile != null && profile.Character() != null && profile.Character().IsInitialized)
					{
						if (!teamGame || profile.Character().GameContext.TeamNr != GameContext.TeamNr)
						{
							if (profile.Character().tractorTimer <= 0f && !profile.Character().IsDying)
							{
								Vector2 start = Position;
								Vector2 end = profile.Character().Position;

								if (distance == 0f || Vector2.Distance(start, end) < distance)
								{
									distance = Vector2.Distance(start, end);
									closestEnemyLocation = end;
								}
							}
						}
					}
				}

				if (closestEnemyLocation != Vector2.Zero && Vector2.Distance(Position, closestEnemyLocation) < 300f)
				{
					SetEnemyAngle((float)System.Math.Atan2((double)(closestEnemyLocation.Y - Position.Y), (double)(closestEnemyLocation.X - Position.X)) + MathHelper.ToRadians(90f));
				}
			}
		}
	}

	/// <summary>
	/// Pointers are drawn at the ship, rotated toward the target. The layer is changed for the draw
	/// and restored at the end.
	/// </summary>
	public void DrawPointer(float elapsed, SpriteBatch spriteBatch, Camera camera, Vector2 from, Vector2 to, bool pulsing, bool isPriority, Color color)
	{
		Vector2 pointerSize = GetSize();

		float direction = 0f;
		Vector2 drawPosition = Position;
		int oldLayer = Layer;
		Layer = 3;

		direction = (float)System.Math.Atan2((double)(to.Y - from.Y), (double)(to.X - from.X));

		float bodyAlpha = 1f;

		// Priority pointers are 20 high at pulse 1 and 16 at pulse 0, with alpha equal to pulse.
		// While pulse is below 1, an echo 20–24 high fades in as 1 - pulse. X is derived from the
		// tile's width and height times Y.
		if (isPriority)
		{
			int w = material.Tiles[pointerTile].RealSourceRectangle.Width;
			int h = material.Tiles[pointerTile].RealSourceRectangle.Height;

			if (pulsing)
			{
				pointerSize.Y = (10f + (pulse - 1f) * 2f) * 2f;
				pointerSize.X = w / h * pointerSize.Y;
				bodyAlpha = pulse;
			}
			else
			{
				pointerSize.Y = 20f;
				pointerSize.X = w / h * pointerSize.Y;
			}

			base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[pointerTile].SourceRectangle, direction, drawPosition, pointerSize, color * bodyAlpha, camera);

			if (pulse != 1f)
			{
				if (pulsing)
				{
					pointerSize.Y = (10f + pulse * 2f) * 2f;
					pointerSize.X = w / h * pointerSize.Y;
					bodyAlpha = 1f - pulse;

					base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[pointerTile].SourceRectangle, direction, drawPosition, pointerSize, color * bodyAlpha, camera);
				}
			}
		}
		else
		{
			Layer = 5;
			int w = material.Tiles[arrowTile].RealSourceRectangle.Width;
			int h = material.Tiles[arrowTile].RealSourceRectangle.Height;

			pointerSize.Y = 30f;
			pointerSize.X = w / h * pointerSize.Y;

			drawPosition = new Vector2(Position.X - 10f, Position.Y + 20f);

			if (pulsing)
			{
				if (pulse < 0.5f)
				{
					pointerSize.Y = (15f + pulse * 4f) * 2f;
					pointerSize.X = w / h * pointerSize.Y;
				}
				else
				{
					pointerSize.Y = (15f + (1f - pulse) * 4f) * 2f;
					pointerSize.X = w / h * pointerSize.Y;
				}
			}

			base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[arrowShadowTile].SourceRectangle, direction, drawPosition, pointerSize, color * bodyAlpha, camera);
			drawPosition = Position;

			if (pulsing)
			{
				if (pulse < 0.5f)
				{
					pointerSize.Y = (15f + pulse * 4f) * 2f;
					pointerSize.X = w / h * pointerSize.Y;
				}
				else
				{
					pointerSize.Y = (15f + (1f - pulse) * 4f) * 2f;
					pointerSize.X = w / h * pointerSize.Y;
				}
			}

			base.Draw(elapsed, spriteBatch, material.Texture, material.Tiles[arrowTile].SourceRectangle, direction, drawPosition, pointerSize, color * bodyAlpha, camera);
		}

		Layer = oldLayer;
	}

	/// <summary>
	/// Touch is a pre-collision system
	/// </summary>
	/// <param name="other">The object touching the ship</param>
	/// <returns></returns>
	public override bool Touch(PhysicsItem other)
	{
		if (other is Abronium.CTFFlag && ((Abronium.CTFFlag)other).GetTeam() != GameContext)
		{
			return true;
		}

		// A wreck touching an energy base respawns at once, without waiting for the low-speed
		// check in Update.
		if (other is Abronium.EnergyBase && IsDying)
		{
			RespawnAt(other.Position);
		}

		if (other.IsActive() && !other.IsSolid())
		{
			rumbleRight = 30f;
		}

		if (AbroniumData.Map.currentGameMode == ChaseVariantMode || AbroniumData.Map.currentGameMode == ChaseMode)
		{
			if (other is Abronium.ChaseObj)
			{
				if (((Abronium.ChaseObj)other).chaseTarget == null)
				{
					return true;
				}
				return false;
			}

			// When this ship carries the chase object and touches that object's target while it
			// isn't chasing, the object's own Touch is called with this ship.
			if (carriedObject != null && other is PlayerShip && ((Abronium.ChaseObj)carriedObject.Powerup).chaseTarget == other && !((Abronium.ChaseObj)carriedObject.Powerup).isChasing)
			{
				((Abronium.ChaseObj)carriedObject.Powerup).Touch(this);
			}
		}

		// Ships less than 2 units apart are pushed apart by (45, 45), unless this ship is linked
		// and both ships share the same team record.
		if (other is PlayerShip && Vector2.Distance(((PlayerShip)other).Position, Position) < 2f)
		{
			if (!isLinked || GameContext != ((PlayerShip)other).GameContext)
			{
				Position += new Vector2(45f, 45f);
			}
		}

		return base.Touch(other);
	}

	/// <summary>
	/// Hits are ignored during spawn protection or with non-positive damage. Only the shield is
	/// lowered here, and it can go negative.
	/// </summary>
	public override bool Damage(PhysicsItem attacker, float damage)
	{
		if (spawnProtection > 0f || damage <= 0f)
		{
			return false;
		}

		shieldRegenDelay = 4.5f;

		// Growing halves damage, shrinking raises it by 30%, and a link halves it again. 20 damage
		// while grown and linked becomes 5.
		if (growTimer > 0f)
		{
			damage *= 0.5f;
		}
		else if (shrinkTimer > 0f)
		{
			damage *= 1.3f;
		}

		if (isLinked)
		{
			damage *= 0.5f;
		}

		invulnerableFrames = 2;

		SetShield(GetShield() - damage);

		// Left rumble is set straight to the damage value, not raised with SetRumble.
		rumbleLeft = damage;

		// A projectile is credited to its owner, so lastAttacker names the ship rather than the
		// shot.
		Abronium.Projectile projectile = attacker as Abronium.Projectile;

		if (projectile != null)
		{
			lastAttacker = projectile.GetOwner();
		}
		else
		{
			lastAttacker = attacker;
		}

		return true;
	}

	public void DelayHealthRegen()
	{
		healthRegenDelay = 2f;
	}

	public void ResetRespawnTimer()
	{
		respawnTimer = 20f;
	}

	/// <summary>
	/// Gives 100 boost. It drains only while Sprint is held and the stick is moved.
	/// </summary>
	public void ActivateBoost()
	{
		BoostTarget = 100f;
		ParticleManager.SpawnEffect(15, this);
	}

	public void StopRumble()
	{
		rumbleRight = 0f;
		rumbleLeft = 0f;

		GamePad.SetVibration(ControllerSlot, 0f, 0f);
	}

	/// <summary>
	/// Keeps the larger of the current and requested values, so a weak rumble can't override a
	/// strong one.
	/// </summary>
	public void SetRumble(float left, float right)
	{
		if (right > rumbleRight)
		{
			rumbleRight = right;
		}

		if (left > rumbleLeft)
		{
			rumbleLeft = left;
		}
	}

	/// <summary>
	/// Full teardown runs only for an initialized ship. combo is set to null here, and Initialize's
	/// first run creates a new one. base.Die always runs.
	/// </summary>
	public override void Die(PhysicsItem attacker, bool silent)
	{
		if (IsInitialized)
		{
			for (int i = 0; i < projectiles.Count; i++)
			{
				projectiles[i].Die(null, true);
			}
			projectiles.Clear();

			if (combo != null)
			{
				combo.ResetCombo();
				combo = null;
			}

			weapons.Clear();
			weapons.SelectedWeapon = null;

			if (ThrustEffect != null)
			{
				ThrustEffect.Stop(false);
				ThrustEffect = null;
			}

			if (ShieldEffect != null)
			{
				ShieldEffect.Stop(false);
				ShieldEffect = null;
			}

			if (AuxEffect != null)
			{
				AuxEffect.Stop(false);
				AuxEffect = null;
			}

			if (TrailEmitter != null)
			{
				TrailEmitter.Stop();
				TrailEmitter = null;
			}

			if (carriedObject != null)
			{
				((Abronium.ChaseObj)carriedObject.Powerup).SetOwner((PlayerShip)null);
				((Abronium.ChaseObj)carriedObject.Powerup).chaseTarget = null;
				carriedObject = null;
			}

			StopRumble();

			alpha = 1f;
		}

		base.Die(attacker, silent);
	}

	/// <summary>
	/// Each call adds the round's values again, so committing twice counts the round twice.
	/// TargetScore goes into both the ship's and the team's totals.
	/// </summary>
	public void CommitScores()
	{
		AccumulatedScore += PendingScore;
		TotalScore += TargetScore;
		RoundPoints += PendingPoints;
		GameContext.TotalScore += TargetScore;
	}

	/// <summary>
	/// Puts match state back to defaults without touching physics or the model. weapons is left
	/// null, so something must assign a new selection before the weapon code runs.
	/// </summary>
	public void ResetForMatch()
	{
		TargetScore = 0;
		RoundDeaths = 0;
		FinishTime = default(TimeSpan);
		LapTimes.Clear();
		SetTimeRemaining(0f);
		PendingScore = 0;
		PendingPoints = 0;
		RoundAssists = 0;
		displayedScore = 0;
		Label = StringDecoder.GetString(279173841);
		RoundKills = 0;
		Kills = 0;
		ReturnProgress = 0f;
		SetIsRespawning(false);
		SetIsFinished(false);
		weapons = null;

		if (GameContext != null)
		{
			GameContext.Score = 0;
			GameContext.Time = default(TimeSpan);
		}

		input = InputState2.GetIdle();
		IsDying = false;
		heading = 0f;
		Velocity = Vector2.Zero;
		SetShield(100f);
		shieldRegenDelay = 0f;
		healthRegenDelay = 0f;
		speedFactor = baseSpeedFactor;
		SpeedCap = 500f;
		BoostTarget = 0f;
		SetHealth(100f);
		FlashAlpha = 0f;
		ShieldAlpha = 0f;
		growTimer = 0f;
		ghostTimer = 0f;
		tractorTimer = 0f;
		rumbleLeft = 0f;
		rumbleRight = 0f;
		slowTimer = 0f;
		shrinkTimer = 0f;
		linkCooldown = 0f;
		spawnProtection = 4f;
		pulse = 1f;
		pulseTimer = 0f;
	}

	/// <summary>
	/// The material comes from the active scene, so Load must run after that scene is active. Ships
	/// created earlier pick up their tiles through tilesPending.
	/// </summary>
	public static void Load(ContentManager content)
	{
		if (content == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279174098));
		}
		material = ((SceneBase)SceneManager.ActiveScene).GetMaterial(StringDecoder.GetString(279173813));

		Spark.LoadSprites(content);

		isLoaded = true;
	}

	public static void Unload()
	{
		isLoaded = false;
		material = null;
	}

	/// <summary>
	/// A skin is unique when no other gamer in the session has a profile with the same Skin. Gamers
	/// with no profile tag are skipped, but the checked gamer must have one.
	/// </summary>
	public static bool IsSkinUnique(NetworkGamer gamer, NetworkSession session)
	{
		if (gamer == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279173699));
		}
		if (session == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279175115));
		}
		PlayerProfile profile = ((Gamer)gamer).Tag as PlayerProfile;
		if (profile == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279173712));
		}

		foreach (NetworkGamer other in session.AllGamers)
		{
			if (other != gamer)
			{
				PlayerProfile otherProfile = ((Gamer)other).Tag as PlayerProfile;
				if (otherProfile != null && otherProfile.Skin == profile.Skin)
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Walks forward with wrap-around to the first skin no listed player uses. Example: current 17
	/// with skins 0 and 1 taken goes to 0, then 1, and returns 2. When all 18 are in use, or the
	/// walk comes back around, it returns currentIndex.
	/// </summary>
	public static byte GetNextSkinIndex(byte currentIndex, List<PlayerProfile> players)
	{
		if (currentIndex < 0 || currentIndex >= TeamColors.Length)
		{
			throw new ArgumentOutOfRangeException(StringDecoder.GetString(279173643));
		}
		if (players == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279175115));
		}
		if (players.Count > TeamColors.Length)
		{
			throw new InvalidOperationException(StringDecoder.GetString(279173651));
		}
		if (players.Count == TeamColors.Length)
		{
			return currentIndex;
		}

		bool taken;
		byte index = currentIndex;
		do
		{
			index++;
			if (index >= TeamColors.Length)
			{
				index = 0;
			}

			taken = false;
			foreach (PlayerProfile player in players)
			{
				if (player != null && player.Skin == index)
				{
					taken = true;
					break;
				}
			}
		}
		while (taken && index != currentIndex);

		return index;
	}

	/// <summary>
	/// The same search walking backward. Index 0 wraps to 17.
	/// </summary>
	public static byte GetPreviousSkinIndex(byte currentIndex, List<PlayerProfile> players)
	{
		if (currentIndex < 0 || currentIndex >= TeamColors.Length)
		{
			throw new ArgumentOutOfRangeException(StringDecoder.GetString(279173643));
		}
		if (players == null)
		{
			throw new ArgumentNullException(StringDecoder.GetString(279175115));
		}
		if (players.Count > TeamColors.Length)
		{
			throw new InvalidOperationException(StringDecoder.GetString(279173651));
		}
		if (players.Count == TeamColors.Length)
		{
			return currentIndex;
		}

		bool taken;
		byte index = currentIndex;
		do
		{
			if (index == 0)
			{
				index = (byte)(TeamColors.Length - 1);
			}
			else
			{
				index--;
			}

			taken = false;
			foreach (PlayerProfile player in players)
			{
				if (player != null && player.Skin == index)
				{
					taken = true;
					break;
				}
			}
		}
		while (taken && index != currentIndex);

		return index;
	}

	public static int GetMaxTeams()
	{
		return 9;
	}

	public bool IsLinking()
	{
		return isLinking;
	}

	/// <summary>
	/// Runs each frame from Update, after input handling and before the thrust effect scale.
	/// </summary>
	public void UpdateEffects(float elapsed)
	{
		// Charge rises at 2 per second to 1, so a full charge takes 0.5 s, and resets to 0 when
		// ChargeDirection is not positive.
		if (ChargeDirection > 0)
		{
			if (ChargeLevel < 1f)
			{
				SetChargeLevel(GetChargeLevel() + elapsed * 2f);
			}
			else
			{
				SetChargeLevel(1f);
			}
		}
		else if (ChargeLevel > 1f)
		{
			SetChargeLevel(GetChargeLevel() - elapsed * 2f);
		}
		else
		{
			SetChargeLevel(0f);
		}

		if (linkCooldown > 0f)
		{
			linkCooldown -= elapsed;
		}

		if (hitFlashTimer > 0f)
		{
			hitFlashTimer -= elapsed;
		}

		// A linked leader loses 10 health per second and pulls its partner onto its position. The
		// partner copies the leader's health, shield and position, so both show the same values.
		if (isLinked)
		{
			if (isLinkLeader)
			{
				SetHealth(GetHealth() - elapsed * 10f);
				linkedShip.Position = Position;
			}
			else
			{
				SetHealth(linkedShip.health);
				SetShield(linkedShip.shield);
				Position = linkedShip.Position;
			}
		}

		// The link breaks when the leader runs out of health or when either ship is dying. Unlink
		// itself does nothing unless the ship is linked.
		if (isLinked && health <= 0f && isLinkLeader || IsDying)
		{
			Unlink();
		}
		else if (isLinking)
		{
			UpdateLinking();
		}

		// Rumble decays at 35 per second: a value of 30 starts the motor at 0.3 and fades out in
		// about 0.86 s.
		if (!IsDisabled && VibrationEnabled)
		{
			if (rumbleLeft > 0f || rumbleRight > 0f && !GetIsRespawning() && VibrationEnabled && !IsDisabled)
			{
				if (rumbleLeft > 0f)
				{
					rumbleLeft -= elapsed * 35f;
				}
				if (rumbleRight > 0f)
				{
					rumbleRight -= elapsed * 35f;
				}
				if (rumbleLeft < 0f)
				{
					rumbleLeft = 0f;
				}
				if (rumbleRight < 0f)
				{
					rumbleRight = 0f;
				}
				GamePad.SetVibration(ControllerSlot, rumbleLeft / 100f, rumbleRight / 100f);
			}
			else if (VibrationEnabled)
			{
				GamePad.SetVibration(ControllerSlot, 0f, 0f);
			}
		}

		// When the slow effect ends, speedFactor returns to its base value.
		if (slowTimer > 0f)
		{
			slowTimer -= elapsed;
			if (slowTimer <= 0f)
			{
				speedFactor = baseSpeedFactor;
			}
		}

		if (tractorTimer > 0f)
		{
			if (tractorTimer > 1f)
			{
				FadeOut(elapsed);
			}
			else if (tractorTimer < 3f)
			{
				FadeIn(elapsed);
			}
			tractorTimer -= elapsed;
		}
		else
		{
			alpha = 1f;
		}

		// ApplySizeEffect sets both timers. Shrinking runs only while shrinkTimer is longer than
		// growTimer.
		if (shrinkTimer > 0f && shrinkTimer > growTimer)
		{
			Shrink(elapsed);
			growTimer = 0f;
			shrinkTimer -= elapsed;
		}

		if (growTimer > 0f)
		{
			Grow(elapsed);
			shrinkTimer = 0f;
			growTimer -= elapsed;
		}

		if (growTimer <= 0f && shrinkTimer <= 0f && GetHalfExtent() != 34f)
		{
			RestoreSize(elapsed);
		}

		// The ghost thrust effect replaces the normal one only when ghostTimer is exactly 5 here,
		// before this frame's decrement. When the timer ends, the normal effect returns unless the
		// ship is dying or out.
		if (ghostTimer > 0f)
		{
			if (ghostTimer == 5f && !GetIsRespawning())
			{
				if (ThrustEffect != null)
				{
					ThrustEffect.Stop(false);
					ThrustEffect = null;
				}
				ThrustEffect = ParticleManager.SpawnEffect(10, this);
			}

			ghostTimer -= elapsed;

			if (ghostTimer <= 0f)
			{
				ghostTimer = 0f;

				if (ThrustEffect != null)
				{
					ThrustEffect.Stop(false);
					ThrustEffect = null;
				}

				if (!IsDying && !GetIsRespawning())
				{
					ThrustEffect = ParticleManager.SpawnEffect(0, this);
				}
			}
		}
		else
		{
			trailColor = Color.White;
		}
	}

	/// <summary>
	/// At 0.7 per second, a full fade takes about 1.43 s. FadeIn is the mirror image.
	/// </summary>
	public void FadeOut(float elapsed)
	{
		if (alpha > 0f)
		{
			alpha = System.Math.Max(0f, alpha - elapsed * 0.7f);
		}
	}

	public void FadeIn(float elapsed)
	{
		if (alpha < 1f)
		{
			alpha = System.Math.Min(1f, alpha + elapsed * 0.7f);
		}
	}

	/// <summary>
	/// A grow effect sets growTimer and a shrink effect sets shrinkTimer. The duration is in
	/// seconds of the size change.
	/// </summary>
	public void ApplySizeEffect(bool grow, float duration)
	{
		if (grow)
		{
			growTimer = duration;
			ParticleManager.SpawnEffect(8, this);
			return;
		}
		shrinkTimer = duration;
		ParticleManager.SpawnEffect(9, this, teamColor);
	}

	/// <summary>
	/// Switches to the large body, halves speed and grows the half extent at 50 per second up to
	/// 95. From 34 that takes about 1.22 s.
	/// </summary>
	public void Grow(float elapsed)
	{
		if (GetHalfExtent() < 95f)
		{
			SetSizeState(ShipSize.Large);
			speedFactor = baseSpeedFactor * 0.5f;
			base.SetLargestDimension(GetHalfExtent() + 50f * elapsed);
			if (GetHalfExtent() > 95f)
			{
				base.SetLargestDimension(95f);
			}
		}
	}

	/// <summary>
	/// Switches to the small body, raises speed by 40% and shrinks at 50 per second down to 15.
	/// </summary>
	public void Shrink(float elapsed)
	{
		if (GetHalfExtent() > 15f)
		{
			SetSizeState(ShipSize.Small);
			speedFactor = baseSpeedFactor * 1.4f;
			base.SetLargestDimension(GetHalfExtent() - 50f * elapsed);
			if (GetHalfExtent() < 15f)
			{
				base.SetLargestDimension(15f);
			}
		}
	}

	/// <summary>
	/// Switches back to the normal body and moves the half extent toward 34 at 50 per second from
	/// either side, snapping at 34.
	/// </summary>
	public void RestoreSize(float elapsed)
	{
		if (GetHalfExtent() != 34f)
		{
			SetSizeState(ShipSize.Normal);
			if (GetHalfExtent() < 34f)
			{
				base.SetLargestDimension(GetHalfExtent() + 50f * elapsed);
				if (GetHalfExtent() > 34f)
				{
					base.SetLargestDimension(34f);
				}
			}
			else if (GetHalfExtent() > 34f)
			{
				base.SetLargestDimension(GetHalfExtent() - 50f * elapsed);
				if (GetHalfExtent() < 34f)
				{
					base.SetLargestDimension(34f);
				}
			}
			speedFactor = baseSpeedFactor;
		}
	}

	/// <summary>
	/// Replacing the base class's body and fixture sends every later physics call to the new body.
	/// Position, velocity and rotation carry over only if the old body was in the world's body
	/// list.
	/// </summary>
	private void SetSizeState(ShipSize size)
	{
		if (sizeState != size)
		{
			sizeState = size;
			Vector2 position = body.Position;
			Vector2 velocity = body.LinearVelocity;
			float rotation = body.Rotation;
			bool inWorld = false;
			body.Enabled = false;
			if (GameHost.Physics.BodyList.Contains(body))
			{
				inWorld = true;
			}

			// Swap in the body that matches the new size
			switch (size)
			{
				case ShipSize.Small:
					body = smallBody;
					fixture = smallFixture;
					break;
				case ShipSize.Normal:
					body = normalBody;
					fixture = normalFixture;
					break;
				case ShipSize.Large:
					body = largeBody;
					fixture = largeFixture;
					break;
			}

			body.Enabled = true;
			if (inWorld)
			{
				body.Position = position;
				body.LinearVelocity = velocity;
				body.Rotation = rotation;
			}
		}
	}

	/// <summary>
	/// Sets only this ship's side of the link. Each partner must call it with its own leader flag,
	/// and calls while linking or linked are ignored.
	/// </summary>
	public void StartLink(PlayerShip ship, bool leader)
	{
		if (!isLinking && !isLinked)
		{
			linkedShip = ship;
			isLinkLeader = leader;
			isLinking = true;
			SetChargeDirection(0);
		}
	}

	/// <summary>
	/// Called each frame by UpdateEffects while isLinking. The leader slows down, selects the
	/// weapon from setting 51 (or -1) and waits, and the non-leader moves the ships together.
	/// </summary>
	private void UpdateLinking()
	{
		if (!isLinked)
		{
			if (isLinkLeader)
			{
				if (Velocity.LengthSquared() < 3f)
				{
					Velocity = new Vector2(Velocity.X * 0.2f, Velocity.Y * 0.2f);
				}
				int weaponId = -1;
				if (GameSession.Match.localFaction.settings.ContainsKey(51))
				{
					weaponId = (int)GameSession.Match.localFaction.settings[51];
				}
				weapons.Select(weapons.FindById(weaponId));
				return;
			}

			// Pull both ships together until they touch
			Vector2 offset = linkedShip.Position - Position;
			float distance = offset.LengthSquared();
			// The squared distance is compared with halfExtent² × 0.5, so at half extent 34 the
			// link completes within about 24 units. While further apart, this ship moves 2 units
			// and the leader 4 units per frame toward each other.
			if (distance > GetHalfExtent() * GetHalfExtent() * 0.5f)
			{
				offset.Normalize();
				Position += offset * 2f;
				linkedShip.Position += Vector2.Negate(offset) * 4f;
				// In Farseer, fixtures sharing a negative collision group never collide, so both
				// ships get -66 - TeamIndex (-67 for team 1) while closing in.
				linkedShip.fixture.CollisionFilter.CollisionGroup = (short)(-66 - GameContext.TeamIndex);
				fixture.CollisionFilter.CollisionGroup = (short)(-66 - GameContext.TeamIndex);
				// Between about 24 and 34 units, this ship's body is disabled and both groups go
				// back to 0. Unlink re-enables the body.
				if (distance <= GetHalfExtent() * GetHalfExtent())
				{
					body.Enabled = false;
					linkedShip.fixture.CollisionFilter.CollisionGroup = 0;
					fixture.CollisionFilter.CollisionGroup = 0;
				}
				return;
			}

			// Link complete. Both ships are flagged on both sides. The follower's health is
			// written into the leader's growTimer, which makes the leader grow through
			// UpdateEffects for as long as that value lasts. The link weapon under key 50 is added
			// and selected.
			isLinked = true;
			isLinking = false;
			linkedShip.isLinked = true;
			linkedShip.isLinking = false;
			linkedShip.growTimer = health;
			ShieldEffect = ParticleManager.SpawnEffect(2, this, Color.YellowGreen);
			int linkWeaponId = (int)GameSession.Match.localFaction.settings[50];
			weapons.Add(GameSession.Match.factions[linkWeaponId].CreateConnectedWeapons(this));
			weapons.Select(weapons.FindById(linkWeaponId));
			Position = linkedShip.Position;
		}
	}

	/// <summary>
	/// Clears the link on both ships, starts a 20 s cooldown on each and ends the forced growth.
	/// The partner loses the weapon registered under setting 50, and both ships select their first
	/// remaining weapon. The partner is placed 3 units off this ship and its body is re-enabled.
	/// </summary>
	private void Unlink()
	{
		if (isLinked)
		{
			isLinked = false;
			linkCooldown = 20f;
			linkedShip.isLinked = false;
			linkedShip.linkCooldown = 20f;
			growTimer = 0f;
			linkedShip.growTimer = 0f;

			foreach (Abronium.ConnectedWeapons weapon in linkedShip.weapons)
			{
				if (weapon.PrimaryWeapon != null && weapon.GetWeaponId() == (int)GameSession.Match.localFaction.settings[50])
				{
					linkedShip.weapons.Remove(weapon);
					linkedShip.weapons.Select(weapon);
					break;
				}
			}

			if (weapons.Count > 0)
			{
				weapons.Select(weapons[0]);
			}

			if (linkedShip.weapons.Count > 0)
			{
				linkedShip.weapons.Select(linkedShip.weapons[0]);
			}

			AuxEffect = ParticleManager.SpawnEffect(9, this, Color.Yellow);
			linkedShip.Position = Position + new Vector2(3f, 3f);
			linkedShip.body.Enabled = true;
		}
	}
}
