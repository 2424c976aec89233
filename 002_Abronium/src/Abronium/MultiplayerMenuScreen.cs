/*
 * Shows four two-way game options (game mode, tournament, teams, difficulty) and, on confirm,
 * creates a network session and opens its lobby. Each row's choice is 0 or 1 in
 * gameModeMenuItemIndex: the constructor reads it from GameHost.Config, HandleInput toggles it and
 * UpdateGameCharacters writes it back as setting values. NetworkSessionLaunch packs the settings
 * into session properties and starts NetworkSession.BeginCreate, and a SessionCreateScreen calls
 * UpdateNetworkSession on completion, which ends the call and hands the session to a new
 * LobbyScreen. Textures and entries load on a separate thread that runs base.LoadContent last, and
 * Draw picks each row's label and picture at row * 2 plus the row's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

#pragma warning disable 1591

namespace Abronium {
    /// <summary>
    /// Menu screen on which the multiplayer game options are chosen
    /// and a network session is created.
    /// </summary>
    public sealed class MultiplayerMenuScreen : GameScreen2 {
        #region Fields

        /// <summary>
        /// Drawn centred in the viewport behind the options; its top-left corner also anchors the
        /// button legend at the bottom.
        /// </summary>
        Texture2D btnOK;
        /// <summary>
        /// Drawn twice, either side of the highlighted row, scaled by the pulsing
        /// btnMainMenuPosition.
        /// </summary>
        Texture2D btnQuestionMark;
        /// <summary>
        /// Highlighted row, 0 to 3; HandleInput wraps it at both ends.
        /// </summary>
        private int currentSelectedEntryIndex;

        /// <summary>
        /// When true, NetworkSessionLaunch reserves 15 private slots instead of 0.
        /// </summary>
        private bool allowRemoteGamers;
        /// <summary>
        /// Assigned from GameHost.Config in the constructor; every option change is written through
        /// it.
        /// </summary>
        private GameProgress GameSettings;
        /// <summary>
        /// Used as a draw scale, not a position: Draw resets it each frame to (0.5, 0.5 shrunk by
        /// the transition) and multiplies it by pulsatingButtonScale.
        /// </summary>
        Vector2 btnMainMenuPosition = new Vector2(0.5f);
        /// <summary>
        /// Moves between 0.95 and 1.05 in Draw and sizes the arrows beside the highlighted row.
        /// </summary>
        float pulsatingButtonScale = 0.95f;
        /// <summary>
        /// True while the pulse grows toward 1.05, false while it shrinks back to 0.95.
        /// </summary>
        bool pulsateForward = true;

        /// <summary>
        /// One 0/1 toggle per row, in the order game mode, tournament, team, difficulty; entry i*2
        /// + value of both the menu entries and MenuItemsTextures shows row i.
        /// </summary>
        int[] gameModeMenuItemIndex = new int[4];
        /// <summary>
        /// Eight textures filled by LoadContentThread, read by Draw as pairs per row.
        /// </summary>
        List<Texture2D> MenuItemsTextures = new List<Texture2D>();

        /// <summary>
        /// Height stays 1, so Draw renders thin separator bars; X, Y and Width are overwritten each
        /// frame.
        /// </summary>
        Rectangle menuItemBackgroundRectangle = new Rectangle(0, 0, 200, 1);
        #endregion

        #region Initialization
        /// <summary>
        /// Constructor
        /// </summary>
        public MultiplayerMenuScreen()
            : base() {
            // Each check below maps one stored setting to a toggle; a missing or null setting
            // leaves the toggle at 0.
            this.GameSettings = GameHost.Config;

            // GameMode 4 selects value 1; any other value, 3 included, shows value 0.
            if (this.GameSettings.ContainsKey(GameSettingType.GameMode) && this.GameSettings[GameSettingType.GameMode] != null && this.GameSettings[GameSettingType.GameMode].SettingValue == 4) {
                gameModeMenuItemIndex[0] = 1;
            }

            // TournamentMode 1 selects value 1; any other value shows value 0.
            if (this.GameSettings.ContainsKey(GameSettingType.TournamentMode) && this.GameSettings[GameSettingType.TournamentMode] != null && this.GameSettings[GameSettingType.TournamentMode].SettingValue == 1) {
                gameModeMenuItemIndex[1] = 1;
            }

            // TeamMode 0 selects value 1, so value 1 on this row means no teams.
            if (this.GameSettings.ContainsKey(GameSettingType.TeamMode) && this.GameSettings[GameSettingType.TeamMode] != null && this.GameSettings[GameSettingType.TeamMode].SettingValue == 0) {
                gameModeMenuItemIndex[2] = 1;
            }

            // DifficultyLevel 0 selects value 1; other levels show value 0.
            if (this.GameSettings.ContainsKey(GameSettingType.DifficultyLevel) && this.GameSettings[GameSettingType.DifficultyLevel] != null && this.GameSettings[GameSettingType.DifficultyLevel].SettingValue == 0) {
                gameModeMenuItemIndex[3] = 1;
            }

            // Both transitions take one second, which sets how fast GetTransitionPosition moves in
            // Draw and HandleInput.
            SetTransitionOnTime(TimeSpan.FromSeconds(1));
            SetTransitionOffTime(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Load textures for menuitems
        /// </summary>
        public override void LoadContent() {
            // Loading runs off the calling thread; LoadContentThread calls base.LoadContent only
            // after its own textures and entries are in place.
            Thread t = new Thread(new ThreadStart(this.LoadContentThread));
            t.Start();
        }

        /// <summary>
        /// Unload graphics content used by the game screen.
        /// </summary>
        public override void UnloadContent() {
            // Drops the references held by this screen before base.UnloadContent runs.
            btnQuestionMark = null;
            btnOK = null;
            for (int i = 0; i < MenuItemsTextures.Count; i++) {
                MenuItemsTextures[i] = null;
            }
            MenuItemsTextures.Clear();

            // Each entry built in LoadContentThread releases its own textures.
            foreach (var item in this.GetMenuEntries()) {
                item.ReleaseTextures();
            }
            base.UnloadContent();
        }

        /// <summary>
        /// Updates the screen and, while it has focus, the state of the background scene
        /// </summary>
        /// <param name="factor"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(float factor, bool otherScreenHasFocus, bool coveredByOtherScreen) {
            // Only while this screen is uncovered and focused does it push the active screen back
            // into the Active scene state.
            if (!coveredByOtherScreen && !otherScreenHasFocus) {
                this.GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.Active);
            }

            base.Update(factor, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region Handle Input
        /// <summary>
        /// Writes the selected options into the game settings
        /// </summary>
        private void UpdateGameCharacters() {
            // Value 0 writes GameMode 3 and value 1 writes 4, the reverse of the check in the
            // constructor.
            switch (this.gameModeMenuItemIndex[0]) {
                case 0:
                    this.GameSettings.SetGameSetting(GameSettingType.GameMode, 3);
                    break;
                case 1:
                    this.GameSettings.SetGameSetting(GameSettingType.GameMode, 4);
                    break;
            }

            // Tournament off is stored as 2, not 0; on is stored as 1.
            switch (this.gameModeMenuItemIndex[1]) {
                case 0:
                    // * Tournament isn't activeted
                    this.GameSettings.SetGameSetting(GameSettingType.TournamentMode, 2);
                    break;
                case 1:
                    // * Tournament is activated
                    this.GameSettings.SetGameSetting(GameSettingType.TournamentMode, 1);
                    break;
            }

            // Value 1 writes TeamMode 0 (no teams).
            switch (this.gameModeMenuItemIndex[2]) {
                case 0:
                    // Team values above 1 are kept, so a team count chosen elsewhere survives;
                    // only 0, 1 or a missing or null entry become 2.
                    if (!this.GameSettings.ContainsKey(GameSettingType.TeamMode) || this.GameSettings[GameSettingType.TeamMode] == null || this.GameSettings[GameSettingType.TeamMode].SettingValue <= 1) {
                        this.GameSettings.SetGameSetting(GameSettingType.TeamMode, 2);
                    }
                    break;
                case 1:
                    this.GameSettings.SetGameSetting(GameSettingType.TeamMode, 0);
                    break;
            }

            // Value 0 writes difficulty 1 and value 1 writes 0, matching the constructor's check
            // for 0.
            switch (this.gameModeMenuItemIndex[3]) {
                case 0:
                    this.GameSettings.SetGameSetting(GameSettingType.DifficultyLevel, 1);
                    break;
                case 1:
                    this.GameSettings.SetGameSetting(GameSettingType.DifficultyLevel, 0);
                    break;
            }
        }

        /// <summary>
        /// Responds to user menu confirm selection
        /// </summary>
        /// <param name="selectedIndex"></param>
        protected override void ActivateItem(int selectedIndex) {
            // A negative playerIndex means no controlling player is known, so no session is
            // created and a message box is shown instead.
            if (this.playerIndex >= 0) {
                // Settings are refreshed first so the session type below reflects the current
                // toggles.
                this.UpdateGameCharacters();
                // GameMode 3 or 4 opens a Local session, 2 a PlayerMatch, 6 Ranked and 5
                // SystemLink; any other value returns without creating a session.
                if (this.GameSettings[GameSettingType.GameMode].SettingValue == 3 || this.GameSettings[GameSettingType.GameMode].SettingValue == 4) {
                    this.NetworkSessionLaunch(NetworkSessionType.Local);
                }
                else if (this.GameSettings[GameSettingType.GameMode].SettingValue == 2) {
                    this.NetworkSessionLaunch(NetworkSessionType.PlayerMatch);
                }
                else if (this.GameSettings[GameSettingType.GameMode].SettingValue == 6) {
                    this.NetworkSessionLaunch(NetworkSessionType.Ranked);
                }
                else if (this.GameSettings[GameSettingType.GameMode].SettingValue == 5) {
                    this.NetworkSessionLaunch(NetworkSessionType.SystemLink);
                }

                return;
            }

            MessageBoxScreen m = new MessageBoxScreen(LocalizedStrings.LocalizedText062, LocalizedStrings.LocalizedText063);
            this.GetScreenManager().AddScreen(m);
        }

        /// <summary>
        /// Hands the created session to the screen manager and opens the lobby
        /// </summary>
        private void LaunchSessionInstance(NetworkSession session) {
            // The screen manager keeps the session so later screens can reach it, and the lobby
            // receives the same instance.
            this.GetScreenManager().networkSession = session;
            LobbyScreen lobbyScreen = new LobbyScreen(session);
            lobbyScreen.SetScreenManager(this.GetScreenManager());
            this.GetScreenManager().AddScreen(lobbyScreen);
        }

        /// <summary>
        /// Start creating a new session, and add a loadingscreen
        /// </summary>
        private void NetworkSessionLaunch(NetworkSessionType networkSessionType) {
            // Both exception types can come from BeginCreate; each is reported in a message box
            // instead of leaving the screen.
            try {
                this.UpdateGameCharacters();
                // Knockout mode is added only when absent, so an existing choice is kept.
                if (!this.GameSettings.ContainsKey(GameSettingType.KnockoutMode)) {
                    this.GameSettings.SetGameSetting(GameSettingType.KnockoutMode, 0);
                }

                NetworkSessionProperties networkSessionProperties = new NetworkSessionProperties();
                // UpdateGameCharacters has just written GameMode and TournamentMode and ensured a
                // TeamMode entry, so these lookups have values; slot 3 is fixed at 0 and slot 4
                // carries knockout mode.
                networkSessionProperties[0] = this.GameSettings[GameSettingType.TeamMode].SettingValue;
                networkSessionProperties[1] = this.GameSettings[GameSettingType.TournamentMode].SettingValue;
                networkSessionProperties[2] = this.GameSettings[GameSettingType.GameMode].SettingValue;
                networkSessionProperties[4] = this.GameSettings[GameSettingType.KnockoutMode].SettingValue;
                networkSessionProperties[3] = 0;

                // Passed to BeginCreate as the private slot count, 0 unless remote gamers are
                // allowed.
                int remoteGamerCount = 0;
                if (this.allowRemoteGamers) {
                    remoteGamerCount = 15;
                }

                // Starts creation asynchronously with up to 4 local gamers and 16 in total; no
                // callback is given, so completion is handled by the loading screen below.
                IAsyncResult result = NetworkSession.BeginCreate(networkSessionType, 4, 16, remoteGamerCount, networkSessionProperties, null, null);
                // The loading screen holds the pending result and calls UpdateNetworkSession
                // through the handler added next.
                SessionCreateScreen loadingScreen = new SessionCreateScreen(LocalizedStrings.LocalizedText185, result);
                loadingScreen.AddCompletedHandler(this.UpdateNetworkSession);
               
                this.GetScreenManager().AddScreen(loadingScreen);
            } catch (NetworkException e) {
                string message = LocalizedStrings.LocalizedText186;
                MessageBoxScreen m = new MessageBoxScreen(LocalizedStrings.LocalizedText062, message);
                // CancelMethod does nothing, so both buttons just close the box and leave this
                // menu in place.
                m.AddCancelled(this.CancelMethod);
                m.AddAccepted(this.CancelMethod);
                this.GetScreenManager().AddScreen(m);
                // Logs the exception message to the console after a fixed prefix.
                System.Console.WriteLine(StringDecoder.GetString(279181831) + e.Message);
            } catch (GamerPrivilegeException e) {
                string message = LocalizedStrings.LocalizedText184;
                MessageBoxScreen m = new MessageBoxScreen(LocalizedStrings.LocalizedText062, message);
                m.AddCancelled(this.CancelMethod);
                m.AddAccepted(this.CancelMethod);
                this.GetScreenManager().AddScreen(m);
                System.Console.WriteLine(StringDecoder.GetString(279181861) + e.Message);
            }
        }

        /// <summary>
        /// End the creation of the network session
        /// </summary>
        private void UpdateNetworkSession(object sender, AsyncResultArgs args) {
            // Stays null when EndCreate throws, which skips the lobby step below.
            NetworkSession session = null;
            try {
                // Collects the session started by BeginCreate in NetworkSessionLaunch; failures
                // surface here as the same two exception types.
                session = NetworkSession.EndCreate(args.GetAsyncResult());
            } catch (NetworkException e) {
                string message = LocalizedStrings.LocalizedText186;
                MessageBoxScreen m = new MessageBoxScreen(LocalizedStrings.LocalizedText062, message);
                m.AddCancelled(this.CancelMethod);
                m.AddAccepted(this.CancelMethod);
                this.GetScreenManager().AddScreen(m);
                System.Console.WriteLine(StringDecoder.GetString(279181831) + e.Message);
            } catch (GamerPrivilegeException e) {
                string message = LocalizedStrings.LocalizedText184;
                MessageBoxScreen m = new MessageBoxScreen(LocalizedStrings.LocalizedText062, message);
                m.AddCancelled(this.CancelMethod);
                m.AddAccepted(this.CancelMethod);
                this.GetScreenManager().AddScreen(m);
                System.Console.WriteLine(StringDecoder.GetString(279181861) + e.Message);
            }

            // A disposed session is not handed to the lobby.
            if (session != null && !session.IsDisposed) {
                // Host migration lets the session survive if the host leaves, and join-in-progress
                // is off so players cannot enter a running match.
                session.AllowHostMigration = true;
                session.AllowJoinInProgress = false;
                this.LaunchSessionInstance(session);
            }
        }

        /// <summary>
        /// Shows an information message box.
        /// </summary>
        protected void ShowInfoMessage() {
            // Add the message box screen.
            MessageBoxScreen m = new MessageBoxScreen(LocalizedStrings.LocalizedText061, LocalizedStrings.LocalizedText058);

            this.GetScreenManager().AddScreen(m);
        }

        /// <summary>
        /// Respond to user Back button press.
        /// </summary>
        protected override void CancelItem() {
            // Guards against starting the exit twice when cancel is pressed during the exit
            // transition.
            if (!this.IsExiting()) {
                this.ExitScreen();
            }
        }
        #endregion

        #region Drawing
        /// <summary>
        /// Handles input from speficic player/or all input/(if no input is active)
        /// from all gamepad input object
        /// </summary>
        /// <param name="input">All gamepad input objects</param>
        public override void HandleInput(InputState input) {
            // With a known controlling player, only that gamepad and the keyboard drive
            // navigation; otherwise only confirm and cancel are read.
            if (this.playerIndex > -1) {
                PlayerIndex player = (PlayerIndex)this.playerIndex;

                // Fresh device state for this player only, so other controllers cannot move the
                // selection.
                InputState2 deviceInput = new InputState2(null, GamePad.GetState(player),
                                                                Keyboard.GetState());
                // Refreshes the repeat timers for this player before the repeat checks below.
                input.ResetRepeat(player, deviceInput);

                // If the user presses the up button (...)
                if (input.CheckUpRepeat(player, deviceInput)) {
                    // Wraps upward: row 0 moves to row 3.
                    this.currentSelectedEntryIndex--;

                    if (this.currentSelectedEntryIndex < 0) {
                        this.currentSelectedEntryIndex = this.gameModeMenuItemIndex.Length - 1;
                    }
                    SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
                }
                // ... or down.
                if (input.CheckDownRepeat(player, deviceInput)) {
                    // Pre-increments, then wraps: row 3 becomes 4, and 4 % 4 gives row 0.
                    this.currentSelectedEntryIndex = ++this.currentSelectedEntryIndex % this.gameModeMenuItemIndex.Length;
                    SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
                }

                // With two values per row, left and right both just flip the highlighted toggle
                // between 0 and 1.
                if (input.CheckLeftRepeat(player, deviceInput) || input.CheckRightRepeat(player, deviceInput)) {
                    switch (this.currentSelectedEntryIndex) {
                        case 0:
                            this.gameModeMenuItemIndex[0] = (this.gameModeMenuItemIndex[0] + 1) % 2;
                            break;
                        case 1:
                            this.gameModeMenuItemIndex[1] = (this.gameModeMenuItemIndex[1] + 1) % 2;
                            break;
                        case 2:
                            this.gameModeMenuItemIndex[2] = (this.gameModeMenuItemIndex[2] + 1) % 2;
                            break;
                        case 3:
                            this.gameModeMenuItemIndex[3] = (this.gameModeMenuItemIndex[3] + 1) % 2;
                            break;
                    }
                    // Settings are rewritten on every toggle, so GameSettings reflects the choice
                    // before any confirm.
                    this.UpdateGameCharacters();
                    SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173526));
                }

                // Confirm and cancel are ignored mid-transition, only accepted when the transition
                // position is near 0 or 1.
                if (this.GetTransitionPosition() > 0.9f || this.GetTransitionPosition() < 0.1f) {
                    if (input.IsConfirm2(player)) {
                        SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
                        this.ActivateItem(this.GetSelectedIndex());
                    }
                    else if (input.IsCancel(player)) {
                        SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279174254));
                        this.CancelItem();
                    }
                }
            }
            else {
                // playerIndex is negative here, so a confirm reaches the message box branch of
                // ActivateItem instead of creating a session.
                if (this.GetTransitionPosition() > 0.9f || this.GetTransitionPosition() < 0.1f) {
                    if (input.IsConfirm()) {
                        SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
                        this.ActivateItem(this.GetSelectedIndex());
                    }
                    else if (input.IsCancel()) {
                        SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279174254));
                        this.CancelItem();
                    }
                }
            }
        }

        /// <summary>
        /// Draws the menu screen.
        /// </summary>
        /// <param name="factor"></param>
        public override void Draw(float factor) {
            // Layout uses fixed coordinates plus a horizontal slide of viewport width times
            // transitionFactor.
            Viewport viewport = this.GetScreenManager().GetGraphicsDevice().Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 btnOKPosition = new Vector2(280, 165);
            int FONT_SEPERATOR_SYMBOLS = 83;

            // The value actually used for row spacing is 103.
            FONT_SEPERATOR_SYMBOLS = 103;


            Vector2 transitionOffset = Vector2.Zero;

            // Squaring eases the slide: transition position 0.5 gives 0.25, a quarter of the
            // viewport width.
            float transitionFactor = (float)Math.Pow(this.GetTransitionPosition(), 2);

            // Screen Transition
            float screenDistance = 0.6f;

            if ((this.GetScreenState() == ScreenState.TransitionOn || this.GetScreenState() == ScreenState.TransitionOff) && this.IsExiting()) {
                transitionOffset.Y += transitionFactor * (30f * screenDistance);
            }
            else if (this.GetScreenState() == ScreenState.TransitionOff && !this.IsExiting()) {
                transitionOffset.Y -= transitionFactor * (30f * screenDistance);
            }
            else if (this.GetScreenState() == ScreenState.TransitionOn && this.IsActive()) {
                transitionOffset.Y += transitionFactor * (30f * screenDistance);
            }
            else if (this.GetScreenState() == ScreenState.TransitionOn) {
                transitionOffset.Y -= transitionFactor * (30f * screenDistance);
            }

            Color perMenuItemColor = Color.White;
            // Separators use half the transition alpha, so they are fainter than the text.
            perMenuItemColor *= this.GetTransitionAlpha() / 2.0f;
            // Starts at X 312 and slides right by the viewport width times transitionFactor.
            this.menuItemBackgroundRectangle.X = 312 + (int)(this.GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Width * transitionFactor);
            this.menuItemBackgroundRectangle.Y = 230;
            this.menuItemBackgroundRectangle.Width = 650;
            // Three bars 650 wide at Y 230, 333 and 436, each step adding the 103 row spacing.
            DrawingManager.DrawFilledRectangle(1, new Vector2(this.menuItemBackgroundRectangle.X, this.menuItemBackgroundRectangle.Y), new Vector2(this.menuItemBackgroundRectangle.Width, this.menuItemBackgroundRectangle.Height), perMenuItemColor, true, DrawingBlendingType.Alpha);
            this.menuItemBackgroundRectangle.Y += FONT_SEPERATOR_SYMBOLS;
            DrawingManager.DrawFilledRectangle(1, new Vector2(this.menuItemBackgroundRectangle.X, this.menuItemBackgroundRectangle.Y), new Vector2(this.menuItemBackgroundRectangle.Width, this.menuItemBackgroundRectangle.Height), perMenuItemColor, true, DrawingBlendingType.Alpha);
            this.menuItemBackgroundRectangle.Y += FONT_SEPERATOR_SYMBOLS;
            DrawingManager.DrawFilledRectangle(1, new Vector2(this.menuItemBackgroundRectangle.X, this.menuItemBackgroundRectangle.Y), new Vector2(this.menuItemBackgroundRectangle.Width, this.menuItemBackgroundRectangle.Height), perMenuItemColor, true, DrawingBlendingType.Alpha);

            Vector2 btnPosition = Vector2.Zero;

            // Centres btnOK in the viewport (integer halving of the leftover space) plus the
            // transition slide; btnPosition is reused later to place the legend.
            btnPosition = new Vector2((viewport.Width - this.btnOK.Width) / 2 + this.GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Width * transitionFactor, (viewport.Height - this.btnOK.Height) / 2);
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.btnOK, btnPosition, true, 0, Vector2.One, new Color(255, 255, 255) * this.GetTransitionAlpha()), 1, DrawingBlendingType.Alpha);

            Color gameModeColor = Color.White;
            gameModeColor *= this.GetTransitionAlpha();

            Vector2 fontOrigin = Vector2.Zero;
            // The Y set here is overwritten on the next line, so labels use a uniform 0.8 scale.
            Vector2 btnMainMenuScaling = new Vector2(0.8f, 0.8f - transitionFactor * 0.8f);
            btnMainMenuScaling.Y = 0.8f;
            this.btnMainMenuPosition.X = 0.5f;
            // Shrinks from 0.5 to 0 as transitionFactor goes from 0 to 1, before the pulse
            // multiplies it.
            this.btnMainMenuPosition.Y = 0.5f - transitionFactor * 0.5f;
            // Label column starts at X 380 plus the slide; Y 145 and the 103 spacing give rows at
            // 145, 248, 351 and 454.
            btnOKPosition.X = 380;
            btnOKPosition.X += this.GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Width * transitionFactor;
            btnOKPosition.Y = 170;
            btnOKPosition.Y = btnOKPosition.Y - 25;

            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText159, btnOKPosition, fontOrigin, false, true, 0f, btnMainMenuScaling, gameModeColor), 1, DrawingBlendingType.Alpha);

            btnOKPosition.Y += FONT_SEPERATOR_SYMBOLS;
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText143, btnOKPosition, fontOrigin, false, true, 0f, btnMainMenuScaling, gameModeColor), 1, DrawingBlendingType.Alpha);
            btnOKPosition.Y += FONT_SEPERATOR_SYMBOLS;
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText155, btnOKPosition, fontOrigin, false, true, 0f, btnMainMenuScaling, gameModeColor), 1, DrawingBlendingType.Alpha);
            btnOKPosition.Y += FONT_SEPERATOR_SYMBOLS;
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText135, btnOKPosition, fontOrigin, false, true, 0f, btnMainMenuScaling, gameModeColor), 1, DrawingBlendingType.Alpha);

            // Value column: 235 further right, restarting at Y 170, so values sit at 170, 273, 376
            // and 479.
            btnOKPosition.X += 235;
            btnOKPosition.X += this.GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Width * transitionFactor;
            btnOKPosition.Y = 170;
            if (this.pulsateForward) {
                // Grows by 0.2 per unit of factor; from 0.95 it reaches the 1.05 cap after 0.5
                // units and flips direction.
                this.pulsatingButtonScale = Math.Min(1.05f, this.pulsatingButtonScale + factor * 0.2f);
                if (this.pulsatingButtonScale == 1.05f) {
                    this.pulsateForward = false;
                }

                this.btnMainMenuPosition *= this.pulsatingButtonScale;


            }
            else {
                // Shrinks at half the growth rate, taking a full unit of factor to get back from
                // 1.05 to 0.95.
                this.pulsatingButtonScale = Math.Max(0.95f, this.pulsatingButtonScale - factor * 0.1f);
                if (this.pulsatingButtonScale == 0.95f) {
                    this.pulsateForward = true;
                }

                this.btnMainMenuPosition *= this.pulsatingButtonScale;
            }

            Vector2 fontCenter;

            // Each row shows the entry for its current toggle, e.g. row 2 with value 1 uses entry
            // 5.
            for (int i = 0; i < this.gameModeMenuItemIndex.Length; i++) {
                // Half the measured text size times the 0.8 text scale, used as the origin to
                // centre the value text.
                fontCenter = this.GetScreenManager().GetFont().MeasureString(this.GetMenuEntries()[(i * 2) + this.gameModeMenuItemIndex[i]].Name) * 0.5f * 0.8f;

                // The highlight and arrows are drawn before the text so the text sits on top.
                if (this.currentSelectedEntryIndex == i) {
                    this.DrawButtonBackground(btnOKPosition, gameModeColor, btnMainMenuScaling, this.GetMenuEntries()[(i * 2) + this.gameModeMenuItemIndex[i]].Name);
                }
                DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), this.GetMenuEntries()[(i * 2) + this.gameModeMenuItemIndex[i]].Name, btnOKPosition, fontCenter, false, true, 0f, btnMainMenuScaling, gameModeColor), 1, DrawingBlendingType.Alpha);

                btnOKPosition.Y += FONT_SEPERATOR_SYMBOLS;
            }

            // Picture column further right again, starting at Y 135, one picture per row at the
            // same 103 spacing.
            btnOKPosition.X += 85;
            btnOKPosition.X += this.GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Width * transitionFactor;
            btnOKPosition.Y = 145;

            btnOKPosition.X += 50;
            btnOKPosition.Y -= 10;

            for (int i = 0; i < this.gameModeMenuItemIndex.Length; i++) {
                // Uses the same row * 2 + value index as the labels; the vertical scale falls from
                // 1 to 0 as the screen transitions off.
                DrawingManager.DrawOnHudLayer(new DrawRequest(this.MenuItemsTextures[(i * 2) + this.gameModeMenuItemIndex[i]], btnOKPosition, true, 0f, new Vector2(1f, 1f - transitionFactor), new Color(255, 255, 255) * this.GetTransitionAlpha()), 1, DrawingBlendingType.Alpha);

                btnOKPosition.Y += FONT_SEPERATOR_SYMBOLS;
            }

            // Legend anchored 204 right and 471 down from btnOK's top-left: an icon, then text 43
            // right and 3 up.
            btnPosition.X += 204;
            btnPosition.Y += 471;
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().iconTexture, btnPosition, true, 0, new Vector2(0.4f), new Color(255, 255, 255) * this.GetTransitionAlpha()), 1, DrawingBlendingType.Alpha);

            btnPosition.X += 43;
            btnPosition.Y -= 3;

            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), btnPosition, true, 0, new Vector2(0.5f), new Color(0, 0, 0) * this.GetTransitionAlpha()), 1, DrawingBlendingType.Alpha);

            // These two steps cancel vertically and move 149 right in total without drawing
            // anything.
            btnPosition.X += 106;
            btnPosition.Y += 3;

            btnPosition.X += 43;
            btnPosition.Y -= 3;

            btnPosition.X += 126;
            btnPosition.Y += 3;
            // Second icon sits 318 right of the first, with its text 43 further right and 3 up.
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().overlayTexture, btnPosition, true, 0, new Vector2(0.4f), new Color(255, 255, 255) * this.GetTransitionAlpha()), 1, DrawingBlendingType.Alpha);

            btnPosition.X += 43;
            btnPosition.Y -= 3;

            DrawingManager.DrawOnHudLayer(new DrawRequest(this.GetScreenManager().GetFont(), LocalizedStrings.LocalizedText019, btnPosition, true, 0, new Vector2(0.5f), new Color(0, 0, 0) * this.GetTransitionAlpha()), 1, DrawingBlendingType.Alpha);
        }

        private void DrawButtonBackground(Vector2 position, Color fontColor, Vector2 btnMainMenuScaling, String charLength) {
            // Centres the highlight texture on the row position by subtracting half its width and
            // height.
            DrawingManager.DrawOnHudLayer(new DrawRequest(GameScreen2.highlightTexture, new Vector2(position.X - GameScreen2.highlightTexture.Width / 2, position.Y - GameScreen2.highlightTexture.Height / 2), true, 0, Vector2.One, fontColor), 1, DrawingBlendingType.Alpha);

            // Scaled text width, used to push the arrows outward in proportion to the label
            // length.
            float fontLenth = (this.GetScreenManager().GetFont().MeasureString(charLength) * btnMainMenuScaling).X;
            // Left arrow, placed a third of the text width plus one pulsed texture width left of
            // centre.
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.btnQuestionMark, new Vector2(position.X - fontLenth / 3 - this.btnQuestionMark.Width * this.pulsatingButtonScale, position.Y - this.btnQuestionMark.Height / 5 * this.pulsatingButtonScale), true, 0, this.btnMainMenuPosition, fontColor), 1, DrawingBlendingType.Alpha);

            // Right arrow at the mirrored offset, drawn through the longer DrawRequest overload.
            DrawingManager.DrawOnHudLayer(new DrawRequest(this.btnQuestionMark, new Vector2(position.X + fontLenth / 3 + this.btnQuestionMark.Width * this.pulsatingButtonScale, position.Y - this.btnQuestionMark.Height / 5 * this.pulsatingButtonScale), true, null, 0, this.btnMainMenuPosition, Vector2.Zero, false, fontColor, true, false, null), 1, DrawingBlendingType.Alpha);
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Empty handler so message box buttons only dismiss the box.
        /// </summary>
        private void CancelMethod(object sender, EventArgs e) {
        }

        private void LoadBaseContent() {
            // Lets the worker thread reach base.LoadContent, which runs after the entries are
            // rebuilt.
            base.LoadContent();
        }

        private void LoadContentThread() {
            // Clears any previous entries so repeated loads do not leave more than the eight pairs
            // Draw expects.
            this.GetMenuEntries().Clear();

            // highlightTexture is static and shared by every GameScreen2, so loading it here replaces it
            // for all screens.
            GameScreen2.highlightTexture = this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\MenuItemBackground");
            btnQuestionMark = this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\OptionsQuestionMark");
            btnOK = this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\OptionsMainMenu");

            // Loaded in pairs, index row * 2 plus the toggle value, matching the order Draw reads
            // them.
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_OnePlayer"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_TwoPlayers"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_OneOrTwoHosts"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_JoinOneGame"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_Team"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_NoTeam"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_Tournament"));
            this.MenuItemsTextures.Add(this.GetScreenManager().GetContent().Load<Texture2D>(@"UserInterface\Menu\Option_NoTournament"));

            // Eight entries, two per row in the same order as the textures; each label is
            // formatted with the same inserted string.
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText145, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText148, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText150, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText158, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText147, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText146, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText145, StringDecoder.GetString(279173471))));
            this.GetMenuEntries().Add(new TextureSet(string.Format(LocalizedStrings.LocalizedText136, StringDecoder.GetString(279173471))));

            // Runs last so the base screen loads only after the entries and textures above exist.
            this.LoadBaseContent();
        }
        #endregion
    }

}
