using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems;

namespace AbroniumData
{
    /// <summary>
    /// A point light: its colour, its radius in map pixels and where it stands.
    /// </summary>
    public class LightSource
    {
        public Vector3 Color { get; set; }
        public int Radius { get; set; }
        public Vector2 MapPosition { get; set; }

        public LightSource() { }

        public LightSource(Vector3 color, int radius, Vector2 position)
        {
            Color = color;
            Radius = radius;
            MapPosition = position;
        }
    }

    /// <summary>
    /// The lights of a map. The lightmap itself is not drawn.
    /// </summary>
    public class LightSourceList : List<LightSource>
    {
        public void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
        }

        public void RenderLightmap(ConvexHullList hulls, SpriteBatch spriteBatch, Camera camera, int cameraIndex)
        {
        }

        public void Draw(SpriteBatch spriteBatch, Camera camera, int cameraIndex)
        {
        }

        /// <summary>
        /// Drops the lights.
        /// </summary>
        public void Clean()
        {
            Clear();
        }
    }

    /// <summary>
    /// The shadow-casting outlines of a map.
    /// </summary>
    public class ConvexHullList : List<VectorSprite>
    {
        public void LoadContent(GraphicsDevice graphicsDevice)
        {
        }
    }
}
