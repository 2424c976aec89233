/*
 * Runs a match on screen for the local players. LoadContent loads the art and calls
 * SetupViewports, which splits the screen by controller, binds each viewport to one player's ship
 * camera and lays out the HUD. Update advances the match every frame and, on every third frame,
 * refreshes music, weapon bars, flag prompts and the race standings in racePositions. HandleInput
 * opens pause and disconnect menus, links teammates, handles mid-game joins with a team choice,
 * and runs the host's X score filler. PreRender redraws the minimap and HUDs into render targets
 * on timers, and Draw composites the world with those cached textures.
 */
using System;
using System.Collections.Generic;
using Abronium;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

/// <summary>
/// Each instance owns one match's viewports, camera bindings and HUD caches, while the status and
/// hint IconTexts are static and shared with any later instance.
/// </summary>
public sealed class GameplayScreen : GameScreen, IDisposable
{
    /// <summary>
    /// The match state that every update, input and draw path reads; the quit, session-end and
    /// sign-out paths dispose it and set it to null, which is why most methods test it before use.
    /// </summary>
    private GameSession gameSession;
    /// <summary>
    /// One entry per viewport, filled by SetupViewports from each player's Character(). An entry
    /// stays null when that player has no character or no local gamer exists, and the array gets
    /// four entries when no player qualified.
    /// </summary>
    private PlayerShip[] ships;
    /// <summary>
    /// Parallel to ships: entry k wraps the character in ships[k], is animated in Update's
    /// throttled pass and is drawn in Draw.
    /// </summary>
    private WeaponHudBar[] weaponBars;
    /// <summary>
    /// Built only for team matches on FB or CTF maps; on every other map it stays null, and Update
    /// and Draw skip it.
    /// </summary>
    private TeamScoreHud teamScoreHud;
    /// <summary>
    /// For each viewport, the players index whose ship it shows; Draw and SetupViewports use it as
    /// the slot in DrawingManager.Cameras.
    /// </summary>
    private int[] cameraIndices;
    /// <summary>
    /// Null unless Config[0].SettingValue differs from 4; DrawHudContent shows it to the host after
    /// the round ends, and PreRender renders it only when present.
    /// </summary>
    private IconText startPrompt;
    /// <summary>
    /// Top-left corner that centres startPrompt horizontally with its centre at height / 1.2,
    /// computed once in LoadContent.
    /// </summary>
    private Vector2 startPromptPosition;

    /// <summary>
    /// Status labels shown to a player, picked by the ship's status
    /// </summary>
    private static IconText statusLabel1;
    /// <summary>
    /// Like statusLabel1 these are static: only the first LoadContent that finds statusLabel1 null
    /// builds them, so later screens reuse text formatted at that time.
    /// </summary>
    private static IconText statusLabel2;
    private static IconText statusLabel3;
    private static IconText statusLabel4;
    /// <summary>
    /// Drawn by Draw while the host may press X to fill the scores; the same conditions gate that
    /// shortcut in HandleInput.
    /// </summary>
    private static IconText hostHintLabel;
    /// <summary>
    /// Drawn while a signed-in gamer can join mid-game or a local gamer has no Tag yet; its
    /// measured width also decides where a status label moves to.
    /// </summary>
    private static IconText joinHintLabel;
    /// <summary>
    /// Draw resets it to false and sets it when it shows the join hint; DrawViewportHudContent,
    /// called from PreRender, reads the value the most recent Draw left.
    /// </summary>
    private bool joinHintShown;

    /// <summary>
    /// Per-viewport HUD layout in viewport-local pixels, sized to viewports.Length by
    /// SetupViewports and indexed by viewport. A panel whose X exceeds 70 is a right-hand one and
    /// is drawn mirrored.
    /// </summary>
    private Rectangle[] hudPanelRects;
    private Rectangle[] primaryWeaponRects;
    private Rectangle[] secondaryWeaponRects;
    private Vector2[] nameOffsets;
    private Rectangle[] healthBarRects;
    private Rectangle[] boostBarRects;
    private Rectangle[] energyBarRects;
    /// <summary>
    /// Index into gameSession.TeamList of the team a joining gamer will be sent to; the join and
    /// Up/Down code only ever picks teams that are Active and hold an active gamer slot.
    /// </summary>
    private int selectedTeamIndex;
    /// <summary>
    /// Counts Updates between throttled passes: at 0 and 1 it only increments, at 2 the pass runs
    /// and it resets to 0, so the pass runs on every third Update.
    /// </summary>
    private int hudUpdateCounter;
    /// <summary>
    /// Seconds since the round ended; the host's confirm returns to the lobby only once this
    /// exceeds 1 second.
    /// </summary>
    private float roundOverTime;

    /// <summary>
    /// Created only on maps with StarsBackground, one per viewport (four when no player qualified);
    /// Draw moves each one to its ship's position.
    /// </summary>
    private FloodedRenderEngine.SceneItems.Starfield[] starfields;
    /// <summary>
    /// Taken from DrawingManager.EmbeddedFloodedEffects and also installed as the static
    /// PlayerShip.ShockWaveLayer, so ships and this screen share one instance; Update advances it
    /// and Draw post-processes with it while it holds shock waves.
    /// </summary>
    private FloodedRenderEngine.Drawing.FloodedEffects.ShockWaveEffect shockWaveEffect;

    /// <summary>
    /// Contains all Viewports, that are defined to show the players from different cameras
    /// </summary>
    private Viewport[] viewports;
    /// <summary>
    /// The device viewport captured in LoadContent before any split. Layouts, zoom, split lines,
    /// minimap positions and overlay scaling are computed relative to it, and PreRender restores it
    /// after its per-viewport passes.
    /// </summary>
    private Viewport fullViewport;

    /// <summary>
    /// Contains all rectangles, which are used as "virtual splitscreen lines" for better visibility
    /// </summary>
    private Rectangle[] splitLines;

    /// <summary>
    /// Contains the HUD textures
    /// </summary>
    private Texture2D hudPanelTexture;
    private Texture2D energyOverlayTexture;
    private Texture2D energyBarTexture;
    private Texture2D maskTexture;
    private Texture2D boostBarTexture;
    private Texture2D healthBarTexture;
    private Texture2D emptyWeaponTexture;
    /// <summary>
    /// Bar shader used with maskTexture bound to texture slot 1; DrawViewportHudContent sets one
    /// parameter to a fixed 40 and another to the empty fraction of each bar before drawing it.
    /// </summary>
    private Effect barEffect;
    private Texture2D damageOverlayTexture;
    private Texture2D shieldOverlayTexture;
    private Texture2D shieldOverlaySplitTexture;
    private Texture2D racerMarkerTexture;
    private Texture2D cardFrameTexture;
    private Texture2D cardBackgroundTexture;
    private Texture2D raceProgressTexture;
    /// <summary>
    /// DrawStatusOverlay picks among these by the ship's Kills value: 1, 2 and 3 select the first
    /// three, any other value the fourth.
    /// </summary>
    private Texture2D statusTexture1;
    private Texture2D statusTexture2;
    private Texture2D statusTexture3;
    private Texture2D statusTexture4;
    /// <summary>
    /// The two rings are drawn behind status image 1 after the round ends, turning in opposite
    /// directions by ringRotation and faded in by roundOverFade.
    /// </summary>
    private Texture2D roundOverRingInner;
    private Texture2D roundOverRingOuter;

    /// <summary>
    /// Grows by deltaTime every frame after the round ends and is used directly as a rotation in
    /// radians, so the rings turn one radian per second.
    /// </summary>
    private float ringRotation;
    /// <summary>
    /// Rises from 0 to 1 over the first second after the round ends; OnRestartRequested sets it
    /// back to 0.
    /// </summary>
    private float roundOverFade;
    private MusicPlayer musicPlayer;
    /// <summary>
    /// Index into the match's players of whoever opened the pause or disconnect menu, read later by
    /// OnSwapPlayerRequested; -1 means no listed player pressed Start or Escape.
    /// </summary>
    private int pausingPlayerIndex;
    /// <summary>
    /// Once the host presses X this stays true, so HandleInput repeats the score-filling step on
    /// every call until MatchRules.IsRoundOver reports the round finished; it also hides the hints
    /// and blocks the join and team-choice paths.
    /// </summary>
    private bool autoFinish;

    private NetworkSession networkSession;
    /// <summary>
    /// The delegates are kept in fields so ExitScreen can unsubscribe exactly the instances the
    /// constructor added.
    /// </summary>
    private EventHandler<NetworkSessionEndedEventArgs> sessionEndedHandler;
    private EventHandler<GameEndedEventArgs> gameEndedHandler;

    private RenderTarget2D minimapTarget;
    private Texture2D minimapTexture;
    /// <summary>
    /// Seconds until the minimap is redrawn; UpdateMinimap decrements it and redraws once it drops
    /// below zero.
    /// </summary>
    private float minimapTimer;

    private RenderTarget2D hudTarget;
    private Texture2D hudTexture;
    private float hudTimer;

    /// <summary>
    /// Four render targets, one per possible viewport, all sized to the current viewport;
    /// UpdateViewportHud recreates all four when the viewport width changes.
    /// </summary>
    private RenderTarget2D[] viewportTargets;
    /// <summary>
    /// The same objects as viewportTargets once drawn into; a null array or entry means that HUD
    /// was never rendered, which DrawViewportHud treats as nothing to draw.
    /// </summary>
    private Texture2D[] viewportTextures;
    /// <summary>
    /// Total game time read at the start of each viewport HUD redraw; it drives the full-boost
    /// pulse.
    /// </summary>
    private float elapsedTime;

    /// <summary>
    /// Each entry is {laps done, next race point, value, player slot}. The value is finish
    /// milliseconds for ships whose GetIsFinished() is true, otherwise remaining on a 0..8000 scale.
    /// </summary>
    private List<int[]> racePositions = new List<int[]>();
    /// <summary>
    /// Where DrawMapHud places the 200 by 200 minimap, in full-screen pixels; SetupViewports puts
    /// it at a corner, across the centre or in the free quadrant depending on the layout.
    /// </summary>
    private Rectangle minimapRect = Rectangle.Empty;
    /// <summary>
    /// 1 with one viewport and 0.71 with any split; scales the HUD panel, bars, names and the
    /// centred numbers.
    /// </summary>
    private float hudScale = 1.0f;
    /// <summary>
    /// Reused for every packet this screen sends; each send writes its values and then hands the
    /// writer to SendData.
    /// </summary>
    private PacketWriter packetWriter = new PacketWriter();
    /// <summary>
    /// Per DrawTime slot, the whole seconds shown last time, so a change of second can be detected;
    /// the slot must be 0 to 3.
    /// </summary>
    private int[] lastSecondsShown = new int[4];
    /// <summary>
    /// Per DrawTime slot, whether the under-10-second countdown is in its white phase; it flips
    /// once per second while counting down.
    /// </summary>
    private bool[] countdownBlinkOn = new bool[] { true, true, true, true };
    /// <summary>
    /// Per viewport, seconds until its HUD render target may be redrawn.
    /// </summary>
    private float[] viewportTimers = new float[4];

    /// <summary>
    /// Constructor.
    /// </summary>
    public GameplayScreen(NetworkSession session, GameSession gameSession)
    {
        // Both arguments are checked before any field is set or any event is hooked, so a failed
        // construction leaves no handler attached to the session.
        if (session == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279175115));
        }
        if (gameSession == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279175126));
        }

        this.networkSession = session;
        this.gameSession = gameSession;

        // These repeat the field initialisers, giving this screen fresh countdown arrays and zero
        // fade and round-over time.
        this.lastSecondsShown = new int[4];
        this.countdownBlinkOn = new bool[] { true, true, true, true };
        this.roundOverFade = 0f;
        this.roundOverTime = 0f;

        // The music cue comes from the match's map, and the player is given the session's HUD
        // font.
        this.musicPlayer = new MusicPlayer(gameSession.GetMatch().map.MusicCueName, gameSession.GetHudFont());

        // The handlers are stored before subscribing so that ExitScreen can remove the very same
        // delegates.
        this.sessionEndedHandler = new EventHandler<NetworkSessionEndedEventArgs>(this.OnSessionEnded);
        session.SessionEnded += this.sessionEndedHandler;
        this.gameEndedHandler = new EventHandler<GameEndedEventArgs>(this.OnGameEnded);
        session.GameEnded += this.gameEndedHandler;

        // Fading in takes one second and fading out a tenth of a second.
        this.SetTransitionOffTime(TimeSpan.FromSeconds(0.1));
        this.SetTransitionOnTime(TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Orders int arrays ascending by their first element; SetupViewports uses it to sort
    /// {controller index, slot} pairs. Example: {2, 0} sorts after {0, 3}. Equal keys return 0, and
    /// List.Sort is not stable, so such pairs may come out in either order.
    /// </summary>
    private static int CompareByFirst(int[] o1, int[] o2)
    {
        if (o1[0] > o2[0])
            return 1;
        else if (o1[0] < o2[0])
            return -1;
        else return 0;
    }

    /// <summary>
    /// Loads the art and builds the shared labels before laying out the viewports; SetupViewports,
    /// called near the end, needs the textures and fullViewport set here.
    /// </summary>
    public override void LoadContent()
    {
        this.hudPanelTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279175146));
        this.energyOverlayTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279175053));
        this.energyBarTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279175085));
        this.maskTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174987));
        this.boostBarTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279175013));
        this.healthBarTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174919));
        this.barEffect = GetScreenManager().GetContent().Load<Effect>(StringDecoder.GetString(279174952));
        this.emptyWeaponTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174862));
        this.damageOverlayTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174895));
        this.shieldOverlayTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174897));
        this.shieldOverlaySplitTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174802));
        this.racerMarkerTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174734));
        this.cardFrameTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174767));
        this.cardBackgroundTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174772));
        this.raceProgressTexture = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174676));
        this.statusTexture1 = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174711));
        this.statusTexture2 = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174622));
        this.statusTexture3 = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174627));
        this.statusTexture4 = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174537));
        this.roundOverRingInner = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174546));
        this.roundOverRingOuter = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174479));

        MusicPlayer.LoadContent(GetScreenManager().GetContent());
        // Captured before SetupViewports runs so every layout is based on the whole back buffer
        // rather than on a split viewport.
        this.fullViewport = GetScreenManager().GetGraphicsDevice().Viewport;

        // The status and hint labels are static; only the first screen to load builds them and
        // later screens reuse them.
        if (statusLabel1 == null)
        {
            statusLabel1 = new IconText(string.Format(LocalizedStrings.LocalizedText121, StringDecoder.GetString(279174507)), 0.5f, GetScreenManager().GetSpriteBatch());
            statusLabel2 = new IconText(string.Format(LocalizedStrings.LocalizedText118, StringDecoder.GetString(279174507)), 0.5f, GetScreenManager().GetSpriteBatch());
            statusLabel3 = new IconText(string.Format(LocalizedStrings.LocalizedText122, StringDecoder.GetString(279174507)), 0.5f, GetScreenManager().GetSpriteBatch());
            statusLabel4 = new IconText(LocalizedStrings.LocalizedText117, 0.5f, GetScreenManager().GetSpriteBatch());
            hostHintLabel = new IconText(string.Format(LocalizedStrings.LocalizedText123, StringDecoder.GetString(279174499)), 0.6f, GetScreenManager().GetSpriteBatch());
            joinHintLabel = new IconText(string.Format(LocalizedStrings.LocalizedText120, StringDecoder.GetString(279174523)), 0.5f, GetScreenManager().GetSpriteBatch());
        }

        // startPrompt exists only when this setting differs from 4; every user of it tests it for
        // null.
        if (GameHost.Config[0].SettingValue != 4)
        {
            startPrompt = new IconText(string.Format(LocalizedStrings.LocalizedText119, StringDecoder.GetString(279174523)), 0.8f, GetScreenManager().GetSpriteBatch());
            // Centres the prompt horizontally and puts its centre at height / 1.2. Example: a
            // 1280x720 screen and a 300x40 prompt give X = 640 - 150 = 490 and Y = 600 - 20 = 580.
            this.startPromptPosition = new Vector2(
                this.fullViewport.Width / 2 - (float)Math.Floor(startPrompt.GetSize().X / 2f),
                this.fullViewport.Height / 1.2f - (float)Math.Floor(startPrompt.GetSize().Y / 2f));
        }

        // Only team maps of type FB or CTF get the team score HUD.
        if (GameSession.Match.map.TeamMatch)
        {
            if (GameSession.Match.map.MapType == AbroniumData.MapTypes.FB || GameSession.Match.map.MapType == AbroniumData.MapTypes.CTF)
            {
                teamScoreHud = new TeamScoreHud();
                teamScoreHud.LoadContent(GetScreenManager().GetContent(), GetScreenManager());
            }
        }

        // Reads the widths and heights of hudPanelTexture, healthBarTexture, boostBarTexture and
        // energyBarTexture, so it must follow the loads above.
        SetupViewports();

        GC.Collect();

        base.LoadContent();
    }

    /// <summary>
    /// Unloads each starfield, drops this screen's texture references, then unloads the shared
    /// MusicPlayer content and this screen's player before the base class unloads.
    /// </summary>
    public override void UnloadContent()
    {
        if (this.starfields != null)
        {
            for (int i = 0; i < this.starfields.Length; i++)
            {
                if (this.starfields[i] != null)
                    this.starfields[i].UnloadContent();
            }
        }

        this.hudPanelTexture = null;
        this.energyOverlayTexture = null;
        this.energyBarTexture = null;
        this.boostBarTexture = null;
        this.healthBarTexture = null;
        this.emptyWeaponTexture = null;
        this.racerMarkerTexture = null;
        this.cardFrameTexture = null;
        this.cardBackgroundTexture = null;
        this.raceProgressTexture = null;
        this.statusTexture1 = null;
        this.statusTexture2 = null;
        this.statusTexture3 = null;
        this.statusTexture4 = null;
        this.roundOverRingInner = null;
        this.roundOverRingOuter = null;
        this.damageOverlayTexture = null;
        this.shieldOverlayTexture = null;
        this.shieldOverlaySplitTexture = null;

        MusicPlayer.UnloadContent();
        this.musicPlayer.Unload();
        base.UnloadContent();
    }

    /// <summary>
    /// Updates the player cameras and splits the screen between the local players
    /// </summary>
    private void SetupViewports()
    {
        PlayerProfile[] players = gameSession.GetMatch().players;
        List<int[]> order = new List<int[]>();

        // First pass: players that are not IsActive but are IsLeader, stored as {controller index,
        // slot} pairs; the controller index later fixes which viewport each one gets.
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null && !players[i].IsActive && players[i].IsLeader)
            {
                order.Add(new int[] { (int)players[i].Player, i });
            }
        }
        // When no player passes that test, every present player is taken instead, and its slot
        // number doubles as the sort key.
        if (order.Count == 0)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null)
                {
                    order.Add(new int[] { i, i });
                }
            }
        }
        // Sorting by controller index gives viewport 0 to the lowest controller. Example: slot 0
        // on controller Two and slot 2 on controller One give [{0, 2}, {1, 0}], so viewport 0
        // follows slot 2.
        order.Sort(new Comparison<int[]>(CompareByFirst));
        if (gameSession.GetMatch().map.StarsBackground)
        {
            // One starfield per viewport; the ternary gives four when order is empty, as ships and
            // weaponBars do below.
            this.starfields = new FloodedRenderEngine.SceneItems.Starfield[order.Count == 0 ? 4 : order.Count];
        }
        // viewports, cameraIndices and the HUD rectangle arrays get exactly order.Count entries,
        // which may be zero.
        this.viewports = new Viewport[order.Count];

        this.hudPanelRects = new Rectangle[order.Count];
        this.primaryWeaponRects = new Rectangle[order.Count];
        this.secondaryWeaponRects = new Rectangle[order.Count];
        this.nameOffsets = new Vector2[order.Count];
        this.healthBarRects = new Rectangle[order.Count];
        this.boostBarRects = new Rectangle[order.Count];
        this.energyBarRects = new Rectangle[order.Count];

        this.ships = new PlayerShip[order.Count == 0 ? 4 : order.Count];
        this.cameraIndices = new int[order.Count];
        this.weaponBars = new WeaponHudBar[order.Count == 0 ? 4 : order.Count];

        // usedCam advances for every entry, even when no ship is attached, so viewport k always
        // lines up with order[k] and may hold a null ship.
        int usedCam = 0;
        for (int i = 0; i < order.Count; i++)
        {
            // A ship is attached only while at least one local gamer exists and the player has a
            // Character().
            if (this.ships[usedCam] == null && this.networkSession.LocalGamers.Count > 0)
            {
                PlayerProfile player = players[order[i][1]];
                if (player.Character() != null)
                {
                    this.ships[usedCam] = player.Character();
                    this.cameraIndices[usedCam] = order[i][1];
                    this.weaponBars[usedCam] = new WeaponHudBar(player.Character());
                }
            }
            usedCam++;
        }
        // More than two viewports take GameProgress.timeLimit as frames per second, fewer take
        // frameLimit. TimeSpan counts 10,000,000 ticks per second, so a limit of 60 gives 166,666
        // ticks, about 16.7 ms per frame. ExitScreen restores frameLimit.
        if (usedCam > 2)
        {
            GetScreenManager().GetGame().TargetElapsedTime = new TimeSpan(10000000L / GameProgress.timeLimit);
        }
        else
        {
            GetScreenManager().GetGame().TargetElapsedTime = new TimeSpan(10000000L / GameProgress.frameLimit);
        }

        if (this.starfields != null && gameSession.GetMatch().map.StarsBackground)
        {
            for (int i = 0; i < this.starfields.Length; i++)
            {
                // Each starfield gets 256 divided by the starfield count, e.g. 128 for two
                // viewports or 64 for four, and is put on layer 10.
                this.starfields[i] = new FloodedRenderEngine.SceneItems.Starfield(Vector2.Zero, 256 / this.starfields.Length);
                this.starfields[i].Layer = 10;
            }
            for (int i = 0; i < this.starfields.Length; i++)
            {
                // Every starfield loads its own cloud effect and cloud, star and nebula materials
                // through the content manager.
                this.starfields[i].CloudEffect = GetScreenManager().GetContent().Load<Effect>(StringDecoder.GetString(279174515));
                this.starfields[i].CloudMaterial = new FloodedRenderEngine.Material(StringDecoder.GetString(279174420), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174435)), (FloodedRenderEngine.AssetScope)2);
                this.starfields[i].StarMaterial = new FloodedRenderEngine.Material(StringDecoder.GetString(279174339), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174356)), (FloodedRenderEngine.AssetScope)2);
                this.starfields[i].NebulaMaterial = new FloodedRenderEngine.Material(StringDecoder.GetString(279174386), GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279174272)), (FloodedRenderEngine.AssetScope)2);
            }
        }

        // Rebuilt with the same filter and fallback as order but keeping only the sort keys; after
        // sorting, order2[k] is the controller index of viewport k and its count selects the
        // layout.
        List<int> order2 = new List<int>();
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null && !players[i].IsActive && players[i].IsLeader)
            {
                order2.Add((int)players[i].Player);
            }
        }
        if (order2.Count == 0)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null)
                {
                    order2.Add(i);
                }
            }
        }
        order2.Sort();

        // Counts other than 1 to 4 match no case, leaving viewports at their default values and
        // minimapRect unchanged.
        switch (order2.Count)
        {
            case 1:
                {
                    this.viewports[0] = GetScreenManager().GetGraphicsDevice().Viewport;
                    // Single view: the whole screen, with the minimap 260 px from the right and
                    // 240 px from the bottom. Example: 1280x720 gives a minimap at (1020, 480).
                    this.minimapRect = new Rectangle(this.viewports[0].Width - 260, this.viewports[0].Height - 240, 200, 200);
                    break;
                }

            case 2:
                {
                    // Two views: left and right halves; viewport 1 copies viewport 0 and moves to
                    // X = width / 2. The minimap straddles the centre line, e.g. at (545, 265) on
                    // 1280x720.
                    this.viewports[0] = GetScreenManager().GetGraphicsDevice().Viewport;
                    this.viewports[0].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                    this.viewports[1] = this.viewports[0];
                    this.viewports[1].X = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                    this.minimapRect = new Rectangle(this.fullViewport.Width / 2 - 95, this.fullViewport.Height / 2 - 95, 200, 200);
                    break;
                }

            case 3:
                {
                    // Three views: each viewport goes to the quadrant of its controller index (0
                    // top-left, 1 top-right, 2 bottom-left, 3 bottom-right) and the minimap fills
                    // the quadrant no controller uses. Traces: {0,1,2} puts the minimap
                    // bottom-right, {0,1,3} bottom-left, {0,2,3} top-right and {1,2,3} top-left.
                    this.minimapRect = Rectangle.Empty;

                    // order2[0] is 1 only when controller 0 is absent, so viewport 0 takes the
                    // top-right and the minimap the free top-left.
                    if (order2[0] == 1)
                    {
                        this.viewports[0] = GetScreenManager().GetGraphicsDevice().Viewport;
                        this.viewports[0].Y = 0;
                        this.viewports[0].X = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[0].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[0].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                        // Subtracting 95 from the quadrant centre places the 200 px square around
                        // it, e.g. (225, 85) for the top-left quadrant of 1280x720.
                        this.minimapRect = new Rectangle((int)(this.fullViewport.Width * 0.25f - 95f), (int)(this.fullViewport.Height * 0.25f - 95f), 200, 200);
                    }
                    else
                    {
                        this.viewports[0] = GetScreenManager().GetGraphicsDevice().Viewport;
                        this.viewports[0].X = 0;
                        this.viewports[0].Y = 0;
                        this.viewports[0].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[0].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    }
                    // order2[1] is 2 when controller 1 is absent, sending viewport 1 to the
                    // bottom-left; the minimap then takes the top-right unless already placed.
                    if (order2[1] == 2)
                    {
                        this.viewports[1] = GetScreenManager().GetGraphicsDevice().Viewport;
                        this.viewports[1].X = 0;
                        this.viewports[1].Y = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                        this.viewports[1].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[1].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                        if (this.minimapRect == Rectangle.Empty)
                        {
                            this.minimapRect = new Rectangle((int)(this.fullViewport.Width * 0.75f - 95f), (int)(this.fullViewport.Height * 0.25f - 95f), 200, 200);
                        }
                    }
                    else
                    {
                        this.viewports[1] = GetScreenManager().GetGraphicsDevice().Viewport;
                        this.viewports[1].Y = 0;
                        this.viewports[1].X = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[1].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[1].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    }
                    // order2[2] is 3 when controller 2 is absent, sending viewport 2 to the
                    // bottom-right; otherwise it takes the bottom-left and the minimap is set to
                    // the bottom-right.
                    if (order2[2] == 3)
                    {
                        this.viewports[2] = GetScreenManager().GetGraphicsDevice().Viewport;
                        this.viewports[2].Y = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                        this.viewports[2].X = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[2].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[2].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;

                        if (this.minimapRect == Rectangle.Empty)
                        {
                            this.minimapRect = new Rectangle((int)(this.fullViewport.Width * 0.25f - 95f), (int)(this.fullViewport.Height * 0.75f - 95f), 200, 200);
                        }
                    }
                    else
                    {
                        this.viewports[2] = GetScreenManager().GetGraphicsDevice().Viewport;
                        this.viewports[2].X = 0;
                        this.viewports[2].Y = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                        this.viewports[2].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                        this.viewports[2].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                        this.minimapRect = new Rectangle((int)(this.fullViewport.Width * 0.75f - 95f), (int)(this.fullViewport.Height * 0.75f - 95f), 200, 200);
                    }

                    break;
                }
            case 4:
                {
                    // Four views in quadrants: viewport 1 copies 0 and moves right, 2 copies 0 and
                    // moves down, 3 copies 1 and moves down, so all are width/2 by height/2, e.g.
                    // 640x360 on 1280x720; the minimap straddles the screen centre.
                    this.viewports[0] = GetScreenManager().GetGraphicsDevice().Viewport;
                    this.viewports[0].X = 0;
                    this.viewports[0].Y = 0;
                    this.viewports[0].Width = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                    this.viewports[0].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    this.viewports[1] = this.viewports[0];
                    this.viewports[1].X = GetScreenManager().GetGraphicsDevice().Viewport.Width / 2;
                    this.viewports[1].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    this.viewports[2] = this.viewports[0];
                    this.viewports[2].Y = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    this.viewports[2].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    this.viewports[3] = this.viewports[1];
                    this.viewports[3].Y = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    this.viewports[3].Height = GetScreenManager().GetGraphicsDevice().Viewport.Height / 2;
                    this.minimapRect = new Rectangle(this.fullViewport.Width / 2 - 95, this.fullViewport.Height / 2 - 95, 200, 200);
                    break;
                }
        }
        if (this.viewports.Length > 0)
        {
            // EmbeddedFloodedEffects[3] is cast to the shock-wave type and shared through the
            // static PlayerShip.ShockWaveLayer.
            this.shockWaveEffect = (FloodedRenderEngine.Drawing.FloodedEffects.ShockWaveEffect)FloodedRenderEngine.Drawing.DrawingManager.EmbeddedFloodedEffects[3];
            PlayerShip.ShockWaveLayer = this.shockWaveEffect;
            for (int i = 0; i < this.ships.Length; i++)
            {
                if (this.ships[i] == null)
                {
                    continue;
                }
                // Every ship's floating texts and particle emitter are sized to viewport 0, which
                // in each layout above has the same size as the other viewports.
                this.ships[i].FloatingTexts = new FloatingTextManager(gameSession.GetHudFont(), new Vector2(this.viewports[0].Width, this.viewports[0].Height));
                this.ships[i].Behavior = new ParticleEmitter(new Vector2(this.viewports[0].Width, this.viewports[0].Height));
            }
        }

        for (int k = 0; k < this.hudPanelRects.Length; k++)
        {
            // The slot and name layout depends on the view count: one view uses full scale and
            // larger weapon slots, any split uses 0.71 with smaller slots and offsets; hudScale is
            // overwritten with the same value each pass.
            if (order2.Count == 1)
            {
                this.hudScale = 1f;
                this.primaryWeaponRects[k] = new Rectangle(132, 90, 53, 53);
                this.secondaryWeaponRects[k] = new Rectangle(93, 174, 45, 45);
                this.nameOffsets[k] = new Vector2(210f, 75f);
            }
            else
            {
                this.hudScale = 0.71f;
                this.primaryWeaponRects[k] = new Rectangle(106, 67, 40, 40);
                this.secondaryWeaponRects[k] = new Rectangle(78, 126, 35, 35);
                this.nameOffsets[k] = new Vector2(155f, 57f);
            }
            // Panels start 44 px from the left and 13 px from the top of their viewport, sized by
            // the panel texture at hudScale.
            this.hudPanelRects[k] = new Rectangle(44, 13, (int)(this.hudPanelTexture.Width * this.hudScale), (int)(this.hudPanelTexture.Height * this.hudScale));
            // Viewports not on the left edge get the panel moved to the right: X = width - (scaled
            // panel width + 44). Example: a 400 px panel at 0.71 is 284 px, so in a 640 px
            // viewport X = 312, the primary slot X = 640 - 236 = 404 and the secondary X = 640 -
            // 203 = 437.
            if (this.viewports[k].X > 0)
            {
                this.hudPanelRects[k].X = this.viewports[k].Width - ((int)(this.hudPanelTexture.Width * this.hudScale) + 44);
                this.primaryWeaponRects[k].X = this.viewports[k].Width - ((int)(this.hudPanelTexture.Width * this.hudScale) - 48);
                this.secondaryWeaponRects[k].X = this.viewports[k].Width - ((int)(this.hudPanelTexture.Width * this.hudScale) - 81);
                this.nameOffsets[k].X = this.viewports[k].X - 155;
            }
            // The three bars share the panel's top-left corner and are sized from their own
            // textures at hudScale, so each is drawn over the panel area from the same origin.
            this.healthBarRects[k] = new Rectangle(this.hudPanelRects[k].X, this.hudPanelRects[k].Y, (int)(this.healthBarTexture.Width * this.hudScale), (int)(this.healthBarTexture.Height * this.hudScale));
            this.boostBarRects[k] = new Rectangle(this.hudPanelRects[k].X, this.hudPanelRects[k].Y, (int)(this.boostBarTexture.Width * this.hudScale), (int)(this.boostBarTexture.Height * this.hudScale));
            this.energyBarRects[k] = new Rectangle(this.hudPanelRects[k].X, this.hudPanelRects[k].Y, (int)(this.energyBarTexture.Width * this.hudScale), (int)(this.energyBarTexture.Height * this.hudScale));
        }

        // Split lines are 4 px black bars; (width - 4) / 2 gives X = 638 on a 1280 px screen. Two
        // views need only the vertical bar, three or four add the horizontal one, and a single
        // view has none.
        if (this.viewports.Length == 2)
        {
            this.splitLines = new Rectangle[]
            {
                //Make sure it is exactly in the middle of the screen
                new Rectangle((this.fullViewport.Width - 4) / 2, 0, 4, this.fullViewport.Height)
            };
        }
        else if (this.viewports.Length > 2)
        {
            this.splitLines = new Rectangle[]
            {
                //Make sure it is exactly in the middle of the screen
                new Rectangle((this.fullViewport.Width - 4) / 2, 0, 4, this.fullViewport.Height),

                //Make sure it is exactly in the middle of the screen
                new Rectangle(0, (this.fullViewport.Height - 4) / 2, this.fullViewport.Width, 4),
            };
        }
        else
        {
            this.splitLines = null;
        }

        if (this.viewports.Length > 0)
        {
            // Every player slot's camera is first disabled and unbound and every character loses
            // its viewport index, so a slot that no longer owns a viewport after a re-layout is
            // not drawn into an old one.
            for (int m = 0; m < players.Length; m++)
            {
                if (FloodedRenderEngine.Drawing.DrawingManager.Cameras[m] != null)
                {
                    FloodedRenderEngine.Drawing.DrawingManager.Cameras[m].Enabled = false;
                    FloodedRenderEngine.Drawing.DrawingManager.Cameras[m].ViewPortIndex = -1;
                }

                if (players[m] != null && players[m].Character() != null)
                {
                    players[m].Character().ObjectViewPortIndex = -1;
                }
            }

            for (int l = 0; l < this.ships.Length; l++)
            {
                if (this.ships[l] == null)
                {
                    continue;
                }
                this.ships[l].GetCamera().ViewPortPosition = new Point(this.viewports[l].X, this.viewports[l].Y);
                this.ships[l].GetCamera().ViewPortSize = new Point(this.viewports[l].Width, this.viewports[l].Height);
                // Zoom scales with the viewport's share of screen width times the map's ZoomLevel,
                // then by 1.5 for three or four views or 1.7 for two. Example: two views give 0.5
                // * 1.7 = 0.85 of ZoomLevel, four give 0.5 * 1.5 = 0.75, one gives exactly
                // ZoomLevel.
                this.ships[l].GetCamera().ZoomTarget = new Vector2((float)this.viewports[l].Width / (float)this.fullViewport.Width * gameSession.GetMatch().map.ZoomLevel);
                this.ships[l].GetCamera().ViewPortIndex = l;
                this.ships[l].ObjectViewPortIndex = l;
                if (this.viewports.Length > 2)
                {
                    this.ships[l].GetCamera().ZoomTarget *= 1.5f;
                }
                else if (this.viewports.Length > 1)
                {
                    this.ships[l].GetCamera().ZoomTarget *= 1.7f;
                }
                // BaseZoom records the final zoom; the camera is then enabled and stored at the
                // player's slot in DrawingManager.Cameras, where cameraIndices finds it again.
                this.ships[l].GetCamera().BaseZoom = this.ships[l].GetCamera().ZoomTarget;
                this.ships[l].GetCamera().Enabled = true;
                FloodedRenderEngine.Drawing.DrawingManager.Cameras[this.cameraIndices[l]] = this.ships[l].GetCamera();
            }
        }

        // Not ready while any present player that is not IsActive() still has GetIsFinished() false on its
        // Character().
        this.gameSession.AllPlayersReady = true;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null && players[i].Character() != null && !players[i].Character().GetIsFinished() && !players[i].IsActive)
            {
                this.gameSession.AllPlayersReady = false;
            }
        }

        // IdleTicks keeps the local gamer count at layout time; HandleInput calls SetupViewports
        // again whenever LocalGamers.Count differs from it, for example after a mid-game join.
        this.gameSession.IdleTicks = this.networkSession.LocalGamers.Count;
    }

    public override void Update(float deltaTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        base.Update(deltaTime, otherScreenHasFocus, coveredByOtherScreen);

        // The quit and session-end handlers null these fields; after that the screen only exits.
        if (this.networkSession == null || this.gameSession == null)
        {
            if (!this.IsExiting())
            {
                this.ExitScreen();
            }
            base.Update(deltaTime, otherScreenHasFocus, coveredByOtherScreen);
            return;
        }

        // While a menu covers the screen the match keeps running only when remote gamers are
        // present (AllGamers outnumber LocalGamers); a purely local game stands still. Returning
        // here also skips ClearInput.
        if (otherScreenHasFocus || coveredByOtherScreen)
        {
            if (this.networkSession.AllGamers.Count > this.networkSession.LocalGamers.Count)
            {
                this.gameSession.UpdateMatch(deltaTime, false);
            }
            return;
        }

        // After a lobby return the screen exits and drops the session, so later Updates take the
        // null path above.
        if (this.gameSession.IsLobbyReturn())
        {
            if (!this.IsExiting())
            {
                this.ExitScreen();
            }
            this.networkSession = null;
            base.Update(deltaTime, otherScreenHasFocus, coveredByOtherScreen);
            return;
        }
        // The static match clock startTicks advances while the round runs and either the countdown
        // is exactly 0 or starterGamerId is above 0; the card timers and the X shortcut read it.
        if (!this.gameSession.IsRoundOver())
        {
            if (this.gameSession.CountdownTimer == 0f || this.gameSession.starterGamerId > 0)
                AbroniumData.Map.startTicks = AbroniumData.Map.startTicks.Add(TimeSpan.FromSeconds(deltaTime));
        }
        // On round end a pending music resume gives way to the main-menu cue, ships with Kills of
        // 1 are marked dirty so UpdateViewportHud keeps redrawing their HUD for the rings, and the
        // ring rotation and fade advance.
        if (this.gameSession.IsRoundOver())
        {
            if (this.musicPlayer.shouldResume)
            {
                this.musicPlayer.CancelResume();
                ScoreboardScreen.Music = SoundManager.GetCue2(EventCategory.Music_MainMenu, StringDecoder.GetString(279174333));
                ScoreboardScreen.Music.Play();
            }
            this.roundOverTime += deltaTime;
            for (int i = 0; i < this.ships.Length; i++)
            {
                if (this.ships[i] != null && this.ships[i].Kills == 1)
                {
                    this.ships[i].IsDirty = true;
                }
            }
            this.ringRotation += deltaTime;
            this.roundOverFade = Math.Min(1f, this.roundOverFade + deltaTime);
        }

        // The match advances on every uncovered frame, including after the round is over.
        this.gameSession.UpdateMatch(deltaTime, false);
        if (this.shockWaveEffect != null)
        {
            this.shockWaveEffect.Update(deltaTime);
        }
        if (this.teamScoreHud != null)
        {
            this.teamScoreHud.Update(deltaTime);
        }

        var match = this.gameSession.GetMatch();
        // Throttled pass, every third Update, with deltaTime doubled for the music and weapon-bar
        // animation.
        if (this.hudUpdateCounter >= 2)
        {
            this.musicPlayer.Update(deltaTime * 2f);
            for (int i = 0; i < this.ships.Length; i++)
            {
                if (this.weaponBars[i] != null)
                {
                    this.weaponBars[i].Animate(deltaTime * 2f);
                }
                // CTF prompts per enemy flag: a ship within 200 units of a loose flag gets an
                // emitter burst and floating text 1, and a ship whose rope-gun magnet holds that
                // flag gets floating text 2. A flag counts as loose when neither this ship's
                // magnet nor its owner's magnet is attached to it.
                if (this.ships[i] != null && !this.ships[i].IsDisabled && match.map.MapType == AbroniumData.MapTypes.CTF)
                {
                    for (int j = 0; j < this.gameSession.ObjectiveObjects.Length; j++)
                    {
                        // Only the first object of each objective row is treated as a flag here.
                        CTFFlag flag = (CTFFlag)this.gameSession.ObjectiveObjects[j][0].Powerup;
                        if (!this.ships[i].IsDying && !this.ships[i].IsDisabled && flag != null && flag.GetTeam().TeamNr != this.ships[i].GameContext.TeamNr)
                        {
                            if (flag.IsInitialized)
                            {
                                if (this.ships[i].GetRopeGun().GetMagnet() == null || this.ships[i].GetRopeGun().GetMagnet().GetAttached() == null || !flag.IsInitialized || flag != this.ships[i].GetRopeGun().GetMagnet().GetAttached())
                                {
                                    WorldMapObject flagObject = flag;
                                    if (flagObject.GetOwner() == null || flagObject.GetOwner().GetRopeGun().GetMagnet() == null || flagObject.GetOwner().GetRopeGun().GetMagnet().GetAttached() != flag)
                                    {
                                        if (Vector2.Distance(this.ships[i].Position, flag.Position) < 200f)
                                        {
                                            this.ships[i].Behavior.Emit((OuterBody)0);
                                            this.ships[i].FloatingTexts.AddDefault((OuterFixture)1);
                                            continue;
                                        }
                                    }
                                }
                            }
                            if (this.ships[i].GetRopeGun().GetMagnet() != null && this.ships[i].GetRopeGun().GetMagnet().GetAttached() != null && flag == this.ships[i].GetRopeGun().GetMagnet().GetAttached())
                            {
                                this.ships[i].FloatingTexts.AddDefault((OuterFixture)2);
                            }
                        }
                    }
                }
            }
            // Race standings are rebuilt from scratch on each throttled pass, and AllPlayersReady
            // is recomputed alongside.
            if (match.map.MapType == AbroniumData.MapTypes.RACE || match.map.MapType == AbroniumData.MapTypes.LAPRACE)
            {
                this.racePositions.Clear();
                this.gameSession.AllPlayersReady = true;
                for (int i = 0; i < match.players.Length; i++)
                {
                    if (match.players[i] != null)
                    {
                        PlayerShip ship = match.players[i].Character();
                        AbroniumData.RACEPoint point = match.map.GetNextRacePoint(ship.NextRacePoint);
                        // A ship inside a race point's radius takes that point's number as its
                        // NextRacePoint; the point numbered RACEPoints.Count - 2 also sets
                        // IsHidden, which the lap-progress cases below read.
                        if (point != null && Vector2.Distance(ship.Position, point.MapPosition) < point.Size)
                        {
                            ship.NextRacePoint = point.Nr;
                            if (point.Nr == match.map.RACEPoints.Count - 2)
                            {
                                ship.IsHidden = true;
                            }
                        }
                        // Any non-IsActive player still racing keeps AllPlayersReady false, which
                        // withholds the host's X shortcut and its hint.
                        if (!ship.GetIsFinished() && !match.players[i].IsActive)
                        {
                            this.gameSession.AllPlayersReady = false;
                        }
                        if (ship.GetIsFinished())
                        {
                            // Ships whose GetIsFinished() is true store their finish time in milliseconds
                            // where the others store remaining. RACEPositionComparer orders the
                            // list from these fields.
                            this.racePositions.Add(new int[] { ship.LapTimes.Count, ship.NextRacePoint, (int)ship.FinishTime.TotalMilliseconds, i });
                        }
                        else
                        {
                            AbroniumData.RACEPoint nextPoint = match.map.GetNextRacePoint(ship.NextRacePoint);
                            float distance = Vector2.Distance(ship.Position, nextPoint.MapPosition);
                            // Progress is the distance covered over the whole race, lap length
                            // times the score goal (at least one lap). Example: lap 1000, goal 3,
                            // one lap done, next point 400 along the lap and 100 away gives (1000
                            // + 300) / 3000 = 0.433, and remaining = 8000 - 3466 = 4534.
                            float totalLength = match.map.TotalLapLength * Math.Max(1, MatchRules.GetScoreGoal());
                            float progress = 0f;
                            // In a LAPRACE, a next point with LengthToThisPoint 0 reached from a
                            // non-zero NextRacePoint is measured as the lap's end, so the distance
                            // is taken off TotalLapLength instead.
                            if (match.map.MapType == AbroniumData.MapTypes.LAPRACE && nextPoint.LengthToThisPoint == 0f && ship.NextRacePoint != 0)
                            {
                                progress = (ship.LapTimes.Count * match.map.TotalLapLength + (match.map.TotalLapLength - distance)) / totalLength;
                            }
                            else if (match.map.MapType == AbroniumData.MapTypes.LAPRACE && ship.IsHidden && ship.NextRacePoint == 0)
                            {
                                // A hidden LAPRACE ship whose NextRacePoint is 0 is counted one
                                // lap further along: LapTimes.Count + 1 laps.
                                progress = ((ship.LapTimes.Count + 1) * match.map.TotalLapLength + (nextPoint.LengthToThisPoint - distance)) / totalLength;
                            }
                            else
                            {
                                progress = (ship.LapTimes.Count * match.map.TotalLapLength + (nextPoint.LengthToThisPoint - distance)) / totalLength;
                            }
                            // remaining runs from 8000 at the start to 0 at the finish;
                            // DrawHudContent turns it back into a bar fraction with 1 - remaining
                            // * 0.000125, which is a division by 8000.
                            int remaining = 8000 - (int)(progress * 8000f);
                            this.racePositions.Add(new int[] { ship.LapTimes.Count, ship.NextRacePoint, remaining, i });
                        }
                    }
                }
                // The list is ordered by AbroniumData.Map.RACEPositionComparer over these four
                // fields.
                this.racePositions.Sort(new Comparison<int[]>(AbroniumData.Map.RACEPositionComparer));
            }
            else
            {
                // Other modes count as ready once every non-IsActive player's character is
                // finished.
                this.gameSession.AllPlayersReady = true;
                for (int i = 0; i < match.players.Length; i++)
                {
                    if (match.players[i] != null && !match.players[i].Character().GetIsFinished() && !match.players[i].IsActive)
                    {
                        this.gameSession.AllPlayersReady = false;
                    }
                }
            }
            // The audio listener follows the first viewport's ship, so positional sounds are heard
            // from that player's place.
            if (this.ships.Length > 0 && this.ships[0] != null)
            {
                SoundManager.GetListener().Position = new Vector3(this.ships[0].Position, 0f);
                SoundManager.GetListener().Velocity = new Vector3(this.ships[0].Velocity, 0f);
            }
            this.hudUpdateCounter = 0;
        }
        else
        {
            this.hudUpdateCounter++;
        }

        // ClearInput() runs on every character every frame, outside the throttled block.
        for (int i = 0; i < match.players.Length; i++)
        {
            if (match.players[i] != null && match.players[i].Character() != null)
            {
                match.players[i].Character().ClearInput();
            }
        }
    }

    /// <summary>
    /// Works in order: pause or disconnect menus and teammate links, a re-layout if the local gamer
    /// count changed, at most one of the join, team-choice and round-end actions, the camera
    /// director, and the host's X score filler.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        if (input == null)
            throw new ArgumentNullException(StringDecoder.GetString(279174218));

        // Nothing is handled while exiting, without a match, or once a lobby return has been
        // requested.
        if (this.IsExiting() || this.gameSession == null || this.gameSession.IsLobbyReturn())
        {
            return;
        }

        // Pause: the pausing player is the last listed player whose Order equals the configured
        // player index, who is not IsActive, and who newly pressed Start or Escape on their own
        // controller.
        if (input.IsPause() && !this.gameSession.IsRoundOver())
        {
            this.pausingPlayerIndex = -1;

            for (int i = 0; i < this.gameSession.GetMatch().players.Length; i++)
            {
                PlayerProfile player = this.gameSession.GetMatch().players[i];
                if (player != null && !player.IsActive && player.Order == GameHost.Config.GetPlayerIndex())
                {
                    if (input.IsNewButtonPress(Buttons.Start, player.Player) ||
                        input.IsNewKeyPress(Keys.Escape, player.Player))
                    {
                        this.pausingPlayerIndex = i;
                    }
                }
            }
            if (this.pausingPlayerIndex > -1)
            {
                PlayerProfile pausingPlayer = this.gameSession.GetMatch().players[this.pausingPlayerIndex];
                // The menu title includes the player's Label(). Only a player on the Config[4]
                // controller gets OnQuitConfirmed through AddPlayHandler; every pausing player
                // gets continue, restart via AddTutorialHandler, options, swap via AddJoinHandler
                // and character select via AddCreditsHandler.
                MainMenuScreen pauseMenu = new MainMenuScreen(string.Format(LocalizedStrings.LocalizedText181, pausingPlayer.Label()), false);
                if ((int)pausingPlayer.Player == GameHost.Config[4].SettingValue)
                {
                    pauseMenu.AddPlayHandler(new EventHandler<EventArgs>(this.OnQuitConfirmed));
                }
                pauseMenu.AddContinueHandler(new EventHandler<EventArgs>(this.OnPauseClosed));
                pauseMenu.AddTutorialHandler(new EventHandler<EventArgs>(this.OnRestartRequested));
                pauseMenu.AddOptionsHandler(new EventHandler<EventArgs>(this.OnOptionsRequested));
                pauseMenu.AddJoinHandler(new EventHandler<EventArgs>(this.OnSwapPlayerRequested));
                pauseMenu.AddCreditsHandler(new EventHandler<EventArgs>(this.OnCharacterSelectRequested));
                pauseMenu.SetPlayer(pausingPlayer);
                GetScreenManager().AddScreen(pauseMenu);
            }
            else if (input.IsNewButtonPress(Buttons.Start, (PlayerIndex)GameHost.Config[4].SettingValue))
            {
                MainMenuScreen pauseMenu = new MainMenuScreen(string.Format(LocalizedStrings.LocalizedText181,
                    Gamer.SignedInGamers[(PlayerIndex)GameHost.Config[4].SettingValue].Gamertag), false);
                pauseMenu.AddPlayHandler(new EventHandler<EventArgs>(this.OnQuitConfirmed));
                pauseMenu.AddContinueHandler(new EventHandler<EventArgs>(this.OnPauseClosed));
                pauseMenu.AddOptionsHandler(new EventHandler<EventArgs>(this.OnOptionsRequested));
                pauseMenu.AddCreditsHandler(new EventHandler<EventArgs>(this.OnCharacterSelectRequested));
                pauseMenu.SetPlayer((PlayerProfile)null);
                GetScreenManager().AddScreen(pauseMenu);
            }
        }
        else
        {
            // Back on the configured controller during play calls StopMusic.
            if (!this.gameSession.IsRoundOver() && input.IsNewButtonPress(Buttons.Back, (PlayerIndex)GameHost.Config[4].SettingValue))
            {
                //Pause music
                this.musicPlayer.StopMusic();
            }
            // With Config[1] at 3 and fewer than four signed-in gamers, pressing A, B, X or Y on a
            // connected pad with no signed-in gamer opens the one-pane sign-in guide without
            // requiring online profiles.
            if (GameHost.Config[1].SettingValue == 3 && Gamer.SignedInGamers.Count < 4)
            {
                for (int i = 0; i < input.CurrentGamePad.Length; i++)
                {
                    if (input.CurrentGamePad[i].IsConnected)
                    {
                        PlayerIndex playerIndex = (PlayerIndex)i;
                        if (Gamer.SignedInGamers[playerIndex] == null)
                        {
                            if (input.CurrentGamePad[i].IsButtonDown(Buttons.A) || input.CurrentGamePad[i].IsButtonDown(Buttons.B) || input.CurrentGamePad[i].IsButtonDown(Buttons.X) || input.CurrentGamePad[i].IsButtonDown(Buttons.Y))
                            {
                                Guide.ShowSignIn(1, false);
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < this.gameSession.GetMatch().players.Length; i++)
            {
                PlayerProfile[] players = this.gameSession.GetMatch().players;
                if (!this.gameSession.IsRoundOver() && players[i] != null && players[i].Character().IsInitialized && !players[i].Character().IsRespawning && !players[i].IsActive)
                {
                    // Teammate linking runs only in team matches with energies present, hasPowerUp
                    // set and this player's linkCooldown at or below 0. Each teammate sharing the
                    // same GameContext is checked in turn and each check overwrites the charge
                    // direction, so the last teammate in players order decides it.
                    if (this.gameSession.IsTeamMatch() && this.gameSession.GetMatch().energies != null && this.gameSession.GetMatch().energies.Count > 0 && this.gameSession.GetMatch().hasPowerUp && players[i].Character().linkCooldown <= 0f)
                    {
                        for (int j = 0; j < players.Length; j++)
                        {
                            if (players[i] != null && players[j] != null && j != i && players[j].Character().IsInitialized && !players[j].Character().IsRespawning && players[j].Character().GameContext == players[i].Character().GameContext)
                            {
                                PlayerShip ship = players[i].Character();
                                PlayerShip other = players[j].Character();
                                // Within 150 units with both ships free: two running
                                // hitFlashTimers, or an IsActive partner, start a link on both
                                // ships, the larger timer passing false and the other true, e.g.
                                // timers 0.3 and 0.1 make the first ship pass false. Otherwise the
                                // direction is 3 when only this ship's timer runs, 2 when only the
                                // partner's runs, 1 when neither does.
                                if (Vector2.Distance(ship.Position, other.Position) < 150f && !ship.IsDying && !other.IsDying && !ship.IsLinked() && !ship.IsLinking())
                                {
                                    if (ship.hitFlashTimer > 0f)
                                    {
                                        if (other.hitFlashTimer > 0f || players[j].IsActive)
                                        {
                                            if (ship.hitFlashTimer > other.hitFlashTimer)
                                            {
                                                ship.StartLink(other, false);
                                                other.StartLink(ship, true);
                                            }
                                            else
                                            {
                                                ship.StartLink(other, true);
                                                other.StartLink(ship, false);
                                            }
                                            ship.hitFlashTimer = 0f;
                                            other.hitFlashTimer = 0f;
                                        }
                                        else
                                        {
                                            ship.SetChargeDirection(3);
                                        }
                                    }
                                    else if (other.hitFlashTimer > 0f)
                                    {
                                        ship.SetChargeDirection(2);
                                    }
                                    else
                                    {
                                        ship.SetChargeDirection(1);
                                    }
                                }
                                else
                                {
                                    // Out of range or unavailable: the direction is 4 while this
                                    // ship is linking, else 0, and its timer is cleared.
                                    // DrawViewportHudContent shows statusLabel2, 3 or 4 for those
                                    // values, statusLabel1 for other positive values, and nothing
                                    // for 0.
                                    if (ship.IsLinking())
                                    {
                                        ship.SetChargeDirection(4);
                                    }
                                    else
                                    {
                                        ship.SetChargeDirection(0);
                                    }
                                    ship.hitFlashTimer = 0f;
                                }
                            }
                        }
                    }

                    // A leader that is neither IsActive nor IsReady and whose controller is
                    // disconnected opens the disconnect menu and becomes pausingPlayerIndex, so
                    // the menu's swap handler acts on that player.
                    if (players[i] != null && !players[i].IsActive && !players[i].IsReady && players[i].IsLeader && !input.CurrentGamePad[(int)players[i].Player].IsConnected)
                    {
                        this.pausingPlayerIndex = i;
                        MainMenuScreen disconnectMenu = new MainMenuScreen(string.Format(LocalizedStrings.LocalizedText178, players[i].Label()), false);
                        disconnectMenu.AddPlayHandler(new EventHandler<EventArgs>(this.OnQuitConfirmed));
                        disconnectMenu.AddContinueHandler(new EventHandler<EventArgs>(this.OnPauseClosed));
                        disconnectMenu.AddJoinHandler(new EventHandler<EventArgs>(this.OnSwapPlayerRequested));
                        disconnectMenu.AddOptionsHandler(new EventHandler<EventArgs>(this.OnOptionsRequested));
                        disconnectMenu.SetPlayer(players[i]);
                        GetScreenManager().AddScreen(disconnectMenu);
                    }
                }
            }
        }
        // Re-layout when local gamers were added or removed since SetupViewports last stored the
        // count.
        if (this.networkSession.LocalGamers.Count != this.gameSession.IdleTicks)
        {
            this.SetupViewports();
        }
        // From here on only the first matching branch of this chain runs. After more than one
        // second of results the host's confirm returns everyone to the lobby, unless
        // Config[0].SettingValue is 4.
        if (input.IsConfirm() && this.gameSession.IsRoundOver() && this.networkSession.IsHost && this.roundOverTime > 1f)
        {
            if (GameHost.Config[0].SettingValue != 4)
            {
                this.gameSession.SetLobbyReturn(true);
                if (!this.IsExiting())
                {
                    this.ExitScreen();
                }
                this.networkSession = null;
            }
        }
        else if (input.IsNewButtonPress(Buttons.A)
            && this.gameSession.CountdownTimer <= 0f
            && this.gameSession.PlayerLimit == 0
            && !this.gameSession.IsRoundOver()
            && !this.autoFinish
            && this.networkSession.AllowJoinInProgress
            && this.networkSession.MaxGamers > this.networkSession.AllGamers.Count
            && Gamer.SignedInGamers.Count > this.networkSession.LocalGamers.Count
            && GameHost.Config[1].SettingValue != 4
            && GameHost.Config[1].SettingValue != 1)
        {
            #region join mid game
            // Join mid-game: a signed-in gamer who pressed A and is not yet a local gamer is added
            // to the session, and PlayerLimit becomes the new gamer's Id, which the team-choice
            // branches below and Draw's team picker key on.
            for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
            {
                if (input.IsNewButtonPress(Buttons.A, Gamer.SignedInGamers[i].PlayerIndex))
                {
                    bool alreadyJoined = false;
                    for (int j = 0; j < this.networkSession.LocalGamers.Count; j++)
                    {
                        if (this.networkSession.LocalGamers[j].SignedInGamer == Gamer.SignedInGamers[i])
                        {
                            alreadyJoined = true;
                            break;
                        }
                    }
                    if (!alreadyJoined)
                    {
                        try
                        {
                            this.networkSession.AddLocalGamer(Gamer.SignedInGamers[i]);
                            this.networkSession.Update();
                            for (int j = 0; j < this.networkSession.LocalGamers.Count; j++)
                            {
                                if (Gamer.SignedInGamers[i] == this.networkSession.LocalGamers[j].SignedInGamer)
                                    this.gameSession.PlayerLimit = this.networkSession.LocalGamers[j].Id;
                            }

                            // With Config[2] at 0 there is no team choice: a slot from
                            // FindDefaultSlot is sent to the host at once as the values 4 and
                            // slot, reliably and in order, and PlayerLimit returns to 0; when no
                            // slot is found nothing is sent.
                            if (GameHost.Config[2].SettingValue == 0)
                            {
                                int slot = FindDefaultSlot();
                                if (slot >= 0)
                                {
                                    this.packetWriter.Write(4);
                                    this.packetWriter.Write(slot);
                                    ((LocalNetworkGamer)this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit)).SendData(this.packetWriter, SendDataOptions.ReliableInOrder, this.networkSession.Host);
                                }
                                this.gameSession.PlayerLimit = 0;
                            }
                            else
                            {
                                // Otherwise PlayerLimit stays set and a team is preselected. The
                                // outer loop does not stop, so selectedTeamIndex ends on the last
                                // Active team that has an active gamer slot; if teams 0 and 2
                                // qualify it ends on 2.
                                for (int tg = 0; tg < this.gameSession.TeamList.Count; tg++)
                                {
                                    if (this.gameSession.TeamList[tg].Active)
                                    {
                                        for (int j = 0; j < this.gameSession.GamerSlots.Count; j++)
                                        {
                                            if (this.gameSession.GamerSlots[j].IsActive && this.gameSession.GamerSlots[j].Character().GameContext == this.gameSession.TeamList[tg])
                                            {
                                                this.selectedTeamIndex = tg;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
            #endregion
        }
        else if (input.IsNewButtonPress(Buttons.A)
            && !this.gameSession.IsRoundOver()
            && this.gameSession.CountdownTimer <= 0f
            && !this.autoFinish
            && this.gameSession.PlayerLimit == 0
            && GameHost.Config[1].SettingValue != 4
            && GameHost.Config[1].SettingValue != 1)
        {
            #region changeSignedIngamer
            // A local gamer without a Tag who presses A goes through the same slot or team flow as
            // a new joiner; the first such gamer ends the loop.
            for (int j = 0; j < this.networkSession.LocalGamers.Count; j++)
            {
                if (input.IsNewButtonPress(Buttons.A, this.networkSession.LocalGamers[j].SignedInGamer.PlayerIndex) && this.networkSession.LocalGamers[j].Tag == null)
                {
                    this.gameSession.PlayerLimit = this.networkSession.LocalGamers[j].Id;
                    if (GameHost.Config[2].SettingValue == 0)
                    {
                        int slot = FindDefaultSlot();
                        if (slot >= 0)
                        {
                            this.packetWriter.Write(4);
                            this.packetWriter.Write(slot);
                            ((LocalNetworkGamer)this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit)).SendData(this.packetWriter, SendDataOptions.ReliableInOrder, this.networkSession.Host);
                        }
                        this.gameSession.PlayerLimit = 0;
                        break;
                    }
                    for (int tg = 0; tg < this.gameSession.TeamList.Count; tg++)
                    {
                        if (this.gameSession.TeamList[tg].Active)
                        {
                            for (int i = 0; i < this.gameSession.GamerSlots.Count; i++)
                            {
                                if (this.gameSession.GamerSlots[i].IsActive && this.gameSession.GamerSlots[i].Character().GameContext == this.gameSession.TeamList[tg])
                                {
                                    this.selectedTeamIndex = tg;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                }
            }
            #endregion
        }
        else if (input.IsNewButtonPress(Buttons.A) &&
            this.gameSession.CountdownTimer <= 0f &&
            !this.gameSession.IsRoundOver() &&
            !this.autoFinish &&
            this.gameSession.PlayerLimit > 0 &&
            this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit).Tag == null &&
            GameHost.Config[2].SettingValue > 0 &&
            GameHost.Config[1].SettingValue != 1 &&
            GameHost.Config[1].SettingValue != 4)
        {
            // Confirming a team counts only A from the gamer whose Id is PlayerLimit; FindSlot
            // picks a slot on the selected team, the slot is sent to the host, and the choice ends
            // even when no slot was found.
            if (this.selectedTeamIndex < this.gameSession.TeamList.Count
                && this.gameSession.TeamList[this.selectedTeamIndex].Active
                && input.IsNewButtonPress(Buttons.A, ((LocalNetworkGamer)this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit)).SignedInGamer.PlayerIndex))
            {
                int slot = FindSlot(this.selectedTeamIndex);
                if (slot >= 0)
                {
                    this.packetWriter.Write(4);
                    this.packetWriter.Write(slot);
                    ((LocalNetworkGamer)this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit)).SendData(this.packetWriter, SendDataOptions.ReliableInOrder, this.networkSession.Host);
                }
                this.gameSession.PlayerLimit = 0;
            }
        }
        else if (input.IsNewButtonPress(Buttons.B) &&
            !this.gameSession.IsRoundOver() &&
            !this.autoFinish &&
            this.gameSession.PlayerLimit > 0 &&
            this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit).Tag == null &&
            GameHost.Config[2].SettingValue > 0 &&
            GameHost.Config[1].SettingValue != 1 &&
            GameHost.Config[1].SettingValue != 4)
        {
            // B cancels the team choice without sending anything.
            this.gameSession.PlayerLimit = 0;
        }
        else if ((input.IsNewButtonPress(Buttons.LeftThumbstickDown) || input.IsNewButtonPress(Buttons.DPadDown)) &&
            this.gameSession.PlayerLimit > 0 &&
            !this.gameSession.IsRoundOver() &&
            !this.autoFinish &&
            this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit).Tag == null &&
            GameHost.Config[2].SettingValue > 0 &&
            GameHost.Config[1].SettingValue != 1 &&
            GameHost.Config[1].SettingValue != 4 &&
            this.selectedTeamIndex < this.gameSession.TeamList.Count - 1)
        {
            // Down moves to the next team that is Active and has an active gamer slot, skipping
            // others. Example: from team 0, with team 1 inactive and team 2 qualifying, it lands
            // on 2; with none qualifying it stays put.
            for (int i = this.selectedTeamIndex + 1; i < this.gameSession.TeamList.Count; i++)
            {
                bool found = false;
                if (this.gameSession.TeamList[i].Active)
                {
                    for (int j = 0; j < this.gameSession.GamerSlots.Count; j++)
                    {
                        if (this.gameSession.GamerSlots[j].IsActive && this.gameSession.GamerSlots[j].Character().GameContext == this.gameSession.TeamList[i])
                        {
                            this.selectedTeamIndex = i;
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }
        }
        else if ((input.IsNewButtonPress(Buttons.LeftThumbstickUp) || input.IsNewButtonPress(Buttons.DPadUp)) &&
            this.gameSession.PlayerLimit > 0 &&
            !this.gameSession.IsRoundOver() &&
            !this.autoFinish &&
            this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit).Tag == null &&
            GameHost.Config[2].SettingValue > 0 &&
            GameHost.Config[1].SettingValue != 1 &&
            GameHost.Config[1].SettingValue != 4 &&
            this.selectedTeamIndex > 0)
        {
            // Up mirrors Down, searching toward index 0.
            for (int i = this.selectedTeamIndex - 1; i >= 0; i--)
            {
                bool found = false;
                if (this.gameSession.TeamList[i].Active)
                {
                    for (int j = 0; j < this.gameSession.GamerSlots.Count; j++)
                    {
                        if (this.gameSession.GamerSlots[j].IsActive && this.gameSession.GamerSlots[j].Character().GameContext == this.gameSession.TeamList[i])
                        {
                            this.selectedTeamIndex = i;
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }
        }

        // Separate from the chain above: confirm activates the camera director while MapController
        // is enabled, no team choice is pending and every gamer in the session is local.
        if (input.IsConfirm() && MapController.isEnabled && this.gameSession != null && !this.gameSession.IsRoundOver() && !this.gameSession.IsLobbyReturn() && !this.autoFinish && this.gameSession.PlayerLimit == 0
            && this.networkSession.LocalGamers.Count == this.networkSession.AllGamers.Count)
        {
            this.gameSession.GetCameraDirector().Activate();
        }

        // Host-only shortcut once everyone is ready and the countdown is 0. Each call rebuilds the
        // score snapshot, asks MatchRules whether the round is over, and if not applies one random
        // step of progress.
        if (this.gameSession != null && this.gameSession.AllPlayersReady && !this.gameSession.IsRoundOver() && this.gameSession.CountdownTimer == 0f && this.networkSession.IsHost)
        {
            if (input.IsNewButtonPress(Buttons.X) || input.IsNewKeyPress(Keys.X) || this.autoFinish)
            {
                this.autoFinish = true;
                this.gameSession.GetScoreSnapshot().Clear();
                var match = this.gameSession.GetMatch();
                AbroniumData.MapTypes mapType = match.map.MapType;
                // Race and chase snapshots hold {FinishTime ticks, slot} and DM snapshots hold
                // {PendingPoints, slot}; every other mode leaves the snapshot empty.
                if (mapType == AbroniumData.MapTypes.RACE ||
                    mapType == AbroniumData.MapTypes.LAPRACE ||
                    mapType == AbroniumData.MapTypes.CHASE)
                {
                    for (int i = 0; i < match.players.Length; i++)
                    {
                        if (match.players[i] != null && match.players[i].Character() != null)
                        {
                            this.gameSession.GetScoreSnapshot().Add(new long[2] { match.players[i].Character().FinishTime.Ticks, i });
                        }
                    }
                }
                else if (mapType == AbroniumData.MapTypes.DM)
                {
                    for (int i = 0; i < match.players.Length; i++)
                    {
                        if (match.players[i] != null && match.players[i].Character() != null)
                        {
                            this.gameSession.GetScoreSnapshot().Add(new long[2] { match.players[i].Character().PendingPoints, i });
                        }
                    }
                }
                if (!MatchRules.IsRoundOver(this.gameSession.GetScoreSnapshot(), match.players, match.teams, this.gameSession.IsTeamMatch()))
                {
                    if (this.gameSession.IsTeamMatch())
                    {
                        // Random.Next(n) returns 0 to n - 1, so any slot can be drawn; drawing an
                        // empty slot means no progress on this call.
                        int re = AbroniumData.RandomMath.Random.Next(match.players.Length);
                        if (match.players[re] != null)
                        {
                            PlayerShip ship = match.players[re].Character();
                            if (mapType == AbroniumData.MapTypes.CTF)
                            {
                                // CTF: one point for the ship's team, one RoundDeaths and 1000
                                // TargetScore.
                                ship.GameContext.Score += 1;
                                ship.RoundDeaths += 1;
                                ship.TargetScore += 1000;
                            }
                            else if (mapType == AbroniumData.MapTypes.RACE || mapType == AbroniumData.MapTypes.LAPRACE)
                            {
                                // Race: every unfinished player gets a finish time of startTicks
                                // plus 2 to 4 seconds per point left (Random.Next excludes the
                                // upper bound), and the same span is added to their team's Time.
                                for (int ql = 0; ql < match.players.Length; ql++)
                                {
                                    if (match.players[ql] != null && !match.players[ql].Character().GetIsFinished())
                                    {
                                        int pl = 0;
                                        if (mapType == AbroniumData.MapTypes.LAPRACE)
                                        {
                                            pl = Math.Max(0, MatchRules.GetScoreGoal() - match.players[ql].Character().LapTimes.Count - 1) * match.map.RACEPoints.Count;
                                        }
                                        // Points left: the rest of this lap is RACEPoints.Count -
                                        // NextRacePoint - 1, and a LAPRACE adds the whole laps
                                        // beyond the current one. Example: 10 points, goal 3, one
                                        // lap done, NextRacePoint 3 gives 1 * 10 + 6 = 16, so 32
                                        // to 64 seconds.
                                        pl += match.map.RACEPoints.Count - match.players[ql].Character().NextRacePoint - 1;
                                        TimeSpan ks = AbroniumData.Map.startTicks + new TimeSpan((long)AbroniumData.RandomMath.Random.Next(20000000, 40000000) * pl);
                                        match.players[ql].Character().GameContext.Time += ks;
                                        match.players[ql].Character().FinishTime = ks;
                                    }
                                }
                            }
                            else if (mapType == AbroniumData.MapTypes.DM && !ship.GetIsFinished() && ship.PendingPoints < MatchRules.Quota)
                            {
                                // DM: the ship gains a pending point; a second random slot
                                // receives a PendingScore unless it is the same slot, empty or
                                // finished, in which case the ship's RoundKills rises. Reaching
                                // MatchRules.Quota finishes the ship.
                                ship.PendingPoints++;
                                int os = AbroniumData.RandomMath.Random.Next(match.players.Length);
                                if (re == os || match.players[os] == null || match.players[os].Character().GetIsFinished())
                                {
                                    ship.RoundKills++;
                                }
                                else
                                {
                                    match.players[os].Character().PendingScore++;
                                }
                                if (ship.PendingPoints >= MatchRules.Quota)
                                {
                                    ship.SetIsFinished(true);
                                }
                            }
                            else if (mapType == AbroniumData.MapTypes.FB)
                            {
                                ship.GameContext.Score += 1;
                                ship.RoundDeaths += 1;
                                ship.TargetScore += 1000;
                            }
                            else if (mapType == AbroniumData.MapTypes.FETCH)
                            {
                                // FETCH adds one team point, 300 TargetScore and 6 seconds to the
                                // match clock; CHECKPOINTFREE below does the same with 600 and 10
                                // seconds.
                                ship.GameContext.Score += 1;
                                ship.RoundDeaths++;
                                ship.TargetScore += 300;
                                AbroniumData.Map.startTicks += TimeSpan.FromSeconds(6);
                            }
                            else if (mapType == AbroniumData.MapTypes.CHECKPOINTFREE)
                            {
                                ship.GameContext.Score += 1;
                                ship.RoundDeaths++;
                                ship.TargetScore += 600;
                                AbroniumData.Map.startTicks += TimeSpan.FromSeconds(10);
                            }
                            else if (mapType == AbroniumData.MapTypes.RECLAIM || mapType == AbroniumData.MapTypes.CLAIM)
                            {
                                // CLAIM and RECLAIM score only while ScoreCaps[0] is below
                                // ScoreLimits[0], raising the cap each time; the clock gains 6
                                // seconds either way.
                                if (MatchRules.ScoreCaps[0] < MatchRules.ScoreLimits[0])
                                {
                                    ship.GameContext.Score += 1;
                                    ship.RoundDeaths++;
                                    ship.TargetScore += 300;
                                    MatchRules.ScoreCaps[0] += 1;
                                }
                                AbroniumData.Map.startTicks += TimeSpan.FromSeconds(6);
                            }
                            else if (mapType == AbroniumData.MapTypes.CHASE)
                            {
                                // CHASE adds 4 seconds to both the team's Time and the ship's
                                // FinishTime.
                                ship.GameContext.Time += TimeSpan.FromSeconds(4);
                                ship.FinishTime += TimeSpan.FromSeconds(4);
                            }
                        }
                    }
                    else
                    {
                        // Free-for-all variant: the same random pick, without team time or team
                        // score.
                        int rd = AbroniumData.RandomMath.Random.Next(match.players.Length);
                        if (match.players[rd] != null)
                        {
                            PlayerShip ship = match.players[rd].Character();
                            if (mapType == AbroniumData.MapTypes.RACE || mapType == AbroniumData.MapTypes.LAPRACE)
                            {
                                for (int ql = 0; ql < match.players.Length; ql++)
                                {
                                    if (match.players[ql] != null && !match.players[ql].Character().GetIsFinished())
                                    {
                                        int pl = 0;
                                        if (mapType == AbroniumData.MapTypes.LAPRACE)
                                        {
                                            pl = Math.Max(0, MatchRules.GetScoreGoal() - match.players[ql].Character().LapTimes.Count - 1) * match.map.RACEPoints.Count;
                                        }
                                        pl += match.map.RACEPoints.Count - match.players[ql].Character().NextRacePoint - 1;
                                        TimeSpan ks = AbroniumData.Map.startTicks + new TimeSpan((long)AbroniumData.RandomMath.Random.Next(20000000, 40000000) * pl);
                                        // Only FinishTime is set here; there is no team Time to
                                        // add to.
                                        match.players[ql].Character().FinishTime = ks;
                                    }
                                }
                            }
                            else if (mapType == AbroniumData.MapTypes.DM && !ship.GetIsFinished() && ship.PendingPoints < 3)
                            {
                                // DM here adds pending points up to a literal limit of 3, with the
                                // same second roll as the team branch.
                                ship.PendingPoints++;
                                int os = AbroniumData.RandomMath.Random.Next(match.players.Length);
                                if (rd == os || match.players[os] == null || match.players[os].Character().GetIsFinished())
                                {
                                    ship.RoundKills++;
                                }
                                else
                                {
                                    match.players[os].Character().PendingScore++;
                                }
                            }
                            else if (mapType == AbroniumData.MapTypes.CHASE)
                            {
                                ship.FinishTime += TimeSpan.FromSeconds(4);
                            }
                            else if (mapType == AbroniumData.MapTypes.CHECKPOINTFREE)
                            {
                                // CHECKPOINTFREE and, below, CLAIM and RECLAIM change the ship and
                                // the clock as in the team branch but leave team score alone; FB,
                                // CTF and FETCH have no case in this branch.
                                ship.RoundDeaths++;
                                ship.TargetScore += 600;
                                AbroniumData.Map.startTicks += TimeSpan.FromSeconds(10);
                            }
                            else if (mapType == AbroniumData.MapTypes.RECLAIM || mapType == AbroniumData.MapTypes.CLAIM)
                            {
                                if (MatchRules.ScoreCaps[0] < MatchRules.ScoreLimits[0])
                                {
                                    ship.RoundDeaths++;
                                    ship.TargetScore += 300;
                                    MatchRules.ScoreCaps[0] += 1;
                                }
                                AbroniumData.Map.startTicks += TimeSpan.FromSeconds(6);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requests the lobby return, which Update turns into an exit. The match is disposed and
    /// dropped here unless Config[1].SettingValue is 1 or a QuickplayMenuScreen is open, in which
    /// case it is left undisposed.
    /// </summary>
    private void OnQuitConfirmed(object sender, EventArgs e)
    {
        this.gameSession.SetLobbyReturn(true);
        if (GameHost.Config[1].SettingValue != 1 && !GetScreenManager().HasScreenOfType(typeof(QuickplayMenuScreen)))
        {
            this.gameSession.Dispose();
            this.gameSession = null;
        }
    }

    /// <summary>
    /// Closing the pause menu calls StopMusic unless the round is over.
    /// </summary>
    private void OnPauseClosed(object sender, EventArgs e)
    {
        if (!this.gameSession.IsRoundOver())
        {
            this.musicPlayer.StopMusic();
        }
    }

    /// <summary>
    /// The fade is reset first so the next round end fades its rings in from zero again.
    /// </summary>
    private void OnRestartRequested(object sender, EventArgs e)
    {
        this.roundOverFade = 0f;
        this.gameSession.RestartMatch();
    }

    /// <summary>
    /// Opens the volume menu for the configured controller unless one of the four pads is
    /// confirming this frame, in which case the first such pad wins; a confirm on pad index 2 gives
    /// PlayerIndex.Three.
    /// </summary>
    private void OnOptionsRequested(object sender, EventArgs e)
    {
        PlayerIndex playerIndex = (PlayerIndex)GameHost.Config[4].SettingValue;
        for (int i = 0; i < 4; i++)
        {
            if (GetScreenManager().GetInputState().IsConfirm((PlayerIndex)i))
            {
                playerIndex = (PlayerIndex)i;
                break;
            }
        }
        VolumeMenuScreen volumeMenu = new VolumeMenuScreen(playerIndex);
        volumeMenu.SetScreenManager(GetScreenManager());
        GetScreenManager().AddScreen(volumeMenu);
    }

    /// <summary>
    /// Opens character select for the map's GameMode on top of this screen.
    /// </summary>
    private void OnCharacterSelectRequested(object sender, EventArgs e)
    {
        CharacterSelectScreen characterSelect = new CharacterSelectScreen(this.gameSession.GetMatch().map.GameMode);
        characterSelect.SetScreenManager(GetScreenManager());
        GetScreenManager().AddScreen(characterSelect);
    }

    /// <summary>
    /// Acts on pausingPlayerIndex, set when the menu opened. IsActive players are ignored; for
    /// others the value 19 is sent from the local gamer whose Id equals the player's Shade,
    /// reliably and in order, to every gamer in the session.
    /// </summary>
    private void OnSwapPlayerRequested(object sender, EventArgs e)
    {
        PlayerProfile player = this.gameSession.GetMatch().players[this.pausingPlayerIndex];
        if (player.IsActive)
        {
            return;
        }
        this.packetWriter.Write(19);
        ((LocalNetworkGamer)this.networkSession.FindGamerById(player.Shade)).SendData(this.packetWriter, SendDataOptions.ReliableInOrder);
    }

    /// <summary>
    /// Cleanup runs only on the first call while the session is alive: the constructor's handlers
    /// are removed, the frame rate returns to GameProgress.frameLimit, and the match is disposed if
    /// the player is signing out. The base exit runs on every call.
    /// </summary>
    public override void ExitScreen()
    {
        if (!this.IsExiting() && this.networkSession != null && !this.networkSession.IsDisposed)
        {
            this.networkSession.SessionEnded -= this.sessionEndedHandler;
            this.networkSession.GameEnded -= this.gameEndedHandler;
            GetScreenManager().GetGame().TargetElapsedTime = new TimeSpan(10000000L / GameProgress.frameLimit);
            if (GetScreenManager().IsSigningOut() && this.gameSession != null)
            {
                this.gameSession.Dispose();
                this.gameSession = null;
            }
        }
        base.ExitScreen();
    }

    /// <summary>
    /// Composites each viewport's world, shock waves, damage and shield tints, cached HUD, weapon
    /// slots, floating texts and particles, then full-screen overlays, minimap, music text, hints,
    /// the team picker and the transition fade; the HUD images come from textures PreRender fills.
    /// </summary>
    public override void Draw(float deltaTime)
    {
        if (this.networkSession != null && !this.networkSession.IsDisposed && this.gameSession != null)
        {
            int viewIndex = 0;
            // viewIndex and i advance together, so both always name the same viewport.
            for (int i = 0; i < this.ships.Length; i++)
            {
                if (this.gameSession != null && this.ships[viewIndex] != null && !this.IsExiting())
                {
                    Vector2 offset = Vector2.Zero;
                    // offset is the world point at the viewport's top-left when the ship is
                    // centred. Example: a ship at (1000, 500) in a 640x360 viewport gives (680,
                    // 320).
                    offset.X = this.ships[viewIndex].Position.X - this.viewports[viewIndex].Width / 2;
                    offset.Y = this.ships[viewIndex].Position.Y - this.viewports[viewIndex].Height / 2;
                    FloodedRenderEngine.Drawing.DrawingManager.ActiveDrawingCamera = this.cameraIndices[i];
                    FloodedRenderEngine.Drawing.DrawingManager.DrawGPUParticles(5);
                    if (this.gameSession.GetMatch().map.StarsBackground)
                    {
                        // Each viewport has its own starfield, re-centred on its ship and updated
                        // once per frame here.
                        this.starfields[viewIndex].StarFieldPosition = this.ships[viewIndex].Position;
                        this.starfields[viewIndex].Update(deltaTime);
                        this.starfields[viewIndex].Draw(deltaTime);
                    }
                    this.gameSession.DrawWorld(deltaTime, offset, this.viewports[viewIndex], this.ships[viewIndex].GetCamera(), this.cameraIndices[i]);
                    // Shock-wave post-processing runs only while the effect holds at least one
                    // wave.
                    if (this.shockWaveEffect.ShockWaves.Count > 0)
                    {
                        FloodedRenderEngine.Drawing.DrawingManager.ApplyPostProcess(new FloodedRenderEngine.Drawing.PostProcessRequest(this.shockWaveEffect), 3);
                    }
                    // The damage tint grows as GetShield() falls below 80: alpha = 1 - GetShield() * 0.0125, so
                    // 40 gives 0.5 and 0 gives 1. A running FlashAlpha replaces it with black.
                    if (this.ships[viewIndex].GetShield() < 80f || this.ships[viewIndex].FlashAlpha > 0f)
                    {
                        Color color = new Color(1f, 1f, 1f) * (1f - Math.Max(0f, this.ships[viewIndex].GetShield() * 0.0125f));
                        if (this.ships[viewIndex].FlashAlpha > 0f)
                        {
                            color = new Color(0, 0, 0) * this.ships[viewIndex].FlashAlpha;
                        }
                        FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.damageOverlayTexture, Vector2.Zero, true, 0f, new Vector2((float)this.viewports[viewIndex].Width / (float)this.damageOverlayTexture.Width, (float)this.viewports[viewIndex].Height / (float)this.damageOverlayTexture.Height), color), 1, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
                    }
                    // The shield tint uses its split texture at native size in the two-view layout
                    // and is stretched to the viewport otherwise; a 1280x720 overlay in a 640x360
                    // viewport scales by 0.5 on both axes.
                    if (this.ships[viewIndex].ShieldAlpha > 0f)
                    {
                        Color color = new Color(1f, 1f, 1f) * this.ships[viewIndex].ShieldAlpha;
                        if (this.viewports.Length == 2)
                        {
                            FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.shieldOverlaySplitTexture, Vector2.Zero, true, 0f, Vector2.One, color), 1, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
                        }
                        else
                        {
                            FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.shieldOverlayTexture, Vector2.Zero, true, 0f, new Vector2((float)this.viewports[viewIndex].Width / (float)this.shieldOverlayTexture.Width, (float)this.viewports[viewIndex].Height / (float)this.shieldOverlayTexture.Height), color), 1, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
                        }
                    }
                }
                // The cached viewport HUD is hidden while MapController is enabled.
                if (!MapController.isEnabled)
                {
                    this.DrawViewportHud(deltaTime, viewIndex);
                }
                if (this.weaponBars[i] != null)
                {
                    this.weaponBars[i].DrawWeaponSlots(2);
                }
                // Floating texts and particle effects stop drawing once the round is over.
                if (this.ships[i] != null && !this.gameSession.IsRoundOver())
                {
                    if (this.ships[i].FloatingTexts != null)
                    {
                        this.ships[i].FloatingTexts.DrawEntries(deltaTime, GetScreenManager().GetSpriteBatch());
                    }
                    if (this.ships[i].Behavior != null)
                    {
                        this.ships[i].Behavior.Draw(deltaTime, GetScreenManager().GetSpriteBatch());
                    }
                }
                viewIndex++;
            }
            // Switches to camera index 4, the camera PreRender pairs with the full viewport, for
            // the full-screen overlays that follow.
            FloodedRenderEngine.Drawing.DrawingManager.ActiveDrawingCamera = 4;
            this.DrawHudOverlay(deltaTime);
            if (this.teamScoreHud != null)
                this.teamScoreHud.Draw(1);
            if (!MapController.isEnabled && this.viewports.Length > 0)
            {
                this.DrawMapHud(deltaTime, this.minimapRect);
            }
            this.musicPlayer.Draw(GetScreenManager().GetSpriteBatch(), deltaTime);
            this.joinHintShown = false;
            // The host hint matches the conditions of the X shortcut in HandleInput, without the
            // key press.
            if (this.gameSession.AllPlayersReady && !this.autoFinish && !this.gameSession.IsRoundOver() && this.gameSession.CountdownTimer == 0f && this.networkSession.IsHost)
            {
                hostHintLabel.DrawOnHud(new Vector2(150f, (float)(GetScreenManager().GetGraphicsDevice().Viewport.Height - 120)), 1f, 1);
            }
            // The join hint appears under the same session and config conditions as the
            // join-mid-game branch, or otherwise while a local gamer has no Tag and nobody is
            // choosing a team, as in the changeSignedIngamer branch.
            if (!this.gameSession.IsRoundOver() && !this.autoFinish && this.networkSession.AllowJoinInProgress && this.networkSession.MaxGamers > this.networkSession.AllGamers.Count && Gamer.SignedInGamers.Count > this.networkSession.LocalGamers.Count && GameHost.Config[1].SettingValue != 1 && GameHost.Config[1].SettingValue != 4)
            {
                joinHintLabel.DrawOnHud(new Vector2(150f, (float)(GetScreenManager().GetGraphicsDevice().Viewport.Height - 70)), 1f, 1);
                this.joinHintShown = true;
            }
            else if (!this.autoFinish && !this.gameSession.IsRoundOver() && this.gameSession.PlayerLimit == 0 && this.gameSession.CountdownTimer <= 0f && GameHost.Config[1].SettingValue != 1 && GameHost.Config[1].SettingValue != 4)
            {
                for (int j = 0; j < this.networkSession.LocalGamers.Count; j++)
                {
                    if (this.networkSession.LocalGamers[j].Tag == null)
                    {
                        joinHintLabel.DrawOnHud(new Vector2(150f, (float)(GetScreenManager().GetGraphicsDevice().Viewport.Height - 70)), 1f, 1);
                        this.joinHintShown = true;
                        break;
                    }
                }
            }
            // While a gamer is choosing a team, the scoreboard picker is drawn at the active
            // camera's centre. If that gamer has left, the choice is cancelled and Draw returns
            // before the transition fade.
            if (!this.gameSession.IsRoundOver() && !this.autoFinish && this.gameSession.PlayerLimit > 0 && GameHost.Config[2].SettingValue > 0 && GameHost.Config[1].SettingValue != 4)
            {
                LocalNetworkGamer localNetworkGamer = (LocalNetworkGamer)this.networkSession.FindGamerById((byte)this.gameSession.PlayerLimit);
                if (localNetworkGamer == null)
                {
                    this.gameSession.PlayerLimit = 0;
                    return;
                }
                AbroniumData.Teams teams = null;
                PlayerProfile[] slots = null;
                if (GameHost.Config[1].SettingValue != 4)
                {
                    teams = this.gameSession.TeamList;
                    slots = this.gameSession.GamerSlots.ToArray();
                }
                ScoreboardDrawer.DrawScoreboard(GetScreenManager(), 1, FloodedRenderEngine.Drawing.DrawingManager.Cameras[FloodedRenderEngine.Drawing.DrawingManager.ActiveDrawingCamera].ScreenCenter, teams, slots, this.selectedTeamIndex, localNetworkGamer.Gamertag);
            }
        }
        // While the screen state is 0 and the transition is under way, the screen is faded by the
        // inverse of the transition alpha.
        if ((int)GetScreenState() == 0 && GetTransitionPosition() > 0f)
        {
            GetScreenManager().FadeScreen(1f - GetTransitionAlpha(), 1);
        }
    }

    /// <summary>
    /// Draws first, a separator and second at 0.4 scale, centred on position. Example: widths 30, 5
    /// and 40 give 75 in total, so drawing starts 37.5 px left of position.
    /// </summary>
    private void DrawPair(SpriteBatch spriteBatch, Vector2 position, Color color, string first, string second)
    {
        float scale = 0.4f;
        SpriteFont font = GetScreenManager().GetFont();
        float firstWidth = font.MeasureString(first).X * scale;
        float spaceWidth = font.MeasureString(StringDecoder.GetString(279174238)).X * scale;
        float secondWidth = font.MeasureString(second).X * scale;
        float totalWidth = firstWidth + spaceWidth + secondWidth;
        position.X -= totalWidth * 0.5f;
        spriteBatch.DrawString(font, first, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += firstWidth;
        spriteBatch.DrawString(font, StringDecoder.GetString(279174238), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += spaceWidth;
        spriteBatch.DrawString(font, second, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Reserves a fixed 52 px for the time when centring, draws first and the separator, then hands
    /// the pen position to DrawTime with second as its label.
    /// </summary>
    private void DrawPairWithTime(TimeSpan time, int slot, SpriteBatch spriteBatch, Vector2 position, Color color, string first, string second)
    {
        float scale = 0.4f;
        SpriteFont font = GetScreenManager().GetFont();
        float firstWidth = font.MeasureString(first).X * scale;
        float spaceWidth = font.MeasureString(StringDecoder.GetString(279174238)).X * scale;
        float timeWidth = 52f;
        float secondWidth = font.MeasureString(second).X * scale;
        float totalWidth = firstWidth + spaceWidth + timeWidth + secondWidth;
        position.X -= totalWidth * 0.5f;
        spriteBatch.DrawString(font, first, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += firstWidth;
        spriteBatch.DrawString(font, StringDecoder.GetString(279174238), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += spaceWidth;
        this.DrawTime(time, slot, spriteBatch, position, color, second);
    }

    /// <summary>
    /// Draws an optional label and separator followed by the time as minutes, seconds and tenths,
    /// centred on position with a fixed 52 px time width; slot selects the countdown state kept in
    /// lastSecondsShown and countdownBlinkOn.
    /// </summary>
    private void DrawTime(TimeSpan time, int slot, SpriteBatch spriteBatch, Vector2 position, Color color, string label)
    {
        float scale = 0.4f;
        float labelWidth = 0f;
        float spaceWidth = 0f;
        float timeWidth = 52f;
        float totalWidth = 0f;
        SpriteFont font = GetScreenManager().GetFont();

        if (label.Length > 0)
        {
            labelWidth = font.MeasureString(label).X * scale;
            spaceWidth = font.MeasureString(StringDecoder.GetString(279174230)).X * scale;
            totalWidth = labelWidth + spaceWidth + timeWidth;
            position.X -= totalWidth * 0.5f;
            spriteBatch.DrawString(font, label, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            position.X += labelWidth;
            spriteBatch.DrawString(font, StringDecoder.GetString(279174230), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            position.X += spaceWidth;
        }
        else
        {
            totalWidth = labelWidth + spaceWidth + timeWidth;
            position.X -= totalWidth * 0.5f;
        }
        // When the whole second changes to a value below 10 and lower than before, a tick cue
        // plays and the blink phase flips; any other change resets it to white. Counting down, 9
        // is red throughout and 8 is red only on the frame it appears; a rising race clock never
        // blinks.
        if ((int)time.TotalSeconds != this.lastSecondsShown[slot])
        {
            int previousSeconds = this.lastSecondsShown[slot];
            this.lastSecondsShown[slot] = (int)time.TotalSeconds;
            if (this.lastSecondsShown[slot] < 10 && this.lastSecondsShown[slot] < previousSeconds)
            {
                SoundManager.PlayCue2(EventCategory.UI_menu, StringDecoder.GetString(279174254));
                color = Color.Red;
                this.countdownBlinkOn[slot] = !this.countdownBlinkOn[slot];
            }
            else
            {
                this.countdownBlinkOn[slot] = true;
            }
        }
        if (this.lastSecondsShown[slot] < 10 && !this.countdownBlinkOn[slot])
        {
            color = Color.Red;
        }
        // Fixed advances of 14 and 5 px place the digit groups and separators, and Milliseconds /
        // 100 gives tenths from 0 to 9. Example: 83.4 seconds prints minutes 1, seconds 23 and
        // tenths 4.
        spriteBatch.DrawString(font, NumberText.ToPaddedText(time.Minutes), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += 14f;
        spriteBatch.DrawString(font, StringDecoder.GetString(279174268), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += 5f;
        spriteBatch.DrawString(font, NumberText.ToPaddedText(time.Seconds), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += 14f;
        spriteBatch.DrawString(font, StringDecoder.GetString(279174268), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        position.X += 5f;
        spriteBatch.DrawString(font, NumberText.ToPaddedText(time.Milliseconds / 100), position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Renders the shared labels, refreshes the cached minimap and shared HUD, then for each ship
    /// narrows the device viewport to its camera and refreshes its HUD and, when LightAmbience is
    /// below 1, its lightmap; it ends by restoring camera 4 and the full viewport for Draw.
    /// </summary>
    public override void PreRender(float deltaTime)
    {
        SpriteBatch spriteBatch = GetScreenManager().GetSpriteBatch();
        statusLabel1.Render(spriteBatch);
        statusLabel2.Render(spriteBatch);
        statusLabel3.Render(spriteBatch);
        statusLabel4.Render(spriteBatch);
        hostHintLabel.Render(spriteBatch);
        joinHintLabel.Render(spriteBatch);
        if (this.startPrompt != null)
        {
            this.startPrompt.Render(spriteBatch);
        }

        if (this.networkSession != null && !this.networkSession.IsDisposed && this.gameSession != null)
        {
            this.UpdateMinimap(deltaTime);
            this.UpdateHudOverlay(deltaTime);

            for (int i = 0; i < this.ships.Length; i++)
            {
                if (this.gameSession != null && this.ships[i] != null && !this.IsExiting())
                {
                    FloodedRenderEngine.SceneItems.Camera camera = this.ships[i].GetCamera();
                    FloodedRenderEngine.Drawing.DrawingManager.ActiveRenderCamera = camera;
                    // The device viewport is copied, then its position and size are replaced with
                    // the camera's viewport.
                    Viewport viewport = FloodedRenderEngine.Drawing.DrawingManager.GraphicsDevice.Viewport;
                    viewport.X = camera.ViewPortPosition.X;
                    viewport.Y = camera.ViewPortPosition.Y;
                    viewport.Width = camera.ViewPortSize.X;
                    viewport.Height = camera.ViewPortSize.Y;
                    FloodedRenderEngine.Drawing.DrawingManager.GraphicsDevice.Viewport = viewport;
                    this.UpdateViewportHud(deltaTime, viewport, i);
                    if (this.gameSession.GetMatch().map.LightAmbience < 1f)
                    {
                        this.gameSession.GetMatch().map.LightSources.RenderLightmap(this.gameSession.GetMatch().map.ConvexHulls, GetScreenManager().GetSpriteBatch(), this.ships[i].GetCamera(), this.cameraIndices[i]);
                    }
                }
            }
            FloodedRenderEngine.Drawing.DrawingManager.ActiveRenderCamera = FloodedRenderEngine.Drawing.DrawingManager.Cameras[4];
            GetScreenManager().GetGraphicsDevice().Viewport = this.fullViewport;
        }
    }

    /// <summary>
    /// Re-renders the minimap into its own render target at most every 0.05 s, or 0.07 s when the
    /// game runs slowly, and at once when there is no texture yet or the target lost its content;
    /// at 0.05 s that is about 20 redraws a second.
    /// </summary>
    private void UpdateMinimap(float deltaTime)
    {
        this.minimapTimer -= deltaTime;
        // minimapTexture is tested before minimapTarget.IsContentLost, so the first call, when no
        // target exists yet, never reads the null target.
        if (this.minimapTimer < 0f || this.minimapTexture == null || this.minimapTarget.IsContentLost)
        {
            Viewport oldView = GetScreenManager().GetGraphicsDevice().Viewport;
            if (this.minimapTarget == null)
            {
                // The target matches the IngameMap texture size, so the map image is drawn 1:1 at
                // its origin.
                this.minimapTarget = new RenderTarget2D(GetScreenManager().GetGraphicsDevice(), this.gameSession.GetMatch().map.IngameMap.Width, this.gameSession.GetMatch().map.IngameMap.Height, false, SurfaceFormat.Color, DepthFormat.None);
            }
            FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.SwitchTo(this.minimapTarget);

            GetScreenManager().GetGraphicsDevice().Clear(Color.Transparent);
            this.DrawMinimapContent(Vector2.Zero);
            // After switching back to render target instance 0, the target object itself serves as
            // the texture; the back buffer is then cleared to black and the saved viewport
            // restored.
            FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.SwitchTo((FloodedRenderEngine.Drawing.RenderTargetInstance)0);
            this.minimapTexture = this.minimapTarget;
            GetScreenManager().GetGraphicsDevice().Clear(Color.Black);
            GetScreenManager().GetGraphicsDevice().Viewport = oldView;
            if (GameProgress.isRunningSlowly)
            {
                this.minimapTimer = 0.07f;
                return;
            }
            this.minimapTimer = 0.05f;
        }
    }

    /// <summary>
    /// Draws the map image, a 5 px team-coloured square per initialised player, a 3 px square per
    /// initialised objective, and on CHECKPOINTFREE maps a 6 px red square on the selected
    /// effectPool target.
    /// </summary>
    private void DrawMinimapContent(Vector2 offset)
    {
        var match = this.gameSession.GetMatch();
        SpriteBatch spriteBatch = GetScreenManager().GetSpriteBatch();
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

        spriteBatch.Draw(match.map.IngameMap, offset, Color.White);

        int markerSize = 3;
        // World positions are divided by the larger map dimension times the tile size, so both
        // axes share one square extent. Example: a 100x50-tile map with 32 px tiles has extent
        // 3200, and a ship at (1600, 800) on a 256x256 minimap lands at (128, 64).
        int lengthMax = Math.Max(match.map.MapDimensions.Y, match.map.MapDimensions.X);
        markerSize = 5;
        for (int i = 0; i < match.players.Length; i++)
        {
            if (match.players[i] != null && match.players[i].Character().IsInitialized)
            {
                Vector2 mapPosition = new Vector2(
                    match.players[i].Character().Position.X / (lengthMax * match.map.TileSize.X) * match.map.IngameMap.Width,
                    match.players[i].Character().Position.Y / (lengthMax * match.map.TileSize.Y) * match.map.IngameMap.Height);
                // Squares are centred on the point by shifting back half the marker size, then
                // moved by offset.
                Rectangle destinationRectangle = new Rectangle((int)(mapPosition.X - markerSize * 0.5f), (int)(mapPosition.Y - markerSize * 0.5f), markerSize, markerSize);
                destinationRectangle.Offset((int)offset.X, (int)offset.Y);
                spriteBatch.Draw(GetScreenManager().backdropTexture, destinationRectangle, match.players[i].Character().GetTeamColor());
            }
        }

        markerSize = 3;
        if (this.gameSession.ObjectiveObjects != null)
        {
            for (int i = 0; i < this.gameSession.ObjectiveObjects.Length; i++)
            {
                for (int j = 0; j < this.gameSession.ObjectiveObjects[i].Length; j++)
                {
                    if (this.gameSession.ObjectiveObjects[i][j] != null && this.gameSession.ObjectiveObjects[i][j].Powerup != null && ((PhysicsItem)this.gameSession.ObjectiveObjects[i][j].Powerup).IsInitialized)
                    {
                        Color teamColor = Color.Black;
                        // On CLAIM and RECLAIM maps an objective takes the colour of its GetOwner()
                        // holder, or white when it has none.
                        if (AbroniumData.Map.currentGameMode == AbroniumData.MapTypes.CLAIM ||
                            AbroniumData.Map.currentGameMode == AbroniumData.MapTypes.RECLAIM)
                        {
                            teamColor = Color.White;
                            WorldMapObject purifyObject = (PurifyObject)this.gameSession.ObjectiveObjects[i][j].Powerup;
                            if (purifyObject.GetOwner() != null)
                            {
                                teamColor = purifyObject.GetOwner().GetTeamColor();
                            }
                        }
                        else if (this.gameSession.ObjectiveObjects[i][j].Team > 0)
                        {
                            // Outside CLAIM and RECLAIM, an objective with a positive Team takes
                            // that team's colour through GetTeambyTeamIndexA, and one without is
                            // white.
                            teamColor = match.teams.GetTeambyTeamIndexA(this.gameSession.ObjectiveObjects[i][j].Team).Color;
                        }
                        else
                        {
                            teamColor = Color.White;
                        }
                        PhysicsItem powerup = (PhysicsItem)this.gameSession.ObjectiveObjects[i][j].Powerup;
                        Vector2 mapPosition = new Vector2(
                            powerup.Position.X / (lengthMax * match.map.TileSize.X) * match.map.IngameMap.Width,
                            powerup.Position.Y / (lengthMax * match.map.TileSize.Y) * match.map.IngameMap.Width);
                        Rectangle destinationRectangle = new Rectangle((int)(mapPosition.X - markerSize * 0.5f), (int)(mapPosition.Y - markerSize * 0.5f), markerSize, markerSize);
                        destinationRectangle.Offset((int)offset.X, (int)offset.Y);

                        spriteBatch.Draw(GetScreenManager().backdropTexture, destinationRectangle, teamColor);
                    }
                }
            }
        }
        if (match.map.MapType == AbroniumData.MapTypes.CHECKPOINTFREE && match.effectPool.selectedIndex >= 0)
        {
            markerSize = 6;
            Vector2 targetPosition = match.effectPool[match.effectPool.selectedIndex].Position;
            Vector2 mapPosition = new Vector2(
                targetPosition.X / (lengthMax * match.map.TileSize.X) * match.map.IngameMap.Width,
                targetPosition.Y / (lengthMax * match.map.TileSize.Y) * match.map.IngameMap.Width);
            Rectangle destinationRectangle = new Rectangle((int)(mapPosition.X - markerSize * 0.5f), (int)(mapPosition.Y - markerSize * 0.5f), markerSize, markerSize);
            destinationRectangle.Offset((int)offset.X, (int)offset.Y);
            spriteBatch.Draw(GetScreenManager().backdropTexture, destinationRectangle, Color.Red);
        }

        spriteBatch.End();
    }

    /// <summary>
    /// Draws the cached minimap at the area's top-left at native size; nothing is drawn until
    /// UpdateMinimap has produced a texture.
    /// </summary>
    public void DrawMapHud(float deltaTime, Rectangle area)
    {
        if (this.minimapTexture == null)
        {
            return;
        }

        FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.minimapTexture, new Vector2((float)area.X, (float)area.Y), true, 0f, Vector2.One, Color.White), 2, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
    }

    /// <summary>
    /// Same caching scheme as UpdateMinimap for the shared HUD, redrawn every 0.065 s on RACE and
    /// LAPRACE maps and every 0.2 s on others.
    /// </summary>
    private void UpdateHudOverlay(float deltaTime)
    {
        this.hudTimer -= deltaTime;
        if (this.hudTimer < 0f || this.hudTexture == null || this.hudTarget.IsContentLost)
        {
            Viewport oldView = GetScreenManager().GetGraphicsDevice().Viewport;
            if (this.hudTarget == null)
            {
                // Sized to the viewport current at first use; PreRender calls this before
                // narrowing the viewport to a ship, so that is normally the full screen.
                this.hudTarget = new RenderTarget2D(GetScreenManager().GetGraphicsDevice(), oldView.Width, oldView.Height, false, SurfaceFormat.Color, DepthFormat.None);
            }
            FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.SwitchTo(this.hudTarget);

            GetScreenManager().GetGraphicsDevice().Clear(Color.Transparent);
            this.DrawHudContent(deltaTime);
            FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.SwitchTo((FloodedRenderEngine.Drawing.RenderTargetInstance)0);
            this.hudTexture = this.hudTarget;
            GetScreenManager().GetGraphicsDevice().Clear(Color.Black);
            GetScreenManager().GetGraphicsDevice().Viewport = oldView;
            if (this.gameSession.GetMatch().map.MapType == AbroniumData.MapTypes.LAPRACE ||
                this.gameSession.GetMatch().map.MapType == AbroniumData.MapTypes.RACE)
            {
                this.hudTimer = 0.065f;
                return;
            }
            this.hudTimer = 0.2f;
        }
    }

    /// <summary>
    /// Draws the cached shared HUD over the whole screen on HUD layer 2; nothing appears before its
    /// first redraw.
    /// </summary>
    private void DrawHudOverlay(float deltaTime)
    {
        if (this.hudTexture == null)
        {
            return;
        }
        FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.hudTexture, Vector2.Zero, true, 0f, Vector2.One, Color.White), 2, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
    }

    /// <summary>
    /// Draws the split lines, the race progress bar and the score cards of players or teams
    /// </summary>
    private void DrawHudContent(float deltaTime)
    {
        if (this.networkSession != null && !this.networkSession.IsDisposed && this.gameSession != null)
        {
            var match = this.gameSession.GetMatch();
            SpriteBatch spriteBatch = GetScreenManager().GetSpriteBatch();
            // Cards sit 69 px from the top with one viewport and 35 px when the screen is split.
            float cardTop = 69f;
            if (this.ships.Length > 1)
            {
                cardTop = 35f;
            }
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            if (this.splitLines != null)
            {
                for (int i = 0; i < this.splitLines.Length; i++)
                {
                    spriteBatch.Draw(GetScreenManager().backdropTexture, this.splitLines[i], Color.Black);
                }
            }
            // With the map controller on, only the split lines are drawn.
            if (MapController.isEnabled)
            {
                spriteBatch.End();
                return;
            }
            if (match.map.MapType == AbroniumData.MapTypes.RACE || match.map.MapType == AbroniumData.MapTypes.LAPRACE)
            {
                Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
                // The progress bar is centred at half width and a tenth of the height, and each
                // racer's marker moves along it with progress = 1 - value / 8000; remaining 4534
                // gives 0.433, so on a 400 px bar the marker centre sits 173 px right of the bar's
                // left end.
                Vector2 barCenter = new Vector2(viewport.Width * 0.5f, GetScreenManager().GetGraphicsDevice().Viewport.Height * 0.1f);
                spriteBatch.Draw(this.raceProgressTexture, barCenter, null, Color.White, 0f, new Vector2(this.raceProgressTexture.Width * 0.5f, this.raceProgressTexture.Height * 0.5f), 1f, SpriteEffects.None, 0f);
                for (int i = 0; i < this.racePositions.Count; i++)
                {
                    Texture2D playerTexture = null;
                    Color mainColor;
                    Color color = Color.White;
                    // An entry whose slot is -1 draws a red marker without a portrait.
                    if (this.racePositions[i][3] == -1)
                    {
                        mainColor = Color.Red;
                        color = mainColor;
                    }
                    else
                    {
                        playerTexture = match.players[this.racePositions[i][3]].Texture;
                        mainColor = match.players[this.racePositions[i][3]].Character().GetTeamColor();
                        // Portraits are tinted with the team colour only for IsActive players or
                        // when Config[1].SettingValue is 4; all others stay white.
                        if (match.players[this.racePositions[i][3]].IsActive || GameHost.Config[1].SettingValue == 4)
                        {
                            color = mainColor;
                        }
                    }
                    float progress = 1f - this.racePositions[i][2] * 0.000125f;
                    Vector2 markerPosition = new Vector2(barCenter.X - this.raceProgressTexture.Width * 0.5f - this.racerMarkerTexture.Width * 0.5f + this.raceProgressTexture.Width * progress, barCenter.Y - this.racerMarkerTexture.Height * 0.5f);
                    spriteBatch.Draw(this.racerMarkerTexture, markerPosition, Color.White);
                    if (playerTexture != null)
                    {
                        spriteBatch.Draw(playerTexture, new Rectangle((int)markerPosition.X + 7, (int)markerPosition.Y + 10, 22, 22), null, color);
                    }
                }
            }
            else if (this.gameSession.IsTeamMatch() && match.map.MapType != AbroniumData.MapTypes.DM)
            {
                Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
                // Team cards start at 36.5% of the width and step by 20%, e.g. from 467 in steps
                // of 256 on a 1280 px screen.
                Vector2 cardPosition = new Vector2(viewport.Width * 0.365f, cardTop);
                for (int i = 0; i < match.map.Teams.Count; i++)
                {
                    this.DrawTeamCard(deltaTime, match.map.Teams[i], cardPosition, spriteBatch, false);
                    cardPosition.X += GetScreenManager().GetGraphicsDevice().Viewport.Width * 0.2f;
                }
            }
            else
            {
                // Free-for-all cards are centred for 149 px per present player but step by 14% of
                // the width, and empty slots still advance the position. Example: three players on
                // 1280 px start at 640 - 223.5 = 416.5 and step 179.2.
                int playerCount = 0;
                for (int i = 0; i < match.players.Length; i++)
                {
                    if (match.players[i] != null)
                    {
                        playerCount++;
                    }
                }
                Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
                Vector2 cardPosition = new Vector2(viewport.Width * 0.5f - playerCount * 149f * 0.5f, cardTop);
                for (int i = 0; i < match.players.Length; i++)
                {
                    this.DrawPlayerCard(deltaTime, match.players[i], i, cardPosition, spriteBatch, false);
                    cardPosition.X += GetScreenManager().GetGraphicsDevice().Viewport.Width * 0.14f;
                }
            }
            // The start prompt is shown to the host only after the round ends.
            if (this.gameSession.IsRoundOver() && this.networkSession.IsHost && this.startPrompt != null)
            {
                this.startPrompt.DrawAt(spriteBatch, this.startPromptPosition, 1f);
            }
            spriteBatch.End();
        }
    }

    /// <summary>
    /// Draws one player's card: a team-coloured background, the frame, a marker with portrait to
    /// the left, and one mode-specific value centred near the top. Empty slots draw nothing, and a
    /// missing sprite batch throws.
    /// </summary>
    public void DrawPlayerCard(float deltaTime, PlayerProfile player, int slot, Vector2 position, SpriteBatch spriteBatch, bool highlighted)
    {
        if (spriteBatch == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279174260));
        }
        if (player == null)
        {
            return;
        }
        if (player.Character() != null)
        {
            PlayerShip ship = player.Character();
            var match = this.gameSession.GetMatch();
            Color color = ship.GetTeamColor();
            Vector2 textPosition = Vector2.Add(position, new Vector2(this.cardFrameTexture.Width * 0.5f, 7f));
            string text = string.Empty;
            spriteBatch.Draw(this.cardBackgroundTexture, position, color);
            spriteBatch.Draw(this.cardFrameTexture, position, Color.White);
            // The marker sits directly left of the card, with the portrait as a 22 px square inset
            // 7 px right and 10 px down.
            position.X -= this.racerMarkerTexture.Width;
            spriteBatch.Draw(this.racerMarkerTexture, position, Color.White);
            if (player.Texture != null)
            {
                spriteBatch.Draw(player.Texture, new Rectangle((int)position.X + 7, (int)position.Y + 10, 22, 22), null, Color.White);
            }
            if (ship.IsInitialized)
            {
                if (match.map.MapType == AbroniumData.MapTypes.RACE || match.map.MapType == AbroniumData.MapTypes.LAPRACE)
                {
                    // LAPRACE players still racing see their current lap, laps done + 1, beside
                    // the score goal; one lap done out of three shows 2 and the goal text.
                    if (match.map.MapType == AbroniumData.MapTypes.LAPRACE && ship.LapTimes.Count < MatchRules.GetScoreGoal() && !ship.GetIsFinished())
                    {
                        this.DrawPair(spriteBatch, textPosition, Color.White, NumberText.ToCachedText(ship.LapTimes.Count + 1), MatchRules.ScoreGoalText);
                        return;
                    }
                    TimeSpan time = ship.FinishTime;
                    // A default FinishTime means the ship has not finished, so the map's running
                    // StartTicks is shown instead.
                    if (ship.FinishTime == default(TimeSpan))
                    {
                        time = match.map.StartTicks;
                    }
                    this.DrawTime(time, slot, spriteBatch, textPosition, Color.White, string.Empty);
                    return;
                }
                if (match.map.MapType == AbroniumData.MapTypes.CHASE)
                {
                    // CHASE counts down: TimeLimit minus FinishTime.
                    TimeSpan remaining = MatchRules.TimeLimit - ship.FinishTime;
                    this.DrawTime(remaining, slot, spriteBatch, textPosition, Color.White, string.Empty);
                    return;
                }
                if (match.map.MapType == AbroniumData.MapTypes.DM)
                {
                    if (ship.GetIsFinished())
                    {
                        this.DrawPair(spriteBatch, textPosition, Color.White, StringDecoder.GetString(279174146), StringDecoder.GetString(279174146));
                        return;
                    }
                    // DM shows the points still needed, quota minus PendingPoints; a quota of 5
                    // with 2 pending shows 3.
                    this.DrawPair(spriteBatch, textPosition, Color.White, NumberText.ToCachedText(MatchRules.GetQuota() - ship.PendingPoints), MatchRules.QuotaText);
                    return;
                }
                if (match.map.MapType == AbroniumData.MapTypes.CHECKPOINTFREE)
                {
                    if (ship.GetIsFinished())
                    {
                        this.DrawPair(spriteBatch, textPosition, Color.White, StringDecoder.GetString(279174146), StringDecoder.GetString(279174146));
                        return;
                    }
                    this.DrawPair(spriteBatch, textPosition, Color.White, NumberText.ToCachedText(ship.RoundDeaths), MatchRules.ScoreGoalText);
                    return;
                }
                if (match.map.MapType == AbroniumData.MapTypes.CLAIM || match.map.MapType == AbroniumData.MapTypes.RECLAIM)
                {
                    // While the timer runs and at least 10 seconds remain, the seconds left are
                    // drawn near the top-right, or just above the minimap when Extensions.Count
                    // over ships exceeds 1.
                    if (MatchRules.TimerActive)
                    {
                        TimeSpan remaining = MatchRules.TimeLimit - AbroniumData.Map.startTicks;
                        if (remaining.TotalSeconds >= 10d)
                        {
                            Vector2 timerPosition = new Vector2((float)(GameProgress.viewportSize.X - 150), 100f);
                            if (FloodedRenderEngine.Extensions.Count<PlayerShip>(this.ships) > 1)
                            {
                                timerPosition = new Vector2((float)(this.minimapRect.X + (int)(this.minimapRect.Width * 0.5f)), (float)(this.minimapRect.Y - 30));
                            }
                            this.gameSession.MessageRenderer.DrawCenteredWithBatch(GetScreenManager().GetSpriteBatch(), NumberText.ToCachedText((int)remaining.TotalSeconds), timerPosition, Color.White, 0.7f * this.hudScale);
                        }
                    }
                    text = NumberText.ToCachedText(ship.RoundDeaths);
                    Vector2 origin = Vector2.Zero;
                    // The origin is half the unscaled text width, and DrawString scales around the
                    // origin, so the text is centred on textPosition at any scale.
                    origin.X = GetScreenManager().GetFont().MeasureString(text).X * 0.5f;
                    spriteBatch.DrawString(GetScreenManager().GetFont(), text, textPosition, Color.White, 0f, origin, 0.4f, SpriteEffects.None, 0f);
                    return;
                }
                text = NumberText.ToCachedText(ship.GetDisplayedScore());
                Vector2 textOrigin = Vector2.Zero;
                textOrigin.X = GetScreenManager().GetFont().MeasureString(text).X * 0.5f;
                spriteBatch.DrawString(GetScreenManager().GetFont(), text, textPosition, Color.White, 0f, textOrigin, 0.4f, SpriteEffects.None, 0f);
            }
        }
    }

    /// <summary>
    /// Draws one team's card with up to two member markers, one on each side of the card, and a
    /// mode-specific value; hidden teams draw nothing, and a missing team or sprite batch throws.
    /// </summary>
    public void DrawTeamCard(float deltaTime, AbroniumData.Team team, Vector2 position, SpriteBatch spriteBatch, bool highlighted)
    {
        if (team == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279174169));
        }
        if (spriteBatch == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279174260));
        }
        if (team.Hidden)
        {
            return;
        }
        var match = this.gameSession.GetMatch();
        Color color = team.Color;
        Vector2 textPosition = new Vector2(position.X + this.cardFrameTexture.Width * 0.5f, position.Y + 7f);
        string text = string.Empty;
        spriteBatch.Draw(this.cardBackgroundTexture, position, color);
        spriteBatch.Draw(this.cardFrameTexture, position, Color.White);
        PlayerProfile[] members = new PlayerProfile[2];
        int memberCount = 0;
        // Members are matched by TeamIndex; the first goes to the left marker and a second to a
        // marker right of the card.
        for (int i = 0; i < match.players.Length; i++)
        {
            if (match.players[i] != null && match.players[i].Character().GameContext.TeamIndex == team.TeamIndex)
            {
                members[memberCount] = match.players[i];
                memberCount++;
            }
        }
        position.X -= this.racerMarkerTexture.Width;
        spriteBatch.Draw(this.racerMarkerTexture, position, Color.White);
        if (members[0].Texture != null)
        {
            spriteBatch.Draw(members[0].Texture, new Rectangle((int)position.X + 7, (int)position.Y + 10, 22, 22), null, Color.White);
        }
        if (members[1] != null)
        {
            // The second marker moves right by the card width plus one marker width, landing just
            // past the card's right edge.
            position.X += this.cardFrameTexture.Width + this.racerMarkerTexture.Width;
            spriteBatch.Draw(this.racerMarkerTexture, position, Color.White);
            if (members[1].Texture != null)
            {
                spriteBatch.Draw(members[1].Texture, new Rectangle((int)position.X + 7, (int)position.Y + 10, 22, 22), null, Color.White);
            }
        }
        if (match.map.MapType == AbroniumData.MapTypes.RACE || match.map.MapType == AbroniumData.MapTypes.LAPRACE)
        {
            // TeamIndex - 1 is the DrawTime slot, so team indices 1 to 4 map to slots 0 to 3.
            this.DrawTime(team.Time, team.TeamIndex - 1, spriteBatch, textPosition, Color.White, string.Empty);
            return;
        }
        if (match.map.MapType == AbroniumData.MapTypes.CHASE || match.map.MapType == AbroniumData.MapTypes.FLEE)
        {
            // CHASE and FLEE count down from TimeLimit by the team's Time.
            TimeSpan remaining = MatchRules.TimeLimit - team.Time;
            this.DrawTime(remaining, team.TeamIndex - 1, spriteBatch, textPosition, Color.White, string.Empty);
            return;
        }
        // FETCH, CLAIM and RECLAIM show the team score, plus the shared clock while the timer is
        // active and at least 10 seconds remain.
        if (match.map.MapType == AbroniumData.MapTypes.FETCH || match.map.MapType == AbroniumData.MapTypes.CLAIM || match.map.MapType == AbroniumData.MapTypes.RECLAIM)
        {
            if (MatchRules.TimerActive)
            {
                TimeSpan remaining = MatchRules.TimeLimit - AbroniumData.Map.startTicks;
                if (remaining.TotalSeconds >= 10d)
                {
                    Vector2 timerPosition = new Vector2((float)(GameProgress.viewportSize.X - 150), 100f);
                    if (FloodedRenderEngine.Extensions.Count<PlayerShip>(this.ships) > 1)
                    {
                        timerPosition = new Vector2((float)(this.minimapRect.X + (int)(this.minimapRect.Width * 0.5f)), (float)(this.minimapRect.Y - 30));
                    }
                    this.gameSession.MessageRenderer.DrawCenteredWithBatch(GetScreenManager().GetSpriteBatch(), NumberText.ToCachedText((int)remaining.TotalSeconds), timerPosition, Color.White, 0.7f * this.hudScale);
                }
            }
            text = NumberText.ToCachedText(team.Score);
            Vector2 origin = Vector2.Zero;
            origin.X = GetScreenManager().GetFont().MeasureString(text).X * 0.5f;
            spriteBatch.DrawString(GetScreenManager().GetFont(), text, textPosition, Color.White, 0f, origin, 0.4f, SpriteEffects.None, 0f);
            return;
        }
        // Reached by CLEAN, COLLECT and BOSS maps: the team score beside ScoreLimits[0], with the
        // remaining time in between when the timer is active.
        if (match.map.MapType == AbroniumData.MapTypes.CLAIM || match.map.MapType == AbroniumData.MapTypes.RECLAIM || match.map.MapType == AbroniumData.MapTypes.CLEAN || match.map.MapType == AbroniumData.MapTypes.COLLECT || match.map.MapType == AbroniumData.MapTypes.BOSS)
        {
            if (MatchRules.TimerActive)
            {
                TimeSpan remaining = MatchRules.TimeLimit - AbroniumData.Map.startTicks;
                this.DrawPairWithTime(remaining, team.TeamIndex - 1, spriteBatch, textPosition, Color.White, NumberText.ToCachedText(team.Score), NumberText.ToCachedText(MatchRules.ScoreLimits[0]));
                return;
            }
            this.DrawPair(spriteBatch, textPosition, Color.White, NumberText.ToCachedText(team.Score), NumberText.ToCachedText(MatchRules.ScoreLimits[0]));
            return;
        }
        text = NumberText.ToCachedText(team.Score);
        Vector2 textOrigin = Vector2.Zero;
        textOrigin.X = GetScreenManager().GetFont().MeasureString(text).X * 0.5f;
        spriteBatch.DrawString(GetScreenManager().GetFont(), text, textPosition, Color.White, 0f, textOrigin, 0.4f, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Re-renders one viewport's HUD into viewportTargets[index] when its timer has run out, no
    /// texture array exists yet, or the target lost its content.
    /// </summary>
    private void UpdateViewportHud(float deltaTime, Viewport viewport, int index)
    {
        this.viewportTimers[index] -= deltaTime;
        if (this.viewportTimers[index] < 0f || this.viewportTextures == null || this.viewportTargets[index].IsContentLost)
        {
            // Even then the redraw is skipped unless something on the panel can change: the ship
            // is dirty, boost is full, invulnerableFrames is 0 or more, the target lost content or
            // the width changed. A skip does not reset the timer, so the check repeats every frame
            // until one of these holds.
            if (this.viewportTargets != null && !this.ships[index].IsDirty && !this.viewportTargets[index].IsContentLost && this.ships[index].BoostValue < 100f && this.ships[index].invulnerableFrames < 0 && this.viewportTargets[0].Width == viewport.Width)
            {
                return;
            }
            // All four targets are recreated at the current viewport size when the width differs,
            // e.g. after a re-layout; every viewport in a layout has the same size.
            if (this.viewportTargets == null || this.viewportTargets[0].Width != viewport.Width)
            {
                this.viewportTargets = new RenderTarget2D[4];
                for (int i = 0; i < 4; i++)
                {
                    this.viewportTargets[i] = new RenderTarget2D(GetScreenManager().GetGraphicsDevice(), viewport.Width, viewport.Height, false, SurfaceFormat.Color, DepthFormat.None);
                }
            }
            if (this.viewportTextures == null)
            {
                this.viewportTextures = new Texture2D[4];
            }
            FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.SwitchTo(this.viewportTargets[index]);
            GetScreenManager().GetGraphicsDevice().Clear(Color.Transparent);
            this.DrawViewportHudContent(deltaTime, index);
            FloodedRenderEngine.Drawing.DrawingManager.RenderTargetManager.SwitchTo((FloodedRenderEngine.Drawing.RenderTargetInstance)0);
            this.viewportTextures[index] = this.viewportTargets[index];
            GetScreenManager().GetGraphicsDevice().Viewport = viewport;
            // Redraw intervals: 0.03 s for a status-1 ship after the round ends, where the rings
            // animate, 0.07 s when running slowly, and 0.05 s otherwise.
            if (this.gameSession.IsRoundOver() && this.ships[index].Kills == 1)
            {
                this.viewportTimers[index] = 0.03f;
            }
            else if (GameProgress.isRunningSlowly)
            {
                this.viewportTimers[index] = 0.07f;
            }
            else
            {
                this.viewportTimers[index] = 0.05f;
            }
            this.ships[index].IsDirty = false;
        }
    }

    /// <summary>
    /// Draws a viewport's cached HUD on layer 1; nothing appears until it has been rendered once.
    /// </summary>
    private void DrawViewportHud(float deltaTime, int index)
    {
        if (this.viewportTextures == null || this.viewportTextures[index] == null)
        {
            return;
        }
        FloodedRenderEngine.Drawing.DrawingManager.DrawOnLayer(new FloodedRenderEngine.Drawing.DrawRequest(this.viewportTextures[index], Vector2.Zero, true, 0f, Vector2.One, Color.White), 1, (FloodedRenderEngine.Drawing.DrawingBlendingType)2);
    }

    /// <summary>
    /// Draws the HUD panel of one player: weapons, health, boost, energy, name and status
    /// </summary>
    private void DrawViewportHudContent(float deltaTime, int index)
    {
        this.elapsedTime = GetScreenManager().GetTotalTime();
        if (this.networkSession != null && !this.networkSession.IsDisposed && this.gameSession != null)
        {
            SpriteBatch spriteBatch = GetScreenManager().GetSpriteBatch();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            SpriteEffects effects = SpriteEffects.None;
            // Panels past X 70 are the right-hand ones from SetupViewports, so the panel and its
            // bars are drawn mirrored.
            if (this.hudPanelRects[index].X > 70)
            {
                effects = SpriteEffects.FlipHorizontally;
            }
            if (this.ships[index].GetWeapons() != null)
            {
                ConnectedWeapons weapons = this.ships[index].GetWeapons().SelectedWeapon;
                if (weapons != null && weapons.PrimaryWeapon != null)
                {
                    // Weapon icons are cut from the weapon material's tile indexed by
                    // GetAmmoCost(); an empty slot draws emptyWeaponTexture instead.
                    spriteBatch.Draw(weapons.PrimaryWeapon.GetMaterial().Texture, this.primaryWeaponRects[index], new Rectangle?(weapons.PrimaryWeapon.GetMaterial().Tiles[weapons.PrimaryWeapon.GetAmmoCost()].SourceRectangle), Color.White);
                }
                else
                {
                    spriteBatch.Draw(this.emptyWeaponTexture, this.primaryWeaponRects[index], Color.White);
                }
                if (weapons != null && weapons.SecondaryWeapon != null)
                {
                    spriteBatch.Draw(weapons.SecondaryWeapon.GetMaterial().Texture, this.secondaryWeaponRects[index], new Rectangle?(weapons.SecondaryWeapon.GetMaterial().Tiles[weapons.SecondaryWeapon.GetAmmoCost()].SourceRectangle), Color.White);
                }
                else
                {
                    spriteBatch.Draw(this.emptyWeaponTexture, this.secondaryWeaponRects[index], Color.White);
                }
            }
            spriteBatch.Draw(this.hudPanelTexture, this.hudPanelRects[index], null, Color.White, 0f, Vector2.Zero, effects, 0f);
            // The first parameter is fixed at 40 and the mask is bound to texture slot 1 for the
            // bar passes below.
            this.barEffect.Parameters[StringDecoder.GetString(279174190)].SetValue(40f);
            spriteBatch.GraphicsDevice.Textures[1] = this.maskTexture;
            spriteBatch.End();

            // Each bar gets its own Immediate Begin/End, so the pass applied just before its Draw,
            // carrying that bar's fill value, is the one in effect.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // The effect value is the empty part of the bar. Example: GetShield() 75 gives 1 - 0.75 =
            // 0.25.
            this.barEffect.Parameters[StringDecoder.GetString(279174206)].SetValue(1f - this.ships[index].GetShield() / 100f);
            this.barEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(this.healthBarTexture, this.healthBarRects[index], new Rectangle?(new Rectangle(0, 0, this.healthBarTexture.Width, this.healthBarTexture.Height)), Color.Red, 0f, Vector2.Zero, effects, 0f);
            spriteBatch.End();
            // While invulnerableFrames is positive the health bar is drawn again in white with
            // additive blending, brightening it.
            if (this.ships[index].invulnerableFrames > 0)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                this.barEffect.Parameters[StringDecoder.GetString(279174206)].SetValue(1f - this.ships[index].GetShield() / 100f);
                this.barEffect.CurrentTechnique.Passes[0].Apply();
                spriteBatch.Draw(this.healthBarTexture, this.healthBarRects[index], new Rectangle?(new Rectangle(0, 0, this.healthBarTexture.Width, this.healthBarTexture.Height)), Color.White, 0f, Vector2.Zero, effects, 0f);
                spriteBatch.End();
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            this.barEffect.Parameters[StringDecoder.GetString(279174206)].SetValue(1f - this.ships[index].BoostValue / 100f);
            this.barEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(this.boostBarTexture, this.boostBarRects[index], new Rectangle?(new Rectangle(0, 0, this.boostBarTexture.Width, this.boostBarTexture.Height)), Color.Blue, 0f, Vector2.Zero, effects, 0f);
            spriteBatch.End();
            // At exactly 100 boost a white copy pulses additively with sin(time / 0.2), a cycle of
            // about 1.26 seconds.
            if (this.ships[index].BoostValue == 100f)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                float pulse = 1f * (float)Math.Sin(this.elapsedTime / 0.2f);
                spriteBatch.Draw(this.boostBarTexture, this.boostBarRects[index], new Rectangle?(new Rectangle(0, 0, this.boostBarTexture.Width, this.boostBarTexture.Height)), Color.White * pulse, 0f, Vector2.Zero, effects, 0f);
                spriteBatch.End();
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // Bar and overlay both show GetHealth() out of 100.
            this.barEffect.Parameters[StringDecoder.GetString(279174206)].SetValue(1f - this.ships[index].GetHealth() / 100f);
            this.barEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(this.energyBarTexture, this.energyBarRects[index], new Rectangle?(new Rectangle(0, 0, this.energyBarTexture.Width, this.energyBarTexture.Height)), Color.Yellow, 0f, Vector2.Zero, effects, 0f);
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            this.barEffect.Parameters[StringDecoder.GetString(279174206)].SetValue(1f - this.ships[index].GetHealth() / 100f);
            this.barEffect.CurrentTechnique.Passes[0].Apply();
            spriteBatch.Draw(this.energyOverlayTexture, this.energyBarRects[index], new Rectangle?(new Rectangle(0, 0, this.energyOverlayTexture.Width, this.energyOverlayTexture.Height)), Color.Yellow, 0f, Vector2.Zero, effects, 0f);
            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            Vector2 namePosition = this.nameOffsets[index];
            // Names scale with hudScale, 0.42 at full size and about 0.298 when split; right-hand
            // panels subtract the measured width so the name ends at its offset.
            float nameScale = 0.42f * this.hudScale;
            if (this.hudPanelRects[index].X > 70)
            {
                namePosition.X -= this.gameSession.GetHudFont().MeasureString(this.ships[index].Label).X * nameScale;
            }
            spriteBatch.DrawString(this.gameSession.GetHudFont(), this.ships[index].Label, namePosition, Color.White, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
            // A status label shows only for a positive charge direction during play while the ship
            // is not respawning, drawn at the level GetChargeLevel() returns.
            if (this.ships[index].GetChargeDirection() > 0 && !this.autoFinish && !this.gameSession.IsRoundOver() && !this.ships[index].IsRespawning)
            {
                // Values of GetChargeDirection() other than 2, 3 and 4 use statusLabel1.
                IconText statusLabel = statusLabel1;
                if (this.ships[index].GetChargeDirection() == 2)
                {
                    statusLabel = statusLabel2;
                }
                else if (this.ships[index].GetChargeDirection() == 3)
                {
                    statusLabel = statusLabel3;
                }
                else if (this.ships[index].GetChargeDirection() == 4)
                {
                    statusLabel = statusLabel4;
                }
                Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
                // The label is centred horizontally 70 px above the bottom of the current
                // viewport.
                Vector2 labelPosition = new Vector2((viewport.Width - statusLabel.GetSize().X) / 2f, (float)(GetScreenManager().GetGraphicsDevice().Viewport.Height - 70));
                // While the join hint is shown, index 0 with two ships or index 2 with more moves
                // its label to just right of the hint, which starts at X 150.
                if (this.joinHintShown)
                {
                    if (this.ships.Length == 2 && index == 0 || this.ships.Length > 2 && index == 2)
                    {
                        labelPosition.X = 150f + joinHintLabel.GetSize().X * 1.1f;
                    }
                }
                statusLabel.DrawAt(spriteBatch, labelPosition, this.ships[index].GetChargeLevel());
            }
            // Round end or GetIsFinished() shows the status overlay. Otherwise the phase number has priority
            // over the GetTimeRemaining() count.
            if (this.gameSession.IsRoundOver())
            {
                this.DrawStatusOverlay(index);
            }
            else if (this.ships[index].GetIsFinished())
            {
                this.DrawStatusOverlay(index);
            }
            else if (MatchRules.GetPhase() > 0)
            {
                // Phase numbers and the ship's remaining time are drawn centred a quarter of the
                // way down the viewport at 0.7 * hudScale.
                this.gameSession.MessageRenderer.DrawCenteredWithBatch(spriteBatch, NumberText.ToCachedText(MatchRules.GetPhase()), new Vector2(this.viewports[index].Width * 0.5f, this.viewports[index].Height * 0.25f), Color.White, 0.7f * this.hudScale);
            }
            else if (this.ships[index].GetTimeRemaining() > 0f)
            {
                this.gameSession.MessageRenderer.DrawCenteredWithBatch(spriteBatch, NumberText.ToCachedText((int)this.ships[index].GetTimeRemaining()), new Vector2(this.viewports[index].Width * 0.5f, this.viewports[index].Height * 0.25f), Color.White, 0.7f * this.hudScale);
            }
            spriteBatch.End();
        }
    }

    /// <summary>
    /// Draws the status image chosen by the ship's Kills at the viewport centre, scaled by the
    /// viewport's share of screen height (1 for full-height views, 0.5 for quadrants), with alpha
    /// ReturnProgress; status 1 adds the counter-rotating rings after the round ends.
    /// </summary>
    private void DrawStatusOverlay(int index)
    {
        SpriteBatch spriteBatch = GetScreenManager().GetSpriteBatch();
        Vector2 center = new Vector2(this.viewports[index].Width * 0.5f, this.viewports[index].Height * 0.5f);
        float scale = (float)this.viewports[index].Height / (float)this.fullViewport.Height;
        switch (this.ships[index].Kills)
        {
            case 1:
                if (this.gameSession.IsRoundOver())
                {
                    spriteBatch.Draw(this.roundOverRingInner, center, null, Color.White * this.roundOverFade, -this.ringRotation, new Vector2(this.roundOverRingInner.Width * 0.5f, this.roundOverRingInner.Height * 0.5f), scale, SpriteEffects.None, 0f);
                    spriteBatch.Draw(this.roundOverRingOuter, center, null, Color.White * this.roundOverFade, this.ringRotation, new Vector2(this.roundOverRingOuter.Width * 0.5f, this.roundOverRingOuter.Height * 0.5f), scale, SpriteEffects.None, 0f);
                }
                spriteBatch.Draw(this.statusTexture1, center, null, Color.White * this.ships[index].ReturnProgress, 0f, new Vector2(this.statusTexture1.Width * 0.5f, this.statusTexture1.Height * 0.5f), scale, SpriteEffects.None, 0f);
                return;
            case 2:
                spriteBatch.Draw(this.statusTexture2, center, null, Color.White * this.ships[index].ReturnProgress, 0f, new Vector2(this.statusTexture2.Width * 0.5f, this.statusTexture2.Height * 0.5f), scale, SpriteEffects.None, 0f);
                return;
            case 3:
                spriteBatch.Draw(this.statusTexture3, center, null, Color.White * this.ships[index].ReturnProgress, 0f, new Vector2(this.statusTexture3.Width * 0.5f, this.statusTexture3.Height * 0.5f), scale, SpriteEffects.None, 0f);
                return;
            default:
                spriteBatch.Draw(this.statusTexture4, center, null, Color.White * this.ships[index].ReturnProgress, 0f, new Vector2(this.statusTexture4.Width * 0.5f, this.statusTexture4.Height * 0.5f), scale, SpriteEffects.None, 0f);
                return;
        }
    }

    /// <summary>
    /// -1 asks FindSlot for a slot on any team.
    /// </summary>
    private int FindDefaultSlot()
    {
        return FindSlot(-1);
    }

    /// <summary>
    /// Returns a GamerSlots index for a joiner, or -1. It first looks for an IsActive, unfinished
    /// player on the requested team (any team for -1) that is in GamerSlots, and failing that for
    /// any active slot on that team. Both loops keep the last match, so active slots 1 and 4 on the
    /// team give 4.
    /// </summary>
    private int FindSlot(int teamIndex)
    {
        int slot = -1;
        PlayerProfile[] players = this.gameSession.GetMatch().players;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i] != null && players[i].IsActive && players[i].Character() != null && !players[i].Character().GetIsFinished())
            {
                if (teamIndex == -1 || players[i].Character().GameContext == this.gameSession.TeamList[teamIndex])
                {
                    if (this.gameSession.GamerSlots.Contains(players[i]))
                    {
                        slot = this.gameSession.GamerSlots.IndexOf(players[i]);
                    }
                }
            }
        }
        if (slot < 0)
        {
            for (int j = 0; j < this.gameSession.GamerSlots.Count; j++)
            {
                if (this.gameSession.GamerSlots[j].IsActive)
                {
                    if (teamIndex == -1 || this.gameSession.GamerSlots[j].Character().GameContext == this.gameSession.TeamList[teamIndex])
                    {
                        slot = j;
                    }
                }
            }
        }
        return slot;
    }

    /// <summary>
    /// When the game ends mid-round a lobby return is requested, and the screen then disposes the
    /// match and exits. If the round was already over and no lobby return is pending, the screen
    /// stays up.
    /// </summary>
    private void OnGameEnded(object sender, GameEndedEventArgs e)
    {
        if (this.gameSession != null && !this.gameSession.IsRoundOver() && !this.gameSession.IsLobbyReturn())
        {
            this.gameSession.SetLobbyReturn(true);
        }
        if (!this.IsExiting())
        {
            if (this.gameSession == null || this.gameSession.IsLobbyReturn())
            {
                if (this.gameSession != null)
                {
                    this.gameSession.Dispose();
                    this.gameSession = null;
                }
                this.ExitScreen();
                this.networkSession = null;
            }
        }
    }

    /// <summary>
    /// A session end always exits and drops the session; the match is disposed here unless a lobby
    /// return had already been requested.
    /// </summary>
    private void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
    {
        if (this.gameSession != null && !this.gameSession.IsLobbyReturn())
        {
            this.gameSession.SetLobbyReturn(true);
            this.gameSession.Dispose();
            this.gameSession = null;
        }
        if (!this.IsExiting())
        {
            this.ExitScreen();
        }
        this.networkSession = null;
    }

    /// <summary>
    /// The finalizer calls Dispose(false), which releases nothing.
    /// </summary>
    ~GameplayScreen()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path does work: under a lock on this screen it clears the starfield
    /// entries and the viewports array, leaving textures and render targets untouched.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (disposing)
        {
            lock (this)
            {
                if (this.starfields != null)
                {
                    for (int i = 0; i < this.starfields.Length; i++)
                    {
                        if (this.starfields[i] != null)
                        {
                            this.starfields[i] = null;
                        }
                    }
                }
                this.viewports = null;
            }
        }
    }
}
