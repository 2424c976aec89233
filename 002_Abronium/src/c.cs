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

/// <summary>
/// Looks up strings by id from an embedded resource. Each result is interned and cached, so later
/// calls for the same id skip the resource entirely.
/// </summary>
internal static class StringDecoder
{
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short keyLength;
    private static int state;
    private static byte[] publicKeyToken;
    private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(760);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        string value;
        // Every read shares one reader and one stream position, so the whole lookup and the reader
        // setup run under a single lock.
        lock (cache)
        {
            if (cache.TryGetValue(id, out value))
            {
                return value;
            }
            // The reader is null on the first call and again after the cache fills and the
            // resource is closed. In both cases it is opened again here.
            if (reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                state = 1610370;
                Stream resourceStream = assembly.GetManifestResourceStream("\u2000\u2001\u2001\u2005\u2007\u2004\u2003\u2003\u2000\u2002\u200B\u2005");
                int frameIndex = 1;
                StackTrace stackTrace = new StackTrace();
                state ^= 6470 | frameIndex;
                StackFrame stackFrame = stackTrace.GetFrame(frameIndex);
                frameIndex--;
                MethodBase method = stackFrame != null ? stackFrame.GetMethod() : null;
                state ^= frameIndex + 128;
                Type declaringType = method != null ? method.DeclaringType : null;
                if (stackFrame == null)
                {
                    state ^= 219315;
                }
                bool isRuntimeCall = declaringType == typeof(RuntimeMethodHandle);
                state ^= 160;
                if (!isRuntimeCall)
                {
                    isRuntimeCall = declaringType == null;
                    if (isRuntimeCall)
                    {
                        state ^= 219283;
                    }
                }
                if (isRuntimeCall == (stackTrace != null))
                {
                    state ^= 32;
                }
                state ^= 6502 | frameIndex + 1;
                reader = new BinaryReader(resourceStream);
                short headerLength = (short)(reader.ReadInt16() ^ 15770);
                if (headerLength == 0)
                {
                    keyLength = (short)(reader.ReadInt16() ^ -24986);
                }
                else
                {
                    sharedKey = reader.ReadBytes(headerLength);
                }
                publicKeyToken = assembly.GetName().GetPublicKeyToken();
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                {
                    publicKeyToken = null;
                }
                state = state & 268435314 ^ 6788;
            }
            // The id maps to a byte offset in the resource, and each entry is read from that
            // position.
            int offset = id ^ 279175119;
            reader.BaseStream.Position = offset;
            byte[] key;
            if (sharedKey != null)
            {
                key = sharedKey;
            }
            else
            {
                short length;
                if (keyLength == -1)
                {
                    length = (short)(reader.ReadInt16() ^ -24318 ^ offset);
                }
                else
                {
                    length = keyLength;
                }
                if (length == 0)
                {
                    key = null;
                }
                else
                {
                    key = reader.ReadBytes(length);
                }
            }
            // Bit 31 of the entry header marks one-byte characters and bit 30 marks a compressed
            // body. The low 30 bits give the stored length in bytes.
            int header = reader.ReadInt32() ^ offset ^ 1940871282;
            bool isSingleByte = (header & int.MinValue) != 0;
            bool isCompressed = (header & 1073741824) != 0;
            header &= 1073741823;
            // Decrypt works in place, so the returned array is the buffer just read.
            byte[] decrypted = ResourceDecryptor.Decrypt(key, reader.ReadBytes(header));
            if ((publicKeyToken != null) != (state != 1607814))
            {
                for (int index = 0; index < header; index++)
                {
                    byte tokenByte = publicKeyToken[index & 7];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    decrypted[index] = (byte)(decrypted[index] ^ tokenByte);
                }
            }
            int check = state - 12;
            byte[] data;
            int dataLength;
            if (!isCompressed)
            {
                data = decrypted;
                dataLength = header;
            }
            else
            {
                // The first four bytes give the unpacked length, with byte 1 as the most
                // significant, then 0, then 3, then 2. Bytes 01 02 03 04 give 0x02010403.
                dataLength = decrypted[2] | decrypted[0] << 16 | decrypted[3] << 8 | decrypted[1] << 24;
                data = new byte[dataLength];
                Decompress(decrypted, 4, data);
            }
            string text;
            // One-byte text widens each byte to a char. Anything else is decoded as UTF-16
            // little-endian.
            if (isSingleByte && check == 1607802)
            {
                char[] chars = new char[dataLength];
                for (int index = 0; index < dataLength; index++)
                {
                    chars[index] = (char)data[index];
                }
                text = new string(chars);
            }
            else
            {
                text = Encoding.Unicode.GetString(data, 0, data.Length);
            }
            check += 127 + (check & 3) << 5;
            if (check != 1611930)
            {
                text = (id + header ^ 936568 ^ check & 1293).ToString("X");
            }
            // Interning makes equal strings share one instance.
            value = string.Intern(text);
            cache.Add(id, value);
            // When the cache reaches its initial capacity of 760, the reader and key data are
            // released. A later miss opens the resource again.
            if (cache.Count == 760)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
            }
            return value;
        }
    }

    /// <summary>
    /// Unpacks a stream of literal bytes and back-references into output until output is full, and
    /// returns -1 if a reference points before the start.
    /// </summary>
    private static int Decompress(byte[] input, int position, byte[] output)
    {
        int outputPosition = 0;
        int flags = 0;
        // Mask starts at 128, so the first shift makes it 256 and a flag byte is read at once. One
        // flag byte covers the next eight items, lowest bit first.
        int mask = 128;
        int outputLength = output.Length;
        while (outputPosition < outputLength)
        {
            mask <<= 1;
            if (mask == 256)
            {
                mask = 1;
                flags = input[position++];
            }
            if ((flags & mask) != 0)
            {
                // A set flag bit marks a two-byte reference. The top 6 bits of the first byte plus
                // 3 give the copy count (3 to 66), and the low 10 bits of the pair give the
                // distance back (0 to 1023). Bytes 0x0C 0x05 copy 6 bytes from 5 back.
                int count = (input[position] >> 2) + 3;
                int distance = (input[position] << 8 | input[position + 1]) & 1023;
                position += 2;
                int source = outputPosition - distance;
                if (source < 0)
                {
                    return -1;
                }
                // Copying one byte at a time lets a source range overlap the bytes being written,
                // so a short pattern can repeat. The copy also stops when output is full.
                while (--count >= 0 && outputPosition < outputLength)
                {
                    output[outputPosition++] = output[source++];
                }
            }
            else
            {
                output[outputPosition++] = input[position++];
            }
        }
        return 0;
    }
}
/// <summary>
/// Intro sequence: a list of camera moves and a list of timed banners.
/// </summary>
internal sealed class SpawnSet : CameraTrack
{
    public SpawnSet(ContentManager content)
    {
        Texture2D texture2D = content.Load<Texture2D>(StringDecoder.GetString(279172344));
        this.CameraSteps = new List<CameraMover>();
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 1.7f, 2f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicTarget, SettingPair.Empty(), 1.7f, 2f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicTarget, SettingPair.Empty(), 1f, 4f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicOpponentClosestToTarget, SettingPair.Empty(), 1f, 1.5f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1f, 2.5f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.7f, 4f));
        this.DrawSteps = new List<Banner>();
        this.DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, texture2D, 2.5f));
        this.DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1f));
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText111, 3f));
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText098, 4f));
        // The fourth config setting decides which of two localized banners is shown.
        if (GameHost.Config[2].SettingValue == 0)
        {
            this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText095, 4f));
        }
        else
        {
            this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText096, 4f));
        }
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4f));
        // Reset runs only after both lists are built.
        this.Reset();
    }
}
/// <summary>
/// Short-lived score or event marker that drifts, fades in and out, and removes itself when its
/// lifetime runs out.
/// </summary>
public sealed class FloatingMessage : PhysicsItem
{
    /// <summary>
    /// Shared by every instance and set by LoadAssets. IsSolid and SetFixedRotation below hide the
    /// base members and only read or write this flag.
    /// </summary>
    protected static bool loaded = false;
    private float alpha;
    private float lifetime = 2f;
    /// <summary>
    /// Indexed by message type. Entries never assigned in LoadAssets keep the default 0 and so draw
    /// tile 0. Entry 5 is set to -1 and draws nothing unless a tile index is given.
    /// </summary>
    private static int[] tileIndices = new int[8];
    private static SpriteFont font;
    public static ParticleEffectManager effects;
    private IngameMessageType messageType;
    private string text;
    private int tileIndex = -1;
    private static Material material;
    public new static bool IsSolid()
    {
        return loaded;
    }
    public new static void SetFixedRotation(bool value)
    {
        loaded = value;
    }
    public FloatingMessage(string text, Vector2 velocity)
    {
        this.messageType = IngameMessageType.Text;
        this.Velocity = velocity;
        this.SetLargestDimension(10f);
        this.text = text;
        // Text messages get their effect when constructed. The other types get theirs in
        // Initialize.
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
                this.lifetime = 3f;
                FloatingMessage.effects.SpawnEffect(13, this, Color.Yellow);
                break;
            case IngameMessageType.Capture:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
            case IngameMessageType.Pickup:
                FloatingMessage.effects.SpawnEffect(5, this, Color.Violet);
                break;
        }
        if (this.messageType != IngameMessageType.Bonus)
        {
            // Every type except Bonus starts in a random direction at 32 to 96 units per second.
            this.Velocity = RandomMath.RandomDirection() * RandomMath.RandomBetween(32f, 96f);
        }
        base.Layer = 2;
        this.SetLargestDimension(10f);
        this.lifetime = this.messageType == IngameMessageType.Bonus ? 3f : 2f;
        this.alpha = 0f;
    }
    public override void Update(float elapsed)
    {
        if (this.messageType != IngameMessageType.Text)
        {
            // Spin grows with speed squared over mass, so spinning slows faster than drifting as
            // the item damps.
            float spin = this.Velocity.LengthSquared() / this.GetMass();
            base.SetRotationInternal(this.GetRotationInternal() + spin * 0.0017f * elapsed);
            // Speed loses a share of elapsed × (0.3 + margin) each frame. At 60 fps with zero
            // margin that is about 0.5% per frame.
            this.Velocity = this.Velocity - this.Velocity * (elapsed * (0.3f + PhysicsItem.DefaultMargin));
            if (this.Velocity.Length() <= 0f)
            {
                this.Velocity = Vector2.Zero;
            }
        }
        else
        {
            // Text items move in a straight line with no damping or spin.
            this.Position = this.Position + this.Velocity * elapsed;
        }
        // In the last second the opacity follows the remaining lifetime down to 0. Before that it
        // rises at 2 per second, reaching full in half a second.
        if (this.lifetime < 1f)
        {
            this.alpha = this.lifetime;
        }
        else
        {
            this.alpha = Math.Min(1f, this.alpha + elapsed * 2f);
        }
        if (this.lifetime < 0f)
        {
            this.Die(null, false);
            this.tileIndex = -1;
        }
        // The item grows by 10 units of half extent per second for as long as it lives.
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
                // Text is scaled so its shorter side spans the full extent. A half extent of 10
                // with text measuring 40×20 gives a scale of 1 before zoom.
                float scale = 2f * this.GetHalfExtent() 
                                / MathHelper.Min(size.X, size.Y) 
                                * camera.Zoom.X;
                // A black copy is drawn 2 units up and left as a shadow, then the position is
                // restored and the white copy is drawn over it.
                this.Position = this.Position - new Vector2(2f, 2f);
                DrawingManager.DrawOnLayer(new DrawRequest(FloatingMessage.font, this.text, this.Position, origin, false, false, this.GetRotationInternal(), new Vector2(scale), new Color(0, 0, 0) * this.alpha), this.Layer, DrawingBlendingType.NormalBlend);
                this.Position = this.Position + new Vector2(2f, 2f);
                DrawingManager.DrawOnLayer(new DrawRequest(FloatingMessage.font, this.text, this.Position, origin, false, false, this.GetRotationInternal(), new Vector2(scale), new Color(255, 255, 255) * this.alpha), this.Layer, DrawingBlendingType.NormalBlend);
                return;
            }
        }
        else if (this.tileIndex >= 0)
        {
            base.Draw(elapsed, spriteBatch, FloatingMessage.material.Texture, new Rectangle?(FloatingMessage.material.Tiles[this.tileIndex].SourceRectangle), new Color(255, 255, 255) * this.alpha, camera);
            return;
        }
        else if (FloatingMessage.tileIndices[(int)this.messageType] >= 0)
        {
            base.Draw(elapsed, spriteBatch, FloatingMessage.material.Texture, new Rectangle?(FloatingMessage.material.Tiles[FloatingMessage.tileIndices[(int)this.messageType]].SourceRectangle), new Color(255, 255, 255) * this.alpha, camera);
            return;
        }
    }
    public static void LoadAssets(ContentManager content)
    {
        // The loaded flag is set before the null check, so it stays true even if this throws.
        FloatingMessage.loaded = true;
        if (content == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279174098));
        }
        // Reads the material from the active scene, so a scene holding that material must already
        // be loaded.
        FloatingMessage.material = SceneManager.ActiveScene.GetMaterial(StringDecoder.GetString(279173813));
        FloatingMessage.tileIndices[1] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169917)).TileIndex;
        FloatingMessage.tileIndices[2] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169801)).TileIndex;
        FloatingMessage.tileIndices[3] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169811)).TileIndex;
        FloatingMessage.tileIndices[4] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279173944)).TileIndex;
        FloatingMessage.tileIndices[6] = FloatingMessage.material.GetTileByName(StringDecoder.GetString(279169827)).TileIndex;
        FloatingMessage.tileIndices[5] = -1;
        FloatingMessage.font = content.Load<SpriteFont>(StringDecoder.GetString(279169844));
    }
    public static void UnloadAssets()
    {
        FloatingMessage.loaded = false;
        FloatingMessage.font = null;
    }
}
/// <summary>
/// Wraps one storage container. All failures are swallowed: checks return false, opens return
/// Stream.Null, and copies and deletes do nothing.
/// </summary>
public sealed class SaveStorage
{
    private StorageContainer container;
    public string rootPath = string.Empty;
    public SaveStorage(string path)
    {
        IAsyncResult asyncResult = GameHost.Config.GetStorageDevice().BeginOpenContainer(GameProgress.saveFolder, null, null);
        // Blocks the calling thread until the container opens. If opening fails, the container
        // stays null and every later call falls into its catch.
        asyncResult.AsyncWaitHandle.WaitOne();
        try
        {
            this.container = GameHost.Config.GetStorageDevice().EndOpenContainer(asyncResult);
        }
        catch
        {
        }
        this.rootPath = path;
    }
    public bool FileExists(string fileName)
    {
        bool file;
        try
        {
            file = this.container.FileExists(fileName);
        }
        catch
        {
            return false;
        }
        return file;
    }
    public Stream OpenFile(string fileName, FileMode mode)
    {
        Stream stream;
        try
        {
            stream = this.container.OpenFile(fileName, mode);
        }
        catch
        {
            return Stream.Null;
        }
        return stream;
    }
    public Stream CreateFile(string fileName)
    {
        Stream stream;
        try
        {
            stream = this.container.CreateFile(fileName);
        }
        catch
        {
            return Stream.Null;
        }
        return stream;
    }
    /// <summary>
    /// Copies text line by line, so line endings are rewritten and non-text content may not survive
    /// the copy.
    /// </summary>
    public void CopyFile(string sourceName, string targetName)
    {
        try
        {
            using (Stream stream = this.container.OpenFile(sourceName, FileMode.Open))
            {
                using (Stream stream1 = this.container.CreateFile(targetName))
                {
                    using (StreamWriter streamWriter = new StreamWriter(stream1))
                    {
                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            while (true)
                            {
                                string str = streamReader.ReadLine();
                                if (str == null)
                                {
                                    break;
                                }
                                streamWriter.WriteLine(str);
                            }
                        }
                    }
                    stream1.Close();
                }
                stream.Close();
            }
        }
        catch
        {
            return;
        }
    }
    public void DeleteFile(string fileName)
    {
        try
        {
            this.container.DeleteFile(fileName);
        }
        catch
        {
        }
    }
    public void CloseContainer()
    {
        if (this.container != null)
        {
            try
            {
                this.container.Dispose();
            }
            catch
            {
            }
        }
    }
}
/// <summary>
/// Screen manager. One MainMenuScene is held apart from the screen stack and is updated and drawn
/// before the stacked screens.
/// </summary>
public sealed class GameRoot : DrawableGameComponent
{
    private IGraphicsDeviceService graphicsDeviceService;
    private float totalTime;
    private ContentManager content;
    private SpriteBatch spriteBatch;
    private SpriteFont font;
    public Texture2D backdropTexture;
    public Texture2D overlayTexture;
    public Texture2D iconTexture;
    public Texture2D panelTexture;
    public Texture2D buttonTexture;
    private OverlayComponent overlay;
    private bool signingOut;
    public Camera camera;
    private MainMenuScene activeScreen;
    private bool hasActiveScreen;
    public NetworkSession networkSession;
    private EventHandler<SignedOutEventArgs> signedOutHandler;
    public static bool contentReady;
    private List<GameScreen> screens;
    private List<GameScreen> screensToUpdate;
    private List<GameScreen> screensToDraw;
    private InputState input;
    public GameRoot(Game game)
        : base(game)
    {
        this.screens = new List<GameScreen>();
        this.screensToUpdate = new List<GameScreen>();
        this.screensToDraw = new List<GameScreen>();
        this.input = new InputState();
        this.content = new ContentManager(game.Services, StringDecoder.GetString(279168403));
        this.graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
        if (this.graphicsDeviceService == null)
        {
            // Without a graphics device service, content cannot load, so construction stops here.
            throw new InvalidOperationException(StringDecoder.GetString(279180184));
        }
        FloodedScene floodedScene = new FloodedScene();
        this.camera = new Camera();
        this.camera.Enabled = true;
        this.camera.ViewPortSize = GameProgress.viewportSize;
        // Camera slot 4 holds this manager's camera. It starts at the centre of the camera that is
        // active at construction time.
        DrawingManager.Cameras[4] = this.camera;
        DrawingManager.Cameras[4].Position = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        DrawingManager.Cameras[4].Update(0f);
        DrawingManager.Intialize();
        SceneManager.ActiveScene = floodedScene;
        this.overlay = new OverlayComponent(game);
        this.overlay.Visible = false;
        this.overlay.Enabled = false;
        // Order 200 puts the overlay after components with lower order values.
        this.overlay.DrawOrder = 200;
        this.overlay.UpdateOrder = 200;
        game.Components.Add(this.overlay);
        SoundManager.LoadBanks(EventCategory.UI_menu);
        SoundManager.LoadBanks(EventCategory.Weapons_action);
        this.signedOutHandler = new EventHandler<SignedOutEventArgs>(this.OnSignedOut);
    }
    public InputState GetInputState()
    {
        return this.input;
    }
    public Game GetGame()
    {
        return base.Game;
    }
    public GraphicsDevice ux()
    {
        return base.GraphicsDevice;
    }
    /// <summary>
    /// Returns the total seconds accumulated by Update, not the time of the last frame.
    /// </summary>
    public float uy()
    {
        return this.totalTime;
    }
    public ContentManager GetContent()
    {
        return this.content;
    }
    public SpriteBatch GetSpriteBatch()
    {
        return this.spriteBatch;
    }
    public SpriteFont GetFont()
    {
        return this.font;
    }
    public OverlayComponent GetStickyView()
    {
        return this.overlay;
    }
    public bool IsSigningOut()
    {
        return this.signingOut;
    }
    public MainMenuScene GetActiveScreen()
    {
        return this.activeScreen;
    }
    public void SetActiveScreen(MainMenuScene screen)
    {
        this.activeScreen = screen;
        if (this.activeScreen == null)
        {
            this.hasActiveScreen = false;
            return;
        }
        else
        {
            this.hasActiveScreen = true;
            return;
        }
    }
    protected override void LoadContent()
    {
        this.spriteBatch = new SpriteBatch(this.ux());
        DrawingManager.LoadContent(this.ux());
        this.backdropTexture = this.content.Load<Texture2D>(StringDecoder.GetString(279182439));
        this.font = this.content.Load<SpriteFont>(StringDecoder.GetString(279169844));
        IconText.LoadIcons(this.content);
        IconText.Font = this.font;
        string str = StringDecoder.GetString(279180214);
        SceneSerializer.DeSerializeScene(str, SceneManager.ActiveScene);
        ParticleEffect templateItem = (ParticleEffect)SceneManager.ActiveScene.GetTemplateItem(StringDecoder.GetString(279171331));
        templateItem.LoadMaterials(this.content);
        SceneManager.LoadEmbedded(this.content, StringDecoder.GetString(279180116));
        this.overlayTexture = this.content.Load<Texture2D>(StringDecoder.GetString(279180932));
        this.iconTexture = this.content.Load<Texture2D>(StringDecoder.GetString(279180991));
        this.panelTexture = this.content.Load<Texture2D>(StringDecoder.GetString(279180890));
        this.buttonTexture = this.content.Load<Texture2D>(StringDecoder.GetString(279180917));
        GameScreen2.LoadTextures(this.content);
        // The ready flag is set before screens already on the stack load, so their loaders can see
        // shared content as available.
        GameRoot.contentReady = true;
        foreach (GameScreen screen in this.screens)
        {
            screen.LoadContent();
        }
        Settings.EnableDiagnostics = false;
        // Physics solver iteration counts used for every later step.
        Settings.VelocityIterations = 5;
        Settings.PositionIterations = 3;
        // The sign-out handler is attached last, after all content exists.
        SignedInGamer.SignedOut += this.signedOutHandler;
    }
    protected override void UnloadContent()
    {
        // The content manager unloads first, and the shared fields are cleared afterwards.
        this.content.Unload();
        ParticleEffect templateItem = (ParticleEffect)SceneManager.ActiveScene.GetTemplateItem(StringDecoder.GetString(279171331));
        templateItem.UnloadMaterials();
        this.font = null;
        this.backdropTexture = null;
        this.overlayTexture = null;
        this.iconTexture = null;
        this.panelTexture = null;
        this.buttonTexture = null;
        GameScreen2.UnloadTextures();
        ScoreboardScreen.UnloadTextures();
        foreach (GameScreen screen in this.screens)
        {
            screen.UnloadContent();
        }
        if (this.hasActiveScreen)
        {
            this.activeScreen.UnloadContent();
        }
    }
    public override void Update(GameTime gameTime)
    {
        float totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        this.totalTime = this.totalTime + totalSeconds;
        GameProgress.isRunningSlowly = gameTime.IsRunningSlowly;
        this.input.Update(totalSeconds);
        // The main menu always updates as focused and covered, whatever the stack holds.
        if (this.hasActiveScreen && this.activeScreen.IsContentLoaded)
        {
            this.activeScreen.Update(totalSeconds, true, true);
        }
        // Works on a copy, so screens that add or remove screens during their update do not
        // disturb this loop.
        this.screensToUpdate.Clear();
        foreach (GameScreen screen in this.screens)
        {
            this.screensToUpdate.Add(screen);
        }
        // When the window is inactive, no screen receives input this frame.
        bool otherScreenHasFocus = !this.GetGame().IsActive;
        bool coveredByOtherScreen = false;
        while (this.screensToUpdate.Count > 0)
        {
            // The stack is walked from the top down. Only the topmost screen in TransitionOn or
            // Active state handles input.
            GameScreen screen = this.screensToUpdate[this.screensToUpdate.Count - 1];
            this.screensToUpdate.RemoveAt(this.screensToUpdate.Count - 1);
            if (screen.IsContentLoaded)
            {
                screen.Update(totalSeconds, otherScreenHasFocus, coveredByOtherScreen);
            }
            if (screen.GetScreenState() == ScreenState.TransitionOn || screen.GetScreenState() == ScreenState.Active)
            {
                if (!otherScreenHasFocus)
                {
                    if (screen.IsContentLoaded)
                    {
                        screen.HandleInput(this.input);
                    }
                    otherScreenHasFocus = true;
                }
                // Every screen below an unfocused active screen is treated as covered.
                if (!screen.IsFocused())
                {
                    coveredByOtherScreen = true;
                }
            }
        }
        FloodedCore.UpdateIceCream(totalSeconds);
    }
    public override void Draw(GameTime gameTime)
    {
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Main);
        float totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        FloodedCore.DrawIceCreamScene(this.ux(), totalSeconds, SceneManager.ActiveScene);
        if (this.hasActiveScreen && this.activeScreen.IsContentLoaded)
        {
            this.activeScreen.Draw(totalSeconds);
        }
        // Drawing runs bottom-up over a snapshot. A screen still loading draws only its hint
        // overlay.
        this.screensToDraw.Clear();
        foreach (GameScreen screen in this.screens)
        {
            this.screensToDraw.Add(screen);
        }
        foreach (GameScreen screen in this.screensToDraw)
        {
            if (screen.GetScreenState() != ScreenState.Hidden)
            {
                if (!screen.IsContentLoaded)
                {
                    screen.DrawHintOverlay(totalSeconds);
                }
                else
                {
                    screen.Draw(totalSeconds);
                }
            }
        }
        // Menu panels are drawn after all stacked screens so they appear on top of them.
        if (this.hasActiveScreen && this.activeScreen.IsContentLoaded)
        {
            this.activeScreen.DrawPanels(totalSeconds);
        }
        foreach (GameScreen screen in this.screensToDraw)
        {
            if (screen.GetScreenState() != ScreenState.Hidden && screen.IsContentLoaded)
            {
                screen.PreRender(totalSeconds);
            }
        }
        // Everything renders into the main target, which is then copied to the back buffer
        // opaquely at the origin.
        this.ux().Clear(Color.Black);
        DrawingManager.IgnoreClearBeforeRendering = true;
        FloodedCore.RenderIceCream();
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.BackBuffer);
        DrawingManager.RenderTargetManager.ResolveToTexture(RenderTargetInstance.Main);
        this.GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.Opaque);
        this.GetSpriteBatch().Draw(DrawingManager.RenderTargetManager.GetTexture(RenderTargetInstance.Main), Vector2.Zero, Color.White);
        this.GetSpriteBatch().End();
    }
    public void PushLoadingScreen()
    {
        MapSelectScreen mapSelectScreen = new MapSelectScreen();
        mapSelectScreen.SetScreenManager(this);
        this.AddScreen(mapSelectScreen);
    }
    /// <summary>
    /// A screen loads its content on the way in if a device exists. A MainMenuScene replaces the
    /// held menu without unloading the previous one and is not added to the stack.
    /// </summary>
    public void AddScreen(GameScreen screen)
    {
        if (screen.GetScreenManager() == null)
        {
            screen.SetScreenManager(this);
        }
        if (this.graphicsDeviceService != null && this.graphicsDeviceService.GraphicsDevice != null && !screen.IsContentLoaded)
        {
            screen.LoadContent();
        }
        if (screen is MainMenuScene)
        {
            this.SetActiveScreen((MainMenuScene)screen);
            return;
        }
        this.screens.Add(screen);
    }
    public void RemoveScreenAndUnload(GameScreen screen)
    {
        this.RemoveScreen(screen, true);
    }
    public void RemoveScreen(GameScreen screen, bool unload)
    {
        if (this.graphicsDeviceService != null && this.graphicsDeviceService.GraphicsDevice != null && unload)
        {
            screen.UnloadContent();
        }
        if (screen is MainMenuScene)
        {
            this.SetActiveScreen(null);
            return;
        }
        this.screens.Remove(screen);
        // Also removed from this frame's pending updates, so a removed screen is not updated
        // again.
        this.screensToUpdate.Remove(screen);
    }
    public void ExitAllScreens()
    {
        this.ExitScreens(false);
    }
    /// <summary>
    /// With removeExiting set, screens that are already exiting are unloaded and dropped at once,
    /// and the held menu reference is cleared. Otherwise screens are only asked to exit.
    /// </summary>
    public void ExitScreens(bool removeExiting)
    {
        int i;
        if (removeExiting)
        {
            // Iterates over a copy, because removal changes the list.
            GameScreen[] screenArray = this.GetScreens();
            for (i = 0; i < screenArray.Length; i++)
            {
                GameScreen screen = screenArray[i];
                screen.ExitScreen();
                if (screen.IsExiting())
                {
                    this.RemoveScreenAndUnload(screen);
                }
            }
            if (this.activeScreen != null)
            {
                this.activeScreen.ExitScreen();
                if (this.activeScreen.IsExiting())
                {
                    this.RemoveScreenAndUnload(this.activeScreen);
                }
                this.activeScreen = null;
                return;
            }
        }
        else
        {
            GameScreen[] screenArray1 = this.GetScreens();
            for (i = 0; i < screenArray1.Length; i++)
            {
                screenArray1[i].ExitScreen();
            }
            if (this.activeScreen != null)
            {
                this.activeScreen.ExitScreen();
                return;
            }
            return;
        }
    }
    public GameScreen[] GetScreens()
    {
        return this.screens.ToArray();
    }
    public int GetScreenCount()
    {
        return this.screens.Count;
    }
    public bool HasScreenOfType(Type type)
    {
        for (int i = 0; i < this.screens.Count; i++)
        {
            if (this.screens[i].GetType() == type)
            {
                return true;
            }
        }
        return false;
    }
    public void FadeScreen(float alpha, int layer)
    {
        Viewport viewport = this.ux().Viewport;
        DrawingManager.DrawFilledRectangle(layer, Vector2.Zero, new Vector2((float)viewport.Width, (float)viewport.Height), new Color(0, 0, 0) * alpha, true, DrawingBlendingType.NormalBlend);
    }
    public string GetLocalizedAssetPath(string assetName)
    {
        // Tries the full culture name, then the two-letter language. For "Title" under en-US that
        // is "Title.en-US", then "Title.en", then plain "Title".
        string[] cultureNames = new string[] { LocalizedStrings.Culture.Name, LocalizedStrings.Culture.TwoLetterISOLanguageName };
        for (int i = 0; i < cultureNames.Length; i++)
        {
            string cultureName = cultureNames[i];
            string localizedName = string.Concat(assetName, '.', cultureName);
            if (File.Exists(Path.Combine(this.GetContent().RootDirectory, localizedName + StringDecoder.GetString(279180133))))
            {
                return localizedName;
            }
        }
        return assetName;
    }
    private void OnSignedOut(object sender, SignedOutEventArgs e)
    {
        // Reacts when the session has at most one local gamer, or when the signed-out gamer is the
        // configured player in setting 4.
        if (this.networkSession != null && !this.networkSession.IsDisposed && this.networkSession.LocalGamers.Count <= 1 || GameHost.Config != null && this != null && GameHost.Config.ContainsKey(4) && GameHost.Config[4].SettingValue == (int)e.Gamer.PlayerIndex)
        {
            this.signingOut = true;
            if (this.networkSession != null)
            {
                // A running game is ended before the session is disposed.
                if (this.networkSession.SessionState == NetworkSessionState.Playing)
                {
                    this.networkSession.EndGame();
                }
                this.networkSession.Dispose();
                this.networkSession = null;
            }
            // Tears down every screen, then returns to the title screen with a notice.
            this.ExitScreens(true);
            this.AddScreen(new TitleScreen());
            MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText176.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)));
            this.AddScreen(messageBox);
            this.overlay.Visible = false;
            this.signingOut = false;
        }
    }
}
internal static class ResourceDecryptor
{
    /// <summary>
    /// Decrypts data in place and returns the same array. The key needs at least three bytes.
    /// </summary>
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte seed = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ seed + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort bits = 0;
        for (int i = 0; i < length; i++)
        {
            // Each step of the linear congruential generator supplies two mask bytes, the low byte
            // first, so it advances on even indices only.
            if ((i & 1) == 0)
            {
                state = state * 214013u + 2531011u;
                bits = (ushort)(state >> 16);
            }
            byte mix = (byte)bits;
            bits = (ushort)(bits >> 8);
            byte current = data[i];
            data[i] = (byte)(current ^ seed ^ previous + 3 ^ mix);
            // The next byte's mask uses the encrypted byte just read, so each output depends on
            // the byte before it in the input.
            previous = current;
        }
        return data;
    }
}
