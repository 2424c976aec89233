// Stands in for the maker's engine (FloodedRenderEngine): the layered drawing manager, draw
// requests, render targets and the built-in post effects. Written from the game's calls only.
// Draw and post-process requests are accepted and dropped: nothing is drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing.FloodedEffects;
using FloodedRenderEngine.SceneItems;

namespace FloodedRenderEngine.Drawing
{
    public static class DrawingManager
    {
        static DrawingManager()
        {
            // Slots 0-3 hold the split-screen views, slot 4 the menu/UI camera.
            Cameras = new Camera[5];
            for (int i = 0; i < Cameras.Length; i++)
                Cameras[i] = new Camera();
            RenderTargetManager = new RenderTargetManager();
            EmbeddedFloodedEffects = new List<FloodedEffect>();
        }

        public static Camera[] Cameras { get; private set; }

        public static int ActiveDrawingCamera { get; set; }

        public static Camera ActiveRenderCamera { get; set; }

        public static GraphicsDevice GraphicsDevice { get; private set; }

        public static bool IgnoreClearBeforeRendering { get; set; }

        public static List<FloodedEffect> EmbeddedFloodedEffects { get; private set; }

        public static RenderTargetManager RenderTargetManager { get; private set; }

        public static void Intialize()
        {
        }

        /// <summary>
        /// Keeps the device and builds the embedded post effects. Only slot 3, the shock wave, is
        /// known from the game; the slots before it hold effects that do nothing.
        /// </summary>
        public static void LoadContent(GraphicsDevice device)
        {
            GraphicsDevice = device;
            EmbeddedFloodedEffects.Clear();
            for (int i = 0; i < 3; i++)
                EmbeddedFloodedEffects.Add(new FloodedEffect());
            EmbeddedFloodedEffects.Add(new ShockWaveEffect());
        }

        public static void DrawOnLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
        }

        public static void DrawOnLayer(CustomDrawRequest request, int layer)
        {
        }

        public static void DrawOnHudLayer(DrawRequest request, int layer, DrawingBlendingType blending)
        {
        }

        public static void DrawOnHudLayer(CustomDrawRequest request, int layer)
        {
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Color color, int layer)
        {
        }

        public static void DrawOnHudLayer(Texture2D texture, Rectangle destination, Color color, int layer)
        {
        }

        public static void DrawOnHudLayer(Texture2D texture, Rectangle destination, Rectangle? source, Color color, int layer)
        {
        }

        public static void DrawOnHudLayer(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth, int layer)
        {
        }

        public static void DrawOnHudLayer(SpriteFont font, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth, int layer)
        {
        }

        /// <summary>The game always passes true for the flag; its meaning is not visible.</summary>
        public static void DrawFilledRectangle(int layer, Vector2 position, Vector2 size, Color color, bool flag, DrawingBlendingType blending)
        {
        }

        public static void DrawFilledRectangle(int layer, Rectangle rectangle, Color color, bool flag, DrawingBlendingType blending)
        {
        }

        public static void DrawGPUParticles(int layer)
        {
        }

        public static void ApplyPostProcess(PostProcessRequest request, int layer)
        {
        }
    }

    /// <summary>
    /// Binds render targets on the device. The engine's own targets (Main, Screen) are made on
    /// first use at the back buffer's size; BackBuffer is the device's back buffer.
    /// </summary>
    public class RenderTargetManager
    {
        private readonly Dictionary<RenderTargetInstance, RenderTarget2D> targets = new Dictionary<RenderTargetInstance, RenderTarget2D>();

        public void SwitchTo(RenderTargetInstance instance)
        {
            DrawingManager.GraphicsDevice.SetRenderTarget(GetTarget(instance));
        }

        public void SwitchTo(RenderTarget2D target)
        {
            DrawingManager.GraphicsDevice.SetRenderTarget(target);
        }

        /// <summary>Targets resolve when they are unbound, so there is nothing left to do.</summary>
        public void ResolveToTexture(RenderTargetInstance instance)
        {
        }

        public Texture2D GetTexture(RenderTargetInstance instance)
        {
            return GetTarget(instance);
        }

        private RenderTarget2D GetTarget(RenderTargetInstance instance)
        {
            if (instance == RenderTargetInstance.BackBuffer)
                return null;
            RenderTarget2D target;
            if (!targets.TryGetValue(instance, out target))
            {
                PresentationParameters pp = DrawingManager.GraphicsDevice.PresentationParameters;
                target = new RenderTarget2D(DrawingManager.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight);
                targets[instance] = target;
            }
            return target;
        }
    }

    public enum RenderTargetInstance
    {
        Main = 0,
        BackBuffer,
        Screen,
    }

    public enum DrawingBlendingType
    {
        AlphaBlend,
        SpriteBatch_AlphaBlend,
        Alpha,
        InAlphaOutAlpha,
        NonPremultiplied,
        NormalBlend,
        ALPHA_BLEND,
        Water,
        NORMAL,
    }

    public enum EffectRequestType
    {
        Begin,
        End,
        Draw,
        BeginEffect,
        EndEffect,
        Apply,
        ColorGrade,
        MenuEffect,
        DefaultSpriteBatchRequest,
        Object_Opaque,
    }

    /// <summary>One sprite or text draw, queued on a layer.</summary>
    public struct DrawRequest
    {
        public Texture2D texture;
        public string text;
        public SpriteFont font;
        public Vector2 position;
        public Vector2 pivot;
        public bool isPivotRelative;
        public float rotation;
        public Vector2 scaleRatio;
        public Rectangle? sourceRectangle;
        public Color tint;
        public bool hFlip;
        public bool vFlip;
        public bool IgnoreCamera;
        public Effect effect;
        public EffectRequestType effectRequestType;

        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, float rotation, Vector2 scaleRatio, Color tint)
            : this()
        {
            this.texture = texture;
            this.position = position;
            IgnoreCamera = ignoreCamera;
            this.rotation = rotation;
            this.scaleRatio = scaleRatio;
            this.tint = tint;
        }

        public DrawRequest(SpriteFont font, string text, Vector2 position, bool ignoreCamera, float rotation, Vector2 scaleRatio, Color tint)
            : this()
        {
            this.font = font;
            this.text = text;
            this.position = position;
            IgnoreCamera = ignoreCamera;
            this.rotation = rotation;
            this.scaleRatio = scaleRatio;
            this.tint = tint;
        }

        public DrawRequest(Texture2D texture, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera,
            float rotation, Vector2 scaleRatio, Color tint)
            : this(texture, position, ignoreCamera, rotation, scaleRatio, tint)
        {
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
        }

        public DrawRequest(SpriteFont font, string text, Vector2 position, Vector2 pivot, bool isPivotRelative, bool ignoreCamera,
            float rotation, Vector2 scaleRatio, Color tint)
            : this(font, text, position, ignoreCamera, rotation, scaleRatio, tint)
        {
            this.pivot = pivot;
            this.isPivotRelative = isPivotRelative;
        }

        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, Rectangle? sourceRectangle, float rotation,
            Vector2 scaleRatio, Vector2 pivot, bool isPivotRelative, Color tint, bool hFlip, bool vFlip, SpriteFont font)
            : this(texture, position, pivot, isPivotRelative, ignoreCamera, rotation, scaleRatio, tint)
        {
            this.sourceRectangle = sourceRectangle;
            this.hFlip = hFlip;
            this.vFlip = vFlip;
            this.font = font;
        }

        /// <summary>The meaning of the last flag (true on Begin and Apply) is not visible from the game.</summary>
        public DrawRequest(Texture2D texture, Vector2 position, bool ignoreCamera, Rectangle? sourceRectangle, float rotation,
            Vector2 scaleRatio, Vector2 pivot, bool isPivotRelative, Color tint, bool hFlip, bool vFlip, SpriteFont font,
            Effect effect, EffectRequestType effectRequestType, bool flag)
            : this(texture, position, ignoreCamera, sourceRectangle, rotation, scaleRatio, pivot, isPivotRelative, tint, hFlip, vFlip, font)
        {
            this.effect = effect;
            this.effectRequestType = effectRequestType;
        }
    }

    /// <summary>A draw of custom vertices through an effect, queued on a layer.</summary>
    public class CustomDrawRequest
    {
        public CustomDrawRequest(Effect effect, EffectRequestType requestType, EffectParameterStruct[] parameters,
            VertexDeclaration vertexDeclaration, VertexBuffer vertexBuffer, PrimitiveType primitiveType, int primitiveCount)
        {
        }

        public CustomDrawRequest(Effect effect, EffectRequestType requestType, EffectParameterStruct[] parameters,
            VertexDeclaration vertexDeclaration, VertexBuffer vertexBuffer, PrimitiveType primitiveType, int primitiveCount,
            Quad quad, EffectProperty[] properties)
        {
        }
    }

    public struct EffectParameterStruct
    {
    }

    /// <summary>One effect parameter value, keyed by a parameter id.</summary>
    public struct EffectProperty
    {
        public EffectProperty(int id, Matrix value)
        {
        }

        public EffectProperty(int id, Texture2D value)
        {
        }

        public EffectProperty(int id, bool value)
        {
        }

        public EffectProperty(int id, Vector3 value)
        {
        }

        public EffectProperty(int id, float value)
        {
        }
    }

    /// <summary>A flat rectangle in 3-D space.</summary>
    public class Quad
    {
        public Quad(Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
        {
        }
    }

    /// <summary>A post effect applied to the composed layers.</summary>
    public class PostProcessRequest
    {
        public PostProcessRequest(FloodedEffect effect)
        {
        }
    }
}

namespace FloodedRenderEngine.Drawing.FloodedEffects
{
    /// <summary>Base of the engine's built-in post effects.</summary>
    public class FloodedEffect
    {
    }

    /// <summary>The shock-wave distortion. It keeps its waves; none is drawn.</summary>
    public class ShockWaveEffect : FloodedEffect
    {
        public ShockWaveEffect()
        {
            ShockWaves = new List<AShockWave>();
        }

        public List<AShockWave> ShockWaves { get; private set; }

        /// <summary>Ages every wave by the elapsed time.</summary>
        public void Update(float elapsed)
        {
            foreach (AShockWave wave in ShockWaves)
                wave.Time += elapsed;
        }
    }

    public class AShockWave
    {
        public AShockWave(float time, Vector2 position)
        {
            Time = time;
            Position = position;
        }

        public AShockWave(float time, Vector2 position, float force, float speed)
            : this(time, position)
        {
        }

        internal float Time { get; set; }

        internal Vector2 Position { get; set; }
    }
}
