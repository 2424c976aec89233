/*
 * Builds the main menu as a wrapping carousel of five entries that starts on the third, and routes
 * input and activation through it. HandleInput passes presses to the carousel. ActivateItem
 * invokes whichever handler the carousel reports for the focused item and row. Most handlers push
 * a sub-screen when playerIndex is not negative, and a message box otherwise. The play entry's
 * detail row instead creates a local network session in the background and, once creation
 * completes, starts the quick match through a fade. Both the exit entry and cancel ask for
 * confirmation before exiting the game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Abronium;

/// <summary>
/// The main menu screen is the first thing displayed when the game starts up.
/// </summary>
public sealed class MainMenuScreen2 : GameScreen2
{
    Camera camera = null;

    /// <summary>
    /// Assigned only in LoadSettings, which therefore has to run before HandleInput reads setting
    /// 4.
    /// </summary>
    GameProgress settings;

    /// <summary>
    /// Holds a session only between EndCreate and its hand-off, and is cleared right after.
    /// </summary>
    Microsoft.Xna.Framework.Net.NetworkSession networkSession;
    CarouselMenu menuEntries;
    /// <summary>
    /// Set by the play entry's detail row so the finished session is handed to the quick match.
    /// </summary>
    bool isQuickMatch = false;

    public MainMenuScreen2()
    {
        SetTransitionOffTime(System.TimeSpan.FromSeconds(1.0));
        SetTransitionOnTime(System.TimeSpan.FromSeconds(1.0));

        camera = new Camera();
        camera.Position = Vector2.Zero;
    }

    public void LoadSettings()
    {
        settings = GameHost.Config;
        // Setting 4 gives the player index that every entry handler checks; a negative value
        // blocks them.
        playerIndex = settings[4].SettingValue;

        // Putting the scene in Active state here and in Update keeps the background in sync after a
        // child screen switches it to Dimmed.
        GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Active);
    }

    /// <summary>
    /// Load graphics content for the menu.
    /// </summary>
    public override void LoadContent()
    {
        // Loads the carousel's static arrow texture before the carousel is built and drawn.
        CarouselMenu.LoadArrowAssets(GetScreenManager().GetContent());

        // Wrapping is on and the start index is 2, which is the play entry once options and help
        // have been added.
        menuEntries = new CarouselMenu(true, 2);

        // Each label is its localized text with one fixed substring replaced, paired with its own
        // icon texture.
        MenuItem optionsEntry = new MenuItem(LocalizedStrings.LocalizedText151.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173463)));
        optionsEntry.Activated += new EventHandler<EventArgs>(optionsEntry_Activated);
        menuEntries.Add(optionsEntry);

        MenuItem helpEntry = new MenuItem(LocalizedStrings.LocalizedText139.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173390)));
        helpEntry.Activated += new EventHandler<EventArgs>(helpEntry_Activated);
        menuEntries.Add(helpEntry);

        // The extra true argument gives this entry a detail row, which is how its Selected handler
        // can be reached.
        MenuItem playEntry = new MenuItem(LocalizedStrings.LocalizedText144.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173416)), true);
        playEntry.Activated += new EventHandler<EventArgs>(multiplayerEntry_Activated);
        playEntry.Selected += new EventHandler<EventArgs>(quickMatchEntry_Selected);
        menuEntries.Add(playEntry);

        MenuItem creditsEntry = new MenuItem(LocalizedStrings.LocalizedText134.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173314)));
        creditsEntry.Activated += new EventHandler<EventArgs>(creditsEntry_Activated);
        menuEntries.Add(creditsEntry);

        MenuItem exitEntry = new MenuItem(LocalizedStrings.LocalizedText137.Replace(StringDecoder.GetString(279173448), StringDecoder.GetString(279173471)), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173370)));
        exitEntry.Activated += new EventHandler<EventArgs>(exitEntry_Activated);
        menuEntries.Add(exitEntry);

        base.LoadContent();
    }

    /// <summary>
    /// Unload graphics content used by the game screen.
    /// </summary>
    public override void UnloadContent()
    {
        // Clears the carousel's static arrow texture and request.
        CarouselMenu.UnloadArrowAssets();

        base.UnloadContent();
    }

    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!coveredByOtherScreen && !otherScreenHasFocus)
        {
            GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Active);
        }

        // Advances the slide animation every frame, even while this screen is covered.
        menuEntries.Tick(elapsed);

        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void HandleInput(InputState input)
    {
        // Reads setting 4 again as a PlayerIndex, so only that player's presses move the carousel.
        Microsoft.Xna.Framework.PlayerIndex playerIndex = (Microsoft.Xna.Framework.PlayerIndex)settings[4].SettingValue;
        menuEntries.ProcessInput(input, this, playerIndex);

        // In trial mode, the X button or key pushes the loading screen on top of normal menu
        // input.
        if (GameProgress.isTrialMode)
        {
            if (input.IsNewButtonPress(Buttons.X) || input.IsNewKeyPress(Keys.X))
            {
                GetScreenManager().PushLoadingScreen();
            }
        }

        base.HandleInput(input);
    }

    protected override void ActivateItem(int entryIndex)
    {
        // Does nothing during the exit transition.
        if (IsExiting())
        {
            return;
        }

        // The carousel picks the handler from the focused item and row; a row with no handler
        // attached is skipped.
        if (menuEntries.GetActiveHandler() != null)
        {
            menuEntries.GetActiveHandler().Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A negative playerIndex means no player is signed to the menu, so every entry shows the
    /// same message box instead of acting.
    /// </summary>
    private void quickMatchEntry_Selected(object sender, EventArgs e)
    {
        if (playerIndex >= 0)
        {
            // Marks the session as a quick match before creation starts, since the completion
            // handler checks this flag.
            isQuickMatch = true;
            CreateSession(NetworkSessionType.Local);
            return;
        }

        MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText177);
        GetScreenManager().AddScreen(messageBox);
    }

    private void multiplayerEntry_Activated(object sender, EventArgs e)
    {
        if (playerIndex >= 0)
        {
            ShowMultiplayerMenu();
            return;
        }

        MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText177);
        GetScreenManager().AddScreen(messageBox);
    }

    private void optionsEntry_Activated(object sender, EventArgs e)
    {
        if (playerIndex >= 0)
        {
            VolumeMenuScreen volumeScreen = new VolumeMenuScreen();
            volumeScreen.SetScreenManager(GetScreenManager());
            GetScreenManager().AddScreen(volumeScreen);
            return;
        }

        MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText177);
        GetScreenManager().AddScreen(messageBox);
    }

    private void helpEntry_Activated(object sender, EventArgs e)
    {
        if (playerIndex >= 0)
        {
            // The help entry opens the page viewer with an empty entryName, which selects its
            // six-page mode.
            CharacterSelectScreen helpScreen = new CharacterSelectScreen(string.Empty);
            helpScreen.SetScreenManager(GetScreenManager());
            GetScreenManager().AddScreen(helpScreen);
            return;
        }

        MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText177);
        GetScreenManager().AddScreen(messageBox);
    }

    private void creditsEntry_Activated(object sender, EventArgs e)
    {
        if (playerIndex >= 0)
        {
            CreditsScreen creditsScreen = new CreditsScreen();
            creditsScreen.SetScreenManager(GetScreenManager());
            GetScreenManager().AddScreen(creditsScreen);
            return;
        }

        MessageBoxScreen messageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText177);
        GetScreenManager().AddScreen(messageBox);
    }

    private void exitEntry_Activated(object sender, EventArgs e)
    {
        // Shares the confirmation path with the cancel input.
        CancelItem();
    }

    protected override void CancelItem()
    {
        // Only accepting reaches confirmExit_Accepted, which exits the game; no cancel handler is
        // attached.
        MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen(LocalizedStrings.LocalizedText180, string.Empty, playerIndex, true);
        confirmExitMessageBox.AddAccepted(new EventHandler<EventArgs>(confirmExit_Accepted));
        GetScreenManager().AddScreen(confirmExitMessageBox);
    }

    private void confirmExit_Accepted(object sender, EventArgs e)
    {
        GetScreenManager().GetGame().Exit();
    }

    public override void Draw(float elapsed)
    {
        menuEntries.DrawCarousel(elapsed, GetTransitionPosition(), GetScreenManager().GetFont(), 1);

        if (GameProgress.isTrialMode)
        {
            Vector2 position;
            Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
            // The panel sits 400 pixels from the right edge and 110 from the bottom, and drops
            // 1000 pixels per unit of transition position. On a viewport 720 pixels high, Y is 610
            // when settled and 1110 halfway through the transition, below the screen.
            position = new Vector2(viewport.Width - 400, GetScreenManager().GetGraphicsDevice().Viewport.Height - 110 + 1000f * GetTransitionPosition());

            // The panel texture is drawn at 0.4 scale and faded with the transition alpha; its
            // text follows 43 pixels right and 3 up at 0.5 scale.
            DrawingManager.DrawOnHudLayer(new DrawRequest(GetScreenManager().panelTexture, position, true, null, 0f, new Vector2(0.4f), Vector2.Zero, false, new Color(255, 255, 255) * GetTransitionAlpha(), false, false, null), 1, (DrawingBlendingType)2);

            position.X += 43f;
            position.Y -= 3f;

            DrawingManager.DrawOnHudLayer(new DrawRequest(null, position, true, null, 0f, new Vector2(0.5f), Vector2.Zero, false, new Color(255, 255, 255) * GetTransitionAlpha(), false, false, GetScreenManager().GetFont()) { text = LocalizedStrings.LocalizedText015 }, 1, (DrawingBlendingType)2);
        }

        base.Draw(elapsed);
    }

    private void ShowMultiplayerMenu()
    {
        MultiplayerMenuScreen multiplayerScreen = new MultiplayerMenuScreen();
        multiplayerScreen.SetScreenManager(GetScreenManager());
        GetScreenManager().AddScreen(multiplayerScreen);
    }

    private void StartQuickMatch(Microsoft.Xna.Framework.Net.NetworkSession session)
    {
        // The screen manager keeps the session so that the fade callback can pass it on to the
        // quickplay screen.
        GetScreenManager().networkSession = session;
        // loadingScreen_Loaded is the callback handed to the fade, and it pushes the quickplay
        // screen built on the stored session.
        FadeTransition.Show(GetScreenManager(), new EventHandler<EventArgs>(loadingScreen_Loaded), true, false);
    }

    private void loadingScreen_Loaded(object sender, EventArgs e)
    {
        Abronium.QuickplayMenuScreen quickplayScreen = new Abronium.QuickplayMenuScreen(GetScreenManager().networkSession);
        quickplayScreen.SetScreenManager(GetScreenManager());
        GetScreenManager().AddScreen(quickplayScreen);
    }

    private void CreateSession(NetworkSessionType sessionType)
    {
        //Try to start a new network session

        try
        {
            // The XNA call allows up to 4 local gamers and 16 gamers in total. Creation runs in
            // the background: SessionCreateScreen receives the pending result and reports it to
            // OnCreateNetworkSessionComplete.
            IAsyncResult task = NetworkSession.BeginCreate(sessionType, 4, 16, null, null);

            SessionCreateScreen createNetworkSessionBusyScreen = new SessionCreateScreen(LocalizedStrings.LocalizedText185, task);
            createNetworkSessionBusyScreen.AddCompletedHandler(new EventHandler<AsyncResultArgs>(OnCreateNetworkSessionComplete));
            GetScreenManager().AddScreen(createNetworkSessionBusyScreen);
        }
        catch (NetworkException)
        {
            // If creation fails to start, one of two messages is shown depending on the exception.
            // Both buttons of the box go to errorScreen_Cancelled, which takes no action.
            MessageBoxScreen errorScreen = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText186);
            errorScreen.AddAccepted(new EventHandler<EventArgs>(errorScreen_Cancelled));
            errorScreen.AddCancelled(new EventHandler<EventArgs>(errorScreen_Cancelled));
            GetScreenManager().AddScreen(errorScreen);
        }
        catch (GamerPrivilegeException)
        {
            MessageBoxScreen errorScreen = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText184);
            errorScreen.AddAccepted(new EventHandler<EventArgs>(errorScreen_Cancelled));
            errorScreen.AddCancelled(new EventHandler<EventArgs>(errorScreen_Cancelled));
            GetScreenManager().AddScreen(errorScreen);
        }
    }

    private void OnCreateNetworkSessionComplete(object sender, AsyncResultArgs e)
    {
        // Cleared first, so a failed EndCreate leaves it null and the setup below is skipped.
        this.networkSession = null;

        try
        {
            this.networkSession = NetworkSession.EndCreate(e.GetAsyncResult());
        }
        catch (NetworkException)
        {
            MessageBoxScreen errorScreen = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText186);
            errorScreen.AddAccepted(new EventHandler<EventArgs>(errorScreen_Cancelled));
            errorScreen.AddCancelled(new EventHandler<EventArgs>(errorScreen_Cancelled));
            GetScreenManager().AddScreen(errorScreen);
        }
        catch (GamerPrivilegeException)
        {
            MessageBoxScreen errorScreen = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText184);
            errorScreen.AddAccepted(new EventHandler<EventArgs>(errorScreen_Cancelled));
            errorScreen.AddCancelled(new EventHandler<EventArgs>(errorScreen_Cancelled));
            GetScreenManager().AddScreen(errorScreen);
        }

        // Host migration and joining in progress are enabled before the session is handed on. The
        // field is then cleared in every case, so no reference to the session stays in this class.
        if ((this.networkSession != null) && !this.networkSession.IsDisposed)
        {
            this.networkSession.AllowHostMigration = true;
            this.networkSession.AllowJoinInProgress = true;

            if (isQuickMatch)
            {
                this.StartQuickMatch(this.networkSession);
            }

            this.networkSession = null;
        }
    }

    /// <summary>
    /// Takes no action when either button of an error box is used.
    /// </summary>
    void errorScreen_Cancelled(object sender, EventArgs e)
    {
    }
}
