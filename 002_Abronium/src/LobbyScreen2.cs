// Type: LobbyScreen2

using Abronium;
using AbroniumData;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using System;
using System.Threading;


/// <summary>
/// Lobby shown before a networked round: loads textures on a worker thread, loads the map from Draw
/// after a delay, tracks player readiness, and hands over to the gameplay screen once the session
/// reports that the round is ready.
/// </summary>
public sealed class LobbyScreen2 : GameScreen
{
    Texture2D backgroundTexture;
    Texture2D overviewTexture;
    Texture2D controlsTexture;
    Texture2D mapPreviewTexture;
    Texture2D spinnerFrameTexture;
    Texture2D spinnerLeftFrameTexture;
    Texture2D spinnerTexture;
    bool inputLocked;
    float spinnerRotation;
    /// <summary>
    /// Selects the page drawn: 0 shows the overview, 1 shows controls and map preview; left and
    /// right input switch between them.
    /// </summary>
    int pageIndex;
    bool allPlayersReady;
    string mapName;
    MapTypes mapType;
    GameSession session;
    GameplayScreen gameplayScreen;
    NetworkSession networkSession;
    /// <summary>
    /// Rises by the elapsed value on each update once the map is loaded, capped at 1, and scales
    /// the spinner's alpha on the overview page.
    /// </summary>
    float spinnerAlpha;
    bool showFlag;
    /// <summary>
    /// Set from Draw once the screen is active with the expected screen count, and never cleared;
    /// it gates confirm handling and the prompts.
    /// </summary>
    bool readyForInput;
    EventHandler<GameStartEventArgs> startRequested;
    /// <summary>
    /// loadStarted makes the map load in Draw run once; loadDelayFrames counts the Draw calls
    /// waited before that load.
    /// </summary>
    bool loadStarted = false;
    int loadDelayFrames = 0;

    /// <summary>
    /// The constructor is private, so this is the way to create the lobby; it stores the start
    /// handler and flag and registers the screen with the manager.
    /// </summary>
    public static void Show(GameRoot manager, EventHandler<GameStartEventArgs> handler, bool flag, GameSession session, NetworkSession networkSession, string mapName, MapTypes mapType)
    {
        LobbyScreen2 screen = new LobbyScreen2(session, networkSession, mapName, mapType);
        screen.showFlag = flag;
        screen.startRequested = handler;
        manager.AddScreen(screen);
    }

    private LobbyScreen2(GameSession session, NetworkSession networkSession, string mapName, MapTypes mapType)
    {
        this.mapName = mapName;
        this.mapType = mapType;
        this.session = session;
        this.networkSession = networkSession;
        this.allPlayersReady = false;
        this.loadDelayFrames = 0;
        this.spinnerAlpha = 0f;
        this.SetFocused(true);
        this.SetTransitionOffTime(TimeSpan.FromSeconds(0.5));
        this.SetTransitionOnTime(TimeSpan.FromSeconds(0.7));
    }

    /// <summary>
    /// Texture loading runs on a new thread, and base.LoadContent runs at the end of that thread
    /// through FinishLoading.
    /// </summary>
    public override void LoadContent()
    {
        new Thread(new ThreadStart(this.LoadTextures)).Start();
    }

    public override void UnloadContent()
    {
        this.backgroundTexture = null;
        this.overviewTexture = null;
        this.controlsTexture = null;
        this.spinnerFrameTexture = null;
        this.spinnerLeftFrameTexture = null;
        this.spinnerTexture = null;
        base.UnloadContent();
    }

    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
        // Once this screen has fully transitioned on, any active scene that is not already
        // inactive is told to close.
        if (this.GetTransitionPosition() == 0f && this.GetScreenManager().GetActiveScreen() != null && this.GetScreenManager().GetActiveScreen().GetState() != MainMenuScene.SceneState.Inactive)
            this.GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Closing);
        // Starts true and is cleared by any present player who is neither active, away nor leader;
        // for example, a leader, one active player and one player with none of these flags gives
        // false.
        this.allPlayersReady = true;
        for (int index = 0; index < this.session.GetMatch().players.Length; ++index)
        {
            if (this.session.GetMatch().players[index] != null && !this.session.GetMatch().players[index].IsActive && (!this.session.GetMatch().players[index].IsAway && !this.session.GetMatch().players[index].IsLeader))
                this.allPlayersReady = false;
        }
        this.session.UpdateMatch(elapsed, true);
        // When the round is ready, the gameplay screen built in Draw is pushed, this screen exits,
        // and any quickplay menu or LobbyScreen3 is snapped to transition position 1.
        if (this.session.IsRoundReady() && !this.IsExiting() && this.GetTransitionPosition() == 0f)
        {
            this.GetScreenManager().AddScreen(this.gameplayScreen);
            this.ExitScreen();
            foreach (GameScreen screen in this.GetScreenManager().GetScreens())
            {
                if (screen is QuickplayMenuScreen || screen is LobbyScreen3)
                    screen.SetTransitionPosition(1f);
            }
        }
        if (this.session.IsMapLoaded)
            this.spinnerAlpha = Math.Min(1f, this.spinnerAlpha + elapsed);
        this.spinnerRotation += elapsed;
        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }

    public override void HandleInput(InputState input)
    {
        // Confirm is handled only when input is ready, the map is loaded and the round is not yet
        // ready; whenever this whole test fails, the else branch reads left and right for paging
        // instead.
        if (this.readyForInput && this.session != null && (!this.session.IsRoundReady() && this.session.IsMapLoaded) && (input.IsConfirm() && !this.inputLocked))
        {
            // The host acts on confirm only when every player is ready: it moves a session still
            // in Lobby to Playing and raises startRequested with the gameplay screen; otherwise
            // the press is ignored.
            if (this.networkSession.IsHost)
            {
                if (this.allPlayersReady)
                {
                    if (this.networkSession.SessionState == NetworkSessionState.Lobby)
                        this.networkSession.StartGame();
                    if (this.startRequested == null)
                        return;
                    this.startRequested.Invoke(this, new GameStartEventArgs(this.gameplayScreen));
                    return;
                }
            }
            else if (!((PlayerProfile)this.networkSession.LocalGamers[0].Tag).IsAway)
            {
                // A client that confirms after the host has started stops and clears each player's
                // effect, reinitializes each character and marks the round ready, so the next
                // Update hands over to gameplay.
                if (this.networkSession.SessionState == NetworkSessionState.Playing)
                {
                    for (int index = 0; index < this.session.GetMatch().players.Length; ++index)
                    {
                        if (this.session.GetMatch().players[index] != null && this.session.PlayerEffects[index] != null)
                        {
                            this.session.PlayerEffects[index].Stop(false);
                            this.session.PlayerEffects[index] = null;
                        }
                        PlayerProfile profile = this.session.GetMatch().players[index];
                        if (profile != null && profile.Character() != null)
                            profile.Character().Initialize();
                    }
                    this.session.SetRoundReady(true);
                    return;
                }
                // Before the game starts, the client sends a message of code 17, the local gamer
                // count and each gamer id, reliably and in order, and marks every local gamer
                // away, so later confirms are skipped and the prompt changes.
                PacketWriter writer = new PacketWriter();
                writer.Write(17);
                writer.Write(this.networkSession.LocalGamers.Count);
                for (int index = 0; index < this.networkSession.LocalGamers.Count; ++index)
                {
                    ((PlayerProfile)this.networkSession.LocalGamers[index].Tag).IsAway = true;
                    writer.Write(this.networkSession.LocalGamers[index].Id);
                }
                this.networkSession.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
                return;
            }
        }
        else
        {
            if (input.IsLeft())
            {
                this.pageIndex = 0;
                return;
            }
            if (input.IsRight())
                this.pageIndex = 1;
        }
    }

    public override void Draw(float elapsed)
    {
        // The condition reduces to: this screen is active and there are either two screens, or
        // three screens with an active scene.
        if (this.GetScreenManager().GetActiveScreen() != null && this.GetScreenState() == ScreenState.Active && (this.GetScreenManager().GetScreenCount() == 3 || this.GetScreenManager().GetScreenCount() == 2) || this.GetScreenState() == ScreenState.Active && this.GetScreenManager().GetScreenCount() == 2)
            this.readyForInput = true;
        float textScale = 0.6f;
        Viewport viewport = this.GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 screenSize = new Vector2((float)viewport.Width, (float)viewport.Height);
        Vector2 screenCenter = screenSize * 0.5f;
        Vector2 promptSize = this.GetScreenManager().GetFont().MeasureString(LocalizedStrings.LocalizedText034) * textScale;
        // X places the prompt at 17 percent of the free width, so a 1280-wide screen with a
        // 300-wide prompt gives (1280 - 300) * 0.17 = 166.6; Y is then replaced with 75 percent of
        // the height plus 1.1 line spacings.
        Vector2 promptPosition = (screenSize - promptSize) * 0.17f;
        promptPosition.Y = screenSize.Y * 0.75f + (float)this.GetScreenManager().GetFont().LineSpacing * 1.1f;
        Color color = new Color(byte.MaxValue, byte.MaxValue, byte.MaxValue);
		// Everything is shifted up by the viewport height times the transition position: no offset
		// when fully on, one full screen up at position 1.
		Vector2 pos = new Vector2(0f, -GameProgress.viewportSize.Y * this.GetTransitionPosition());
        DrawingManager.DrawOnHudLayer(this.backgroundTexture, pos, color, 1);

		// When the first config setting equals 4, only the overview page is drawn, without a
		// spinner, matching LoadTextures, which then skips the other textures.
		if (pageIndex == 0 || GameHost.Config[0].SettingValue == 4)
        {
            DrawingManager.DrawOnHudLayer(this.overviewTexture, screenCenter + pos, new Rectangle?(), color, 0.0f, new Vector2((float)this.overviewTexture.Width * 0.5f, (float)this.overviewTexture.Height * 0.5f), 1f, SpriteEffects.None, 0.0f, 1);
            if (GameHost.Config[0].SettingValue != 4)
            {
                // The spinner is centred on the frame horizontally and rotates by the accumulated
                // spinnerRotation about its own centre.
                DrawingManager.DrawOnHudLayer(this.spinnerTexture, new Vector2(1099f + (float)this.spinnerFrameTexture.Width * 0.5f, 76f + ((float)this.spinnerFrameTexture.Height - (float)this.spinnerTexture.Height * 0.5f)) + pos, new Rectangle?(), color * this.spinnerAlpha, this.spinnerRotation, new Vector2((float)this.spinnerTexture.Width * 0.5f, (float)this.spinnerTexture.Height * 0.5f), 1f, SpriteEffects.None, 0.0f, 1);
				DrawingManager.DrawOnHudLayer(this.spinnerFrameTexture, new Vector2(1100f, 75f) + pos, color * this.spinnerAlpha, 1);
            }
        }
        else
        {
			DrawingManager.DrawOnHudLayer(this.controlsTexture, new Vector2(152f, 172f) + pos, color, 1);
			DrawingManager.DrawOnHudLayer(this.mapPreviewTexture, new Vector2(685f, 50f) + pos, color, 1);
            DrawingManager.DrawOnHudLayer(this.spinnerTexture, new Vector2((float)(179 - this.spinnerLeftFrameTexture.Width) + (float)this.spinnerFrameTexture.Width * 0.5f, 76f + ((float)this.spinnerFrameTexture.Height - (float)this.spinnerTexture.Height * 0.5f)) + pos, new Rectangle?(), color, this.spinnerRotation, new Vector2((float)this.spinnerTexture.Width * 0.5f, (float)this.spinnerTexture.Height * 0.5f), 1f, SpriteEffects.None, 0.0f, 1);
            DrawingManager.DrawOnHudLayer(this.spinnerLeftFrameTexture, new Vector2((float)(180 - this.spinnerLeftFrameTexture.Width), 75f) + pos, color, 1);
        }
        // The host sees the confirm prompt with its icon once the map is loaded and all players
        // are ready, LocalizedText116 while waiting on players, and LocalizedText114 before that.
        if (this.networkSession.IsHost)
        {
            if (this.readyForInput && this.session != null && (this.session.IsMapLoaded && this.allPlayersReady))
            {
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText034, promptPosition + pos, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
                // The 36 by 36 icon sits 41 pixels left of the prompt and is vertically centred on
                // it: top = prompt Y + half the prompt height - 18 + the slide offset.
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().overlayTexture, new Rectangle((int)promptPosition.X - 41, (int)((double)promptPosition.Y + (double)promptSize.Y * 0.5 - 18.0 + (double)pos.Y), 36, 36), color, 1);
            }
            else if (this.readyForInput && this.session != null && this.session.IsMapLoaded)
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText116, promptPosition + pos, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
            else
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText114, promptPosition + pos, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
        }
        else if (this.readyForInput && this.session != null && this.session.IsMapLoaded)
        {
            // A client sees the confirm prompt until it has sent its message and been marked away,
            // then LocalizedText115.
            if (!((PlayerProfile)this.networkSession.LocalGamers[0].Tag).IsAway)
            {
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText034, promptPosition + pos, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().overlayTexture, new Rectangle((int)promptPosition.X - 41, (int)((double)promptPosition.Y + (double)promptSize.Y * 0.5 - 18.0 + (double)pos.Y), 36, 36), color, 1);
            }
            else
                DrawingManager.DrawOnHudLayer(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText115, promptPosition + pos, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
        }
        else
            DrawingManager.DrawOnHudLayer(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText114, promptPosition + pos, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 0.0f, 1);
        // The map loads once, after the screen is fully on and no scene is still active, and only
        // after 30 further Draw calls have passed.
        if (!loadStarted && this.GetTransitionPosition() == 0f)
        {
            if (GetScreenManager().GetActiveScreen() == null || GetScreenManager().GetActiveScreen().GetState() == MainMenuScene.SceneState.Inactive)
            {
                if (loadDelayFrames < 30)
                {
                    loadDelayFrames++;
                    return;
                }

                // With an active scene present, every screen except the main menu, this lobby and
                // the quickplay menu exits; without one, every screen except LobbyScreen2 and
                // LobbyScreen3 exits.
                if(GetScreenManager().GetActiveScreen() != null)
                {
                    foreach (GameScreen current in GetScreenManager().GetScreens())
                        if (!(current is MainMenuScreen2) && !(current is LobbyScreen2) && !(current is QuickplayMenuScreen))
                            current.ExitScreen();
                }
                else
                {
                    foreach (GameScreen current in GetScreenManager().GetScreens())
                        if (!(current is LobbyScreen2) && !(current is LobbyScreen3))
                            current.ExitScreen();
                }
                loadStarted = true;
                // The map loads synchronously here, which sets IsMapLoaded for input and the
                // prompts; the gameplay screen shares this screen's sessions and manager and loads
                // its content before Update pushes it.
                session.LoadMap(mapName, GetScreenManager().GetContent(), GetScreenManager().GetGraphicsDevice());
                gameplayScreen = new GameplayScreen(this.networkSession, this.session);
                gameplayScreen.SetScreenManager(this.GetScreenManager());
                this.gameplayScreen.LoadContent();
                GC.Collect();
            }
        }
    }

    /// <summary>
    /// Runs on the loader thread once the textures are assigned, so the base content load comes
    /// after them.
    /// </summary>
    void FinishLoading()
    {
        base.LoadContent();
    }

    void LoadTextures()
    {
        this.backgroundTexture = this.GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279173269));
        string assetName1 = this.GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279168112));
        this.overviewTexture = this.GetScreenManager().GetContent().Load<Texture2D>(assetName1);
        // The second page and spinner textures load only when the setting is not 4, which is the
        // only case in which Draw uses them.
        if (GameHost.Config[0].SettingValue != 4)
        {
            string assetName2 = this.GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279168044));
            this.controlsTexture = this.GetScreenManager().GetContent().Load<Texture2D>(assetName2);
            // The preview asset name joins a prefix with the map type's name; if that load throws,
            // a shared fallback preview is loaded instead.
            try
            {
                string assetName3 = this.GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279172992) + this.mapType);
                this.mapPreviewTexture = this.GetScreenManager().GetContent().Load<Texture2D>(assetName3);
            }
            catch
            {
                string assetName3 = this.GetScreenManager().GetLocalizedAssetPath(StringDecoder.GetString(279167944));
                this.mapPreviewTexture = this.GetScreenManager().GetContent().Load<Texture2D>(assetName3);
            }
            this.spinnerFrameTexture = this.GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279167976));
            this.spinnerLeftFrameTexture = this.GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279167903));
            this.spinnerTexture = this.GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279167925));
        }
        this.FinishLoading();
    }
}
