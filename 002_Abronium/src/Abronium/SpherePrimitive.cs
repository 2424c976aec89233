using System;
using System.Collections.Generic;
using FloodedRenderEngine;
using AbroniumData;
using FloodedRenderEngine.SceneItems;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using System.Xml;
using GameTypes;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics;
using System.Xml.Serialization;

namespace Abronium
{
    /// <summary>
    /// Unit-diameter UV sphere with 16 latitude bands and 32 longitudes. That gives 1 + 15 * 32 + 1
    /// = 482 vertices and 2 * 32 + 14 * 32 * 2 = 960 triangles.
    /// </summary>
    public sealed class SpherePrimitive : GeometricPrimitive
    {
        public SpherePrimitive()
        {
        }

        public override void SetUp(ProjectileSpawner map, PlayerShip owner)
        {
            base.SetUp(map, owner);

            float diameter = 1;
            int tessellation = 16;

            if (tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            int verticalSegments = tessellation;
            int horizontalSegments = tessellation * 2;

            float radius = diameter / 2;

            // Start with a single vertex at the bottom of the sphere.
            AddVertex(Vector3.Down * radius, Vector3.Down);

            // Create rings of vertices at progressively higher latitudes.
            for (int i = 0; i < verticalSegments - 1; i++)
            {
                // Rings run from just above the south pole to just below the north pole. The poles
                // themselves are the single vertices added before and after the rings.
                float latitude = ((i + 1) * MathHelper.Pi /
                                            verticalSegments) - MathHelper.PiOver2;

                float dy = (float)System.Math.Sin(latitude);
                float dxz = (float)System.Math.Cos(latitude);

                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;

                    float dx = (float)System.Math.Cos(longitude) * dxz;
                    float dz = (float)System.Math.Sin(longitude) * dxz;

                    Vector3 normal = new Vector3(dx, dy, dz);

                    AddVertex(normal * radius, normal);
                }
            }

            // Finish with a single vertex at the top of the sphere.
            AddVertex(Vector3.Up * radius, Vector3.Up);

            // Create a fan connecting the bottom vertex to the bottom latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                AddIndex(0);

                // Each ring starts at vertex 1, after the bottom pole. The modulo wraps the last
                // segment back to the ring's first vertex.
                AddIndex(1 + (i + 1) % horizontalSegments);
                AddIndex(1 + i);
            }

            // Fill the sphere body with triangles joining each pair of latitude rings.
            for (int i = 0; i < verticalSegments - 2; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    int nextI = i + 1;
                    int nextJ = (j + 1) % horizontalSegments;

                    AddIndex(1 + i * horizontalSegments + j);
                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);

                    AddIndex(1 + i * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + nextJ);
                    AddIndex(1 + nextI * horizontalSegments + j);
                }
            }

            // Create a fan connecting the top vertex to the top latitude ring.
            for (int i = 0; i < horizontalSegments; i++)
            {
                // The top fan counts back from GetCurrentVertex(): the last vertex is the top pole, and the
                // ring before it is the top ring.
                AddIndex(GetCurrentVertex() - 1);

                AddIndex(GetCurrentVertex() - 2 - (i + 1) % horizontalSegments);
                AddIndex(GetCurrentVertex() - 2 - i);
            }
        }

        public override PhysicsItem NewInstance()
        {
            return new SpherePrimitive();
        }

        public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particleManager, AbroniumData.Map currentMap)
        {
            GeometricPrimitive.isPrepared = true;
            GeometricPrimitive.graphicsDevice = game.GetGraphicsDevice();
        }

        public static void UnloadContent()
        {
            GeometricPrimitive.isPrepared = false;
            GeometricPrimitive.graphicsDevice = null;
        }
    }
}
