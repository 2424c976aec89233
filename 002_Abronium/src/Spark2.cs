/*
 * A short-lived physics spark whose only visual is a particle emitter; Draw is empty. Launch
 * scatters position and velocity, records a fixture to stop colliding with, and resets the
 * lifetime. Update counts the lifetime down and moves the emitter with the body. It kills the
 * spark when the lifetime runs out or the speed on either axis exceeds 1000. Die stops the emitter
 * and restores the ignored collisions. Register must run before the first Initialize, because
 * Initialize reads the static particleManager to build the emitter.
 */
using FarseerPhysics.Dynamics;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using GameTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

public sealed class Spark2:PhysicsItem
{
    /// <summary>
    /// Shared by all sparks; set by Register, Unregister and SetContentLoaded.
    /// </summary>
    protected static bool registered=false;
	public static bool IsContentLoaded() {
		return registered;
	}

	public static void SetContentLoaded(bool value) {
		registered=value;
	}
    public static ParticleEffectManager particleManager;
    protected PersonalParticleEmittor emitter;

    /// <summary>
    /// The constructor calls Launch, which sets this to 1, so a new spark actually starts with one
    /// second.
    /// </summary>
    private float lifetime=3f;
    private List<FarseerPhysics.Dynamics.Fixture> ignoredFixtures;

    public Spark2(Vector2 position, Vector2 velocity, FarseerPhysics.Dynamics.Fixture ignored)
    {
        // Must exist before Launch runs, since Launch appends to it.
        ignoredFixtures = new List<Fixture>();
        Launch(position, velocity, ignored);
        SetMass(1f);
        SetLargestDimension(6f);
        SetRestitution(0.8f);
        SetLinearDamping(0.05f);
        isSolid=true;
        isVisible = false;
        isActive = false;
        isSelected = false;
        isLocked = false;
    }

    public override PhysicsItem NewInstance()
    {
        return new Spark2(Position, Velocity, null);
    }

    public void Launch(Vector2 position, Vector2 velocity, FarseerPhysics.Dynamics.Fixture ignored)
    {
        // The incoming velocity is scaled by 0.06, then jittered by up to 100 per axis. For
        // example, (500,0) becomes (30,0) plus random noise. The position is jittered by up to 20
        // per axis.
        Velocity = velocity*0.06f;
        Velocity += new Vector2(AbroniumData.RandomMath.RandomBetween(-100, 100), AbroniumData.RandomMath.RandomBetween(-100, 100));
        Position = position + new Vector2(AbroniumData.RandomMath.RandomBetween(-20, 20),AbroniumData.RandomMath.RandomBetween(-20,20));
        if (ignored != null)
            ignoredFixtures.Add(ignored);
        lifetime=1f;
        // With a body present, Launch re-initializes the item and reapplies the ignore filter for
        // every recorded fixture.
        if (body != null)
        {
            Initialize();
            if (ignoredFixtures != null)
            {
                for (int i = 0; i < ignoredFixtures.Count; i++)
                    fixture.CollisionFilter.IgnoreCollisionWith(ignoredFixtures[i]);
            }
        }
    }
    public override void Initialize()
    {
        // The emitter is created once on system 17, the one Register sets up; later Initialize
        // calls resume it instead.
        if (emitter == null)
            emitter = new PersonalParticleEmittor(30f, particleManager.GetParticleSystem(17), Position, Velocity, false);
        else emitter.Resume();
        base.Initialize();
    }
    public override void Draw(float elapsed, SpriteBatch spriteBatch, Texture2D texture, Rectangle? source, Color color, Camera camera)
    {
    }

    public override void Update(float elapsed)
    {
        // Uninitialized sparks, such as idle ones in SparkList, skip all updating.
        if (!IsInitialized)
            return;
        lifetime -= elapsed;
        if (lifetime < 0f)
        {
            Die(this, false);
        }
        if (emitter != null)
        {
            emitter.Position = Position;
            emitter.Update(elapsed);
        }

        // Either velocity component above 1000 in magnitude kills the spark with no killer.
        if (Math.Abs(Velocity.X) > 1000 || Math.Abs(Velocity.Y) > 1000)
        {
            Die(null, false);
        }

        // Caps angular velocity at 5 whenever it reads higher than 5.
        if (GetAngularVelocity() > 5f)
            body.AngularVelocity = 5f;

        base.Update(elapsed);
    }

    public override bool Touch(PhysicsItem other)
    {
        // Reports no contact with projectiles or power-ups; any other item counts as a touch.
        if (other is Abronium.Projectile)
            return false;
        if (other is Abronium.PowerUp)
            return false;
        return true;
    }

    public override void Die(PhysicsItem killer, bool instant)
    {
        if (emitter != null)
            emitter.Stop();
        // The filters are restored before the list is cleared, so a later Launch starts with only
        // its own ignored fixture.
        if (ignoredFixtures != null)
        {
            if (fixture != null)
            {
                for (int i = 0; i < ignoredFixtures.Count; i++)
                    fixture.CollisionFilter.RestoreCollisionWith(ignoredFixtures[i]);
            }
            ignoredFixtures.Clear();
        }
        base.Die(killer, instant);
    }

    public static void Register(ParticleEffectManager peffect)
    {
        registered = true;
        particleManager = peffect;
        // Binds particle system id 17 to the Wreckage type name; Initialize looks up the same id.
        particleManager.RegisterParticleSystem(17, ParticleSystemType.Wreckage.ToString());
    }

    public static void Unregister()
    {
        // After this, a spark that has not yet built its emitter cannot be initialized until
        // Register runs again.
        registered = false;
        particleManager = null;
    }
}
