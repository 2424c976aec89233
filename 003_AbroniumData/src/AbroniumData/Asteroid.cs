using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;

namespace AbroniumData
{
    /// <summary>
    /// A background rock that drifts and spins inside its area and re-enters on the opposite
    /// side when it drifts out.
    /// </summary>
    public class Asteroid : SceneItem
    {
        private static Texture2D texture;

        private Vector2 areaMin;
        private Vector2 areaMax;
        private float rotation;
        private float spin;

        /// <summary>
        /// The shared texture; the asset name held is the type's own name.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            texture = content.Load<Texture2D>(nameof(Asteroid));
        }

        public static void UnloadContent()
        {
            texture = null;
        }

        public void Initialize(GraphicsDevice graphicsDevice, Vector2 min, Vector2 max)
        {
            areaMin = min;
            areaMax = max;
        }

        /// <summary>
        /// A random place in the area, with a random drift of 5 to 20 units per second and a
        /// spin of up to a quarter turn per second either way.
        /// </summary>
        public void InitAsteroidPosition()
        {
            Position = new Vector2(RandomMath.RandomBetween(areaMin.X, areaMax.X), RandomMath.RandomBetween(areaMin.Y, areaMax.Y));
            Velocity = RandomMath.RandomDirection() * RandomMath.RandomBetween(5f, 20f);
            rotation = RandomMath.RandomBetween(0f, MathHelper.TwoPi);
            spin = RandomMath.RandomBetween(-MathHelper.PiOver2, MathHelper.PiOver2);
        }

        public void Update(float elapsed)
        {
            Vector2 position = Position + Velocity * elapsed;
            Vector2 size = areaMax - areaMin;
            if (position.X < areaMin.X) position.X += size.X;
            else if (position.X > areaMax.X) position.X -= size.X;
            if (position.Y < areaMin.Y) position.Y += size.Y;
            else if (position.Y > areaMax.Y) position.Y -= size.Y;
            Position = position;
            rotation += spin * elapsed;
        }

        /// <summary>
        /// Queues the rock on its layer; the light position does not change how it is drawn.
        /// </summary>
        public void Draw(float elapsed, SpriteBatch spriteBatch, Camera camera, Vector3 lightPosition)
        {
            if (texture == null)
                return;
            DrawingManager.DrawOnLayer(new DrawRequest(texture, Position, false, rotation, Vector2.One, Color.White), Layer, DrawingBlendingType.AlphaBlend);
        }
    }
}
