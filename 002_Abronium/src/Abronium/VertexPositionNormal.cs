/*
 * Vertex layout with one position and one normal, given as a declaration element table plus a byte
 * stride.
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
  /// <summary>
  /// Custom vertex structure for drawing primitive shapes.
  /// </summary>
  public struct VertexPositionNormal
  {
    public Vector3 Position;
    public Vector3 Normal;

    public VertexPositionNormal(Vector3 position, Vector3 normal)
    {
      Position = position;
      Normal = normal;
    }

    /// <summary>
    /// The normal starts at byte 12 because the Vector3 position before it holds three 4-byte
    /// floats.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
      //                      offset    format   usage            usage index
      new VertexElement(0,   VertexElementFormat.Vector3,   VertexElementUsage.Position, 0),
      new VertexElement(3*4, VertexElementFormat.Vector3,   VertexElementUsage.Normal,   0),
    };

    /// <summary>
    /// Six 4-byte floats give a 24-byte stride, which must match the offsets above.
    /// </summary>
    public const int SizeInBytes = 6 * 4;
  }
}
