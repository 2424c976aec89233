/*
 * A kinematic, non-solid item linking a source item to a target while a gravity gun fires. It
 * emits particles from the source toward the target and drains the firing ship's health. Attach
 * raises a counter on the host's repel or attract weapon and Die lowers it again, so each Attach
 * pairs with one Die. Update ends the link when either end is missing or uninitialised, or when
 * the ends are more than 400 apart; Touch ends it when the tether reaches its target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics.Dynamics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using Abronium;

sealed internal class GravityTether : PhysicsItem
{
    /// <summary>
    /// Must be set before any tether is constructed, because the constructor takes particle system
    /// 20 from it.
    /// </summary>
    public static ParticleEffectManager ParticleManager;
    protected PersonalParticleEmittor Emitter;
    private bool Repell;

    public PlayerShip Gun;
    public PhysicsItem source;
    public PhysicsItem target;

    public GravityTether(PlayerShip host, PhysicsItem GA, PhysicsItem GB, bool repell)
    {
        // The emitter starts at the tether's current Position; Update moves it onto the source
        // each frame.
        Emitter = new PersonalParticleEmittor(80, ParticleManager.GetParticleSystem(20), Position, Vector2.Zero, true);
        Attach(host, GA, GB, repell);
    }

    public override bool Touch(PhysicsItem gameObject)
    {
        if (gameObject != target)
            return false;

        Die(null, true);
        return base.Touch(gameObject);
    }

    public override PhysicsItem NewInstance()
    {
        return null;
    }

    /// <summary>
    /// Sets up an existing tether, either a new one or one being reused. Die later undoes the
    /// LinkCount or shotCount increment made here.
    /// </summary>
    public void Attach(PlayerShip host, PhysicsItem GA, PhysicsItem GB, bool repell)
    {
        source = GA;
        Gun = host;
        target = GB;
        Repell = repell;

        Position = GA.Position;

        Emitter.Resume();

        size = new Vector2(0.5f, 0.5f);
        isSolid = false;

        SetBodyType(BodyType.Kinematic);

        // The as casts expect the host's selected weapon to carry a GravityGun_Repelle as primary
        // for repel links, or a GravityGun_Attract as secondary for attract links; otherwise they
        // yield null.
        if (Repell)
            (Gun.GetWeapons().SelectedWeapon.PrimaryWeapon as GravityGun_Repelle).LinkCount++;
        else
            (Gun.GetWeapons().SelectedWeapon.SecondaryWeapon as GravityGun_Attract).shotCount++;

        IsInitialized = true;
    }
    public override void Die(PhysicsItem Killer, bool InstantKill)
    {
        Emitter.Stop();

        if (Repell)
            (Gun.GetWeapons().SelectedWeapon.PrimaryWeapon as GravityGun_Repelle).LinkCount--;
        else
            (Gun.GetWeapons().SelectedWeapon.SecondaryWeapon as GravityGun_Attract).shotCount--;

        base.Die(Killer, InstantKill);
    }
    public override void Update(float gameTime)
    {
        if (IsInitialized == false)
            return;

        if (target != null && source != null)
        {
            // Velocity always has length 1000 and points from source to target; the emitter throws
            // particles four times as fast.
            Velocity = Vector2.Normalize(target.Position - source.Position) * 1000f;

            Emitter.Position = source.Position;
            Emitter.Velocity = Velocity * 4;
            Emitter.Update(gameTime);

            // Health drains by 20.5 per unit of gameTime before the break checks run, so the frame
            // that ends the link still costs health.
            Gun.SetHealth(Gun.GetHealth() - gameTime * 20.5f);

            if (Vector2.Distance(source.Position, target.Position) > 400)
            {
                Die(null, true);
                return;
            }
            if (source.IsInitialized == false || target.IsInitialized == false)
            {
                Die(null, true);
                return;
            }
        }
        else
            Die(null, true);
    }
}
