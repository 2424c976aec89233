/*
 * Runs the quickplay map-selection screen on top of an existing network session. The player picks
 * one of three mode cards (one local player with bots, two local players with bots, or a four-slot
 * mode filled from session gamers), browses a grid of maps laid out in columns of three and locked
 * by medal totals, and starts a match. The constructor builds the first local profile and creates
 * the event delegates, and LoadContent loads the textures and subscribes the delegates. Update,
 * HandleInput and Draw then share state through flags such as settingsOpened, firstMenuFocus and
 * detailsOpen, and through eased animation values. A confirmed map is queued in doStart and turned
 * into a match by CreateNextWorld on the next Update; a finished round opens a scoreboard whose
 * close handler saves best results and refreshes the tiles, while session end, network errors and
 * the closing slide all pass through ExitScreen, which detaches the handlers before the session is
 * disposed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using AbroniumData;
using FloodedRenderEngine.Drawing;

namespace Abronium
{
    public class QuickplayMenuScreen : GameScreen
    {
        /// <summary>
        /// Lobby and match state for this session. LoadContent creates it only when it is absent.
        /// ExitScreen, session end and lmf_OnEnd dispose it and set it to null, so later uses test
        /// it for null first.
        /// </summary>
        GameSession lobbyManager;
        MapList mapList;
        MapTypes prevMapType;
        /// <summary>
        /// Trial state at construction. Update compares it with GameProgress.isTrialMode so the map
        /// tiles are redrawn once, without trial icons, when trial mode ends while this screen is
        /// open.
        /// </summary>
        bool wasTrialMode;
        /// <summary>
        /// Name of the map of the last finished round. Update sets it when the round ends, and the
        /// scoreboard close handler uses it as the key when writing that map's statistics.
        /// </summary>
        string map;
        GameSetting.GameType gameType;
        /// <summary>
        /// Per-map statistics for the active mode, keyed by map name: options.mapStats[0] for the
        /// one-player set, [1] for the two-player set, or a fresh empty dictionary in the four-slot
        /// mode. Draw and ReloadMapMiniatures read medals, best times and best scores from it.
        /// </summary>
        Dictionary<string, MapStats> mapStats;
        /// <summary>
        /// Value that each map's MedalsRequired is compared with: a map is locked while
        /// MedalsRequired &gt; medalSum. It holds the first medal tally of the active set, or
        /// GetMaxMedalCount(false) in the four-slot mode.
        /// </summary>
        int medalSum;
        /// <summary>
        /// Toggled by Y on the map grid. While it is true, Update drives listFade toward 0 and Draw
        /// slides in the detail panel for the selected map.
        /// </summary>
        bool detailsOpen;
        string mapModeName;
        /// <summary>
        /// Horizontal scroll offset of the map grid. In the 3D layout it is set to +1 or -1 when
        /// the selection changes column and decays to 0 at 5 units per second, so a column change
        /// animates over 0.2 s. In the flat layout it chases 250 pixels per column instead.
        /// </summary>
        float mapsPosX;
        /// <summary>
        /// Local human profiles for the active mode. The one-player mode has one entry and the
        /// two-player mode two. The four-slot mode has four entries, of which only the first two
        /// are carried over. When the array is rebuilt, entry 0 is built for the configured primary
        /// pad.
        /// </summary>
        PlayerProfile[] players;
        /// <summary>
        /// One flag per pad index. Gamer_SignedIn sets the flag so that HandleInput treats a pad
        /// that has just signed in through the guide as pressing A, and that pad joins without a
        /// second press.
        /// </summary>
        bool[] leftButtonPressed = new bool[4];
        /// <summary>
        /// Start request. HandleInput sets it when a map is confirmed. Update consumes it by
        /// calling CreateNextWorld and then clears it. A network error also clears it, so no match
        /// is built on a disposed session.
        /// </summary>
        bool doStart;
        /// <summary>
        /// True while the prompt for a second local player is shown. HandleInput then polls every
        /// connected pad instead of only the primary one, and Draw shows the prompt box.
        /// </summary>
        bool firstMenuFocus;
        /// <summary>
        /// True while the mode cards are open. It starts true unless the difficulty is Kiosk or
        /// Showcase, so in those two cases the map grid shows first.
        /// </summary>
        bool settingsOpened;
        /// <summary>
        /// Fade of the mode cards, from 0 to 1. It moves at 3 per second toward 1 while
        /// settingsOpened is true and toward 0 otherwise. Draw uses it for the card alpha, the
        /// background dim and the fading header.
        /// </summary>
        float quickplayPhase;
        /// <summary>
        /// Index of the highlighted mode card, clamped to 0..2. It indexes hudText, hudDescriptions
        /// and the statistics text arrays, and it is compared with the cast of gameType. Draw
        /// resets it to that cast whenever the cards are closed.
        /// </summary>
        int currentLevel;
        IconText signInBox;
        Texture2D settingsContainer;
        Texture2D backgroundContainer;
        Texture2D mapTapeHighlight;
        Texture2D mapTape;
        Texture2D modeCard;
        Texture2D glowButton;
        Texture2D arrowButton;
        Texture2D gamerIcon;
        Texture2D botIcon;
        Texture2D goldMedal;
        Texture2D silverMedal;
        Texture2D bronzeMedal;
        Texture2D trialIcon;
        MapTextureCache mapTextures;
        Texture2D lockedMap;
        NetworkSession session;
        /// <summary>
        /// The delegates are kept in fields so that ExitScreen removes exactly the instances that
        /// LoadContent added.
        /// </summary>
        EventHandler<NetworkSessionEndedEventArgs> OnNetworkSessionEnded;
        EventHandler<GameStartedEventArgs> OnGameStart;
        EventHandler<GamerJoinedEventArgs> OnGamerJoined;
        EventHandler<SignedInEventArgs> OnSignedIn;
        GameProgress options;
        /// <summary>
        /// One render-target sprite per entry of mapList.Maps, at the same index, each holding that
        /// map's prerendered tape. They are allocated once in LoadContent from the filtered list,
        /// so the list must not grow afterwards or ReloadMapMiniatures and Draw would index past
        /// the end.
        /// </summary>
        List<TexturedSprite> mapMiniatures;
        /// <summary>
        /// Redraw request. PreRender redraws every miniature while the flag is set, and
        /// ReloadMapMiniatures clears it.
        /// </summary>
        bool miniaturesChanged;
        /// <summary>
        /// 1 when the grid is fully visible and 0 when the detail panel is fully open. It moves at
        /// 3 per second, so one toggle takes about a third of a second. Navigation is blocked until
        /// it is back at exactly 1.
        /// </summary>
        float listFade = 1f;
        /// <summary>
        /// Slide position of the whole screen: 1 means off screen and 0 means in place. It falls to
        /// 0 while opening and, after Back, rises to 1 again, at which point Update exits the
        /// screen.
        /// </summary>
        float menuAlpha = 1f;
        /// <summary>
        /// True until Back is pressed on the bare map grid. Nothing in this class sets it back to
        /// true.
        /// </summary>
        bool isOpening = true;
        /// <summary>
        /// Alpha of the left and right arrows beside the mode cards. Each arrow fades in only while
        /// another card lies on its side.
        /// </summary>
        float[] itemsButtonAnim = new float[2];
        /// <summary>
        /// One highlight value per mode card. The selected card grows from scale 0.8 toward 1.0 as
        /// its value rises, and its glow fades in with it.
        /// </summary>
        float[] hoverAnim = new float[3];
        /// <summary>
        /// The three hud arrays each have one entry per mode card, in card order, and are indexed
        /// by currentLevel in Draw.
        /// </summary>
        string[] hudDescriptions = new string[] { StringDecoder.GetString(279183137), StringDecoder.GetString(279183153), StringDecoder.GetString(279181963) };
        /// <summary>
        /// Two entries each. Index 0 holds the text for the one-player statistics set and index 1
        /// the text for the two-player set (see ReloadMaps). The four-slot card has no entry, which
        /// is why Draw checks the index against the array length.
        /// </summary>
        string[] bestScoreText = new string[2];
        string[] goldMedalText = new string[2];
        string[] silverMedalText = new string[2];
        string[] bronzeMedalText = new string[2];
        string[] hudText = new string[] { LocalizedStrings.LocalizedText043, LocalizedStrings.LocalizedText039, LocalizedStrings.LocalizedText042 };
        Color[] hudDescriptionColors = new Color[] { new Color(0, 0, 0), new Color(0, 0, 0), new Color(0, 0, 0) };
        /// <summary>
        /// Chooses the map grid layout. When true, tiles are 3D miniature sprites and column
        /// changes animate through mapsPosX. When false, each tape is drawn flat on the HUD layer
        /// at its column offset. It starts true and nothing in this class changes it.
        /// </summary>
        bool resetMapsList = true;

        public QuickplayMenuScreen(NetworkSession networkSession)
        {
            // A session is required: the lobby manager, every event subscription and the gamer
            // links below are built on it.
            if (networkSession == null)
                throw new ArgumentNullException(StringDecoder.GetString(279175115));

            this.session = networkSession;

            // Only the host changes session properties here. It lets gamers join a game in
            // progress and allows up to 16 gamers.
            if (networkSession.IsHost)
            {
                networkSession.AllowJoinInProgress = true;
                networkSession.MaxGamers = 16;
            }

            options = GameHost.Config;
            wasTrialMode = GameProgress.isTrialMode;
            // Config entry 4 holds the primary pad's PlayerIndex. The Gamertag of the gamer signed
            // in on that pad names the first profile below, so that pad is expected to be signed
            // in.
            PlayerIndex playerIndex = (PlayerIndex)options[4].SettingValue;

            // The match defaults are written only when config key 5 is absent, so values that were
            // stored earlier are kept.
            if (!options.ContainsKey(5))
            {
                options.SetGameSetting(GameSettingType.TournamentMode, 2);
                options.SetGameSetting(GameSettingType.TeamMode, 2);
                options.SetGameSetting(GameSettingType.Players, 4);
                options.SetGameSetting(GameSettingType.Matches, 3);
                options.SetGameSetting(GameSettingType.MapSelectionMode, 0);
                options.SetGameSetting(GameSettingType.AutoRearangeGroups, 0);
            }

            // These two settings are set on every construction, whatever was stored before.
            options.SetGameSetting(GameSettingType.DifficultyLevel, 1);
            options.SetGameSetting(GameSettingType.TournamentMode, 3);
            // mapModeName holds the enum name of the map type stored in config entry 3.
            mapModeName = ((MapTypes)options[3].SettingValue).ToString();
            gameType = GameSetting.GameType.Quickplay;

            // Kiosk drops the difficulty setting to 0. Both Kiosk and Showcase leave the mode
            // cards closed; every other difficulty opens them.
            if (GameProgress.difficulty == GameProgress.GameDifficulty.Kiosk)
                options.SetGameSetting(GameSettingType.DifficultyLevel, 0);
            else if (GameProgress.difficulty != GameProgress.GameDifficulty.Showcase)
                settingsOpened = true;

            SignedInGamer signedInGamer = Gamer.SignedInGamers[playerIndex];

            // The first profile always starts in the one-entry layout used by the one-player mode.
            players = new PlayerProfile[1];
            players[0] = new PlayerProfile();
            players[0].Level = (byte)5;
            players[0].Label(signedInGamer.Gamertag);
            players[0].Player = playerIndex;
            players[0].Order = options.GetPlayerIndex();
            players[0].IsConnected = true;

            // Links the profile to the session's local gamer on the same pad. The gamer's position
            // in AllGamers becomes Rank and its Id becomes Shade, and the gamer's Tag points back
            // at the profile. CreateNextWorld uses that Tag to find human slots, and
            // session_GamerLeft matches Shade against the departing gamer's Id. If no gamer
            // matches, these fields keep their defaults.
            for (int i = 0; i < networkSession.AllGamers.Count; i++)
            {
                if (networkSession.AllGamers[i].IsLocal)
                {
                    LocalNetworkGamer local = (LocalNetworkGamer)networkSession.AllGamers[i];
                    if (local.SignedInGamer.PlayerIndex == players[0].Player)
                    {
                        players[0].Rank = i;
                        players[0].Shade = networkSession.AllGamers[i].Id;
                        players[0].IsLeader = networkSession.AllGamers[i].IsLocal;
                        local.Tag = players[0];
                    }
                }
            }

            // Starts on the one-player statistics set (index 0). ResetMedalCounts runs before the
            // tallies are read, the same order used everywhere else the set is switched.
            options.ResetMedalCounts();
            mapStats = options.mapStats[0];
            medalSum = options.medalTallies[0][0];

            // One second each way. Update also divides by these durations to pace menuAlpha, so
            // changing them changes the slide speed.
            SetTransitionOffTime(TimeSpan.FromSeconds(1.0));
            SetTransitionOnTime(TimeSpan.FromSeconds(1.0));

            // The delegates are created here but subscribed only in LoadContent, and ExitScreen
            // removes these same instances.
            OnGameStart = new EventHandler<GameStartedEventArgs>(session_GameStarted);
            OnNetworkSessionEnded = new EventHandler<NetworkSessionEndedEventArgs>(session_SessionEnded);
            OnGamerJoined = new EventHandler<GamerJoinedEventArgs>(session_GamerJoined);
            OnSignedIn = new EventHandler<SignedInEventArgs>(Gamer_SignedIn);
        }

        public override void LoadContent()
        {
            // Gamer pictures are loaded only for leader profiles not marked IsActive. If the
            // profile or picture cannot be read, the exception is swallowed and Texture stays
            // null; CreateNextWorld then falls back to the gamer icon.
            for (int i = 0; i < players.Length; i++)
                if (players[i] != null && !players[i].IsActive && players[i].IsLeader)
                {
                    try
                    {
                        GamerProfile profile = Gamer.SignedInGamers[players[i].Player].GetProfile();

                        using (Stream stream = profile.GetGamerPicture())
                        {
                            players[i].Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                            stream.Close();
                        }
                    }
                    catch
                    {
                    }
                }

            signInBox = new IconText(LocalizedStrings.LocalizedText041, 0.5f, GetScreenManager().GetSpriteBatch());

            // Hides the background scene's panels while this screen is up. Update reapplies this
            // each frame while no map is loaded.
            GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.PanelsHidden);

            // ContentManager returns a shared instance for a loaded asset, so the list is cloned
            // before its Maps collection is replaced with a filtered one.
            mapList = GetScreenManager().GetContent().Load<MapList>(StringDecoder.GetString(279172041)).Clone() as MapList;

            // The filtering happens before the miniature sprites are created below, because one
            // sprite is allocated for each entry of this list.
            mapList.Maps = mapList.GetFilteredMapList(true, 0, 1000);

            // Sets an initial SelectedMap. The grid, the detail panel and the navigation all call
            // IndexOf on it.
            ChooseMap();

            backgroundContainer = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279172088));
            settingsContainer = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171993));
            mapTapeHighlight = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279172021));
            mapTape = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171925));

            arrowButton = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279168214));
            modeCard = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279168243));
            glowButton = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279168179));

            gamerIcon = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181953));
            botIcon = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181986));

            goldMedal = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279182167));
            silverMedal = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279182201));
            bronzeMedal = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279182105));

            trialIcon = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171895));

            // Cache of per-map-type textures and labels. Draw and ReloadMapMiniatures look entries
            // up by MapType, using the Preview image and the Label.
            mapTextures = new MapTextureCache(GetScreenManager().GetContent(), mapList);

            lockedMap = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279181889));

            // The lobby manager outlives content reloads and is created only when absent. Its slot
            // and team lists start empty, and CreateNextWorld fills them.
            if (lobbyManager == null)
            {
                lobbyManager = new GameSession(session);
                lobbyManager.LoadContent(GetScreenManager().GetGraphicsDevice(), GetScreenManager().GetContent(), GetScreenManager());
                lobbyManager.GamerSlots = new List<PlayerProfile>();
                lobbyManager.TeamList = new Teams();
            }

            // Each subscription here pairs with a removal in ExitScreen.
            session.GameStarted += OnGameStart;
            session.SessionEnded += OnNetworkSessionEnded;
            session.GamerJoined += OnGamerJoined;
            SignedInGamer.SignedIn += OnSignedIn;
            // GamerLeft is bound with a new delegate. ExitScreen can still remove it because
            // delegates with the same target and method compare equal.
            session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session_GamerLeft);

            mapMiniatures = new List<TexturedSprite>();
 
            // Allocates one render target per map, 5 pixels wider than the tape texture. They stay
            // empty until ReloadMapMiniatures draws into them.
            for (int i = 0; i < mapList.Maps.Count; i++)
            {
                RenderTarget2D renderTarget = new RenderTarget2D(GetScreenManager().GetGraphicsDevice(), mapTape.Width + 5, mapTape.Height, false, SurfaceFormat.Color, DepthFormat.None);
                TexturedSprite mapMini = new TexturedSprite((Texture2D)renderTarget, GetScreenManager().GetSpriteBatch().GraphicsDevice);
                mapMini.GetDirectionalLight0().Direction = new Vector3(-0.6f, -0.9f, -0.6f);
                mapMiniatures.Add(mapMini);
            }

            // ReloadMaps fills the statistics text. Because resetMapsList starts true, it also
            // sets miniaturesChanged, so the first PreRender draws the tiles.
            ReloadMaps();

            GC.Collect();

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Only the map list and textures are released here. The lobby manager and the session
            // are left to ExitScreen and the end handlers.
            mapList.Maps.Clear();
            mapList = null;

            backgroundContainer = null;
            settingsContainer = null;
            mapTapeHighlight = null;
            mapTape = null;
            trialIcon = null;

            mapTextures.Clear();
            mapTextures = null;

            lockedMap = null;
            arrowButton = null;
            modeCard = null;
            glowButton = null;
            gamerIcon = null;
            botIcon = null;
            goldMedal = null;
            silverMedal = null;
            bronzeMedal = null;

            base.UnloadContent();
        }

        public override void PreRender(float elapsedTime)
        {
            if (!IsContentLoaded)
                return;

            // The miniatures are redrawn when flagged, or when the first render target reports
            // lost content, as render targets can after a graphics device reset. Only entry 0 is
            // checked, but the redraw covers every entry.
            if (miniaturesChanged || (mapMiniatures != null && mapMiniatures.Count > 0 && mapMiniatures[0] != null && mapMiniatures[0].GetTexture() != null && ((RenderTarget2D)mapMiniatures[0].GetTexture()).IsContentLost))
                ReloadMapMiniatures();

            // The sign-in label is rendered here, before the main draw, so Draw can place its
            // result on the HUD through DrawOnHud.
            signInBox.Render(GetScreenManager().GetSpriteBatch());

            base.PreRender(elapsedTime);
        }

        /// <summary>
        /// Bakes each map's tile into its render target. It draws the tape, then the medal badge,
        /// then either the lock image or the map overview, the type preview and, when it applies,
        /// the trial icon. Draw later positions these sprites in 3D and overlays live content only
        /// on the selected map.
        /// </summary>
        void ReloadMapMiniatures()
        {
            miniaturesChanged = false;

            Color color = Color.White;
            Vector2 lockPos = Vector2.Zero;

            for (int i = 0; i < mapList.Maps.Count; i++)
            {
                // Rendering switches to the tile's target and back to the screen for every map, so
                // the sprite batch is begun and ended inside the loop, and each target is cleared
                // to transparent first.
                RenderTarget2D renderTarget = (RenderTarget2D)mapMiniatures[i].GetTexture();
                DrawingManager.RenderTargetManager.SwitchTo(renderTarget);
                GetScreenManager().GetGraphicsDevice().Clear(Color.Transparent);
                GetScreenManager().GetSpriteBatch().Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

                // Medal codes used throughout: 0 means none, 1 gold, 2 silver and 3 bronze. Maps
                // without a statistics entry count as 0.
                int medal = 0;
                if (mapStats.ContainsKey(mapList.Maps[i].Name))
                    medal = mapStats[mapList.Maps[i].Name].Medal;

                GetScreenManager().GetSpriteBatch().Draw(mapTape, new Vector2(0, 0), color);
                
                Rectangle rectangle = new Rectangle(207, 0, 30, 30);

                if (medal == 1)
                    GetScreenManager().GetSpriteBatch().Draw(goldMedal, rectangle, color);
                if (medal == 2)
                    GetScreenManager().GetSpriteBatch().Draw(silverMedal, rectangle, color);
                if (medal == 3)
                    GetScreenManager().GetSpriteBatch().Draw(bronzeMedal, rectangle, color);

                // This is the lock rule shared with Draw and HandleInput. For example,
                // MedalsRequired 6 with medalSum 4 draws the lock image and skips the preview,
                // while medalSum 6 shows the map.
                if (mapList.Maps[i].MedalsRequired > medalSum)
                {
                    lockPos = new Vector2(20, 35);
                    GetScreenManager().GetSpriteBatch().Draw(lockedMap, new Rectangle((int)lockPos.X, (int)lockPos.Y, 80, 81), color);
                }
                else
                {
                    if (mapList.Maps[i].OverviewTexture != null)
                        GetScreenManager().GetSpriteBatch().Draw(mapList.Maps[i].OverviewTexture, new Rectangle(120, 35, 90, 80), color);

                    lockPos = new Vector2(20, 35);

                    if (mapTextures.GetEntry(mapList.Maps[i].MapType).Preview != null)
                        GetScreenManager().GetSpriteBatch().Draw(mapTextures.GetEntry(mapList.Maps[i].MapType).Preview, new Rectangle((int)lockPos.X, (int)lockPos.Y, 80, 81), color);

                    // In trial mode, the trial icon is drawn at 40% scale, 115 pixels right of the
                    // type preview, on maps whose MedalsRequired exceeds GameProgress.maxPlayers.
                    if (GameProgress.isTrialMode && mapList.Maps[i].MedalsRequired > GameProgress.maxPlayers)
                    {
                        lockPos.X += 115f;
                        GetScreenManager().GetSpriteBatch().Draw(trialIcon, lockPos, null, color, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);   
                    }
                }

                GetScreenManager().GetSpriteBatch().End();
                DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Screen);
                // The render target is set back as the sprite's texture after it has been drawn
                // into.
                mapMiniatures[i].SetTexture((Texture2D)renderTarget);
            }
        }


        /// <summary>
        /// Builds a four-slot match for the active mode and hands it to the lobby screen. Update
        /// calls it one frame after HandleInput queues the start through doStart.
        /// </summary>
        public void CreateNextWorld()
        {
            // Every existing character is killed and reset, and the physics world is stepped once
            // with zero time, before any slot is rebuilt.
            foreach (PlayerProfile player in players)
            {
                if (player != null && player.Character() != null)
                {
                    player.Character().Die(null, true);
                    player.Character().ResetForMatch();
                } 
            }

            GameHost.Physics.Step(0f);
            
            // The match always has four slots. Slots without a human become AI slots, with
            // IsActive set and a generated name.
            PlayerProfile[] players2 = new PlayerProfile[4];

            // Two-player mode: the two local profiles take slots 0 and 1, and slots 2 and 3 are
            // AI. This reads players[1], which the join prompt fills when it switches to this
            // mode.
            if (gameType == GameSetting.GameType.Online)
            {
                players2[0] = players[0];
                players2[1] = players[1];
                players2[2] = new PlayerProfile();
                players2[3] = new PlayerProfile();
                players2[2].IsActive = true;
                players2[2].Label(AiController.GenerateRandomName());
                players2[3].IsActive = true;
                players2[3].Label(AiController.GenerateRandomName());

                options.SetGameSetting(GameSettingType.GameMode, 1);
            }
            else if (gameType == GameSetting.GameType.Quickplay)
            {
                players2[0] = players[0];
                players2[1] = new PlayerProfile();
                players2[2] = new PlayerProfile();
                players2[3] = new PlayerProfile();

                players2[1].IsActive = true;
                players2[1].Label(AiController.GenerateRandomName());
                players2[2].IsActive = true;
                players2[2].Label(AiController.GenerateRandomName());
                players2[3].IsActive = true;
                players2[3].Label(AiController.GenerateRandomName());

                options.SetGameSetting(GameSettingType.GameMode, 1);
            }
            else if (gameType == GameSetting.GameType.Native)
            {
                for (int i = 0; i < players.Length; i++)
                    if (session.AllGamers.Count > i && session.AllGamers[i].Tag != null && !((PlayerProfile)session.AllGamers[i].Tag).IsActive)
                        players2[i] = (PlayerProfile)session.AllGamers[i].Tag;
                    else
                    {
                        players2[i] = new PlayerProfile();
                        players2[i].IsActive = true;
                        players2[i].Label(AiController.GenerateRandomName());
                    }

                options.SetGameSetting(GameSettingType.GameMode, 3);
            }

            // Slots without a picture fall back to the bot icon for AI slots and the gamer icon
            // for humans.
            for (int i = 0; i < players2.Length; i++)
                if (players2[i] != null && players2[i].Texture == null)
                    if (players2[i].IsActive)
                        players2[i].Texture = botIcon;
                    else
                        players2[i].Texture = gamerIcon;

            Teams teams = new Teams();

            // In two-player mode, or on a team map, slots 0–1 play against slots 2–3 as two teams.
            // Otherwise every slot shares one team object but gets its own colour from
            // PlayerShip.TeamColors.
            if (gameType == GameSetting.GameType.Online || mapList.SelectedMap.TeamMatch)
            {
                options.SetGameSetting(GameSettingType.TeamMode, 2);

                teams.Add(new Team(1, Color.Green));
                teams.Add(new Team(2, Color.Red));
                teams = teams.GetActiveTeams();

                players2[0].Character().GameContext = teams[0];
                players2[1].Character().GameContext = teams[0];
                players2[2].Character().GameContext = teams[1];
                players2[3].Character().GameContext = teams[1];

                players2[0].Character().SetTeamColor(teams[0].Color);
                players2[1].Character().SetTeamColor(teams[0].Color);
                players2[2].Character().SetTeamColor(teams[1].Color);
                players2[3].Character().SetTeamColor(teams[1].Color);
            }
            else
            {
                options.SetGameSetting(GameSettingType.TeamMode, 0);

                players2[0].Character().SetTeamColor(PlayerShip.TeamColors[0]);
                players2[1].Character().SetTeamColor(PlayerShip.TeamColors[1]);
                players2[2].Character().SetTeamColor(PlayerShip.TeamColors[2]);
                players2[3].Character().SetTeamColor(PlayerShip.TeamColors[3]);

                teams.Add(new Team(1, Color.Green));
                players2[0].Character().GameContext = teams[0];
                players2[1].Character().GameContext = teams[0];
                players2[2].Character().GameContext = teams[0];
                players2[3].Character().GameContext = teams[0];
            }

            // The match, the slot list and the team list all receive the same four profiles.
            // AddRange appends, so the slot list grows with each call unless it is emptied
            // elsewhere.
            if (lobbyManager != null)
            {
                lobbyManager.ClearMatch();
                lobbyManager.GetMatch().players = players2;
                lobbyManager.GetMatch().teams = teams;
                lobbyManager.GamerSlots.AddRange(players2);
                lobbyManager.TeamList = teams;
            }

            for (int i = 0; i < session.AllGamers.Count; i++)
                session.AllGamers[i].IsReady = true;

            // The pending map is the grid selection. LobbyScreen2 receives the same name and type,
            // the lobby manager and the session, with OnMapVoteClosed as its completion handler.
            lobbyManager.PendingMapName = mapList.SelectedMap.Name;
            lobbyManager.PendingMapType = mapList.SelectedMap.MapType;
            LobbyScreen2.Show(GetScreenManager(), new EventHandler<GameStartEventArgs>(OnMapVoteClosed), true, lobbyManager, session, mapList.SelectedMap.Name, mapList.SelectedMap.MapType);
        }

        /// <summary>
        /// Rebuilds the medal statistics lines on the mode cards for both sets. When resetMapsList
        /// is set, it also flags the miniatures for a redraw so medals and locks match the active
        /// set.
        /// </summary>
        private void ReloadMaps()
        {
            int phaseSumMaps = 0;
            int goldSumMaps = 0;
            int silverSumMaps = 0;
            int bronzeSumMaps = 0;

            // Each figure is a whole percentage of the filtered map count, truncated. For example,
            // 3 gold medals over 12 maps gives 25, and 5 over 12 gives 41. A zero count skips the
            // division and stays 0.
            if (options.medalCounts[1] > 0)
                phaseSumMaps = (int)((double)options.medalCounts[1] / (double)mapList.Maps.Count * 100d);

            if (options.medalTallies[1][0] > 0)
                goldSumMaps = (int)((double)options.medalTallies[1][0] / (double)mapList.Maps.Count * 100d);

            if (options.medalTallies[1][1] > 0)
                silverSumMaps = (int)((double)options.medalTallies[1][1] / (double)mapList.Maps.Count * 100d);

            if (options.medalTallies[1][2] > 0)
                bronzeSumMaps = (int)((double)options.medalTallies[1][2] / (double)mapList.Maps.Count * 100d);

            bestScoreText[1] = string.Format(LocalizedStrings.LocalizedText045, NumberText.ToCachedText(phaseSumMaps));
            goldMedalText[1] = string.Format(LocalizedStrings.LocalizedText046, NumberText.ToCachedText(goldSumMaps));
            silverMedalText[1] = string.Format(LocalizedStrings.LocalizedText047, NumberText.ToCachedText(silverSumMaps));
            bronzeMedalText[1] = string.Format(LocalizedStrings.LocalizedText044, NumberText.ToCachedText(bronzeSumMaps));

            // The counters are cleared and the same computation runs for the one-player set at
            // index 0.
            phaseSumMaps = 0;
            goldSumMaps = 0;
            silverSumMaps = 0;
            bronzeSumMaps = 0;

            if (options.medalCounts[0] > 0)
                phaseSumMaps = (int)((double)options.medalCounts[0] / (double)mapList.Maps.Count * 100d);

            if (options.medalTallies[0][0] > 0)
                goldSumMaps = (int)((double)options.medalTallies[0][0] / (double)mapList.Maps.Count * 100d);

            if (options.medalTallies[0][1] > 0)
                silverSumMaps = (int)((double)options.medalTallies[0][1] / (double)mapList.Maps.Count * 100d);

            if (options.medalTallies[0][2] > 0)
                bronzeSumMaps = (int)((double)options.medalTallies[0][2] / (double)mapList.Maps.Count * 100d);

            bestScoreText[0] = string.Format(LocalizedStrings.LocalizedText045, NumberText.ToCachedText(phaseSumMaps));
            goldMedalText[0] = string.Format(LocalizedStrings.LocalizedText046, NumberText.ToCachedText(goldSumMaps));
            silverMedalText[0] = string.Format(LocalizedStrings.LocalizedText047, NumberText.ToCachedText(silverSumMaps));
            bronzeMedalText[0] = string.Format(LocalizedStrings.LocalizedText044, NumberText.ToCachedText(bronzeSumMaps));

            if (resetMapsList)
                miniaturesChanged = true;
        }

        void OnMapVoteClosed(object sender, GameStartEventArgs e)
        {
        }

        /// <summary>
        /// While a game is being played, this only ends the game and returns. The screen is closed
        /// and the session disposed on a later call, once the state is no longer Playing.
        /// </summary>
        void lmf_OnEnd(object sender, EventArgs e)
        {
            if (session.SessionState == NetworkSessionState.Playing)
            {
                session.EndGame();
                return;
            }

            // ExitScreen runs before the session is disposed because it detaches the event
            // handlers only while the session is still alive. It also disposes the lobby manager,
            // so the next block then finds null.
            if (!IsExiting())
                ExitScreen();

            if (lobbyManager != null)
            {
                lobbyManager.Dispose();
                lobbyManager = null;
            }

            if (session != null && !session.IsDisposed)
            {
                session.Dispose();
                session = null;
            }
        }

        /// <summary>
        /// Runs when the scoreboard closes. It stores the results of the map just played in the
        /// active mode's set, saves progress, re-reads that set, rebuilds the statistics text and
        /// tiles, and clears the match.
        /// </summary>
        void m_MapOptionsMenu_OnEnd(object sender, EventArgs e)
        {
            int i;
            GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.PanelsHidden);

            // Two-player mode records team results from the first player's GameContext. A BestTime
            // of 0 means nothing is recorded yet: a shorter time or a first time replaces it, and
            // a higher score or a first score replaces the best score. The key test uses mapStats,
            // which holds this same dictionary while this mode is active.
            if (gameType == GameSetting.GameType.Online)
            {
                if (mapStats.ContainsKey(map))
                {
                    if (options.mapStats[1][map].BestTime == 0 || options.mapStats[1][map].getBestTime() > players[0].Character().GameContext.Time)
                        options.mapStats[1][map].BestTime = players[0].Character().GameContext.Time.Ticks;

                    if (options.mapStats[1][map].BestScore == 0 || options.mapStats[1][map].BestScore < players[0].Character().GameContext.Score)
                        options.mapStats[1][map].BestScore = players[0].Character().GameContext.Score;

                    // Kills is stored as the medal code when it is between 1 and 3 and either
                    // better (lower) than the stored medal or no medal is stored. For example, a
                    // stored 3 (bronze) with Kills 1 becomes gold, while Kills 2 against a stored
                    // 1 keeps gold.
                    if (players[0].Character().Kills < 4 && players[0].Character().Kills > 0 && (players[0].Character().Kills < options.mapStats[1][map].Medal || options.mapStats[1][map].Medal < 1))
                        options.mapStats[1][map].Medal = players[0].Character().Kills;
                }
                else
                {
                    // The first result for a map creates its entry. Here a Kills of 0 is also
                    // written, meaning no medal, while values of 4 or more are not written.
                    options.mapStats[1].Add(map, new MapStats());
                    options.mapStats[1][map].MapName = map;
                    options.mapStats[1][map].BestTime = players[0].Character().GameContext.Time.Ticks;
                    options.mapStats[1][map].BestScore = players[0].Character().GameContext.Score;

                    if (players[0].Character().Kills < 4)
                        options.mapStats[1][map].Medal = players[0].Character().Kills;
                }
            }
            else if (gameType == GameSetting.GameType.Quickplay)
            {
                // One-player mode applies the same rules but uses the character's own FinishTime
                // and TargetScore instead of the team context.
                if (mapStats.ContainsKey(map))
                {
                    if (options.mapStats[0][map].BestTime == 0 || options.mapStats[0][map].getBestTime() > players[0].Character().FinishTime)
                        options.mapStats[0][map].BestTime = players[0].Character().FinishTime.Ticks;

                    if (options.mapStats[0][map].BestScore == 0 || options.mapStats[0][map].BestScore < players[0].Character().TargetScore)
                        options.mapStats[0][map].BestScore = players[0].Character().TargetScore;

                    if (players[0].Character().Kills < 4 && players[0].Character().Kills > 0 && (players[0].Character().Kills < options.mapStats[0][map].Medal || options.mapStats[0][map].Medal < 1))
                        options.mapStats[0][map].Medal = players[0].Character().Kills;
                }
                else
                {
                    options.mapStats[0].Add(map, new MapStats());
                    options.mapStats[0][map].MapName = map;
                    options.mapStats[0][map].BestTime = players[0].Character().FinishTime.Ticks;
                    options.mapStats[0][map].BestScore = players[0].Character().TargetScore;

                    if (players[0].Character().Kills < 4)
                        options.mapStats[0][map].Medal = players[0].Character().Kills;
                }
            }
            else if (gameType == GameSetting.GameType.Native)
            {
                // The four-slot mode keeps no map statistics. It moves the match's human profiles
                // (not IsActive) to the front of players and clears the rest. For example, humans
                // in match slots 1 and 3 end up in players[0] and players[1], with entries 2 and 3
                // set to null.
                i = 0;
                for (int p = 0; p < lobbyManager.GetMatch().players.Length; p++)
                    if (!lobbyManager.GetMatch().players[p].IsActive)
                    {
                        players[i] = lobbyManager.GetMatch().players[p];
                        i++;
                    }

                for (int p = i; p < players.Length; p++)
                    players[p] = null;
            }

            // medalSum and mapStats are re-read only after ResetMedalCounts and Save, so locking
            // and tiles follow the stored progress. The four-slot mode keeps its own values.
            options.ResetMedalCounts();
            options.Save();

            if (gameType == GameSetting.GameType.Online)
            {
                medalSum = options.medalTallies[1][0];
                mapStats = options.mapStats[1];
            }
            else if (gameType == GameSetting.GameType.Quickplay)
            {
                medalSum = options.medalTallies[0][0];
                mapStats = options.mapStats[0];
            }

            ReloadMaps();

            lobbyManager.ClearMatch();

            // In trial mode, the loading screen is pushed after every round.
            if (GameProgress.isTrialMode)
                GetScreenManager().PushLoadingScreen();
        }

        /// <summary>
        /// Runs each frame. It keeps the background panels hidden, pumps the session, launches a
        /// queued match, drives the round-end and lobby-return flow, and advances the slide,
        /// detail, scroll and card animations.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (!IsContentLoaded)
                return;

            if (!coveredByOtherScreen && !otherScreenHasFocus && lobbyManager != null && !lobbyManager.IsMapLoaded)
                GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.PanelsHidden);

            // A NetworkException while updating ends the session locally and closes the screen,
            // as a session end does, and drops a queued start.
            if (session != null && !session.IsDisposed)
            {
                try
                {
                    session.Update();
                }
                catch (NetworkException ex)
                {
                    Console.WriteLine(StringDecoder.GetString(279167683) + ex.ToString());
                    if (!IsExiting())
                        ExitScreen();
                    doStart = false;
                    if (session != null && !session.IsDisposed)
                    {
                        session.Dispose();
                        session = null;
                    }
                }
            }

            // The match is built here, after the session update, so a start requested during input
            // takes effect on the following frame.
            if (doStart)
            {
                CreateNextWorld();
                doStart = false;
            }

            // Round processing runs only while this screen has focus and is uncovered. Once the
            // scoreboard opens on top, this block stops running until the scoreboard closes and
            // its handler clears the match.
            if (lobbyManager != null && !otherScreenHasFocus && !coveredByOtherScreen)
                if (lobbyManager.IsRoundOver())
                {
                    map = lobbyManager.GetMatch().map.Name;
                    prevMapType = lobbyManager.GetMatch().map.MapType;
                    
                    // The scoreboard's close handler stores the results and refreshes this screen.
                    ScoreboardScreen m = new ScoreboardScreen();
                    m.AddClosedHandler(new EventHandler<EventArgs>(m_MapOptionsMenu_OnEnd));
                    GetScreenManager().AddScreen(m);

                    List<PlayerProfile> listPlayer = new List<PlayerProfile>();
                    for (int i = 0; i < lobbyManager.GetMatch().players.Length; i++)
                        listPlayer.Add(lobbyManager.GetMatch().players[i]);

                    // Team matches rank with the per-round comparers and solo matches with the
                    // per-player ones. The extra Reverse after this block applies to every case.
                    // As a result RACE, LAPRACE and solo DM end in the comparer's own order, while
                    // CHASE and all other types end reversed.
                    if (lobbyManager.GetMatch().teams.Count > 1)
                    {
                        if (lobbyManager.GetMatch().map.MapType == MapTypes.RACE || lobbyManager.GetMatch().map.MapType == MapTypes.LAPRACE)
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByRoundTime);
                            listPlayer.Reverse();
                        }
                        else if (lobbyManager.GetMatch().map.MapType == MapTypes.CHASE)
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByRoundTime);
                        }
                        else
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByRoundScore);
                        }
                        
                    } else {
                        if (lobbyManager.GetMatch().map.MapType == MapTypes.RACE || lobbyManager.GetMatch().map.MapType == MapTypes.LAPRACE)
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByTime);
                            listPlayer.Reverse();
                        }
                        else if (lobbyManager.GetMatch().map.MapType == MapTypes.CHASE)
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByTime);
                        }
                        else if (lobbyManager.GetMatch().map.MapType == MapTypes.DM)
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByPoints);
                            listPlayer.Reverse();
                        }
                        else
                        {
                            listPlayer.Sort(LobbyScreen3.CompareByScore);
                        }
                    }

                    listPlayer.Reverse();

                    GetScreenManager().GetActiveScreen().SetState(MainMenuScene.SceneState.SunHidden);

                    m.BuildScoreboard(lobbyManager.GetMatch().map.MapType, lobbyManager.GetMatch().teams, ScoreboardScreen.ScoreboardMode.Standard, listPlayer.ToArray(), session);

                }
                else
                {
                    // Returning to the lobby clears the match, closes this screen and ends the
                    // game. base.Update still runs before the early return so the screen
                    // transition keeps advancing, and the animation code below is skipped.
                    if (lobbyManager.IsLobbyReturn())
                    {
                        lobbyManager.ClearMatch();

                        ExitScreen();

                        if (session != null && !session.IsDisposed)
                            session.EndGame();

                        base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
                        return;
                    }

                    lobbyManager.UpdateMatch(elapsedTime, true);
                }

            if (!otherScreenHasFocus && session != null && !session.IsDisposed)
            {
                // When trial mode ends while the screen is open, the tiles are redrawn once
                // without trial icons.
                if (wasTrialMode && !GameProgress.isTrialMode)
                {
                    wasTrialMode = false;
                    miniaturesChanged = true;
                }

                // elapsedTime is in seconds, so with the one-second transition set in the
                // constructor, a 0.016 s frame moves menuAlpha by 0.016. Opening takes it from 1
                // to 0. After Back it climbs back to 1, and then the screen exits and the session
                // is disposed.
                if (isOpening)
                {
                    if (menuAlpha > 0)
                        menuAlpha -= (float)(elapsedTime * 1000 / GetTransitionOffTime().TotalMilliseconds);
                    else
                        menuAlpha = 0;
                }
                else
                {
                    if (menuAlpha < 1)
                        menuAlpha += (float)(elapsedTime * 1000 / GetTransitionOnTime().TotalMilliseconds);
                    else
                    {
                        if (!IsExiting())
                        {
                            // ExitScreen is called before Dispose so the event handlers are
                            // detached while the session is still valid.
                            ExitScreen();

                            if (session != null && !session.IsDisposed)
                            {
                                session.Dispose();
                                session = null;
                            }
                        }
                    }
                }

                if (detailsOpen)
                {
                    listFade = Math.Max(0f, listFade - elapsedTime * 3);
                }
                else
                {
                    listFade = Math.Min(1f, listFade + elapsedTime * 3);
                }

                if (mapList != null)
                {

                    // Maps sit in columns of three: column = index / 3 and row = index % 3. Index
                    // 7, for example, is column 2, row 1.
                    int SelectedMapIndex = mapList.Maps.IndexOf(mapList.SelectedMap);

                    if (resetMapsList)
                    {
                        // In the 3D layout, the ±1 left by a column change decays to 0 at 5 per
                        // second. Math.Max and Math.Min clamp it so it never overshoots past 0.
                        if (mapsPosX > 0)
                            mapsPosX = Math.Max(mapsPosX - (elapsedTime * 5), 0);
                        else if (mapsPosX < 0)
                            mapsPosX = Math.Min(mapsPosX + (elapsedTime * 5), 0);

                    }
                    else
                    {
                        // In the flat layout, the offset moves toward column × 250 at 2.4 times
                        // the remaining distance per second and stops within 5 pixels. For
                        // example, aiming at 500 from 0 starts at 1200 pixels per second and slows
                        // as the gap closes.
                        float valor = Math.Abs((mapsPosX - ((SelectedMapIndex / 3) * 250)) * 0.02f);

                        if ((SelectedMapIndex / 3) * 250 > mapsPosX + 5)
                            mapsPosX += elapsedTime * (120 * valor);
                        else if ((SelectedMapIndex / 3) * 250 < mapsPosX - 5)
                            mapsPosX -= elapsedTime * (120 * valor);
                    }

                    if (settingsOpened)
                    {
                        // The cards fade at 3 per second in either direction, clamped to 0..1.
                        if (quickplayPhase < 1)
                            quickplayPhase += elapsedTime * 3;
                        else
                            quickplayPhase = 1;
                    }
                    else
                    {
                        if (quickplayPhase > 0)
                            quickplayPhase -= elapsedTime * 3;
                        else
                            quickplayPhase = 0;
                    }
                }
            }

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Input comes only from the configured primary pad, except while the join prompt is open,
        /// when every connected pad is polled.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (!IsContentLoaded)
                return;

            PlayerIndex playerIndex = (PlayerIndex)GameHost.Config[4].SettingValue;

            if (firstMenuFocus)
                for (int i = 0; i < input.CurrentGamePad.Length; i++)
                    if (input.CurrentGamePad[i].IsConnected)
                    {
                        // Pad slots 0 to 3 map to PlayerIndex One to Four.
                        PlayerIndex pi = 0;
                        switch (i)
                        {
                            case 0:
                                pi = PlayerIndex.One;
                                break;
                            case 1:
                                pi = PlayerIndex.Two;
                                break;
                            case 2:
                                pi = PlayerIndex.Three;
                                break;
                            case 3:
                                pi = PlayerIndex.Four;
                                break;
                        }
                        
                        // A is tested as held, not as a new press, and a pending sign-in flag
                        // counts the same. The flag is cleared once used.
                        if (input.CurrentGamePad[i].IsButtonDown(Buttons.A) || leftButtonPressed[i])
                        {
                            leftButtonPressed[i] = false;

                            // A pad with no signed-in gamer opens the sign-in guide for one pane.
                            // When that gamer signs in, Gamer_SignedIn flags the pad so it joins
                            // here without another press. The primary pad itself is ignored in
                            // this loop.
                            if (Gamer.SignedInGamers[pi] == null)
                            {
                                Guide.ShowSignIn(1, false);
                            }else if (pi != playerIndex)
                            {
                                // Switches to two-player mode. Both profiles are rebuilt with
                                // pictures and links, the second pad's gamer is added to the
                                // session as a local gamer, and the statistics set switches to
                                // index 1.
                                gameType = GameSetting.GameType.Online;
                                firstMenuFocus = false;
                                settingsOpened = false;

                                SignedInGamer signedInGamer = Gamer.SignedInGamers[playerIndex];
                                GamerProfile profile = signedInGamer.GetProfile();

                                players = new PlayerProfile[2];

                                players[0] = new PlayerProfile();
                                players[0].Level = (byte)5;
                                players[0].Label(signedInGamer.Gamertag);

                                using (Stream stream = profile.GetGamerPicture())
                                {
                                    players[0].Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                    stream.Close();
                                }

                                players[0].Player = playerIndex;
                                players[0].Order = options.GetPlayerIndex();
                                players[0].IsConnected = true;

                                // Links the primary profile to its local network gamer, as in the
                                // constructor, setting Rank, Shade and the gamer's Tag.
                                for (int j = 0; j < session.AllGamers.Count; j++)
                                {
                                    if (session.AllGamers[j].IsLocal)
                                    {
                                        LocalNetworkGamer local = (LocalNetworkGamer)session.AllGamers[j];
                                        if (local.SignedInGamer.PlayerIndex == players[0].Player)
                                        {
                                            players[0].Rank = j;
                                            players[0].Shade = session.AllGamers[j].Id;
                                            players[0].IsLeader = session.AllGamers[j].IsLocal;
                                            local.Tag = players[0];
                                        }
                                    }
                                }

                                signedInGamer = Gamer.SignedInGamers[pi];
                                profile = signedInGamer.GetProfile();

                                players[1] = new PlayerProfile();
                                players[1].Level = (byte)5;
                                players[1].Label(signedInGamer.Gamertag);

                                using (Stream stream = profile.GetGamerPicture())
                                {
                                    players[1].Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                    stream.Close();
                                }

                                players[1].Player = pi;
                                players[1].Order = options.GetPlayerIndex();
                                players[1].IsConnected = true;

                                // Failures from AddLocalGamer are swallowed. The session update
                                // follows before the loop below searches AllGamers for the new
                                // gamer; if the add fails, the second profile stays unlinked.
                                try
                                {
                                    session.AddLocalGamer(signedInGamer);
                                    session.Update();
                                }
                                catch { }

                                for (int j = 0; j < session.AllGamers.Count; j++)
                                {
                                    if (session.AllGamers[j].IsLocal)
                                    {
                                        LocalNetworkGamer local = (LocalNetworkGamer)session.AllGamers[j];
                                        if (local.SignedInGamer.PlayerIndex == players[1].Player)
                                        {
                                            players[1].Rank = j;
                                            players[1].Shade = session.AllGamers[j].Id;
                                            players[1].IsLeader = session.AllGamers[j].IsLocal;
                                            local.Tag = players[1];
                                        }
                                    }
                                }

                                // Moves to the two-player statistics set and refreshes the card
                                // text and tiles.
                                options.ResetMedalCounts();
                                mapStats = options.mapStats[1];
                                medalSum = options.medalTallies[1][0];
                                ReloadMaps();
                            }
                        }
                    }

            // Back, B or Escape closes the innermost layer first: the join prompt, then the mode
            // cards, then the detail panel. On the bare grid it starts the closing slide, and
            // Update then exits the screen when the slide completes.
            if (input.IsNewButtonPress(Buttons.B, playerIndex) || input.IsNewButtonPress(Buttons.Back, playerIndex) || input.IsNewKeyPress(Keys.Escape, playerIndex))
            {
                if (firstMenuFocus)
                {
                    firstMenuFocus = false;
                }
                else if (settingsOpened)
                {
                    settingsOpened = false;
                    ReloadMaps();
                }
                else if (detailsOpen)
                    detailsOpen = false;
                else if (!IsExiting())
                    isOpening = false;
            }

            // While the mode cards are open, X closes them without changing mode, left and right
            // move the highlight, and A, Start or Enter confirm. Each branch returns, so one frame
            // performs at most one of these.
            if (!firstMenuFocus && settingsOpened)
            {
                if (input.IsNewKeyPress(Keys.X, playerIndex) || input.IsNewButtonPress(Buttons.X, playerIndex))
                {
                    settingsOpened = false;
                    ReloadMaps();
                    return;
                }

                if (input.IsNewButtonPress(Buttons.A, playerIndex) || input.IsNewButtonPress(Buttons.Start, playerIndex) || input.IsNewKeyPress(Keys.A, playerIndex) || input.IsNewKeyPress(Keys.Enter, playerIndex))
                {
                    // Confirming the active mode only closes the cards, so this test comes before
                    // the per-card cases. Card 1 opens the join prompt and leaves the cards open;
                    // the mode switches only when a second pad actually joins.
                    if (currentLevel == (int)gameType)
                    {
                        settingsOpened = false;
                    }
                    else if (currentLevel == 1)
                    {
                        firstMenuFocus = true;
                    }
                    else if (currentLevel == 0)
                    {
                        // Card 0 rebuilds a single local profile, linked to its session gamer,
                        // with the one-player statistics set.
                        gameType = (GameSetting.GameType)currentLevel;
                        settingsOpened = false;
                        SignedInGamer signedInGamer = Gamer.SignedInGamers[playerIndex];

                        players = new PlayerProfile[1];
                        players[0] = new PlayerProfile();
                        players[0].Level = (byte)5;
                        players[0].Label(signedInGamer.Gamertag);
                        try
                        {
                            GamerProfile profile = signedInGamer.GetProfile();
                            using (Stream stream = profile.GetGamerPicture())
                            {
                                players[0].Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                stream.Close();
                            }
                        }
                        catch
                        {}
                        players[0].Player = playerIndex;
                        players[0].Order = options.GetPlayerIndex();
                        players[0].IsConnected = true;

                        for (int i = 0; i < session.AllGamers.Count; i++)
                        {
                            if (session.AllGamers[i].IsLocal)
                            {
                                LocalNetworkGamer local = (LocalNetworkGamer)session.AllGamers[i];
                                if (local.SignedInGamer.PlayerIndex == players[0].Player)
                                {
                                    players[0].Rank = i;
                                    players[0].Shade = session.AllGamers[i].Id;
                                    players[0].IsLeader = session.AllGamers[i].IsLocal;
                                    local.Tag = players[0];
                                }
                            }
                        }
                        options.ResetMedalCounts();
                        mapStats = options.mapStats[0];
                        medalSum = options.medalTallies[0][0];
                    } else if (currentLevel == 2) {
                        // Card 2 carries the first one or two profiles into a four-entry array,
                        // starts empty statistics, and compares locks against
                        // GetMaxMedalCount(false).
                        gameType = (GameSetting.GameType)currentLevel;
                        settingsOpened = false;

                        PlayerProfile pg1 = players[0];
                        PlayerProfile pg2 = null;

                        if (players.Length > 1)
                            pg2 = players[1];

                        players = new PlayerProfile[4];

                        players[0] = pg1;

                        if (pg2 != null)
                            players[1] = pg2;

                        pg1 = null;
                        pg2 = null;

                        options.ResetMedalCounts();

                        mapStats = new Dictionary<string, MapStats>();
                        medalSum = options.GetMaxMedalCount(false);
                    }

                    // The card texts and tiles are refreshed after any confirmation.
                    ReloadMaps();

                    return;
                }

                if (input.IsNewKeyPress(Keys.Left, playerIndex) || input.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, playerIndex))
                {
                    // The highlight moves one card per press and is clamped to cards 0..2;
                    // ReloadMaps refreshes the text.
                    currentLevel--;
                    if (currentLevel < 0)
                        currentLevel = 0;

                    ReloadMaps();
                    return;
                }

                if (input.IsNewKeyPress(Keys.Right, playerIndex) || input.IsNewButtonPress(Buttons.DPadRight, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, playerIndex))
                {
                    currentLevel++;
                    if (currentLevel > 2)
                        currentLevel =2;

                    ReloadMaps();
                    return;
                }
            }
            else if (!firstMenuFocus && !settingsOpened)
            {
                // Column of the selection before this frame's move. It is compared with the new
                // column at the end to start the scroll animation.
                int lastIndex = mapList.Maps.IndexOf(mapList.SelectedMap) / 3;

                if (input.IsNewButtonPress(Buttons.A, playerIndex) || input.IsNewButtonPress(Buttons.Start, playerIndex) || input.IsNewKeyPress(Keys.Enter, playerIndex))
                {
                    // Starting needs an unlocked map and a screen that is not exiting. A
                    // trial-limited map pushes the loading screen instead. Otherwise the confirm
                    // sound plays and doStart queues the match for Update; a locked map plays the
                    // other cue.
                    if (!IsExiting() && mapList.SelectedMap.MedalsRequired <= medalSum)
                    {
                        if (GameProgress.isTrialMode && mapList.SelectedMap.MedalsRequired > GameProgress.maxPlayers)
                        {
                            GetScreenManager().PushLoadingScreen();
                        }
                        else
                        {

                            // Only the Enter key marks the first profile ready here.
                            if (input.IsNewKeyPress(Keys.Enter, playerIndex))
                                players[0].IsReady = true;

                            SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279173562));
                            
                            doStart = true;
                        }
                    }
                    else
                        SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279181922));
                }
                else if (input.IsNewButtonPress(Buttons.Y, playerIndex) || input.IsNewKeyPress(Keys.Y, playerIndex))
                {

                    // Y toggles the detail panel, and Update fades listFade toward the new state.
                    if (detailsOpen)
                    {
                        detailsOpen = false;
                    }
                    else
                    {
                        detailsOpen = true;
                    }
                }
                else if (input.IsNewKeyPress(Keys.Left, playerIndex) || input.IsNewButtonPress(Buttons.DPadLeft, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickLeft, playerIndex))
                {
                    // Navigation waits until the 3D scroll has settled at 0 and the detail panel
                    // is fully closed, so a selection never changes mid-animation.
                    if ((!resetMapsList || mapsPosX == 0) && listFade == 1)
                    {
                        int indexXActual = mapList.Maps.IndexOf(mapList.SelectedMap);

                        // Left moves back one column (3 indexes), but only from index 3 on: 4 goes
                        // to 1 and 3 goes to 0, while 2 stays put.
                        if (indexXActual - 2 > 0)
                            indexXActual -= 3;

                        mapList.SelectedMap = mapList.Maps[indexXActual];
                    }
                }
                else if (input.IsNewKeyPress(Keys.Right, playerIndex) || input.IsNewButtonPress(Buttons.DPadRight, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickRight, playerIndex))
                {
                    if ((!resetMapsList || mapsPosX == 0) && listFade == 1)
                    {

                        int indexXActual = mapList.Maps.IndexOf(mapList.SelectedMap);

                        // Right moves ahead 3 only when that index exists. With 10 maps, 6 goes to
                        // 9 while 7 stays.
                        if (indexXActual + 2 < mapList.Maps.Count - 1)
                            indexXActual += 3;

                        mapList.SelectedMap = mapList.Maps[indexXActual];
                    }
                }
                else if (input.IsNewKeyPress(Keys.Up, playerIndex) || input.IsNewButtonPress(Buttons.DPadUp, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickUp, playerIndex))
                {
                    if ((!resetMapsList || mapsPosX == 0) && listFade == 1)
                    {

                        // Up and Down step one index through the list and cross column borders.
                        // From index 3, the top of column 1, Up selects index 2, the bottom of
                        // column 0.
                        int indexActual = mapList.Maps.IndexOf(mapList.SelectedMap);
                        if (indexActual > 0)
                            indexActual--;

                        mapList.SelectedMap = mapList.Maps[indexActual];
                    }
                }
                else if (input.IsNewKeyPress(Keys.Down, playerIndex) || input.IsNewButtonPress(Buttons.DPadDown, playerIndex) || input.IsNewButtonPress(Buttons.LeftThumbstickDown, playerIndex))
                {
                    if ((!resetMapsList || mapsPosX == 0) && listFade == 1)
                    {

                        int indexActual = mapList.Maps.IndexOf(mapList.SelectedMap);
                        if (indexActual < mapList.Maps.Count - 1)
                            indexActual++;

                        mapList.SelectedMap = mapList.Maps[indexActual];
                    }
                }
                else if (input.IsNewKeyPress(Keys.X, playerIndex) || input.IsNewButtonPress(Buttons.X, playerIndex))
                {
                    // X reopens the mode cards; Draw then shows the active mode highlighted.
                    settingsOpened = true;
                }
                // A column change starts the scroll animation: moving back sets mapsPosX to -1 and
                // moving forward sets it to +1. Draw offsets columns by 230 × mapsPosX, so right
                // after a forward move the old column is drawn where it stood (-230 + 230 = 0) and
                // then slides away as Update decays the offset.
                if (resetMapsList)
                {
                    if (lastIndex > mapList.Maps.IndexOf(mapList.SelectedMap) / 3)
                    {
                        mapsPosX = -1;
                        return;
                    }

                    if (lastIndex < mapList.Maps.IndexOf(mapList.SelectedMap) / 3)
                    {
                        mapsPosX = 1;
                    }
                }
            }
        }

        private void ChooseMap()
        {
            mapList.NextMap(true, 0);
        }

        /// <summary>
        /// Draws the map grid as 3D miniatures or flat tapes, then the highlight and live overlay
        /// of the selected map, the detail panel, the button legend, the mode cards and finally the
        /// join prompt.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            if (!IsContentLoaded)
                return;

            float textScale = 0.7f;
            float descTextScale = 0.4f;
            // Squaring menuAlpha eases the slide. Halfway through (0.5), the grid sits 1200 × 0.25
            // = 300 pixels below its resting place.
            float alpha = (float)Math.Pow((double)menuAlpha, 2);
            int menuScrollPosY = resetMapsList ? (int)(1200 * alpha) : (int)(1000 * alpha);
            Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
            Vector2 windowSize = new Vector2(viewport.Width, viewport.Height);
            // The legend bar is centred horizontally, 55 pixels above the bottom edge, and moves
            // down with the slide.
            Vector2 pos = new Vector2((windowSize.X - settingsContainer.Width) / 2f, windowSize.Y - (settingsContainer.Height + 55 - menuScrollPosY));
            Color color = new Color(255, 255, 255) * GetTransitionAlpha();
            Vector2 pos2 = Vector2.Zero;

            // Maps are drawn from the last index to the first.
            for (int i = mapList.Maps.Count - 1; i > -1; i--)
            {
                // Without miniature sprites the 3D layout has nothing to draw, so the loop stops.
                if(resetMapsList && (mapMiniatures == null || mapMiniatures.Count == 0))
                    break;

                bool isSelectedMap = mapList.Maps[i] == mapList.SelectedMap;

                int medal = 0;
                if (mapStats.ContainsKey(mapList.Maps[i].Name))
                    medal = mapStats[mapList.Maps[i].Name].Medal;

                Color color2 = color;
                float colorFactor = 1;

                if (resetMapsList)
                {
                    // As listFade falls, the selected tile moves by up to 1200 pixels through the
                    // offset named posX, which is added to the vertical position.
                    float posX = 0;
                    if (isSelectedMap)
                        posX = (1 - listFade) * -1200;

                    TexturedSprite preview = mapMiniatures[i];
                    // modifier is +1 for columns after the selection, and for the selected column
                    // while mapsPosX > 0, and -1 otherwise. This makes depth fall off on both
                    // sides. With mapsPosX 0, a column two to the right gets depth 500 − 120 =
                    // 380, and a column two to the left also gets 380.
                    float modifier = -1;
                    if (mapsPosX > 0 && (i - (i % 3)) == mapList.Maps.IndexOf(mapList.SelectedMap) - (mapList.Maps.IndexOf(mapList.SelectedMap) % 3)
                        || (i - (i % 3)) > mapList.Maps.IndexOf(mapList.SelectedMap) - (mapList.Maps.IndexOf(mapList.SelectedMap) % 3))
                        modifier = 1;

                    preview.SetAlpha(GetTransitionAlpha());
                    // Each column stands 230 pixels from its neighbour relative to the selected
                    // column, shifted by 230 × mapsPosX during a scroll. Rows are 130 pixels
                    // apart, starting 150 below the top, plus the slide offset.
                    preview.SetPosition(new Vector3(new Vector2(preview.GetTexture().Width * 0.5f + 470f + 230 * mapsPosX + ((i / 3) - mapList.Maps.IndexOf(mapList.SelectedMap) / 3) * 230, preview.GetTexture().Height * 0.5f + 150f + 130 * (i % 3) + menuScrollPosY + posX), 500f - ((i / 3) - mapList.Maps.IndexOf(mapList.SelectedMap) / 3) * 60 * modifier - 60f * mapsPosX * modifier + (posX * 0.1f)));
                    // Columns tilt by 0.02 per column of distance from the selection, plus 0.02 ×
                    // mapsPosX while scrolling.
                    preview.SetRotation(new Vector3((posX * 0.0001f), ((i / 3) - mapList.Maps.IndexOf(mapList.SelectedMap) / 3) * 0.02f + 0.02f * mapsPosX, 0f));
                    preview.SetSize(preview.GetTexture().Width * 0.9f);

                    preview.RenderFrame(elapsedTime, GetScreenManager().GetSpriteBatch());
                }
                else
                {
                    // The flat layout draws every tape dimmed to 60%, with rows 150 pixels apart
                    // and columns 250 apart, minus the scroll.
                    colorFactor = 0.6f;
                    color2 = color * colorFactor;
                    DrawingManager.DrawOnHudLayer(mapTape, new Vector2(470 + 250 * (i / 3) - mapsPosX, 150 + 150 * (i % 3) + menuScrollPosY), color2, 1);

                }

                // Side background
                if (isSelectedMap)
                {
                    // The highlight fades with the detail panel: t is 1 at listFade 1, 0.5 at 0.9,
                    // and 0 at 0.8 or below.
                    float t = MathHelper.Clamp((listFade - 0.8f) * 5f, 0, 1);

                    if (resetMapsList)
                    {
                        colorFactor = 1;
                        // The highlight also dips during a column scroll. It is at full strength
                        // when mapsPosX is 0, invisible at ±0.5, and full again at ±1.
                        if (Math.Abs(mapsPosX) > 0.5f)
                            colorFactor = (Math.Abs(mapsPosX) - 0.5f) * 2 * t;
                        else
                            colorFactor = (1 - Math.Abs(mapsPosX) * 2) * t;

                        colorFactor *= GetTransitionAlpha();

                        color2 = color * colorFactor;

                        DrawingManager.DrawFilledRectangle(1, new Vector2(475, 150 + 130 * (i % 3) + menuScrollPosY + 10), new Vector2(mapTapeHighlight.Width - 10, mapTapeHighlight.Height - 15), new Color(49, 89, 165) * colorFactor, true, DrawingBlendingType.AlphaBlend);
                        DrawingManager.DrawOnHudLayer(new DrawRequest(mapTapeHighlight, new Vector2(470, 150 + 130 * (i % 3) + menuScrollPosY), true, 0, Vector2.One, color2), 1, DrawingBlendingType.AlphaBlend);
                    }
                    else
                    {
                        DrawingManager.DrawFilledRectangle(1, new Rectangle((int)(470 + 250 * (i / 3) - mapsPosX + 5), 150 + 150 * (i % 3) + menuScrollPosY + 10, mapTapeHighlight.Width - 10, mapTapeHighlight.Height - 15), new Color(49, 89, 165) * colorFactor, true, DrawingBlendingType.AlphaBlend);
                        DrawingManager.DrawOnHudLayer(mapTapeHighlight, new Vector2(470 + 250 * (i / 3) - mapsPosX, 150 + 150 * (i % 3) + menuScrollPosY), color2, 1);
                    }
                }


                // Content
                if (!resetMapsList || isSelectedMap)
                {
                    // In the 3D layout only the selected map gets this live overlay, since the
                    // other tiles already carry medals, locks and previews in their baked
                    // textures. The overlay follows the scroll with an x shift of 175 × mapsPosX
                    // and a y shift that depends on the row. Its scale shrinks by up to 20%, and
                    // only the lock, overview and type preview use it.
                    float posX = 0f;
                    float posY = 0f;
                    float scale = 1;

                    if (resetMapsList)
                    {
                        posX = 250 * mapsPosX*0.7f;
                        if ((i % 3) == 0)
                            posY = 30 * (Math.Abs(mapsPosX * 0.8f));
                        else if ((i % 3) == 1)
                            posY = 10 * (Math.Abs(mapsPosX * 0.8f));
                        else if ((i % 3) == 2)
                            posY = -10 * (Math.Abs(mapsPosX * 0.8f));
                        scale = 1 - (Math.Abs(mapsPosX * 0.2f));
                    }

                    // The medal badge is drawn 30 pixels square at x 677. In the 3D layout its x
                    // depends only on the scroll shift, because the selected tile stays in place.
                    Rectangle medalRectangle = new Rectangle((int)(677 + 250 * (i / 3) - mapsPosX + posX), (int)(150 + 130 * (i % 3) + posY) + menuScrollPosY, 30, 30);

                    if(resetMapsList)
                        medalRectangle.X = (int)(677 + posX);

                    Texture2D textureHiglight = null;
                    if (medal == 1)
                        textureHiglight = goldMedal;
                    if (medal == 2)
                        textureHiglight = silverMedal;
                    if (medal == 3)
                        textureHiglight = bronzeMedal;

                    if (textureHiglight != null)
                        DrawingManager.DrawOnHudLayer(new DrawRequest(textureHiglight, new Vector2(medalRectangle.X, medalRectangle.Y), true, 0, new Vector2((float)medalRectangle.Width / (float)textureHiglight.Width, (float)medalRectangle.Height / (float)textureHiglight.Height), color2), 1, DrawingBlendingType.AlphaBlend);

                    // This is the same lock rule as in the miniatures and the start check; a
                    // locked map shows only the lock image.
                    if (mapList.Maps[i].MedalsRequired > medalSum)
                    {
                        pos2 = new Vector2(490 + 250 * (i / 3) - mapsPosX, 185 + 130 * (i % 3) + menuScrollPosY);
                        if(resetMapsList)
                        {
                            pos2.X = 490f + posX;
                            pos2.Y += (int)posY;
                        }

                        DrawingManager.DrawOnHudLayer(lockedMap, new Rectangle((int)pos2.X, (int)pos2.Y, (int)(80 * scale), (int)(81 * scale)), color2, 1);
                    }
                    else
                    {
                        if (mapList.Maps[i].OverviewTexture != null)
                        {
                            Rectangle miniatureRectangle = new Rectangle(590 + 250 * (i / 3) - (int)mapsPosX, 185 + 130 * (i % 3) + menuScrollPosY, 90, 80);

                            if (resetMapsList)
                            {
                                miniatureRectangle.X = (int)(590 + posX);
                                miniatureRectangle.Y += (int)posY;
                            }

                            DrawingManager.DrawOnHudLayer(new DrawRequest(mapList.Maps[i].OverviewTexture, new Vector2(miniatureRectangle.X, miniatureRectangle.Y), true, 0, new Vector2((float)miniatureRectangle.Width / (float)mapList.Maps[i].OverviewTexture.Width, (float)miniatureRectangle.Height / (float)mapList.Maps[i].OverviewTexture.Height) * scale, color2), 1, DrawingBlendingType.AlphaBlend);
                        }

                        pos2 = new Vector2(490 + 250 * (i / 3) - mapsPosX, 185 + 130 * (i % 3) + menuScrollPosY);

                        if (resetMapsList)
                        {
                            pos2.X = 490f + posX;
                            pos2.Y += (int)posY;
                        }

                        // The type preview is scaled to 80 × 81 pixels whatever the texture size.
                        Texture2D iconMapType = mapTextures.GetEntry(mapList.Maps[i].MapType).Preview;

                        if (iconMapType != null)
                            DrawingManager.DrawOnHudLayer(new DrawRequest(iconMapType, pos2, true, 0, new Vector2(80f / iconMapType.Width, 81f / iconMapType.Height) * scale, color2), 1, DrawingBlendingType.AlphaBlend);

                        // The trial icon is placed 115 pixels right of the preview, as on the
                        // baked tiles.
                        if (GameProgress.isTrialMode && mapList.Maps[i].MedalsRequired > GameProgress.maxPlayers)
                        {
                            pos2.X += 115f;

                            DrawingManager.DrawOnHudLayer(new DrawRequest(trialIcon, pos2, true, 0, new Vector2(0.4f) * scale, color2), 1, DrawingBlendingType.AlphaBlend);
                        }
                    }
                }
            }

            if (listFade < 1)
            {
                // The detail panel exists while listFade < 1. It dims the screen by up to 80% and
                // slides in from 1200 pixels above as listFade approaches 0. The offset is
                // listFade² × −1200, so at listFade 0.5 it is −300.
                int posX = (int)(Math.Pow((double)listFade, 2) * -1200);

                GetScreenManager().FadeScreen((1 - listFade) * 0.8f, 1);

                Vector2 mapPosition = GetScreenManager().GetFont().MeasureString(mapList.SelectedMap.PrintName) * textScale;
                // Title and description are centred in a 150-pixel column by halving the width
                // left over after measuring the scaled text.
                Vector2 mapPos = new Vector2((int)windowSize.X / 2 - 253 + (150f - mapPosition.X) / 2, (int)windowSize.Y / 2 - 150 + posX);
                Vector2 mapDescPos = GetScreenManager().GetFont().MeasureString(mapList.SelectedMap.Description) * descTextScale;
                Vector2 mapDescPos2 = new Vector2((int)windowSize.X / 2 - 253 + (150f - mapDescPos.X) / 2, (int)(windowSize.Y / 2 - 150) + (mapPosition.Y + 4) + posX);

                DrawingManager.DrawOnHudLayer(backgroundContainer, new Vector2((windowSize.X - backgroundContainer.Width) / 2f, menuScrollPosY + posX + (windowSize.Y - backgroundContainer.Height) / 2f), color, 1);

                // A locked map shows only the large lock image. The title, description, records
                // and medal are drawn only for unlocked maps.
                if (mapList.SelectedMap.MedalsRequired > medalSum)
                {
                    pos2 = new Vector2((int)windowSize.X / 2 - 260, (int)windowSize.Y / 2 - 30 + posX);

                    int adder = 0;

                    DrawingManager.DrawOnHudLayer(lockedMap, new Rectangle((int)pos2.X + (40 * adder), (int)pos2.Y, 168, 172 + menuScrollPosY), color, 1);
                }
                else
                {
                    if (mapList.SelectedMap.OverviewTexture != null)
                    {
                        DrawingManager.DrawOnHudLayer(mapList.SelectedMap.OverviewTexture, new Rectangle((int)windowSize.X / 2 - 70, (int)(windowSize.Y - backgroundContainer.Height) / 2 + 40 + posX, 340, 305), color, 1);
                    }

                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), mapList.SelectedMap.PrintName, mapPos, color, 0, Vector2.Zero, textScale, SpriteEffects.None, 0f, 1);
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), mapList.SelectedMap.Description, mapDescPos2, color, 0, Vector2.Zero, descTextScale, SpriteEffects.None, 0f, 1);

                    // Race maps show the best time as minutes, seconds and milliseconds; every
                    // other type shows the best score. Nothing is shown if the map has no
                    // statistics entry.
                    if (mapList.SelectedMap.MapType == MapTypes.RACE || mapList.SelectedMap.MapType == MapTypes.LAPRACE)
                    {
                        if (mapStats.ContainsKey(mapList.SelectedMap.Name))
                            DrawingManager.DrawOnHudLayer(
                                GetScreenManager().GetFont(), LocalizedStrings.LocalizedText037 + NumberText.ToPaddedText(mapStats[mapList.SelectedMap.Name].getBestTime().Minutes) + StringDecoder.GetString(279174268) + NumberText.ToPaddedText(mapStats[mapList.SelectedMap.Name].getBestTime().Seconds) + StringDecoder.GetString(279174268) + NumberText.ToPaddedText(mapStats[mapList.SelectedMap.Name].getBestTime().Milliseconds), 
                                new Vector2((windowSize.X - backgroundContainer.Width) / 2f + 250f, menuScrollPosY + posX + (windowSize.Y - backgroundContainer.Height) / 2f + 50f), 
                                color, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
                    }
                    else if (mapStats.ContainsKey(mapList.SelectedMap.Name))
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText036 + NumberText.ToCachedText(mapStats[mapList.SelectedMap.Name].BestScore), 
                            new Vector2((windowSize.X - backgroundContainer.Width) / 2f + 250f, menuScrollPosY + posX + (windowSize.Y - backgroundContainer.Height) / 2f + 50f),
                            color, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);

                    pos2 = new Vector2((int)windowSize.X / 2 - 260, (int)windowSize.Y / 2 - 30 + posX);
                
                    int adder = 0;
                    string nameIcon = "";
                    // The type preview and its label come from the texture cache; the label is
                    // centred under the image.
                    MapTextureCache.MapTextureEntry icon = mapTextures.GetEntry(mapList.SelectedMap.MapType);
                    nameIcon = icon.Label;

                    DrawingManager.DrawOnHudLayer(icon.Preview, new Rectangle((int)pos2.X + (40 * adder), (int)pos2.Y, 168, 172), color, 1);

                    pos2 = new Vector2((int)windowSize.X / 2 - 177, (int)windowSize.Y / 2 + 145 + posX);
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), nameIcon, pos2, color, 0, GetScreenManager().GetFont().MeasureString(nameIcon) * 0.5f, 0.4f, SpriteEffects.None, 0f, 1);

                    if (GameProgress.isTrialMode && mapList.SelectedMap.MedalsRequired > GameProgress.maxPlayers)
                    {
                        pos2.Y -= 240f;
                        pos2.X += 200f;

                        DrawingManager.DrawOnHudLayer(new DrawRequest(trialIcon, pos2, true, 0, Vector2.One, color), 1, DrawingBlendingType.AlphaBlend);
                    }

                    int medal = 0;
                    if (mapStats.ContainsKey(mapList.SelectedMap.Name))
                        medal = mapStats[mapList.SelectedMap.Name].Medal;

                    // The medal badge in the panel is 60 pixels square, at a fixed x of 865.
                    Rectangle medalRectangle = new Rectangle(865, 190 + posX, 60, 60);
                    if (medal == 1)
                        DrawingManager.DrawOnHudLayer(goldMedal, medalRectangle, color, 1);
                    if (medal == 2)
                        DrawingManager.DrawOnHudLayer(silverMedal, medalRectangle, color, 1);
                    if (medal == 3)
                        DrawingManager.DrawOnHudLayer(bronzeMedal, medalRectangle, color, 1);
                }

            }

            // The button legend is hidden in Kiosk mode. It draws four icon-and-label pairs, each
            // position stepped by fixed amounts from the previous one.
            if (GameProgress.difficulty != GameProgress.GameDifficulty.Kiosk)
            {
                DrawingManager.DrawOnHudLayer(settingsContainer, pos, color, 1);
                pos.X += 69;
                pos.Y += 19;

                DrawingManager.DrawOnHudLayer(GetScreenManager().iconTexture, pos, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
                pos.X += 46;
                pos.Y -= 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText014(), pos, new Color(0, 0, 0) * GetTransitionAlpha(), 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

                pos.X += 143;
                pos.Y += 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, pos, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
                pos.X += 46;
                pos.Y -= 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText025, pos, new Color(0, 0, 0) * GetTransitionAlpha(), 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

                pos.X += 191;
                pos.Y += 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().panelTexture, pos, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
                pos.X += 46;
                pos.Y -= 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText048, pos, new Color(0, 0, 0) * GetTransitionAlpha(), 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

                pos.X += 228;
                pos.Y += 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().buttonTexture, pos, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
                pos.X += 46;
                pos.Y -= 3;

                DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText033, pos, new Color(0, 0, 0) * GetTransitionAlpha(), 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);
            }

            // With the cards closed, the highlight follows the active mode, so the header below
            // shows that mode's name and statistics.
            if (!settingsOpened)
                currentLevel = (int)gameType;

            // Settings
            if (quickplayPhase < 1 && currentLevel < hudText.Length)
            {
                // The header sits above the grid and fades out as the cards come in. The four-slot
                // mode has no statistics line because the text arrays stop at index 1.
                Vector2 quickplayPhasePosition = new Vector2(420, 40 + menuScrollPosY);

                float scale2 = 1f;

                DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), hudText[currentLevel], quickplayPhasePosition, color * (GetTransitionAlpha() * (1 - quickplayPhase)), 0, Vector2.Zero, 0.65f * scale2, SpriteEffects.None, 0f, 1);
                if (currentLevel < bestScoreText.Length)
                {
                    quickplayPhasePosition.Y += 35 * scale2;
                    quickplayPhasePosition.X -= 5;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), bestScoreText[currentLevel], quickplayPhasePosition, color * (GetTransitionAlpha() * (1 - quickplayPhase)), 0, Vector2.Zero, 0.55f * scale2, SpriteEffects.None, 0f, 1);

                    quickplayPhasePosition.Y += 30 * scale2;
                    quickplayPhasePosition.X -= 8;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), goldMedalText[currentLevel], quickplayPhasePosition, new Color(255, 215, 0) * (GetTransitionAlpha() * (1 - quickplayPhase)), 0, Vector2.Zero, 0.45f * scale2, SpriteEffects.None, 0f, 1);
                    quickplayPhasePosition.X += 90;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), silverMedalText[currentLevel], quickplayPhasePosition, new Color(192, 192, 192) * (GetTransitionAlpha() * (1 - quickplayPhase)), 0, Vector2.Zero, 0.45f * scale2, SpriteEffects.None, 0f, 1);
                    quickplayPhasePosition.X += 90;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), bronzeMedalText[currentLevel], quickplayPhasePosition, new Color(165, 42, 42) * (GetTransitionAlpha() * (1 - quickplayPhase)), 0, Vector2.Zero, 0.45f * scale2, SpriteEffects.None, 0f, 1);
                }
            }

            if (quickplayPhase > 0)
            {
                // The cards dim the screen by up to 80% as they fade in.
                GetScreenManager().FadeScreen(0.8f * quickplayPhase, 1);

                // The arrows fade at 2 per second. The left arrow shows while a card lies before
                // the highlight, and the right arrow while one lies after it.
                if (currentLevel > 0)
                    itemsButtonAnim[0] = Math.Min(itemsButtonAnim[0] + elapsedTime * 2, 1);
                else
                    itemsButtonAnim[0] = Math.Max(itemsButtonAnim[0] - elapsedTime * 2, 0);

                if (currentLevel < hudText.Length - 1)
                    itemsButtonAnim[1] = Math.Min(itemsButtonAnim[1] + elapsedTime * 2, 1);
                else
                    itemsButtonAnim[1] = Math.Max(itemsButtonAnim[1] - elapsedTime * 2, 0);

                DrawingManager.DrawOnHudLayer(arrowButton, new Vector2(240, 360), null, new Color(1f, 1f, 1f) * (quickplayPhase * itemsButtonAnim[0]), 0, new Vector2(arrowButton.Width * 0.5f, arrowButton.Height * 0.5f), 1, SpriteEffects.None, 0, 1);
                DrawingManager.DrawOnHudLayer(arrowButton, new Vector2(1040, 360), null, new Color(1f, 1f, 1f) * (quickplayPhase * itemsButtonAnim[1]), 0, new Vector2(arrowButton.Width * 0.5f, arrowButton.Height * 0.5f), 1, SpriteEffects.FlipHorizontally, 0, 1);

                // The cards sit 250 pixels apart starting at x 390, and rise into place from 300 ×
                // alpha below y 360 during the slide.
                Vector2 quickplayPhasePos = new Vector2(390, 360 + alpha * 300);
                Vector2 pos2ySum = Vector2.Zero;

                for (int i = 0; i < hudText.Length; i++)
                {
                    pos2ySum.Y = quickplayPhasePos.Y;
                    pos2ySum.X = quickplayPhasePos.X + (250 * i);

                    float scale = 0.8f + (hoverAnim[i] * 0.2f);

                    // hoverAnim moves 4 per second, so a newly selected card reaches full size in
                    // a quarter of a second, and the previous one shrinks back at the same rate.
                    if (i == currentLevel)
                        hoverAnim[i] = Math.Min(hoverAnim[i] + elapsedTime * 4, 1);
                    else
                        hoverAnim[i] = Math.Max(hoverAnim[i] - elapsedTime * 4, 0);

                    DrawingManager.DrawOnHudLayer(modeCard, pos2ySum, null, color * quickplayPhase, 0, new Vector2(modeCard.Width * 0.5f, modeCard.Height * 0.5f), scale, SpriteEffects.None, 0, 1);
                    pos2ySum.Y -= 130 * scale;
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), hudText[i], pos2ySum, color * quickplayPhase, 0, GetScreenManager().GetFont().MeasureString(hudText[i]) * 0.5f, 0.65f * scale, SpriteEffects.None, 0, 1);
                    pos2ySum.Y += 50 * scale;
                    // Description and gamer icon are drawn as one centred pair: their origins are
                    // shifted in opposite directions by the icon width plus 10 pixels.
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), hudDescriptions[i], pos2ySum, color * quickplayPhase, 0, GetScreenManager().GetFont().MeasureString(hudDescriptions[i]) * 0.5f + new Vector2(gamerIcon.Width * 0.5f + 10, 0), 0.55f * scale, SpriteEffects.None, 0, 1);
                    DrawingManager.DrawOnHudLayer(gamerIcon, pos2ySum, null, color * quickplayPhase, 0, new Vector2((gamerIcon.Width - GetScreenManager().GetFont().MeasureString(hudDescriptions[i]).X) * 0.5f - 10, gamerIcon.Height * 0.5f), scale, SpriteEffects.None, 0, 1);

                    if (i < bestScoreText.Length)
                    {
                        pos2ySum.Y = quickplayPhasePos.Y - 0 * scale;
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), bestScoreText[i], pos2ySum, color * quickplayPhase, 0, GetScreenManager().GetFont().MeasureString(bestScoreText[i]) * 0.5f, 0.55f * scale, SpriteEffects.None, 0, 1);
                        pos2ySum.Y += 50 * scale;
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), goldMedalText[i], pos2ySum, new Color(255, 215, 0) * (GetTransitionAlpha() * quickplayPhase), 0, GetScreenManager().GetFont().MeasureString(silverMedalText[i]) * 0.5f, 0.45f * scale, SpriteEffects.None, 0, 1);
                        pos2ySum.Y += 30 * scale;
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), silverMedalText[i], pos2ySum, new Color(192, 192, 192) * (GetTransitionAlpha() * quickplayPhase), 0, GetScreenManager().GetFont().MeasureString(silverMedalText[i]) * 0.5f, 0.45f * scale, SpriteEffects.None, 0, 1);
                        pos2ySum.Y += 30 * scale;
                        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), bronzeMedalText[i], pos2ySum, new Color(165, 42, 42) * (GetTransitionAlpha() * quickplayPhase), 0, GetScreenManager().GetFont().MeasureString(silverMedalText[i]) * 0.5f, 0.45f * scale, SpriteEffects.None, 0, 1);
                    }

                    if (i == currentLevel)
                    {
                        // The glow is placed near the top edge of the selected card and fades with
                        // its hover value.
                        pos2ySum.Y = quickplayPhasePos.Y - (modeCard.Height * 0.5f) * scale + (glowButton.Height * scale * 0.4f);
                        DrawingManager.DrawOnHudLayer(glowButton, pos2ySum, null, color * (quickplayPhase * hoverAnim[i]), 0, new Vector2(glowButton.Width * 0.5f, glowButton.Height * 0.5f), scale, SpriteEffects.None, 0, 1);
                    }
                }
            }

            if (firstMenuFocus)
            {
                // The join prompt box is centred 160 pixels below the middle of the screen, with a
                // near-opaque black background.
                Rectangle rectangle = new Rectangle((int)((windowSize.X - (modeCard.Width - 50)) / 2f), (int)(menuScrollPosY + (windowSize.Y - modeCard.Height) / 2f) + 160, modeCard.Width - 50, 180);

                DrawingManager.DrawFilledRectangle(1, rectangle, Color.Black * 0.9f, true, DrawingBlendingType.AlphaBlend);

                DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText040 + StringDecoder.GetString(279181937), new Vector2(rectangle.X + 10, rectangle.Y + 20), color, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0, 1);

                // The sign-in label was rendered in PreRender and is placed here. The primary
                // player's picture shows if one loaded; otherwise the player's name is drawn.
                signInBox.DrawOnHud(new Vector2(rectangle.X + 10, rectangle.Y + 70), GetTransitionAlpha(), 1);
                
                if (players[0].Texture != null)
                    DrawingManager.DrawOnHudLayer(players[0].Texture, new Rectangle(rectangle.X + 90, rectangle.Y + 20, 30, 30), color, 1);
                else
                    DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), players[0].Label(), new Vector2(rectangle.X + 90, rectangle.Y + 15), color, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0, 1);
            }
        }

        /// <summary>
        /// Handles a session ending from the network, with the same cleanup order as lmf_OnEnd:
        /// exit first so the handlers are detached, then dispose the lobby manager and the session.
        /// </summary>
        void session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            if (!IsExiting())
                ExitScreen();

            if (lobbyManager != null)
            {
                lobbyManager.Dispose();
                lobbyManager = null;
            }

            if (session != null && !session.IsDisposed)
            {
                session.Dispose();
                session = null;
            }
        }

        public override void ExitScreen()
        {
            // Handlers are detached only on the first exit while the session is alive, which is
            // why callers invoke this before disposing the session. The lobby manager is disposed
            // on every call that finds it.
            if (!IsExiting() && session != null && !session.IsDisposed)
            {
                SignedInGamer.SignedIn -= OnSignedIn;
                session.GamerJoined -= OnGamerJoined;
                session.GameStarted -= OnGameStart;
                session.SessionEnded -= OnNetworkSessionEnded;
                session.GamerLeft -= new EventHandler<GamerLeftEventArgs>(session_GamerLeft);
            }

            if (lobbyManager != null)
            {
                lobbyManager.Dispose();
                lobbyManager = null;
            }

            base.ExitScreen();
        }

        void session_GameStarted(object sender, GameStartedEventArgs e)
        {
            // Only the host responds to a game start, by sending a position snapshot through the
            // lobby manager.
            if (session != null && !session.IsDisposed && session.IsHost && lobbyManager != null)
                lobbyManager.SendPositionSnapshot();
        }

        void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
        }

        /// <summary>
        /// Turns the slot of the departed gamer, found by Shade equal to the gamer's Id, into an AI
        /// slot. It then broadcasts the full lobby state so every machine sees the same slots.
        /// </summary>
        void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (lobbyManager != null)
            {
                PacketWriter packet = new PacketWriter();

                for (int i = 0; i < lobbyManager.GamerSlots.Count; i++)
                    if (lobbyManager.GamerSlots[i].Shade == e.Gamer.Id)
                    {
                        lobbyManager.GamerSlots[i].IsActive = true;
                        lobbyManager.GamerSlots[i].Shade = (byte)0;
                        lobbyManager.GamerSlots[i].Rank = 0;
                        lobbyManager.GamerSlots[i].IsLeader = false;
                        lobbyManager.GamerSlots[i].IsConnected = false;

                        if (options[1].SettingValue != 4 && lobbyManager.GamerSlots[i].Avatar != null)
                            lobbyManager.GamerSlots[i].Avatar.NeedsNewAvatar = true;

                        // The slot is renamed with a generated name when config entry 1 is not 4,
                        // or when it is slot index 0 and its label contains a marker string and is
                        // 8 or 9 characters long. Because && binds tighter than ||, the last three
                        // tests form one group.
                        if (GameHost.Config[1].SettingValue != 4 || lobbyManager.GamerSlots[i].Index == 0 && lobbyManager.GamerSlots[i].Label().Contains(StringDecoder.GetString(279167792)) && (lobbyManager.GamerSlots[i].Label().Length == 8 || lobbyManager.GamerSlots[i].Label().Length == 9))
                        {
                            lobbyManager.GamerSlots[i].Label(AiController.GenerateRandomName());
                            lobbyManager.GamerSlots[i].RenderLabel(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont());
                        }

                        lobbyManager.GamerSlots[i].Texture = botIcon;
                        // AllPlayersReady is recomputed: it is false while any human slot's
                        // character has not finished. A local gamer leaving also resets IdleTicks.
                        lobbyManager.AllPlayersReady = true;
                        for (int j = 0; j < lobbyManager.GetMatch().players.Length; j++)
                            if (lobbyManager.GetMatch().players[j] != null && !lobbyManager.GetMatch().players[j].Character().GetIsFinished() && !lobbyManager.GetMatch().players[j].IsActive)
                                lobbyManager.AllPlayersReady = false;

                        if (e.Gamer.IsLocal)
                            lobbyManager.IdleTicks = 0;
                    }

                // Sends message type 2 followed by the full state, reliably and in order, through
                // the first local gamer. This is sent even when no slot matched the departed
                // gamer.
                packet.Write(2);
                lobbyManager.WriteFullState(packet);
                session.LocalGamers[0].SendData(packet, SendDataOptions.ReliableInOrder);
            }
        }

        void Gamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // A sign-in while the join prompt is open flags that pad, so HandleInput treats it as
            // pressing A. Both flags are true in that case, because card 1 opens the prompt
            // without closing the cards.
            if (settingsOpened && firstMenuFocus)
                leftButtonPressed[(int)e.Gamer.PlayerIndex] = true;
        }
    }

}
