/*
 * A short-lived floating label in the game world. It shows either a text string or a tile from a
 * shared material, and it drifts, grows and fades until its lifetime runs out, then calls Die.
 * LoadAssets must run first. It fills the static material, the tile table and the font that
 * DrawMessage reads, and the static effects manager must also be set before any constructor or
 * Initialize call uses it. Initialize chooses the particle effect, the starting speed and the
 * lifetime from the message type. Update handles motion and fading, and DrawMessage draws only
 * while alpha is above zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AbroniumData;
using FarseerPhysics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Serialization;
using GameTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Abronium;

public sealed class FloatingMessage : PhysicsItem
{
    /// <summary>
    /// Shared by every instance and set by LoadAssets. IsContentLoaded and SetContentLoaded below
    /// only read or write this flag.
    /// </summary>
    protected static bool loaded = false;
    /// <summary>
    /// The opacity, from 0 to 1. DrawMessage multiplies it into the draw color.
    /// </summary>
    private float alpha;
    /// <summary>
    /// The number of seconds left. Once it falls below 1, alpha follows it directly.
    /// </summary>
    private float lifetime = 2f;
    /// <summary>
    /// Maps each message type, by its integer value, to a tile in the shared material. A value of
    /// -1 means the type has no tile. LoadAssets fills entries 1 to 6 only, so entries 0 and 7 stay
    /// 0.
    /// </summary>
    private static int[] tileIndices = new int[8];
    private static SpriteFont font;
    public static ParticleEffectManager effects;
    private IngameMessageType messageType;
    private string text;
    /// <summary>
    /// Set to -1 to use the per-type table. A value of zero or more overrides that table.
    /// </summary>
    private int tileIndex = -1;
    private static Material material;
    public static bool IsContentLoaded()
    {
        return loaded;
    }
    public static void SetContentLoaded(bool value)
    {
        loaded = value;
    }
    /// <summary>
    /// A text message. It reads the static effects field at once, so that field must already be
    /// set.
    /// </summary>
    public FloatingMessage(string text, Vector2 velocity)
    {
        this.messageType = IngameMessageType.Text;
        this.Velocity = velocity;
        this.SetLargestDimension(10f);
        this.text = text;
        FloatingMessage.effects.SpawnEffect(13, this, Color.Violet);
    }
    public FloatingMessage(IngameMessageType messageType)
    {
        this.messageType = messageType;
    }
    public FloatingMessage(IngameMessageType messageType, int tileIndex)
    {
        this.messageType = messageType;
        this.tileIndex = tileIndex;
    }
    public override PhysicsItem NewInstance()
    {
        return null;
    }
    public void SetTileIndex(int tileIndex)
    {
        this.tileIndex = tileIndex;
    }
    public override void Initialize()
    {
        if (!IsInitialized)
        {
            IsInitialized = true;
        }
        // Message types that are not listed here spawn no effect.
        switch (this.messageType)
        {
            case IngameMessageType.Reward:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
            case IngameMessageType.Assist:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
            case IngameMessageType.Kill:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
            case IngameMessageType.Bonus:
                FloatingMessage.effects.SpawnEffect(13, this, Color.Yellow);
                break;
            case IngameMessageType.Capture:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
            case IngameMessageType.Pickup:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
        }
        // Bonus messages keep the velocity they were given. All other types get a random direction
        // with a speed between 32 and 96.
        if (this.messageType != IngameMessageType.Bonus)
        {
            this.Velocity = RandomMath.RandomDirection() * RandomMath.RandomBetween(32f, 96f);
        }
        base.Layer = 2;
        this.SetLargestDimension(10f);
        // Bonus messages last 3 seconds and all others last 2. Alpha starts at 0 so the message
        // fades in.
        this.lifetime = this.messageType == IngameMessageType.Bonus ? 3f : 2f;
        this.alpha = 0f;
    }
    public override void Update(float elapsed)
    {
        if (this.messageType != IngameMessageType.Text)
        {
            // Spin grows with speed squared over mass, so fast and light messages turn faster.
            float spin = this.Velocity.LengthSquared() / this.GetMass();
            base.SetRotationInternal(this.GetRotationInternal() + spin * 0.0017f * elapsed);
            // Velocity loses the fraction elapsed * (0.3 + DefaultMargin) each frame. Text
            // messages skip this step and move at a constant velocity.
            this.Velocity = this.Velocity - this.Velocity * (elapsed * (0.3f + PhysicsItem.DefaultMargin));
            if (this.Velocity.Length() <= 0f)
            {
                this.Velocity = Vector2.Zero;
            }
        }
        else
        {
            this.Position = this.Position + this.Velocity * elapsed;
        }
        // This is a fade-in at 2 per second, capped at 1, followed by a fade-out equal to the
        // remaining lifetime. For example, with elapsed 0.1, alpha reaches 1 after 5 frames. At a
        // lifetime of 0.4, alpha is 0.4.
        if (this.lifetime < 1f)
        {
            this.alpha = this.lifetime;
        }
        else
        {
            this.alpha = Math.Min(1f, this.alpha + elapsed * 2f);
        }
        // This check runs before the decrement, so the message lives one extra frame after its
        // lifetime drops below zero.
        if (this.lifetime < 0f)
        {
            this.Die(null, false);
            this.tileIndex = -1;
        }
        // Sets the largest dimension to the current half extent plus 10 units per second of
        // elapsed time.
        this.SetLargestDimension(this.GetHalfExtent() + elapsed * 10f);
        this.lifetime = this.lifetime - elapsed;
        base.Update(elapsed);
    }
    public void DrawMessage(float elapsed, SpriteBatch spriteBatch, Camera camera)
    {
        if (this.alpha <= 0f)
        {
            return;
        }
        if (this.messageType == IngameMessageType.Text)
        {
            if (camera.OnScreen(this.Position, this.GetHalfExtent()))
            {
                Vector2 size = FloatingMessage.font.MeasureString(this.text);
                Vector2 origin = new Vector2(size.X / 2f, size.Y / 2f);
                // Scales the text so its smaller side matches the full extent on screen. For
                // example, with a half extent of 10, a text size of 80x20 and a zoom of 1, the
                // scale is 20/20 * 1 = 1.
                float scale = 2f * this.GetHalfExtent() 
                                / MathHelper.Min(size.X, size.Y) 
                                * camera.Zoom.X;
                // Position is moved 2 units toward negative X and Y for a black shadow pass, then
                // restored for the white pass. Both passes must run together or the position stays
                // shifted.
                this.Position = this.Position - new Vector2(2f, 2f);
                DrawingManager.DrawOnLayer(new DrawRequest(FloatingMessage.font, this.text, this.Position, origin, false, false, this.GetRotationInternal(), new Vector2(scale), new Color(0, 0, 0) * this.alpha), this.Layer, DrawingBlendingType.NormalBlend);
                this.Position = this.Position + new Vector2(2f, 2f);
                DrawingManager.DrawOnLayer(new DrawRequest(FloatingMessage.font, this.text, this.Position, origin, false, false, this.GetRotationInternal(), new Vector2(scale), new Color(255, 255, 255) * this.alpha), this.Layer, DrawingBlendingType.NormalBlend);
                return;
            }
        }
        else if (this.tileIndex >= 0)
        {
            // The explicit tile index takes precedence over the per-type table.
            base.Draw(elapsed, spriteBatch, FloatingMessage.material.Texture, new Rectangle?(FloatingMessage.material.Tiles[this.tileIndex].SourceRectangle), new Color(255, 255, 255) * this.alpha, camera);
            return;
        }
        else if (FloatingMessage.tileIndices[(int)this.messageType] >= 0)
        {
            // The enum value is used directly as an array index, so types with values of 8 or more
            // would throw here.
            base.Draw(elapsed, spriteBatch, FloatingMessage.material.Texture, new Rectangle?(FloatingMessage.material.Tiles[FloatingMessage.tileIndices[(int)this.messageType]].SourceRectangle), new Color(255, 255, 255) * this.alpha, camera);
            return;
        }
    }
    /// <summary>
    /// Fills the shared material, the tile table and the font that DrawMessage depends on.
    /// </summary>
    public static void LoadAssets(ContentManager content)
    {
        FloatingMessage.loaded = true;
        if (content == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279174098));
        }
        FloatingMessage.material = SceneManager.ActiveScene.GetMaterial(StringDecoder.GetString(279173813));
        FloatingMessage.tileIndices[1] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169917)).TileIndex;
        FloatingMessage.tileIndices[2] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169801)).TileIndex;
        FloatingMessage.tileIndices[3] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169811)).TileIndex;
        FloatingMessage.tileIndices[4] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279173944)).TileIndex;
        FloatingMessage.tileIndices[6] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169827)).TileIndex;
        // Entry 5 is set to -1, so messages of that type draw nothing unless they are given an
        // explicit tile index.
        FloatingMessage.tileIndices[5] = -1;
        FloatingMessage.font = content.Load<SpriteFont>(StringDecoder.GetString(279169844));
    }
    /// <summary>
    /// Only the font and the flag are cleared. The material and the tile table stay set.
    /// </summary>
    public static void UnloadAssets()
    {
        FloatingMessage.loaded = false;
        FloatingMessage.font = null;
    }
}
