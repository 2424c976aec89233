/*
 * Exercises map objects, the player ship and HUD pieces on instances built without running their
 * constructors. Each test sets by hand, often through reflection on non-public fields, only the
 * state the code under test reads. U and Set are the building blocks every test uses, and Weapon
 * and PickUp wrap setups that repeat. PlayerShip.ParticleManager is put back to null in a finally
 * block. CustomPowerUp.GameState is replaced on each PickUp call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Abronium;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FloodedRenderEngine;
using GameTypes;
using Microsoft.Xna.Framework;
using Xunit;

public class MapObjectTests
{
    /// <summary>
    /// Returns an instance whose constructor never ran, so every field starts at its default of
    /// zero, false or null.
    /// </summary>
    static T U<T>()
    {
        return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
    }

    /// <summary>
    /// Writes a non-public instance field declared on the given type. Passing the declaring base
    /// type, as DamageRules does with Projectile for a CustomProjectile, is what reaches a private
    /// field inherited from that base. A misspelled name makes GetField return null, and the call
    /// then throws.
    /// </summary>
    static void Set(object target, Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>
    /// Builds a weapon entry whose info spawner carries the given id. WeaponCyclingWraps depends on
    /// that id when SetSelectedById(2, ...) picks the second weapon.
    /// </summary>
    static ConnectedWeapons Weapon(int id)
    {
        ConnectedWeapons weapon = U<ConnectedWeapons>();
        Set(weapon, typeof(ConnectedWeapons), "info", new ProjectileSpawner(id, "x", "0:1", null, null));
        weapon.PrimaryWeapon = U<CustomWeapon>();
        return weapon;
    }

    [Fact]
    public void FlagIsReadyToReturnAfterLyingStill()
    {
        // A flag that is still moving never becomes ready, even after the same 20.2 s of updates
        // that readies a flag at rest.
        CTFFlag moving = U<CTFFlag>();
        moving.Velocity = new Vector2(10, 0);
        moving.Update(20.1f);
        moving.Update(0.1f);
        Assert.False(moving.ReadyToReturn);

        CTFFlag still = U<CTFFlag>();
        // For a flag at rest, the 20.1 s update leaves it not ready. Only the next update, at 20.2
        // s in total, sets ReadyToReturn.
        still.Update(20.1f);
        Assert.False(still.ReadyToReturn);
        still.Update(0.1f);
        Assert.True(still.ReadyToReturn);
    }

    [Fact]
    public void ChaseObjectIsTakenOnlyWhenFree()
    {
        ChaseObj chase = U<ChaseObj>();
        PlayerShip first = U<PlayerShip>();
        PlayerShip second = U<PlayerShip>();
        first.Position = new Vector2(100, 50);
        // The first touch takes a free chase object: the ship becomes its target, and the object
        // moves to the ship's position, (100, 50) here.
        chase.Touch(first);
        Assert.Same(first, chase.chaseTarget);
        Assert.Equal(new Vector2(100, 50), chase.Position);

        // While the object is chasing, another ship's touch is ignored.
        chase.Touch(second);
        Assert.Same(first, chase.chaseTarget);

        // Once isChasing is cleared, the ship that held the object does not restart the chase, but
        // a different ship does.
        chase.isChasing = false;
        chase.Touch(first);
        Assert.False(chase.isChasing);
        chase.Touch(second);
        Assert.Same(second, chase.chaseTarget);
    }

    [Fact]
    public void DyingShipTouchesNoChaseObject()
    {
        // The two fixtures carry the ship and the chase object in UserData, so the contact built
        // from them links those two game objects.
        World world = new World(Vector2.Zero);
        Fixture shipFixture = FixtureFactory.CreateCircle(world, 1, 1);
        Fixture chaseFixture = FixtureFactory.CreateCircle(world, 1, 1);
        PlayerShip ship = U<PlayerShip>();
        ChaseObj chase = U<ChaseObj>();
        // Both objects count as initialized, so the dying flag alone has to keep the chase object
        // without a target.
        ship.IsInitialized = chase.IsInitialized = ship.IsDying = true;
        shipFixture.UserData = ship;
        chaseFixture.UserData = chase;
        // Contact's constructor is non-public, so it is invoked through reflection with the two
        // fixtures.
        Contact contact = (Contact)Activator.CreateInstance(typeof(Contact), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { shipFixture, chaseFixture }, null);

        CollisionHandler.ResolveContact(contact);
        Assert.Null(chase.chaseTarget);
    }

    /// <summary>
    /// Picks up a power-up of the given kind. A fresh static message manager holds one pooled
    /// message for that kind, and the spawner's setting 15 holds the kind as its integer value.
    /// Touching the ship must show exactly one message, so each call also checks that the pickup
    /// announced itself.
    /// </summary>
    static void PickUp(PlayerShip ship, IngameMessageType kind)
    {
        CustomPowerUp.GameState = new IngameMessageManager();
        CustomPowerUp.GameState.MessagesByType.Add(kind, new List<FloatingMessage> { U<FloatingMessage>() });
        CustomPowerUp powerUp = U<CustomPowerUp>();
        powerUp.SetUp(new ProjectileSpawner(4, "Abronium.CustomPowerUp", "15:" + (int)kind, null, null), null);
        powerUp.Touch(ship);
        Assert.Single(CustomPowerUp.GameState.Messages);
    }

    [Fact]
    public void PowerUpKindsGrowOrRestoreHealth()
    {
        // ResizetoBig is registered on the static particle manager before the big pickup runs, and
        // the finally block sets the static back to null.
        PlayerShip.ParticleManager = new ParticleEffectManager(null, null);
        PlayerShip.ParticleManager.RegisterParticleEffect((int)ParticleEffectType.ResizetoBig, "big", 1);
        try
        {
            PlayerShip ship = U<PlayerShip>();
            PickUp(ship, IngameMessageType.BigPowerUp);
            // A big pickup on a blank ship sets growTimer to 10.
            Assert.Equal(10f, ship.growTimer);

            PickUp(ship, IngameMessageType.EnergyPowerUp);
            // An energy pickup on the same ship brings its health from 0 to 100.
            Assert.Equal(100f, ship.GetHealth());
        }
        finally
        {
            PlayerShip.ParticleManager = null;
        }
    }

    [Fact]
    public void ExpiredMessageShownAgainIsListedOnce()
    {
        // There are two pooled messages for the kind. The first is shown, runs out over 2.6 s of
        // updates and is shown again. After one more update the list holds a single entry.
        IngameMessageManager messages = new IngameMessageManager();
        messages.MessagesByType.Add(IngameMessageType.CTFFlag, new List<FloatingMessage> { U<FloatingMessage>(), U<FloatingMessage>() });
        messages.ShowMessage(IngameMessageType.CTFFlag, Vector2.Zero);
        messages.UpdateMessages(2.5f);
        messages.UpdateMessages(0.1f);
        messages.ShowMessage(IngameMessageType.CTFFlag, Vector2.Zero);
        messages.UpdateMessages(0.1f);
        Assert.Single(messages.Messages);
    }

    [Fact]
    public void WeaponCyclingWraps()
    {
        PlayerShip owner = U<PlayerShip>();
        // The weapon given to the constructor is not counted: after three adds, Count is 3 and the
        // first added weapon is selected.
        WeaponSelection weapons = new WeaponSelection(new ConnectedWeapons(null, owner), owner);
        ConnectedWeapons first = Weapon(1), second = Weapon(2), third = Weapon(3);
        weapons.AddWeapon(first);
        weapons.AddWeapon(second);
        weapons.AddWeapon(third);
        Assert.Equal(3, weapons.Count);
        Assert.Same(first, weapons.SelectedWeapon);

        // Selection wraps both ways. Two steps forward reach the third weapon, one more returns to
        // the first, and one step back wraps to the third at index 2.
        weapons.SelectNext();
        weapons.SelectNext();
        Assert.Same(third, weapons.SelectedWeapon);
        weapons.SelectNext();
        Assert.Same(first, weapons.SelectedWeapon);
        weapons.SelectPrevious();
        Assert.Same(third, weapons.SelectedWeapon);
        Assert.Equal(2, weapons.SelectedIndex);

        weapons.SetSelectedById(2, owner);
        Assert.Same(second, weapons.SelectedWeapon);
    }

    [Fact]
    public void WeaponBarFadingOutAfterTheShipLostItsWeaponsDrawsNothing()
    {
        // With scale set to 0.5 and a ship that has no weapons, drawing two slots must finish
        // without throwing.
        WeaponHudBar bar = new WeaponHudBar(U<PlayerShip>());
        Set(bar, typeof(WeaponHudBar), "scale", 0.5f);
        bar.DrawWeaponSlots(2);
    }

    [Fact]
    public void CheckPointWithoutItsTilesDrawsNothing()
    {
        CheckPoint checkPoint = U<CheckPoint>();
        // The spawner is given a Material, and the checkpoint is taken out of the static match
        // effect pool so the pool does not keep it after this test. With no tiles assigned,
        // DrawMarkers with null arguments must not throw.
        checkPoint.SetUp(new ProjectileSpawner(9, "Abronium.CheckPoint", "0:1", null, null) { Material = new Material() }, null);
        GameSession.Match.effectPool.Remove(checkPoint);
        checkPoint.DrawMarkers(0f, null, null);
    }

    [Fact]
    public void AttractTetherCountsAsAShotUntilItDies()
    {
        // Particle system 20 is registered first, so GetParticleSystem(20) can hand it to the
        // tether's emitter.
        ParticleEffectManager particles = new ParticleEffectManager(null, null);
        particles.RegisterParticleSystem(20, "tether");
        PlayerShip owner = U<PlayerShip>();
        ConnectedWeapons weapon = U<ConnectedWeapons>();
        GravityGun_Attract gun = U<GravityGun_Attract>();
        weapon.SecondaryWeapon = gun;
        // The owner's selection holds the weapon whose secondary is the attract gun, and the shot
        // count checked below lives on that gun.
        Set(owner, typeof(PlayerShip), "weapons", new WeaponSelection(weapon, owner));

        GravityTether tether = U<GravityTether>();
        Set(tether, typeof(GravityTether), "Emitter", new PersonalParticleEmittor(80, particles.GetParticleSystem(20), Vector2.Zero, Vector2.Zero, true));
        // Attaching counts one shot on the gun, and dying takes the count back to 0.
        tether.Attach(owner, U<PlayerShip>(), owner, false);
        Assert.Equal(1, gun.shotCount);
        tether.Die(null, true);
        Assert.Equal(0, gun.shotCount);
    }

    [Fact]
    public void ScoreTickerSpeedsUpWithTheGap()
    {
        PlayerShip ship = U<PlayerShip>();
        // The displayed score steps toward the target faster when the gap is larger. From 0 toward
        // 1000, one 0.1 s update shows 17. Toward 18 it stops at 18 without overshooting, and
        // toward 0 it drops from 18 to 16.
        ship.TargetScore = 1000;
        ship.UpdateScore(0.1f);
        Assert.Equal(17, ship.GetDisplayedScore());

        ship.TargetScore = 18;
        ship.UpdateScore(0.1f);
        Assert.Equal(18, ship.GetDisplayedScore());

        ship.TargetScore = 0;
        ship.UpdateScore(0.1f);
        Assert.Equal(16, ship.GetDisplayedScore());
    }

    [Fact]
    public void ProjectileExpiresWhenItsLifetimeRunsOutExactly()
    {
        CustomProjectile projectile = U<CustomProjectile>();
        // Lifetime is declared on the Projectile base type, so Set is given that type.
        Set(projectile, typeof(Projectile), "Lifetime", 1f);
        projectile.IsInitialized = true;
        // Two 0.5 s updates sum to exactly the 1 s lifetime, and the second update already expires
        // the projectile.
        projectile.Update(0.5f);
        Assert.True(projectile.IsInitialized);
        projectile.Update(0.5f);
        Assert.False(projectile.IsInitialized);
    }

    [Fact]
    public void DamageRules()
    {
        PlayerShip ship = U<PlayerShip>();
        PlayerShip shooter = U<PlayerShip>();
        CustomProjectile projectile = U<CustomProjectile>();
        Set(projectile, typeof(Projectile), "Owner", shooter);
        // With shield 100 and growTimer running, 10 damage costs 5, leaving 95. The projectile's
        // owner becomes the last attacker.
        ship.SetShield(100);
        ship.growTimer = 1;
        Assert.True(ship.Damage(projectile, 10));
        Assert.Equal(95f, ship.GetShield());
        Assert.Same(shooter, ship.GetLastAttacker());

        ship.growTimer = 0;
        // While shrunk, 10 damage costs 13, taking the shield from 95 to 82.
        ship.shrinkTimer = 1;
        ship.Damage(null, 10);
        Assert.Equal(82f, ship.GetShield());

        ship.shrinkTimer = 0;
        // While linked, 10 damage costs 5, taking the shield from 82 to 77.
        Set(ship, typeof(PlayerShip), "isLinked", true);
        ship.Damage(null, 10);
        Assert.Equal(77f, ship.GetShield());

        // Zero damage reports no hit. Spawn protection rejects 10 damage, and the shield stays at
        // 77.
        Assert.False(ship.Damage(null, 0));
        ship.SetSpawnProtected(true);
        Assert.False(ship.Damage(null, 10));
        Assert.Equal(77f, ship.GetShield());
    }
}
