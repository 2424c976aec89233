/*
 * Starts the game and keeps it running. The constructor sizes the back buffer from the current
 * desktop display mode and sets vsync, the content root, the culture, sound and gamer services. It
 * then creates a zero-gravity physics World whose contact events go to CollisionHandler, and adds
 * the screen manager as a component. Initialize pushes the title screen after the base
 * initialization, and exiting saves the static Config if one is set. Any exception that escapes
 * Run is passed to a separate ErrorGame, which then runs in its place.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FarseerPhysics.Dynamics;

/// <summary>
/// Game entry point: sets up graphics, sound, physics and the screen manager.
/// </summary>
public sealed class GameHost : Game
{
    private GraphicsDeviceManager graphics;
    private GameRoot screenManager;
    /// <summary>
    /// Static and null until assigned, which is why OnExiting checks it before saving.
    /// </summary>
    public static GameProgress Config;
    /// <summary>
    /// One physics world shared through a static field; it is created per GameHost construction.
    /// </summary>
    public static World Physics;

    public GameHost()
    {
        graphics = new GraphicsDeviceManager(this);
        // The size is computed from the desktop mode before the device exists, using the default
        // value of IsFullScreen at this point.
        Point screenSize = GameProgress.ComputeScreenSize(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height, graphics.IsFullScreen);
        graphics.PreferredBackBufferWidth = screenSize.X;
        graphics.PreferredBackBufferHeight = screenSize.Y;
        graphics.SynchronizeWithVerticalRetrace = GameProgress.useVsync;
        Content.RootDirectory = StringDecoder.GetString(279168403);
        LocalizedStrings.Culture = CultureInfo.CurrentCulture;
        // In XNA, Guide members such as IsTrialMode need this component, so it must be added
        // before OnActivated reads the trial flag.
        Components.Add(new GamerServicesComponent(this));
        SoundManager.Initialize(this, StringDecoder.GetString(279168081));

        // Zero gravity, so bodies move only from forces and contacts, never from a constant pull.
        Physics = new World(new Vector2(0f, 0f));
        Physics.ContactManager.PreSolve += new PreSolveDelegate(CollisionHandler.HandlePostSolve);
        Physics.ContactManager.BeginContact += new BeginContactDelegate(CollisionHandler.ResolveContact);

        screenManager = new GameRoot(this);
        Components.Add(screenManager);
    }

    protected override void OnActivated(object sender, EventArgs args)
    {
        // Refreshed on every activation, so a change in trial status is picked up when the window
        // regains focus.
        GameProgress.isTrialMode = Guide.IsTrialMode;
        base.OnActivated(sender, args);
    }

    protected override void Initialize()
    {
        base.Initialize();
        // Pushed after base.Initialize so the screen manager component has already been
        // initialized when the first screen is added.
        screenManager.AddScreen(new TitleScreen());
    }

    protected override void OnExiting(object sender, ExitingEventArgs args)
    {
        if (Config != null)
            Config.Save();

        base.OnExiting(sender, args);
    }

    protected override void Draw(GameTime gameTime)
    {
        base.Draw(gameTime);
    }

    private static void Main()
    {
        try
        {
            using (GameHost game = new GameHost())
            {
                game.Run();
            }
        }
        catch (Exception exception)
        {
            // Reached only when constructing or running GameHost throws; the caught exception is
            // handed to ErrorGame, which then runs.
            using (ErrorGame game = new ErrorGame(exception))
            {
                game.Run();
            }
        }
    }
}
