/*
 * Draws a spinning 3D model on the world map through a custom effect that combines seven textures.
 * SetUp reads optional rotation, rotation speed and zoom factor from the spawner's settings and
 * resolves the asset names. Initialize then loads the model, effect and textures through a
 * ContentManager shared by all instances. The static LoadContent must set that manager beforehand,
 * and IsSolid clears it. Update spins the model, and DrawMarkers builds the matrices, fills the
 * effect parameters and draws every mesh.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Abronium;
using AbroniumData;

sealed class WorldMapModel : WorldMapObject
{
    private string particleEffectName = string.Empty;
    private string effectName = string.Empty;
    private string carloTextureName = string.Empty;
    private string cameronTextureName = string.Empty;
    private string strumTextureName = string.Empty;
    private string volcorTextureName = string.Empty;
    private string calvinTextureName = string.Empty;
    private string clardTextureName = string.Empty;
    private string xavierTextureName = string.Empty;

    private Model model;
    private Effect effect;

    /// <summary>
    /// Uniform scale set from size.X in SetUp; it is multiplied by camera zoom at draw time.
    /// </summary>
    public Vector3 scale;

    private Vector3 Rotation;
    /// <summary>
    /// Added to Rotation, in radians, once per Update call, with no scaling by elapsed time.
    /// </summary>
    private Vector3 RotationSpeed;

	public Color tintColor = Color.Black;
	public float glowStrength = 0.05f;
	public float distortionAmount = 0.0025f;
	public float edgeWidth = 0.005f;
	public float rimStrength = 0.5f;
	public float zoomFactor = 1.0f;

    /// <summary>
    /// Accumulated from gameTime only in frames that pass the on-screen test, and passed to the
    /// effect multiplied by three.
    /// </summary>
    private float time;

    private Texture2D CarloTexture;
    private Texture2D CameronTexture;
    private Texture2D StrumTexture;
    private Texture2D VolcorTexture;
    private Texture2D CalvinTexture;
    private Texture2D ClardTexture;
    private Texture2D XavierTexture;

    private static ContentManager Content;
    private static bool isLoaded = false;

    /// <summary>
    /// Fixed at (-5000, -5000, 0) by SetUp; the effect receives its difference from the model's 3D
    /// position.
    /// </summary>
    public Vector3 offscreenPosition;

    public WorldMapModel()
        : base()
    {

    }

    public override void SetUp(ProjectileSpawner objmap, PlayerShip wm)
    {
        base.SetUp(objmap, wm);

        // Each key is optional. When a key is absent, Rotation and RotationSpeed stay zero and
        // zoomFactor stays 1. A stored value of another type makes the cast throw
        // InvalidCastException.
        if (objmap.settings.ContainsKey(0x3F))
            Rotation = (Vector3)objmap.settings[0x3F];

        if (objmap.settings.ContainsKey(0x40))
            RotationSpeed = (Vector3)objmap.settings[0x40];
        
        if (objmap.settings.ContainsKey(0x2F))
            zoomFactor = (float)objmap.settings[0x2F];

        particleEffectName = StringDecoder.GetString(279173030);
        effectName = StringDecoder.GetString(279173042);
        carloTextureName = StringDecoder.GetString(279172951);
        cameronTextureName = StringDecoder.GetString(279172877);
        strumTextureName = StringDecoder.GetString(279172897);
        volcorTextureName = StringDecoder.GetString(279172825);
        calvinTextureName = StringDecoder.GetString(279172744);
        clardTextureName = StringDecoder.GetString(279172768);
        xavierTextureName = StringDecoder.GetString(279172695);

        // All three axes use size.X, so the model keeps its proportions whatever size.Y is.
        scale = new Vector3(size.X, size.X, size.X);
        offscreenPosition = new Vector3(-5000, -5000, 0);

    }

    public override PhysicsItem NewInstance()
    {
        return new WorldMapModel();
    }

    public override void Initialize()
    {
        // Content is a static field set by LoadContent. LoadContent must run first, or
        // these loads fail on a null Content.
        IsInitialized = true;

        model = Content.Load<Model>(particleEffectName);
        effect = Content.Load<Effect>(effectName);
        CarloTexture = Content.Load<Texture2D>(carloTextureName);
        CameronTexture = Content.Load<Texture2D>(cameronTextureName);
        StrumTexture = Content.Load<Texture2D>(strumTextureName);
        VolcorTexture = Content.Load<Texture2D>(volcorTextureName);
        CalvinTexture = Content.Load<Texture2D>(calvinTextureName);
        ClardTexture = Content.Load<Texture2D>(clardTextureName);
        XavierTexture = Content.Load<Texture2D>(xavierTextureName);

    }

    public override void Update(float gameTime)
    {
		// When all three speed components are zero, Rotation is left untouched. Otherwise the spin
		// per second depends on how often Update is called.
		if (RotationSpeed.X != 0 || RotationSpeed.Y != 0 || RotationSpeed.Z != 0)
		{
			this.Rotation.X += this.RotationSpeed.X;
			this.Rotation.Y += this.RotationSpeed.Y;
			this.Rotation.Z += this.RotationSpeed.Z;
		}
    }

    public override void DrawMarkers(float gameTime, SpriteBatch spriteBatch, Camera camera)
    {
        // A culled model returns before time advances or any device state changes.
        if (!camera.OnScreen(Position, size, zoomFactor))
        {
            return;
        }
        
        Vector3 Position3D = new Vector3(Position, 5000f);
        

        // Wrap addressing repeats texture coordinates outside 0 to 1. AddressU and AddressV are
        // set back to Clamp after drawing.
        spriteBatch.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
        spriteBatch.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        spriteBatch.GraphicsDevice.SamplerStates[0].MipMapLevelOfDetailBias = 0.0f;
        spriteBatch.GraphicsDevice.SamplerStates[0].MaxMipLevel = 0;

		time += gameTime;

		// The two zero-degree rotations are identity, so the view is a look-at from z = -10 toward
		// z = 0 over the camera position. That position is scaled by zoomFactor and camera zoom,
		// and the view is then shifted one unit on z, with Vector3.Down as the up vector.
		Matrix view = Matrix.CreateTranslation(0, 0, 1) * Matrix.CreateRotationY(MathHelper.ToRadians(0f)) * Matrix.CreateRotationX(MathHelper.ToRadians(0f))
					* Matrix.CreateLookAt(new Vector3(camera.Position.X * zoomFactor * camera.Zoom.X, camera.Position.Y * zoomFactor * camera.Zoom.Y, -10),
											new Vector3(camera.Position.X * zoomFactor * camera.Zoom.X, camera.Position.Y * zoomFactor * camera.Zoom.Y, 0), Vector3.Down);
		
		// Scale first, then rotation about X, Y and Z in that order, then translation. The
		// translation also scales the fixed depth of 5000; with camera zoom 1 and zoomFactor 0.5
		// the model sits at z = 2500.
		Matrix transform = Matrix.CreateScale(scale * camera.Zoom.X)
								* Matrix.CreateRotationX(Rotation.X) * Matrix.CreateRotationY(Rotation.Y) * Matrix.CreateRotationZ(Rotation.Z)
								* Matrix.CreateTranslation(Position3D * camera.Zoom.X * zoomFactor);
		
		// The effect receives both the world matrix alone and this combined world-view-projection
		// matrix.
		Matrix worldViewProj = transform * view * camera.ProjectionMatrix3D;

		effect.Parameters[StringDecoder.GetString(279175126)].SetValue(transform);
		effect.Parameters[StringDecoder.GetString(279172623)].SetValue(worldViewProj);
		
        effect.Parameters[StringDecoder.GetString(279172613)].SetValue(time * 3f);
        effect.Parameters[StringDecoder.GetString(279172634)].SetValue((offscreenPosition - Position3D));

		effect.Parameters[StringDecoder.GetString(279172645)].SetValue(tintColor.ToVector4());
		effect.Parameters[StringDecoder.GetString(279172658)].SetValue(glowStrength);
		
		effect.Parameters[StringDecoder.GetString(279172571)].SetValue(CarloTexture);
		effect.Parameters[StringDecoder.GetString(279172588)].SetValue(CameronTexture);
		effect.Parameters[StringDecoder.GetString(279172606)].SetValue(StrumTexture);
		effect.Parameters[StringDecoder.GetString(279172592)].SetValue(VolcorTexture);
		effect.Parameters[StringDecoder.GetString(279172508)].SetValue(CalvinTexture);
		effect.Parameters[StringDecoder.GetString(279172525)].SetValue(ClardTexture);
		effect.Parameters[StringDecoder.GetString(279172543)].SetValue(XavierTexture);
		effect.Parameters[StringDecoder.GetString(279172528)].SetValue(distortionAmount);
		effect.Parameters[StringDecoder.GetString(279172447)].SetValue(edgeWidth);
		effect.Parameters[StringDecoder.GetString(279172461)].SetValue(rimStrength);

		effect.Parameters[StringDecoder.GetString(279172466)].SetValue(new Vector3(camera.Position * zoomFactor, 0));
        
        
        // Each mesh is drawn once per pass of the current technique, and every mesh part is
        // pointed at this effect before Draw.
        for (int i = 0; i < this.effect.CurrentTechnique.Passes.Count; i++)
        {
            for (int j = 0; j < this.model.Meshes.Count; j++)
            {
                ModelMesh mesh = this.model.Meshes[j];

                for (int j2 = 0; j2 < mesh.MeshParts.Count; j2++)
                {
                    mesh.MeshParts[j2].Effect = this.effect;
                }

                mesh.Draw();
            }
        }

        spriteBatch.GraphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
        spriteBatch.GraphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
    }


    /// <summary>
    /// Only the first call has any effect. Later calls return early until IsSolid clears isLoaded,
    /// so all instances share one ContentManager.
    /// </summary>
    public static void LoadContent(GameRoot game, IngameMessageManager messages, ParticleEffectManager particles, Map map)
    {
        if (isLoaded)
            return;

        isLoaded = true;

        Content = game.GetContent();
    }


    public static new void IsSolid()
    {
        // Clearing isLoaded lets the next LoadContent call set Content again. Initialize must
        // not be called between these two steps.
        isLoaded = false;
        Content = null;
    }
}
