/*
 * Base for placed map objects that take their size, shape, physics values and state flags from a
 * spawner's keyed settings. SetUp stores the spawner and owner, applies defaults and then
 * overrides each value whose key is present. Subclasses supply DrawMarkers and can read those
 * settings later through Context.
 */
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
  public abstract class WorldMapObject : PhysicsItem
  {
    protected PlayerShip Owner;
    protected ProjectileSpawner Context;

    public abstract void DrawMarkers(float elapsed, SpriteBatch spriteBatch,
                                      Camera camera);
    protected WorldMapObject() { }
    public PlayerShip GetOwner()
    {
      return Owner;
    }
    /// <summary>
    /// Replaces the owner that SetUp set from its Parent argument.
    /// </summary>
    public void SetOwner(PlayerShip Owner)
    {
      this.Owner = Owner;
    }
    public int GetMapId()
    {
      return Context.Id;
    }
    public override void SetUp(ProjectileSpawner Data, PlayerShip Parent)
    {
      base.SetUp(Data, Parent);
      Context = Data;
      Owner = Parent;

      // These defaults stay in place when Data is null or a key is missing, so a bare object is 4
      // by 4 with mass 10.
      size = new Vector2(4, 4);
      SetMass(10f);

      if (Data != null)
      {
        // Sizes are stored in tenths, so a value of 25 gives 2.5. Height copies width when key 56
        // is missing, even if key 2 was missing too.
        if (Data.settings.ContainsKey(2))
          size.X = (int)Data.settings[2] * 0.1f;
        if (Data.settings.ContainsKey(56))
          size.Y = (int)Data.settings[56] * 0.1f;
        else
          size.Y = size.X;

        if (Data.settings.ContainsKey(25))
          shape = (ObjectShape)Data.settings[25];

        if (Data.settings.ContainsKey(1))
          SetMass((float)Data.settings[1]);
        if (Data.settings.ContainsKey(73))
          SetRestitution((float)Data.settings[73]);
        if (Data.settings.ContainsKey(74))
          SetLinearDamping((float)Data.settings[74]);

        // Each flag is written only when its key exists; otherwise it keeps whatever value it
        // already had.
        if (Data.settings.ContainsKey(36))
          isVisible = (bool)Data.settings[36];
        if (Data.settings.ContainsKey(37))
          isActive = (bool)Data.settings[37];
        if (Data.settings.ContainsKey(38))
          isSelected = (bool)Data.settings[38];
        if (Data.settings.ContainsKey(39))
          isHighlighted = (bool)Data.settings[39];
        if (Data.settings.ContainsKey(40))
          isLocked = (bool)Data.settings[40];
        if (Data.settings.ContainsKey(41))
          isSolid = (bool)Data.settings[41];
        if (Data.settings.ContainsKey(42))
          isMovable = (bool)Data.settings[42];
      }
    }
  }
}
