/*
 * SetUp builds a cylinder mesh with height 1, diameter 1 and 32 segments into the
 * GeometricPrimitive buffers. The side is a ring of paired top and bottom vertices with two
 * triangles per segment, followed by a top cap and a bottom cap. LoadContent and UnloadContent set
 * and clear the shared graphics device and prepared flag on GeometricPrimitive.
 */
using System;
using System.Text;
using AbroniumData;
using Microsoft.Xna.Framework;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

namespace Abronium
{
    public sealed class CylinderPrimitive : GeometricPrimitive
    {
        public CylinderPrimitive() : base() { }

		public override void SetUp(ProjectileSpawner data, PlayerShip owner)
		{
		    base.SetUp(data, owner);

			const int height = 1;
			const int diameter = 1;
			const int tessellation = 32;
			
	        // With tessellation fixed at 32 this never throws. Fewer than 3 segments would not
	        // enclose an area.
	        if (tessellation < 3)
	            throw new ArgumentOutOfRangeException(StringDecoder.GetString(279167845));

	        Single halfHeight = height / 2f;
	        Single _radius = diameter / 2f;
	        for (Int32 i = 0; i < tessellation; i++)
	        {
	            Vector3 outerppppp = getCircleVector(i, tessellation);
	            AddVertex(outerppppp * _radius + Vector3.Up * halfHeight, outerppppp);
	            AddVertex(outerppppp * _radius + Vector3.Down * halfHeight, outerppppp);
	            // Vertex 2i is on top and 2i+1 is below. The modulo wraps the last segment back to
	            // the first pair, so with 32 segments i=31 uses 62, 63, 0 and 1.
	            AddIndex(i * 2);
	            AddIndex(i * 2 + 1);
	            AddIndex((i * 2 + 2) % (tessellation * 2));
	            AddIndex(i * 2 + 1);
	            AddIndex((i * 2 + 3) % (tessellation * 2));
	            AddIndex((i * 2 + 2) % (tessellation * 2));
	        }
	        // The caps come after the side, so their vertex indices start at 64.
	        CreateCylinderCap(tessellation, halfHeight, _radius, Vector3.Up);
	        CreateCylinderCap(tessellation, halfHeight, _radius, Vector3.Down);
		}
		
		public override PhysicsItem NewInstance() {
		    return new CylinderPrimitive();
		}

        void CreateCylinderCap(Int32 tessellation, Single height, Single radius, Vector3 normal)
        {
            // Indices are added before this cap's vertices, so GetCurrentVertex is the cap's first
            // vertex, and tessellation−2 triangles fan out from it. The winding is reversed for
            // the downward cap.
            for (Int32 i = 0; i < tessellation - 2; i++)
            {
	            if (normal.Y > 0f) {
	                AddIndex(GetCurrentVertex());
	                AddIndex(GetCurrentVertex() + (i + 1) % tessellation);
	                AddIndex(GetCurrentVertex() + (i + 2) % tessellation);
	            } else {
	                AddIndex(GetCurrentVertex());
	                AddIndex(GetCurrentVertex() + (i + 2) % tessellation);
	                AddIndex(GetCurrentVertex() + (i + 1) % tessellation);
	            }
            }
            for (Int32 i = 0; i < tessellation; i++)
            {
                // Cap vertices take the cap normal, not the radial one used on the side.
                Vector3 curPos = (getCircleVector(i, tessellation) * radius + normal * height);
                AddVertex(curPos, normal);
            }
        }

        //Returns a position on a unit circle
        static Vector3 getCircleVector(Int32 i, Int32 tessellation)
        {
            // The angle is i/tessellation of a full turn. i=8 of 32 gives a quarter turn and
            // returns (0, 0, 1).
            Single radInOneSlice = i * MathHelper.TwoPi / tessellation;
            Single tempSin = (Single)Math.Cos(radInOneSlice);
            Single tempCos = (Single)Math.Sin(radInOneSlice);
            return new Vector3(tempSin, 0f, tempCos);
        }
		
		public static void LoadContent(GameRoot root, IngameMessageManager messages, ParticleEffectManager particles, Map map) {
			GeometricPrimitive.isPrepared = true;
			GeometricPrimitive.graphicsDevice = root.GetGraphicsDevice();
		}
		
		public static void UnloadContent() {
			GeometricPrimitive.isPrepared = false;
			GeometricPrimitive.graphicsDevice = null;
		}
    }
}
