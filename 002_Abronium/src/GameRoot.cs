/*
 * The game component that owns the screen stack and drives every frame. A list of screens sits
 * alongside one separate MainMenuScene slot, the active screen. AddScreen places MainMenuScene
 * instances in that slot and every other screen in the list, and RemoveScreen follows the same
 * split. Update runs the active screen first and then walks the list from top to bottom, passing
 * focus and covered flags downward. Draw renders the scene and the screens into the main render
 * target, then copies that target to the back buffer. The component also loads shared textures and
 * fonts and ends the session when a gamer signs out.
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
    /// <summary>
    /// Set to true in LoadContent after the shared assets have loaded and before the screens load
    /// their own content.
    /// </summary>
    public static bool contentReady;
    private List<GameScreen> screens;
    /// <summary>
    /// These lists are scratch copies rebuilt every frame, so screens can be added or removed while
    /// Update and Draw walk them.
    /// </summary>
    private List<GameScreen> screensToUpdate;
    private List<GameScreen> screensToDraw;
    private InputState input;
    /// <summary>
    /// The game's services must already hold an IGraphicsDeviceService, or the constructor throws
    /// InvalidOperationException.
    /// </summary>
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
            throw new InvalidOperationException(StringDecoder.GetString(279180184));
        }
        FloodedScene floodedScene = new FloodedScene();
        this.camera = new Camera();
        this.camera.Enabled = true;
        this.camera.ViewPortSize = GameProgress.viewportSize;
        // Camera slot 4 gets this camera, placed at the center of the active drawing camera's
        // screen. That is why the active camera must already exist.
        DrawingManager.Cameras[4] = this.camera;
        DrawingManager.Cameras[4].Position = DrawingManager.Cameras[DrawingManager.ActiveDrawingCamera].ScreenCenter;
        DrawingManager.Cameras[4].Update(0f);
        DrawingManager.Intialize();
        SceneManager.ActiveScene = floodedScene;
        this.overlay = new OverlayComponent(game);
        this.overlay.Visible = false;
        this.overlay.Enabled = false;
        // The overlay is added to the game as its own component and stays hidden and disabled
        // until something turns it on.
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
    public GraphicsDevice GetGraphicsDevice()
    {
        return base.GraphicsDevice;
    }
    public float GetTotalTime()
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
    /// <summary>
    /// Keeps hasActiveScreen in step with the field, because Update, Draw and UnloadContent test
    /// the flag instead of testing for null.
    /// </summary>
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
    /// <summary>
    /// Shared assets load first, then the scene and its particle template materials, then the
    /// shared textures. Only after that are contentReady set and the screens already in the list
    /// loaded. The sign-out handler is attached last.
    /// </summary>
    protected override void LoadContent()
    {
        this.spriteBatch = new SpriteBatch(this.GetGraphicsDevice());
        DrawingManager.LoadContent(this.GetGraphicsDevice());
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
        GameRoot.contentReady = true;
        foreach (GameScreen screen in this.screens)
        {
            screen.LoadContent();
        }
        Settings.EnableDiagnostics = false;
        Settings.VelocityIterations = 5;
        Settings.PositionIterations = 3;
        // Subscribes the delegate stored in the constructor.
        SignedInGamer.SignedOut += this.signedOutHandler;
    }
    protected override void UnloadContent()
    {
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
        // The active screen is unloaded separately because it is never in the screens list.
        if (this.hasActiveScreen)
        {
            this.activeScreen.UnloadContent();
        }
    }
    public override void Update(GameTime gameTime)
    {
        float totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // totalTime adds up elapsed game time in seconds. GetTotalTime returns this running sum.
        this.totalTime = this.totalTime + totalSeconds;
        GameProgress.isRunningSlowly = gameTime.IsRunningSlowly;
        this.input.Update(totalSeconds);
        if (this.hasActiveScreen && this.activeScreen.IsContentLoaded)
        {
            this.activeScreen.Update(totalSeconds, true, true);
        }
        // The copy is consumed from its end, which is the screen added most recently, so screens
        // on top are handled first.
        this.screensToUpdate.Clear();
        foreach (GameScreen screen in this.screens)
        {
            this.screensToUpdate.Add(screen);
        }
        // This starts as true when the game window is inactive, so then no screen handles input in
        // this frame.
        bool otherScreenHasFocus = !this.GetGame().IsActive;
        bool coveredByOtherScreen = false;
        while (this.screensToUpdate.Count > 0)
        {
            // A screen removed during this loop is also removed from this copy by RemoveScreen, so
            // it is not updated later in the same frame.
            GameScreen screen = this.screensToUpdate[this.screensToUpdate.Count - 1];
            this.screensToUpdate.RemoveAt(this.screensToUpdate.Count - 1);
            if (screen.IsContentLoaded)
            {
                screen.Update(totalSeconds, otherScreenHasFocus, coveredByOtherScreen);
            }
            // Only screens that are transitioning on or active take part in focus. The first such
            // screen from the top gets input and blocks input for every screen below it.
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
                // Once such a screen reports that it is not focused, every screen below it is
                // updated as covered.
                if (!screen.IsFocused())
                {
                    coveredByOtherScreen = true;
                }
            }
        }
        FloodedCore.UpdateIceCream(totalSeconds);
    }
    /// <summary>
    /// The drawing order is: scene, active screen, listed screens from bottom to top, active screen
    /// panels, pre-render passes, clear, scene render, then a copy of the main target to the back
    /// buffer.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
        DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Main);
        float totalSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        FloodedCore.DrawIceCreamScene(this.GetGraphicsDevice(), totalSeconds, SceneManager.ActiveScene);
        if (this.hasActiveScreen && this.activeScreen.IsContentLoaded)
        {
            this.activeScreen.Draw(totalSeconds);
        }
        this.screensToDraw.Clear();
        foreach (GameScreen screen in this.screens)
        {
            this.screensToDraw.Add(screen);
        }
        foreach (GameScreen screen in this.screensToDraw)
        {
            if (screen.GetScreenState() != ScreenState.Hidden)
            {
                // A screen whose content has not loaded yet shows its hint overlay in place of a
                // normal draw.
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
        // The active screen's panels are drawn after the listed screens.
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
        // The clear runs after all of the screen draw calls above.
        this.GetGraphicsDevice().Clear(Color.Black);
        DrawingManager.IgnoreClearBeforeRendering = true;
        FloodedCore.RenderIceCream();
        // The main target is resolved to a texture and drawn opaquely at the origin, which copies
        // it onto the back buffer.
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
    /// Gives the screen this manager if it has none, and loads its content only when a graphics
    /// device exists. A MainMenuScene replaces the active screen and is not added to the list.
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
    /// <summary>
    /// Content is unloaded only when unload is true and a graphics device exists. A MainMenuScene
    /// clears the active slot, and any other screen is removed from both the list and this frame's
    /// update copy.
    /// </summary>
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
        this.screensToUpdate.Remove(screen);
    }
    public void ExitAllScreens()
    {
        this.ExitScreens(false);
    }
    /// <summary>
    /// Every screen gets ExitScreen. With removeExiting set to true, screens that then report
    /// IsExiting are also removed and unloaded right away.
    /// </summary>
    public void ExitScreens(bool removeExiting)
    {
        int i;
        if (removeExiting)
        {
            // Iterates over a copy of the list, because RemoveScreenAndUnload changes the list.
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
                // The active screen field is cleared here whether or not that screen reported
                // IsExiting.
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
    /// <summary>
    /// Returns a new array, so changes to the list do not affect a caller that is iterating over
    /// it.
    /// </summary>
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
            // Compares exact types, so a subclass of the given type does not match.
            if (this.screens[i].GetType() == type)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Covers the whole viewport on the given layer with black at the given opacity.
    /// </summary>
    public void FadeScreen(float alpha, int layer)
    {
        Viewport viewport = this.GetGraphicsDevice().Viewport;
        DrawingManager.DrawFilledRectangle(layer, Vector2.Zero, new Vector2((float)viewport.Width, (float)viewport.Height), new Color(0, 0, 0) * alpha, true, DrawingBlendingType.NormalBlend);
    }
    /// <summary>
    /// Tries the full culture name first and then the two-letter language name. For example, the
    /// asset "Title" with culture fr-FR tries "Title.fr-FR" and then "Title.fr". It returns the
    /// first name whose file, with the suffix added, exists under the content root. Otherwise it
    /// returns the asset name unchanged.
    /// </summary>
    public string GetLocalizedAssetPath(string assetName)
    {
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
        // Because && binds tighter than ||, this reacts when a live session has at most one local
        // gamer, or when config entry 4 equals the player index of the gamer who signed out.
        if (this.networkSession != null && !this.networkSession.IsDisposed && this.networkSession.LocalGamers.Count <= 1 || GameHost.Config != null && this != null && GameHost.Config.ContainsKey(4) && GameHost.Config[4].SettingValue == (int)e.Gamer.PlayerIndex)
        {
            this.signingOut = true;
            if (this.networkSession != null)
            {
                // The game is ended only while the session is playing, and the session is disposed
                // and cleared in either case.
                if (this.networkSession.SessionState == NetworkSessionState.Playing)
                {
                    this.networkSession.EndGame();
                }
                this.networkSession.Dispose();
                this.networkSession = null;
            }
            // After all screens are exited and removed, a title screen and a message box are
            // pushed, which leaves the message box on top.
            this.ExitScreens(true);
            this.AddScreen(new TitleScreen());
            MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText176.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)));
            this.AddScreen(messageBox);
            this.overlay.Visible = false;
            this.signingOut = false;
        }
    }
}
