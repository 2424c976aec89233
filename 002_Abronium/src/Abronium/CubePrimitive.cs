/*
 * Builds a cube with edge length 1, centred on the origin and aligned with the axes, one face per
 * outward normal. LoadContent sets the graphics device that every GeometricPrimitive shares.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AbroniumData;

using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework.Content;

namespace Abronium
{
    public sealed class CubePrimitive : GeometricPrimitive
    {
        public CubePrimitive()
        { }

        public override void SetUp(ProjectileSpawner mapObject, PlayerShip p)
        {
            base.SetUp(mapObject, p);

            float diameter = 1;

            Vector3[] normals = new Vector3[]
                {
                new Vector3(0, 0, 1),
                new Vector3(0, 0, -1),
                new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
                new Vector3(0, 1, 0),
                new Vector3(0, -1, 0),
                };
            foreach (Vector3 normal in normals)
            {
                // side1 cycles the normal's components and side2 is perpendicular to both. For
                // normal (0,0,1) they are (0,1,0) and (-1,0,0), so the face's first corner is
                // (0.5,-0.5,0.5).
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);

                // Indices are offset by the value GetCurrentVertex() returns before the face's four
                // vertices are added.
                AddIndex(GetCurrentVertex() + 0);
                AddIndex(GetCurrentVertex() + 1);
                AddIndex(GetCurrentVertex() + 2);
                AddIndex(GetCurrentVertex() + 0);
                AddIndex(GetCurrentVertex() + 2);
                AddIndex(GetCurrentVertex() + 3);

                // Each face adds four corners at ±0.5 on its two in-face axes and 0.5 along its
                // normal, for 24 vertices and 36 indices in total. The face's two triangles share
                // corners 0 and 2.
                AddVertex((normal - side1 - side2) * diameter / 2f, normal);
                AddVertex((normal - side1 + side2) * diameter / 2f, normal);
                AddVertex((normal + side1 + side2) * diameter / 2f, normal);
                AddVertex((normal + side1 - side2) * diameter / 2f, normal);
            }
        }

        #region Implementation of GameEmitable

        public override PhysicsItem NewInstance()
        {
            return new CubePrimitive();
        }

        public static void LoadContent(GameRoot _root, IngameMessageManager _messages, ParticleEffectManager _particles, AbroniumData.Map _map)
        {
            // This is static state on the base class, so all primitives share this device.
            GeometricPrimitive.isPrepared = true;
            GeometricPrimitive.graphicsDevice = _root.GetGraphicsDevice();
        }

        public static void UnloadContent()
        {
            GeometricPrimitive.isPrepared = false;
            GeometricPrimitive.graphicsDevice = null;
        }

        #endregion
    }
}
