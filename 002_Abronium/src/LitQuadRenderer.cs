/*
 * Draws one textured, lit quad through a BasicEffect. Setters store position, rotation, size,
 * color, alpha and visibility and raise matching dirty flags, and a subclass's RenderFrame calls
 * Draw with a texture. Draw first runs UpdateEffectProperties, which rebuilds only the property
 * slots whose flags are set, then submits the quad to the drawing manager on DrawLayer. Position
 * is stored already converted to viewport-centred pixel space with Y flipped.
 */
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public abstract class LitQuadRenderer
{
	public LitQuadRenderer(GraphicsDevice graphicsDevice)
	{
		this.quad = new Quad(Vector3.Forward, Vector3.Backward, Vector3.Up, 2f, 2f);
		this.effect = new BasicEffect(graphicsDevice);
		this.effect.EnableDefaultLighting();
		this.effect.TextureEnabled = true;
		this.effect.Projection = this.projection;
		this.vertexDeclaration = VertexPositionNormalTexture.VertexDeclaration;
		// Slots 0 and 1 hold the fixed view and projection, and UpdateEffectProperties fills slots
		// 2 to 6 as they are needed.
		this.effectProperties = new EffectProperty[7];
		// The camera sits 1000 units out on +Z and looks at the origin.
		this.view = Matrix.CreateLookAt(new Vector3(0f, 0f, 1000f), new Vector3(0f, 0f, 0f), Vector3.Up);
		EffectProperty[] array = this.effectProperties;
		int num = 0;
		EffectProperty effectProperty = new EffectProperty(2, this.view);
		array[num] = effectProperty;
		this.projection = Matrix.CreatePerspective(12.799999f, 7.2f, 1f, 1500f);
		EffectProperty[] array2 = this.effectProperties;
		int num2 = 1;
		EffectProperty effectProperty2 = new EffectProperty(7, this.projection);
		array2[num2] = effectProperty2;
	}

	public abstract void RenderFrame(float elapsed, SpriteBatch spriteBatch);

	public void SetPosition(Vector3 position)
	{
		if (this.Position != position)
		{
			Vector3 value = position;
			// The position is converted to centred pixel space and truncated toward zero: with
			// PixelsPerUnit 5 and a viewport of 100 by 60, (60, 20) gives X 300-250=50 and Y
			// 100-150=-50, which the flip turns into 50.
			value.X = (float)((int)(value.X * this.PixelsPerUnit - GameProgress.viewportSize.X * 0.5f * this.PixelsPerUnit));
			value.Y = (float)((int)(value.Y * this.PixelsPerUnit - GameProgress.viewportSize.Y * 0.5f * this.PixelsPerUnit));
			value.Y = -value.Y;
			// The first check compares the raw input with the stored converted value, so this
			// second check is what stops an unchanged converted position from marking the
			// transform dirty.
			if (value != this.Position)
			{
				this.Position = value;
				this.transformDirty = true;
			}
		}
	}

	public Vector3 GetPosition()
	{
		return this.Position;
	}

	public void SetRotation(Vector3 rotation)
	{
		if (this.Rotation != rotation)
		{
			this.Rotation = rotation;
			this.transformDirty = true;
		}
	}

	public Vector3 GetRotation()
	{
		return this.Rotation;
	}

	public void SetSize(float size)
	{
		if (this.Size != size)
		{
			this.Size = size;
			this.transformDirty = true;
			// Scale feeds the world matrix, so a size change dirties both.
			this.scaleDirty = true;
		}
	}

	public float GetSize()
	{
		return this.Size;
	}

	public void SetAmbientColor(Vector3 color)
	{
		if (this.AmbientColor != color)
		{
			this.AmbientColor = color;
			this.colorDirty = true;
		}
	}

	public Vector3 GetAmbientColor()
	{
		return this.AmbientColor;
	}

	/// <summary>
	/// Returns the effect's own light object, so settings made on it carry into later draws.
	/// </summary>
	public DirectionalLight GetDirectionalLight0()
	{
		return this.effect.DirectionalLight0;
	}

	public DirectionalLight GetDirectionalLight1()
	{
		return this.effect.DirectionalLight1;
	}

	public DirectionalLight GetDirectionalLight2()
	{
		return this.effect.DirectionalLight2;
	}

	public void SetAlpha(float alpha)
	{
		if (this.Alpha != alpha)
		{
			this.Alpha = alpha;
			this.alphaDirty = true;
		}
	}

	public float GetAlpha()
	{
		return this.Alpha;
	}

	public void SetVisible(bool visible)
	{
		if (this.Visible != visible)
		{
			this.Visible = visible;
			this.visibilityDirty = true;
		}
	}

	public bool IsVisible()
	{
		return this.Visible;
	}

	private void UpdateEffectProperties(Texture2D texture)
	{
		if (this.NeedsFullUpdate || this.scaleDirty)
		{
			// Each axis is half the size in pixels, truncated, with Y following the texture's
			// height-to-width ratio: Size 10 and PixelsPerUnit 5 give X 25, and a 64 by 32 texture
			// gives Y 12 from 12.5.
			this.Scale = new Vector3((float)((int)(this.Size * this.PixelsPerUnit * 0.5f)), (float)((int)(this.Size * this.PixelsPerUnit * 0.5f * ((float)texture.Height / (float)texture.Width))), 0.001f);
		}
		// A different texture passed in is only used when NeedsFullUpdate or textureDirty is set;
		// otherwise slot 2 keeps the earlier one.
		if (this.NeedsFullUpdate || this.textureDirty)
		{
			EffectProperty[] array = this.effectProperties;
			int num = 2;
			EffectProperty effectProperty = new EffectProperty(1, texture);
			array[num] = effectProperty;
		}
		if (this.NeedsFullUpdate || this.transformDirty)
		{
			// The world matrix applies scale, then rotation about X, Y and Z in radians, then
			// translation.
			this.world = Matrix.CreateScale(this.Scale) * Matrix.CreateRotationX(this.Rotation.X) * Matrix.CreateRotationY(this.Rotation.Y) * Matrix.CreateRotationZ(this.Rotation.Z) * Matrix.CreateTranslation(this.Position);
			EffectProperty[] array2 = this.effectProperties;
			int num2 = 3;
			EffectProperty effectProperty2 = new EffectProperty(3, this.world);
			array2[num2] = effectProperty2;
		}
		if (this.NeedsFullUpdate || this.visibilityDirty)
		{
			EffectProperty[] array3 = this.effectProperties;
			int num3 = 4;
			EffectProperty effectProperty3 = new EffectProperty(4, this.Visible);
			array3[num3] = effectProperty3;
		}
		if (this.NeedsFullUpdate || this.colorDirty)
		{
			EffectProperty[] array4 = this.effectProperties;
			int num4 = 5;
			EffectProperty effectProperty4 = new EffectProperty(5, this.AmbientColor);
			array4[num4] = effectProperty4;
		}
		if (this.NeedsFullUpdate || this.alphaDirty)
		{
			EffectProperty[] array5 = this.effectProperties;
			int num5 = 6;
			EffectProperty effectProperty5 = new EffectProperty(6, this.Alpha);
			array5[num5] = effectProperty5;
		}
		// All flags are cleared together, so each change is applied once.
		this.NeedsFullUpdate = false;
		this.transformDirty = false;
		this.textureDirty = false;
		this.scaleDirty = false;
		this.visibilityDirty = false;
		this.colorDirty = false;
		this.alphaDirty = false;
	}

	protected virtual void Draw(float elapsed, SpriteBatch spriteBatch, Texture2D texture)
	{
		this.UpdateEffectProperties(texture);
		// The quad goes out as two opaque triangles that use the shared property array.
		DrawingManager.DrawOnLayer(new CustomDrawRequest(this.effect, EffectRequestType.Object_Opaque, null, this.vertexDeclaration, null, PrimitiveType.TriangleList, 2, this.quad, this.effectProperties), this.DrawLayer);
	}

	public int DrawLayer = 1;

	protected float PixelsPerUnit = 5f;

	/// <summary>
	/// Starts true so the first draw fills every slot.
	/// </summary>
	protected bool NeedsFullUpdate = true;

	protected bool transformDirty;

	protected bool textureDirty;

	protected bool scaleDirty;

	protected bool visibilityDirty;

	protected bool colorDirty;

	protected bool alphaDirty;

	protected Vector3 Position = Vector3.Zero;

	protected Vector3 Rotation = Vector3.Zero;

	protected float Size = 10f;

	protected Vector3 Scale = Vector3.One;

	protected Vector3 AmbientColor = Vector3.One;

	protected float Alpha = 1f;

	protected bool Visible = true;

	private Quad quad;

	private VertexDeclaration vertexDeclaration;

	private Matrix view;

	private Matrix projection;

	private Matrix world;

	private BasicEffect effect;

	private EffectProperty[] effectProperties;
}
