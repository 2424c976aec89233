/*
 * Base for ship weapons, combining a cooldown timer with a health cost paid by the owner on each
 * shot. SetUp binds the weapon to its spawner data and owning ship. Update counts the cooldown
 * down. Fire checks cooldown and cost, restarts the timer, calls the subclass shot through Fire3,
 * charges the owner and then plays the sound.
 */
using System;
using System.Linq;
using System.Text;
using FloodedRenderEngine;
using AbroniumData;
using Farseer.Xna.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using GameTypes;
using FloodedRenderEngine.GUI;
using FloodedRenderEngine.ParticleSystem2d;
using FloodedRenderEngine.SceneItems;

namespace Abronium
{
  public abstract partial class Weapon : PhysicsItem
  {
    protected PlayerShip Owner;

    protected float CooldownRemaining;
    protected float CooldownTime;
    protected ProjectileSpawner Context;
    protected int Ammo;
    protected bool Armed;
    protected string FireSound;

    protected Weapon() { }

    public int GetId()
    {
      return Context.Id;
    }
    public int GetAmmo()
    {
      return Ammo;
    }
    public void SetAmmo(int value)
    {
      Ammo = value;
    }
    public bool IsArmed()
    {
      return Armed;
    }
    /// <summary>
    /// State is reset before base.SetUp and Context is assigned after it. A null Parent throws only
    /// after the base set-up has already run.
    /// </summary>
    public override void SetUp(ProjectileSpawner Data, PlayerShip Parent)
    {
      CooldownRemaining = 0;
      CooldownTime = 0;
      Ammo = 0;
      FireSound = string.Empty;
      base.SetUp(Data, Parent);
      Context = Data;

      if (Parent == null)
        throw new ArgumentNullException(StringDecoder.GetString(279172381));
      Owner = Parent;
    }
    public abstract int GetAmmoCost();
    public abstract void DrawWeapon(float elapsed, SpriteBatch spriteBatch, Camera camera);
    public override void Initialize()
    {
      IsInitialized = true;
    }
    public override void Update(float elapsed)
    {
      // The timer is clamped at zero, so 0.1 remaining minus an elapsed of 0.25 gives 0 rather
      // than -0.15.
      if (CooldownRemaining > 0.0)
        CooldownRemaining = MathHelper.Max(CooldownRemaining - elapsed, 0);
    }
    public virtual void Fire()
    {
      // Firing is blocked while cooling down, or when the cost exceeds 4 and is more than the
      // owner's value returned by GetHealth.
      if (CooldownRemaining > 0.0 ||
          Ammo > 4 && Owner.GetHealth() < Ammo)
        return;

      // The cooldown restarts before Fire3 runs, so the shot counts as taken even if Fire3 fires
      // nothing.
      Owner.SetSpawnProtected(false);
      CooldownRemaining = CooldownTime;
      Fire3();

      // Ammo acts as the health cost of a shot, so with Ammo 6 and health 10 the owner is left at
      // 4. A cost of 0 leaves health regeneration alone.
      Owner.SetHealth(Owner.GetHealth() - Ammo);
      if (Ammo > 0)
        Owner.DelayHealthRegen();

      if (!string.IsNullOrEmpty(FireSound))
      {
        // This return skips only the sound; the cooldown and the health charge have already been
        // applied.
        if (this is RopeGun && ((RopeGun)this).IsHeld())
          return;
        SoundManager.PlayCueAt(EventCategory.Weapons_fire, FireSound, Owner);
      }
    }
  }
}
