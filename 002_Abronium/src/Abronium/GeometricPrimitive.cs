#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AbroniumData;
using FloodedRenderEngine;
using GameTypes;

using Camera = FloodedRenderEngine.SceneItems.Camera;
#endregion

namespace Abronium
{
	/// <summary>
	/// Primitive object which makes up a 3D mesh.
	/// </summary>
	public abstract class GeometricPrimitive : WorldMapObject
	{
		/// <summary>
		/// Shared storage for the vertex and index data defining this primitive.
		/// </summary>
		List<VertexPositionNormal> vertices = new List<VertexPositionNormal>();
		/// <summary>
		/// Indices are 16-bit, so a primitive can address at most 65536 vertices; AddIndex rejects
		/// anything larger.
		/// </summary>
		List<ushort> indices = new List<ushort>();


		/// <summary>
		/// Vertex declaration instance.
		/// </summary>
		private VertexDeclaration vertexDeclaration;

		/// <summary>
		/// Vertex array instance.
		/// </summary>
		private VertexBuffer vertexBuffer;

		/// <summary>
		/// Index array instance.
		/// </summary>
		private IndexBuffer indexBuffer;

		/// <summary>
		/// Effect class instance.
		/// </summary>
		private BasicEffect basicEffect;

		/// <summary>
		/// Rasterizer instance, wireframe state.
		/// </summary>
		private RasterizerState WIREFRAME;

		/// <summary>
		/// Rasterizer instance, solid state.
		/// </summary>
		private RasterizerState SOLID;

		/// <summary>
		/// If true - geometric shape is wireframe, otherwise it will be solid.
		/// </summary>
		protected bool isWireframe;

		/// <summary>
		/// Object diffuse color.
		/// </summary>
		protected Color primitiveColor;

		/// <summary>
		/// Gives for the possibility to affect the size by this modifier.
		/// </summary>
		protected float sizeFactor;

		/// <summary>
		/// Vector3 for the scaling purposes.
		/// </summary>
		protected Vector3 baseScale;

		/// <summary>
		/// Forces angle to change under orientation specified by the vector value.
		/// </summary>
		protected Vector3 rotation;

		/// <summary>
		/// Rotates the object under angle defined by the vector values.
		/// </summary>
		protected Vector3 rotationSpeed;
		
		/// <summary>
		/// This is a value which stores graphics device object and should be initiated before 
		/// any GeometricPrimitive objects.
		/// </summary>
		public static GraphicsDevice graphicsDevice;

		/// <summary>
		/// Shared across every primitive. graphicsDevice must be assigned before Initialize,
		/// because CreateBuffers builds on it.
		/// </summary>
		public static bool isPrepared;

		#region XTABLE

		/// <summary>
		/// Constructs a new geometric primitive.
		/// </summary>
		protected GeometricPrimitive()
		{ }

		#endregion

		/// <summary>
		/// The depth scale is the smaller of width and height, so a 40x20 shape gets a depth scale
		/// of 20.
		/// </summary>
		public override void SetUp(ProjectileSpawner _data, PlayerShip _owner)
		{
			base.SetUp(_data, _owner);

			baseScale = new Vector3(size.X, size.Y,Math.Min(size.X,size.Y));

			primitiveColor = Color.White;
			
			// Each setting value is cast straight to its type, so a wrongly typed entry throws.
			// Any missing setting keeps the field's default; a missing setting 47 leaves
			// sizeFactor at 0, which collapses the view and translation.
			if (_data.settings.ContainsKey(24))
			{
				primitiveColor = (Color)_data.settings[24];
			}
			if (_data.settings.ContainsKey(63))
			{
				rotation = (Vector3)_data.settings[63];
			}
			if (_data.settings.ContainsKey(64))
			{
				rotationSpeed = (Vector3)_data.settings[64];
			}
			if (_data.settings.ContainsKey(65))
			{
				isWireframe = (bool)_data.settings[65];
			}
			if (_data.settings.ContainsKey(47))
			{
				sizeFactor = (float)_data.settings[47];
			}

			return;
		}
		
		/// <summary>
		/// Subclasses must have added every vertex and index before this runs, since the buffers
		/// are built from the lists once and not rebuilt.
		/// </summary>
		public override void Initialize()
		{
			IsInitialized = true;
			// The wireframe state turns off culling so back edges still show; the solid state
			// culls counterclockwise faces.
			WIREFRAME = new RasterizerState()
			{
				FillMode = FillMode.WireFrame,
				CullMode = Microsoft.Xna.Framework.Graphics.CullMode.None
			}; 
			SOLID = new RasterizerState()
			{
				FillMode = FillMode.Solid,
				CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace
			};
			
			CreateBuffers(graphicsDevice);
			return;
		}

		/// <summary>
		/// Adds a new vertex to the primive, along with its normal.
		/// The normal should be passed as a unit length vector.
		/// </summary>
		protected void AddVertex(Vector3 vertex, Vector3 normal)
		{
			this.vertices.Add(new VertexPositionNormal(vertex, normal));
		}

		/// <summary>
		/// Adds a new index to the primitive. Within each group of three indices
		/// describing a triangle, vertices are wound in counterclockwise order.
		/// Across the entire index buffer, triangles may be wound in either
		/// direction, as the rasterizer cull mode can be set to none, clockwise,
		/// or counterclockwise.
		/// </summary>
		protected void AddIndex(int index)
		{
			// Only the upper bound is checked; a negative index would wrap when cast to ushort.
			if (index > ushort.MaxValue) throw new ArgumentOutOfRangeException("index");

			this.indices.Add((ushort)index);
		}

		/// <summary>
		/// Queries the index of the current vertex. This starts at
		/// zero, and increments every time AddVertex is called.
		/// </summary>
		protected int GetCurrentVertex()
		{
			return this.vertices.Count;
		}

		/// <summary>
		/// Creates the buffers for this primitive, ready to be drawn.
		/// This works by converting the raw vertex and index data
		/// stored inside the GeometricPrimitive class into Vertex Buffer and
		/// Index Buffer data.
		/// </summary>
		protected void CreateBuffers(GraphicsDevice graphicsDevice)
		{

			this.vertexDeclaration = new VertexDeclaration(VertexPositionNormal.VertexElements);
			// Create a vertex buffer, and copy our vertex data into it.
			this.vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormal),
												 this.vertices.Count, BufferUsage.None);

			this.vertexBuffer.SetData(this.vertices.ToArray());

			// Create an index buffer, and copy our index data into it.
			this.indexBuffer = new IndexBuffer(graphicsDevice, typeof(ushort),
											   this.indices.Count, BufferUsage.None);

			this.indexBuffer.SetData(this.indices.ToArray());

			// Create a BasicEffect, which will be used to render the primitive.
			this.basicEffect = new BasicEffect(graphicsDevice);
			this.basicEffect.EnableDefaultLighting();
			this.basicEffect.PreferPerPixelLighting = true;
		}

		/// <summary>
		/// Finalizes an instance of the GeometricPrimitive class.
		/// </summary>
		~GeometricPrimitive()
		{
			// The finalizer passes false, so no GPU resource is released from the finalizer
			// thread.
			Dispose(false);
		}
	
		/// <summary>
		///	Unregister this object from the scene and release its resources when it explodes.
		/// </summary>
		/// <param name="_other"></param>
		/// <param name="_explode"></param>
		public override void Die(PhysicsItem _other, bool _explode)
		{
			base.Die(_other,_explode);

			// Buffers are released only when the primitive explodes; a quiet death keeps them.
			if (_explode)
			{
				ReleaseResources();
			}
		}

		/// <summary>
		/// Releases the graphics resources of this primitive.
		/// </summary>
		public void ReleaseResources()
		{
			Dispose(true);
		    // Once resources are released explicitly, the finalizer has nothing left to do.
		    System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(vertexDeclaration != null) vertexDeclaration.Dispose();
				if(vertexBuffer != null) vertexBuffer.Dispose();
				if(indexBuffer != null) indexBuffer.Dispose();
				if(basicEffect != null) basicEffect.Dispose();
					
			}
		}
		
		public override void Update(float gameTime)
		{
			// The rotation angles grow without limit; they are never wrapped to 2π.
			if (rotationSpeed.X != 0 || rotationSpeed.Y != 0 || rotationSpeed.Z != 0)
			{
				rotation.X += rotationSpeed.X * gameTime;
				rotation.Y += rotationSpeed.Y * gameTime;
				rotation.Z += rotationSpeed.Z * gameTime;
			}
			
			return;
		}

		public override void DrawMarkers(float gameTime, SpriteBatch spriteBatch, FloodedRenderEngine.SceneItems.Camera camera)
		{
			this.DrawPrimitive(camera, spriteBatch);
		}

		public void DrawWithEffect(Effect effect)
		{
			GraphicsDevice device = effect.GraphicsDevice;
			device.SetVertexBuffer(this.vertexBuffer);
			device.Indices = this.indexBuffer;

			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				// The index list is read as a triangle list, so a count that is not a multiple of
				// 3 leaves the extra indices undrawn.
				int primitiveCount = this.indices.Count / 3;
				device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.vertices.Count, 0, primitiveCount);
			}
		}

		/// <summary>
		/// Draws the primitive as seen from the camera.
		/// </summary>
		/// <param name="camera"></param>
		public void DrawPrimitive(Camera camera, SpriteBatch spriteBatch)
		{
			if (!camera.OnScreen(Position,size,sizeFactor))
			{
				return;
			}

			// The eye sits at z -10 looking toward +z at the camera's position, scaled by
			// sizeFactor and zoom, with down as up so screen-style y-down coordinates line up.
			Matrix mView = Matrix.CreateTranslation(0.0F, 0.0F, 1.0F) * Matrix.CreateRotationY(MathHelper.ToRadians(camera.Rotation)) *
				Matrix.CreateRotationX(MathHelper.ToRadians(0.0F)) * Matrix.CreateLookAt(new Vector3(camera.Position.X * sizeFactor * camera.Zoom.X, camera.Position.Y * sizeFactor * camera.Zoom.Y, -10.0F), new Vector3(camera.Position.X * sizeFactor * camera.Zoom.X, camera.Position.Y * sizeFactor * camera.Zoom.Y, 0.0F), Vector3.Down);
			
			// Order matters: scale, then X, Y and Z rotation, then translation to the position
			// pushed to z 5000. Reordering changes where and how the shape appears.
			Matrix mWorld = Matrix.CreateScale(baseScale * camera.Zoom.X) * 
				Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * 
				Matrix.CreateRotationZ(rotation.Z) * Matrix.CreateTranslation(new Vector3(Position,5000) * camera.Zoom.X * sizeFactor);
			
			basicEffect.World = mWorld;
			basicEffect.View = mView;
			basicEffect.Projection = camera.ProjectionMatrix3D;
			basicEffect.DiffuseColor = primitiveColor.ToVector3();
			basicEffect.Alpha = (float)primitiveColor.A/255;
			if (isWireframe)
				basicEffect.GraphicsDevice.RasterizerState = WIREFRAME;
			else
				basicEffect.GraphicsDevice.RasterizerState = SOLID;

			// Translucent colors use alpha blending with depth reads only, so they do not hide
			// geometry drawn after them.
			if (primitiveColor.A < 255)
			{
				basicEffect.GraphicsDevice.BlendState = BlendState.AlphaBlend;
				basicEffect.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
			}
			else
			{
				basicEffect.GraphicsDevice.BlendState = BlendState.Opaque;
				basicEffect.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			}
			DrawWithEffect(basicEffect);            
			
			// The solid state is put back on the device after a wireframe draw, so the sprite
			// drawing that follows does not render in wireframe.
			if (isWireframe)
				spriteBatch.GraphicsDevice.RasterizerState = SOLID;
			
		}
		
	}
}
