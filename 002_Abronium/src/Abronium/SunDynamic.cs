/*
 * Draws a sun as three stacked sprite layers that share one position, size and tint and turn at
 * their own rates. SetUp reads the tint and the visible, active and movable flags from the spawner
 * settings that the base SetUp stores in Context. Update advances the three angles each frame, and
 * DrawMarkers draws the layers in inner, middle, outer order. The static flag is set by
 * LoadContent and cleared by UnloadContent.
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
  sealed class SunDynamic : WorldMapObject
  {
    /// <summary>
    /// Shared by every instance, so loading content for one sun marks it loaded for all of them.
    /// </summary>
    protected static bool ContentLoaded = false;
    Color _ColorColor = Color.White;

    float _innerRotation;
    float _middleRotation;
    float _outerRotation;

    public SunDynamic()
    {
    }
    public static bool IsContentLoaded()
    {
      return ContentLoaded;
    }
    public static void SetContentLoaded(bool value)
    {
      ContentLoaded = value;
    }
    public override void SetUp(ProjectileSpawner Data, PlayerShip Parent)
    {
      base.SetUp(Data, Parent);

      // Context is only set inside base.SetUp, so these checks must come after that call. The base
      // copies keys 36, 37 and 42 when they exist, and here a missing key turns the flag off
      // instead of leaving its earlier value.
      if (!Context.settings.ContainsKey(36))
        isVisible = false;
      if (!Context.settings.ContainsKey(37))
        isActive = false;
      if (!Context.settings.ContainsKey(42))
        isMovable = false;

      if (Context.settings.ContainsKey(24))
        _ColorColor = (Color)Data.settings[24];
    }
    public override PhysicsItem NewInstance()
    {
      return new SunDynamic();
    }
    public override void Initialize()
    {
      // The base set-up runs only when setting 43 is present and true, but the object is marked
      // initialized either way.
      if (Context.settings.ContainsKey(43) && (bool)Context.settings[43])
        base.Initialize();
      IsInitialized = true;
    }
    public override void DrawMarkers(float elapsed, SpriteBatch spriteBatch, Camera camera)
    {
      // Each layer takes its tile through tileIndexMap entries 3, 4 and 5, and the outer ring is
      // drawn last so it sits on top.
      base.Draw(elapsed, spriteBatch,
          Context.Material.Texture,
          new Rectangle?(Context.Material.Tiles[Context.tileIndexMap[3]].SourceRectangle),
          _innerRotation,
          Position,
          GetSize(),
          _ColorColor,
          camera);
      base.Draw(elapsed, spriteBatch,
          Context.Material.Texture,
          new Rectangle?(Context.Material.Tiles[Context.tileIndexMap[4]].SourceRectangle),
          _middleRotation,
          Position,
          GetSize(),
          _ColorColor,
          camera);
      base.Draw(elapsed, spriteBatch,
          Context.Material.Texture,
          new Rectangle?(Context.Material.Tiles[Context.tileIndexMap[5]].SourceRectangle),
          _outerRotation,
          Position,
          GetSize(),
          _ColorColor,
          camera);
    }
    public void SetBrightness(float brightness)
    {
      // Color times float scales all four channels, alpha included, so 0.5 gives a half-bright,
      // half-transparent white. This replaces any tint read from setting 24.
      _ColorColor = new Color(1.0f, 1.0f, 1.0f) * brightness;
    }
    public override void Update(float elapsed)
    {
      // With an elapsed of 0.5, the inner ring gains 0.05 radians, the middle ring loses 0.05 and
      // the outer ring gains 0.1.
      _innerRotation += elapsed * 0.1f;
      _middleRotation -= elapsed * 0.1f;
      _outerRotation += elapsed * 0.2f;

      base.Update(elapsed);
    }
    public static void LoadContent(GameRoot game, IngameMessageManager messageManager, ParticleEffectManager particleEffectManager, Map map)
    {
      ContentLoaded = true;
    }
    public static void UnloadContent()
    {
      ContentLoaded = false;
    }
  }
}
