using System;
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
  /// <summary>
  /// Geometric primitive class for drawing donuts.
  /// </summary>
  public sealed class TorusPrimitive : GeometricPrimitive
  {
    /// <summary>
    /// Constructs a new torus primitive,
    /// using default settings.
    /// </summary>
    public TorusPrimitive()
    {

    }

    /// <summary>
    /// Ring and tube both use 32 steps, giving 32 * 32 = 1024 vertices and 6 * 1024 = 6144 indices.
    /// </summary>
    public override void SetUp(ProjectileSpawner Data, PlayerShip Parent)
    {
      base.SetUp(Data, Parent);

      float diameter = 1;
      float thickness = 0.333f;
      int tessellation = 32;

      // Fewer than three steps cannot enclose any area.
      if (tessellation < 3)
        throw new ArgumentOutOfRangeException(StringDecoder.GetString(279167845));

      // First we loop around the main ring of the torus.
      for (int i = 0; i < tessellation; i++)
      {
        // Angle around the main ring, e.g. i = 8 of 32 gives a quarter turn.
        float outerAngle = i * MathHelper.TwoPi / tessellation;

        // Create a transform matrix that will align geometry to
        // slice perpendicularly though the current ring position.
        Matrix transform = Matrix.CreateTranslation(diameter / 2, 0, 0) *
                            Matrix.CreateRotationY(outerAngle);

        // Now we loop along the other axis, around the side of the tube.
        for (int j = 0; j < tessellation; j++)
        {
          float innerAngle = j * MathHelper.TwoPi / tessellation;

          float dx = (float)Math.Cos(innerAngle);
          float dy = (float)Math.Sin(innerAngle);

          // Create a vertex.
          Vector3 normal = new Vector3(dx, dy, 0);
          // Tube radius is half the thickness, about 0.1665, while the ring radius is half the
          // diameter, 0.5.
          Vector3 position = normal * thickness / 2;

          position = Vector3.Transform(position, transform);
          // Normals are transformed without the translation so they keep only the ring's rotation.
          normal = Vector3.TransformNormal(normal, transform);

          AddVertex(position, normal);

          // And create indices for two triangles.
          int nextI = (i + 1) % tessellation;
          int nextJ = (j + 1) % tessellation;

          // Vertex index is i * tessellation + j, matching the order in which vertices are added
          // above.
          AddIndex(i * tessellation + j);
          AddIndex(i * tessellation + nextJ);
          AddIndex(nextI * tessellation + j);

          AddIndex(i * tessellation + nextJ);
          AddIndex(nextI * tessellation + nextJ);
          AddIndex(nextI * tessellation + j);
        }
      }
    }
    public override PhysicsItem NewInstance()
    {
      return new TorusPrimitive();
    }
    public static void LoadContent(GameRoot GameRoot,
                                    IngameMessageManager MessageManager,
                                    ParticleEffectManager ParticleEffectManager,
                                    Map LoadingMap)
    {
      // The graphics device is stored for shared use and cleared again on unload.
      isPrepared = true;
      graphicsDevice = GameRoot.GetGraphicsDevice();
    }
    public static void UnloadContent()
    {
      isPrepared = false;
      graphicsDevice = null;
    }
  }
}
