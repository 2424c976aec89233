/*
 * Runs one networked match on an already started NetworkSession. LoadContent loads HUD art and
 * registers particle effects. LoadMap turns a map asset into tile layers, static physics walls,
 * spawned objects and a per-mode table of objective objects. UpdateMatch, DrawWorld and DrawHud
 * then run each frame, and UpdateMatch begins by draining incoming packets before host round
 * checks, objects, players, physics and the start countdown. Every instance shares the static
 * Match roster, map and factions and the global GameHost.Physics world. Each packet is built in
 * one shared PacketWriter and read from one shared PacketReader, starting with a PacketType
 * written as an Int32; ClearMatch and Dispose tear down through CleanUp.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.SceneItems.TileGridClasses;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;

using AbroniumData;
using GameTypes;
using Abronium;

/// <summary>
/// Holds one match from lobby to round result. The session must be running when it is constructed,
/// LoadContent must run before LoadMap, and LoadMap must run before UpdateMatch or the draw methods
/// touch Match.map.
/// </summary>
public sealed class GameSession : IDisposable
{
    /// <summary>
    /// Packet kinds. The numeric value is the first Int32 of every packet and ProcessPackets
    /// switches on it, so every peer must use the same values. The values 10 and 12 have no member;
    /// a packet carrying them matches no case and its body is dropped when the next packet is
    /// received.
    /// </summary>
    public enum PacketType
    {
        RequestSessionData = 1,
        FullState = 2,
        TeamSetup = 3,
        ClaimSlot = 4,
        ProfileUpdate = 5,
        PlayerState = 6,
        TeamState = 7,
        PositionSnapshot = 8,
        StartTime = 9,
        PlayerDied = 11,
        RoundResult = 13,
        SpawnMapObject = 14,
        PowerUpState = 15,
        StartMap = 16,
        AwayPlayers = 17,
        CountdownFinished = 18,
        LeaveSlot = 19,
        ReturnToLobby = 20,
        WeaponSelected = 21
    }

    /// <summary>
    /// Set as the last step of LoadMap and cleared by ClearMatch; ReadTeamSetup changes lobby
    /// readiness only while it is false.
    /// </summary>
    public bool IsMapLoaded;
    /// <summary>
    /// Set on clients by a StartMap packet, or by a local ClaimSlot while a map is pending; it
    /// blocks the lobby readiness pass in ReadTeamSetup until ClearMatch clears it.
    /// </summary>
    public bool IsRemoteStartPending;
    /// <summary>
    /// Map announced by StartMap. While it is non-empty, a remote gamer who claims a slot is sent
    /// the current states and then a StartMap with this name; RestartMatch also stores the reloaded
    /// map here.
    /// </summary>
    public string PendingMapName;
    public MapTypes PendingMapType;
    /// <summary>
    /// When true, profiles with IsActive set get no AI steering in UpdateFromInput; marked profiles
    /// are still steered.
    /// </summary>
    public bool SkipLocalInput;

    /// <summary>
    /// Set by ApplyPositionSnapshot or SetRoundReady. Gameplay updates, StartTime and RoundResult
    /// handling need it true, and a PositionSnapshot is applied only while it is false.
    /// </summary>
    private bool m_RoundReady;
    /// <summary>
    /// Set when a RoundResult is applied. UpdateMatch then removes all physics bodies and only
    /// animates scores, and incoming PlayerState and TeamState packets are ignored.
    /// </summary>
    private bool m_GameEnded;
    private List<TileGrid> m_Layers;
    private bool m_ReturnToLobby;
    /// <summary>
    /// Network Id of the gamer whose StartMap or ClaimSlot restarted the countdown; 0 means it was
    /// not started that way. While non-zero, gameplay runs during the countdown and DrawWorld hides
    /// the countdown for an unmarked local player.
    /// </summary>
    public byte starterGamerId;
    /// <summary>
    /// Lets the countdown cue play once per countdown; LoadMap and every countdown restart clear
    /// it.
    /// </summary>
    private bool m_CountdownSoundPlayed;

    public BitmapFont MessageRenderer;
    private Texture2D m_StartTexture;
    /// <summary>
    /// Opacity of the name banner during the countdown, raised toward 1 while the timer is above 3
    /// and lowered toward 0 below 2.
    /// </summary>
    private float m_ResultAlpha;

    private MapController m_CameraDirector;
    /// <summary>
    /// Score table of [value, player index] pairs: FinishTime ticks in race, lap race and chase
    /// maps, PendingPoints in DM maps, empty in other modes. It is rebuilt on each gameplay update,
    /// sent in RoundResult, and then replaced by the list from MatchRules.BuildRanking.
    /// </summary>
    private List<long[]> m_MapObjTicks;
    private bool m_TeamMatch;
    /// <summary>
    /// Recomputed when a gamer leaves a slot; it ends false when any present, non-respawning
    /// profile does not have IsActive set.
    /// </summary>
    public bool AllPlayersReady;
    /// <summary>
    /// Cleared when a countdown starts, when a local gamer claims or leaves a slot and when the
    /// camera intro ends; this class never increments it.
    /// </summary>
    public int IdleTicks;

    private GameRoot m_Screenmanager;
    private SpriteBatch m_SpriteBatch;
    private TiledBackdrop[] m_Clouds;
    private bool m_CloudsWereLoaded;
    private Texture2D m_SlotFrameTexture;
    private Texture2D m_AvatarOverlay;
    private Texture2D m_PointerTexture;
    private Texture2D m_CheckReadyTexture;
    private Texture2D m_StatusTexture;
    private Texture2D m_EmptySlotTexture;
    private Texture2D m_NoAvatarTexture;
    private Texture2D m_ReadyTexture;
    private Texture2D m_RedTexture;
    private Texture2D m_BlueTexture;
    private Texture2D m_BlueOverlayTexture;
    private Texture2D m_RedOverlayTexture;
    private Texture2D m_ResultTextureOverlay;
    private Texture2D m_ResultTexture;
    private SpriteFont m_ResultFont;
    /// <summary>
    /// Entries 0 to 3 are the four HUD slot centres, taken as fractions of the viewport; entry 4
    /// holds the viewport size, which DrawHud halves to find the centre.
    /// </summary>
    private Vector2[] m_Positions;
    /// <summary>
    /// One sparkle effect per HUD slot. RefreshSlots creates them before the round, and sending or
    /// applying a position snapshot stops and clears them.
    /// </summary>
    public ParticleEffect[] PlayerEffects;
    /// <summary>
    /// Profiles by lobby slot. FullState mirrors this list in order, and TeamSetup names players by
    /// their index in it, so host and clients must keep the same order.
    /// </summary>
    public List<PlayerProfile> GamerSlots;
    public Teams TeamList;
    /// <summary>
    /// Objective objects found by LoadMap. Its shape depends on the map type, and the camera
    /// director and the local player's indicators receive it as is.
    /// </summary>
    public MapObject[][] ObjectiveObjects;
    private Cue m_BackgroundSoundCue;
    private Vector3 m_StarPosition;
    private ParticleEffectManager m_ParticleManager;
    private NetworkSession m_NetworkSession;
    /// <summary>
    /// Position in AllGamers of the first local gamer; it stays 0 when none is local.
    /// </summary>
    private int m_LocalIndex;
    public byte PlayerLimit;
    /// <summary>
    /// Makes the host test for round end on every third gameplay update.
    /// </summary>
    private int m_HostCount;
    /// <summary>
    /// Per roster slot, true once a final PlayerState for that slot has been applied; later states
    /// for it are ignored until ApplyPositionSnapshot creates fresh arrays. Its length must cover
    /// Match.players.
    /// </summary>
    private bool[] m_PlayerUpdates = new bool[4];
    /// <summary>
    /// Same guard for team states; only team indices 0 and 1 can be updated.
    /// </summary>
    private bool[] m_TeamUpdates = new bool[2];
    /// <summary>
    /// Seconds left in the start countdown. Exactly 5 marks a countdown that is armed but has not
    /// ticked, and 0 marks one that has finished; UpdateMatch, UpdateCountdown and the StartMap
    /// handling test both exact values.
    /// </summary>
    public float CountdownTimer = 5f;
    /// <summary>
    /// Scale and opacity of the current countdown digit, reset at each whole second in
    /// UpdateCountdown.
    /// </summary>
    private float m_Scale = 1f;
    private float m_Alpha = 1f;
    private IngameMessageManager m_MessageManager = new IngameMessageManager();
    public List<PlayerProfile> SlotGamers = new List<PlayerProfile>();
    /// <summary>
    /// Shared outgoing buffer. XNA's SendData sends and then empties the writer, so each packet
    /// must be fully written and sent before the next one starts.
    /// </summary>
    private PacketWriter m_WriteSessionState = new PacketWriter();
    /// <summary>
    /// Shared incoming buffer. ProcessPackets fills it and reads the packet type, and the Receive
    /// and Apply helpers continue from that position.
    /// </summary>
    private PacketReader m_ReadSessionState = new PacketReader();

    /// <summary>
    /// Initializer of class. Pass a valid NetworkSession which is already started.
    /// </summary>
    /// <param name="sess"></param>
    public GameSession(NetworkSession sess)
    {
        // A missing session is rejected before any state is set.
        if (sess == null)
            throw new ArgumentNullException(StringDecoder.GetString(279175115));

        this.m_NetworkSession = sess;

        // Remembers the first local gamer in AllGamers; the loop stops at the first match.
        for (int i = 0; i < m_NetworkSession.AllGamers.Count; i++)
        {
            if (m_NetworkSession.AllGamers[i].IsLocal)
            {
                this.m_LocalIndex = i;
                break;
            }
        }

        // Starts with an empty score table so GetScoreSnapshot never returns null before the first
        // round.
        this.m_MapObjTicks = new List<long[]>();

        #region Settings
        // Config entry 2 decides team play here; LoadMap recomputes the flag and also honours the
        // map's own TeamMatch setting.
        if (GameHost.Config[2].SettingValue > 0)
            m_TeamMatch = true;
        else
            m_TeamMatch = false;
        #endregion

        // Event, pickup and weapon sound banks are loaded up front; the ambience bank is loaded
        // later, only for maps that name an ambience cue.
        SoundManager.LoadBanks(EventCategory.Ingame_Events);
        SoundManager.LoadBanks(EventCategory.Ingame_Pickups);
        SoundManager.LoadBanks(EventCategory.Weapons_action);
        SoundManager.LoadBanks(EventCategory.Weapons_fire);
        // Match is static, so building a session replaces the shared team list and empties the
        // four-slot roster for every user of Match.
        Match.teams = new Teams();
        Match.players = new PlayerProfile[4];

        // Four sparkle slots, matching the four roster slots and HUD positions.
        PlayerEffects = new ParticleEffect[4];
    }

    /// <summary>
    /// Shared by all instances and by the static CompareMapObjects. LoadMap, CleanUp, RestartMatch
    /// and Dispose change it in place instead of replacing it.
    /// </summary>
    public static Battlefield Match = new Battlefield();

    public bool IsRoundReady()
    {
        return m_RoundReady;
    }

    public void SetRoundReady(bool a)
    {
        m_RoundReady = a;
    }

    public bool IsRoundOver()
    {
        return m_GameEnded;
    }

    public void SetRoundOver(bool a)
    {
        m_GameEnded = a;
    }

    public Battlefield GetMatch()
    {
        return Match;
    }

    public bool IsLobbyReturn()
    {
        return m_ReturnToLobby;
    }

    public void SetLobbyReturn(bool a)
    {
        m_ReturnToLobby = a;
    }

    public MapController GetCameraDirector()
    {
        return m_CameraDirector;
    }

    public void SetCameraDirector(MapController a)
    {
        m_CameraDirector = a;
    }

    /// <summary>
    /// Returns the list itself, not a copy; UpdateMatch clears it each gameplay update and a round
    /// result replaces it, so a caller holding it can see it change or go stale.
    /// </summary>
    public List<long[]> GetScoreSnapshot()
    {
        return m_MapObjTicks;
    }

    public bool IsTeamMatch()
    {
        return m_TeamMatch;
    }

    public SpriteFont GetHudFont()
    {
        return m_ResultFont;
    }

    public ParticleEffectManager GetParticleManager()
    {
        return m_ParticleManager;
    }

    /// <summary>
    /// Must run before LoadMap: it stores the screen manager, creates the SpriteBatch and captures
    /// the particle manager that LoadMap, Spawn and the draw and send paths use. Only the device
    /// and content manager are null-checked.
    /// </summary>
    public void LoadContent(
        GraphicsDevice graphicsDevice,
        ContentManager contentManager,
        GameRoot sManager)
    {
        if (graphicsDevice == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279181189));
        }

        if (contentManager == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279174098));
        }

        this.m_Screenmanager = sManager;

        m_SpriteBatch = new SpriteBatch(graphicsDevice);

        #region ParticleSystem Setup
        // Uses the scene's shared particle manager, so the registrations below stay in effect for
        // all its users until Dispose unregisters them.
        m_ParticleManager = SceneManager.ParticleEffectManager;

        // Each effect is registered under its enum value as id and its enum name as asset name;
        // the third argument is passed per effect as given.
        m_ParticleManager.RegisterParticleSystem((int)ParticleSystemType.ExplosionSmoke, ParticleSystemType.ExplosionSmoke.ToString());
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.ExplosionSmoke, ParticleEffectType.ExplosionSmoke.ToString(), 4);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.Twinkle, ParticleEffectType.Twinkle.ToString(), 4);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.FlameExplosion, ParticleEffectType.FlameExplosion.ToString(), 3);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.FlameImpact, ParticleEffectType.FlameImpact.ToString(), 6);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.Sparks10x40, ParticleEffectType.Sparks10x40.ToString(), 4);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.Sparks20x100, ParticleEffectType.Sparks20x100.ToString(), 3);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.PlasmaBlast, ParticleEffectType.PlasmaBlast.ToString(), 3);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.HookImpact, ParticleEffectType.HookImpact.ToString(), 3);
        m_ParticleManager.RegisterParticleEffect((int)ParticleEffectType.ShieldEffect, ParticleEffectType.ShieldEffect.ToString(), 2);
        // Static hooks so ships and floating messages can spawn effects without a session
        // reference; Dispose clears the PlayerShip hook.
        PlayerShip.ParticleManager = m_ParticleManager;
        FloatingMessage.effects = m_ParticleManager;
        #endregion

        // Asset names come from StringDecoder and are passed to the content manager unchanged.
        m_ResultFont = contentManager.Load<SpriteFont>(StringDecoder.GetString(279169844));
        this.MessageRenderer = new BitmapFont(contentManager, StringDecoder.GetString(279181200), 63, 72);
        this.m_StartTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279181238));
        // Ships load, and the Spark2 type registers, shared resources here; Dispose unloads and
        // unregisters them.
        PlayerShip.Load(contentManager);
        Spark2.Register(m_ParticleManager);

        m_SlotFrameTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279181151));
        m_AvatarOverlay = contentManager.Load<Texture2D>(StringDecoder.GetString(279181179));
        m_StatusTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279181081));
        m_CheckReadyTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279181110));
        m_PointerTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279181014));
        m_EmptySlotTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279167761));
        m_NoAvatarTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279182277));
        m_ReadyTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279181050));
        m_RedTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279180932));
        m_RedOverlayTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279180991));
        m_BlueTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279180890));
        m_BlueOverlayTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279180917));
        m_ResultTextureOverlay = contentManager.Load<Texture2D>(StringDecoder.GetString(279182439));
        m_ResultTexture = contentManager.Load<Texture2D>(StringDecoder.GetString(279171993));
        MapController.LoadContent(contentManager);

        // With a 1280 by 720 viewport, slot 0 lands at (437.76, 186.48) and slot 3 at (840.96,
        // 439.2): two columns and two rows around the screen centre.
        m_Positions = new Vector2[5];
        m_Positions[0] = new Vector2(graphicsDevice.Viewport.Width * 0.342f, graphicsDevice.Viewport.Height * 0.259f);
        m_Positions[1] = new Vector2(graphicsDevice.Viewport.Width * 0.657f, graphicsDevice.Viewport.Height * 0.259f);
        m_Positions[2] = new Vector2(graphicsDevice.Viewport.Width * 0.342f, graphicsDevice.Viewport.Height * 0.61f);
        m_Positions[3] = new Vector2(graphicsDevice.Viewport.Width * 0.657f, graphicsDevice.Viewport.Height * 0.61f);
        // A size, not a position; DrawHud halves it to centre the footer.
        m_Positions[4] = new Vector2(graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height);
    }

    /// <summary>
    /// Builds the whole playing field from a map asset: materials, tile layers, factions, spawned
    /// objects, objective table, energy bases, walls, ambience, clouds and lights. It reuses the
    /// shared roster and must follow LoadContent. It ends with IsMapLoaded set; the round itself
    /// starts once a position snapshot sets m_RoundReady.
    /// </summary>
    public void LoadMap(string mapName, ContentManager contentManager, GraphicsDevice graphicsDevice)
    {
        #region Variable Setup
        // The countdown is re-armed at 5 with the digit scale at 0, and the starter id and static
        // start time are cleared, so a new map begins with an unstarted countdown.
        Match.map = null;
        CountdownTimer = 5.0f;
        m_Alpha = 1.0f;
        m_Scale = 0.0f;
        m_CountdownSoundPlayed = false;
        starterGamerId = 0;
        Map.startTicks = new TimeSpan();
        #endregion

        // Names lacking the expected leading folder are combined with a fixed content folder;
        // names that already start with it are used as given.
        string tmpname = mapName;
        if (!tmpname.StartsWith(StringDecoder.GetString(279180816)))
        {
            tmpname = Path.Combine(StringDecoder.GetString(279180836), tmpname);
        }

        // ContentManager caches loaded assets and returns the same instance for the same name, so
        // the map is cloned and the match changes only its own copy.
        Map map = contentManager.Load<Map>(tmpname).Clone() as Map;

        // The active scene's materials and animated tiles are emptied first so materials of an
        // earlier map cannot be found by name.
        SceneManager.ActiveScene.Materials.Clear();
        SceneManager.ActiveScene.AnimatedTiles.Clear();
        foreach (MaterialInfo m in map.Materials)
        {
            Material mat = new Material();
            mat.Texture = contentManager.Load<Texture2D>(Path.Combine(StringDecoder.GetString(279180857), m.TextureFileName));
            TileSet ts = contentManager.Load<TileSet>(Path.Combine(StringDecoder.GetString(279180857), m.MaterialDefinitionFilename));

            mat.Name = ts.MaterialName;
            // Each tile gets its source rectangle and its position i in the tile set as its index.
            for (int i = 0; i < ts.Tiles.Count; i++)
            {
                MaterialTile tile = new MaterialTile();
                tile.AnimationProperties = ts.Tiles[i].AnimationProperties;
                tile.TileName = ts.Tiles[i].TileName;
                tile.Initialize(mat, new Rectangle(ts.Tiles[i].X, ts.Tiles[i].Y, ts.Tiles[i].W, ts.Tiles[i].H), i);

                // Animated tiles are also registered with the scene so it can advance their
                // animation.
                if (tile.IsAnimated) SceneManager.ActiveScene.AnimatedTiles.Add(tile);

                mat.Tiles.Add(tile);
            }

            SceneManager.ActiveScene.Materials.Add(mat);
        }

        FloatingMessage.LoadAssets(contentManager);

        if (map == null)
        {
            throw new ArgumentNullException(StringDecoder.GetString(279180746));
        }
        Match.map = map;

        m_Layers = new List<TileGrid>();
        foreach (MapLayer l in map.Layers)
        {
            // Looks the material up by name among those just added to the scene.
            Material material = SceneManager.ActiveScene.GetMaterial(l.MaterialName);
            TileGrid layer = new TileGrid();
            layer.Name = l.LayerName;
            layer.Material = material;
            layer.Position = l.Displacement;
            layer.Layer = (int)l.Zindex;
            layer.TileRows = map.MapDimensions.Y;
            layer.TileCols = map.MapDimensions.X;
            layer.TileSize = new Point(map.TileSize.X, map.TileSize.Y);

            TileLayer tileLayer = new TileLayer(layer.TileCols, layer.TileRows);
            tileLayer.Parent = layer;
            tileLayer.Visible = true;
            tileLayer.Name = StringDecoder.GetString(279180765);

            // Layer data is row-major: with 20 columns, the tile at row 2, column 3 is read from
            // LayerData[2*20+3] = LayerData[43].
            int cnt = 0;
            for (int r = 0; r < layer.TileRows; r++)
            {
                for (int c = 0; c < layer.TileCols; c++)
                {
                    int i = l.LayerData[cnt];
                    // The tile array is indexed column first, then row.
                    tileLayer.Tiles[c][r].Index = i;
                    cnt++;
                }
            }

            layer.TileLayers.Add(tileLayer);
            m_Layers.Add(layer);
        }

        #region Players
        // Characters kept from an earlier map are reset before the new round.
        foreach (PlayerProfile p in Match.players)
        {
            if (p != null && p.Character() != null)
            {
                p.Character().ResetForMatch();
            }
        }

        // Offset records each profile's roster slot; WriteTeamSetup sets the same value.
        for (int i = 0; i < Match.players.Length; i++)
        {
            if (Match.players[i] != null)
                Match.players[i].Offset = i;
        }

        // Team play is on when config entry 2 is positive or the map itself is a team map; the
        // result is also published on Map's static fields.
        if (GameHost.Config[2].SettingValue > 0 || Match.map.TeamMatch)
            m_TeamMatch = true;
        else
            m_TeamMatch = false;

        Map.currentTeamMatch = m_TeamMatch;
        Map.currentGameMode = Match.map.MapType;

        // Factions are rebuilt from the map's object settings: the setting whose index equals the
        // map's SettingsID becomes the local faction, and every other one is stored by its
        // SettingID.
        Match.factions.Clear();
        foreach (int index in Match.map.ObjectSettings)
        {
            GameplayObjectSetting goSetting = GameProgress.objectSettings[index];
            if (index == Match.map.SettingsID)
                Match.localFaction = new ProjectileSpawner(goSetting.SettingID, goSetting.ClassName, goSetting.Properties, contentManager, m_ParticleManager);
            else
                Match.factions.Add(goSetting.SettingID, new ProjectileSpawner(goSetting.SettingID, goSetting.ClassName, goSetting.Properties, contentManager, m_ParticleManager));
        }
        #endregion

        #region GameObjects
        // Factions are drawn and the rule set is started before any object spawns, and the map is
        // given the shared team list.
        Match.DrawFactions(m_Screenmanager, m_MessageManager, m_ParticleManager, Match.map);
        MatchRules.StartMap(Match.map);

        Match.map.Teams = Match.teams;
        PhysicsItem.DefaultMargin = Match.map.BaseDrag;

        // The global physics world is emptied here so bodies of an earlier map do not remain when
        // the new objects and walls are created.
        GameHost.Physics.BodyList.Clear();

        Match.effectPool.ResetCollection();

        // Every map object is spawned, either by reinitialising its existing powerup or by
        // creating an entity from its faction.
        foreach (MapObject mo in Match.map.MapObjects)
        {
            Spawn(mo, contentManager, graphicsDevice);
        }

        // Sorting by ZIndex is required by DrawWorld, which draws the list in three consecutive
        // bands (ZIndex up to 0, 1 to 100, above 100) and stops each band at the first object of
        // the next.
        Match.map.MapObjects.Sort(CompareMapObjects);
        Match.map.InitMapObjects(graphicsDevice);

        // CTF: row team-1 holds that team's flag in column 0 and its flag base in column 1. Team
        // values other than 1 or 2 fall outside the two rows.
        if (Match.map.MapType == MapTypes.CTF)
        {
            ObjectiveObjects = new MapObject[2][];
            ObjectiveObjects[0] = new MapObject[2];
            ObjectiveObjects[1] = new MapObject[2];
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is CTFFlag)
                {
                    ObjectiveObjects[Match.map.MapObjects[i].Team - 1][0] = Match.map.MapObjects[i];
                }
                if (Match.map.MapObjects[i].Powerup is CTFFlagBase)
                {
                    ObjectiveObjects[Match.map.MapObjects[i].Team - 1][1] = Match.map.MapObjects[i];
                }
            }
        }
        else if (Match.map.MapType == MapTypes.RACE || Match.map.MapType == MapTypes.LAPRACE)
        {
            // Race modes keep one finish line; when several match, the last one in the sorted list
            // is kept.
            ObjectiveObjects = new MapObject[1][];
            ObjectiveObjects[0] = new MapObject[1];
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is LapRACEFinishLine || Match.map.MapObjects[i].Powerup is RACEFinishLine)
                {
                    ObjectiveObjects[0][0] = Match.map.MapObjects[i];
                }
            }
        }
        else if (Match.map.MapType == MapTypes.FETCH || Match.map.MapType == MapTypes.COLLECT)
        {
            // Fetch modes: row 0 takes up to 15 fetch objects in list order and skips the rest,
            // and row 1 holds the base of team 1 and team 2.
            ObjectiveObjects = new MapObject[2][];
            ObjectiveObjects[0] = new MapObject[15];
            ObjectiveObjects[1] = new MapObject[2];
            int count = 0;
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is FetchObj && count < ObjectiveObjects[0].Length)
                {
                    ObjectiveObjects[0][count] = Match.map.MapObjects[i];
                    count++;
                }
                if (Match.map.MapObjects[i].Powerup is FetchBase)
                {
                    ObjectiveObjects[1][Match.map.MapObjects[i].Team - 1] = Match.map.MapObjects[i];
                }
            }
        }
        else if (Match.map.MapType == MapTypes.FB)
        {
            // Football: row 0 holds the goals by team, row 1 the single ball.
            ObjectiveObjects = new MapObject[2][];
            ObjectiveObjects[0] = new MapObject[2];
            ObjectiveObjects[1] = new MapObject[1];
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is SoccerGoal)
                {
                    ObjectiveObjects[0][Match.map.MapObjects[i].Team - 1] = Match.map.MapObjects[i];
                }
                else if (Match.map.MapObjects[i].Powerup is FootBall)
                {
                    ObjectiveObjects[1][0] = Match.map.MapObjects[i];
                }
            }
        }
        else if (Match.map.MapType == MapTypes.CHASE || Match.map.MapType == MapTypes.FLEE)
        {
            // Chase modes keep one chase object, which each present player's character is then
            // given as its carried object.
            ObjectiveObjects = new MapObject[1][];
            ObjectiveObjects[0] = new MapObject[1];
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is ChaseObj)
                {
                    ObjectiveObjects[0][0] = Match.map.MapObjects[i];
                }
            }
            for (int i = 0; i < Match.players.Length; i++)
            {
                if (Match.players[i] != null)
                    Match.players[i].Character().SetCarriedObject(ObjectiveObjects[0][0]);
            }
        }
        else if (Match.map.MapType == MapTypes.CLAIM || Match.map.MapType == MapTypes.RECLAIM)
        {
            // Claim modes count matching objects first so the row is sized exactly, then fill it
            // in a second pass; with none, the row is empty.
            ObjectiveObjects = new MapObject[1][];
            int count = 0;
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is PurifyInputObject)
                {
                    count++;
                }
            }
            ObjectiveObjects[0] = new MapObject[count];
            count = 0;
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Powerup is PurifyInputObject && count < ObjectiveObjects[0].Length)
                {
                    ObjectiveObjects[0][count] = Match.map.MapObjects[i];
                    count++;
                }
            }
        }
        else if (Match.map.MapType == MapTypes.DEFENSE)
        {
            // Defense keeps the first object whose name equals a fixed string.
            ObjectiveObjects = new MapObject[1][];
            ObjectiveObjects[0] = new MapObject[1];
            for (int i = 0; i < Match.map.MapObjects.Count; i++)
            {
                if (Match.map.MapObjects[i].Name == StringDecoder.GetString(279180783))
                {
                    ObjectiveObjects[0][0] = Match.map.MapObjects[i];
                    break;
                }
            }
        }
        else if (Match.map.MapType == MapTypes.CHECKPOINTFREE)
        {
            // For CHECKPOINTFREE and any other mode not listed, ObjectiveObjects is not reassigned
            // here; this mode only picks a random effect pool index.
            Match.effectPool.selectedIndex = Match.effectPool.GetRandomIndex();
        }
        #endregion

        #region Energy, Clouds
        // Each energy base takes its settings from the faction with the object's SettingID, which
        // must be among the non-local factions.
        foreach (EnergyBaseObject o in Match.map.EnergyBaseObjects)
        {
            EnergyBase e = new EnergyBase();
            e.SetUp(Match.factions[o.SettingID], null);
            e.Position = o.MapPosition;
            e.Initialize();
            Match.energies.Add(e);
        }

        m_CameraDirector = new MapController(Match.map, contentManager);

        // Fixed point passed to asteroid drawing, 100 units along z.
        m_StarPosition = new Vector3(0.0f, 0.0f, 100.0f);

        foreach (CollisionRectangleObject cro in Match.map.CollisionRectangleObjects)
        {
            // Map units are scaled by 0.1 into physics units and the body is placed at the
            // rectangle's centre: a rectangle at (100, 50) sized 40 by 20 becomes a 4 by 2 box
            // centred at (12, 6).
            Fixture f = FixtureFactory.CreateRectangle(GameHost.Physics, cro.CollisionRectangle.Width * 0.1f, cro.CollisionRectangle.Height * 0.1f, 1.0f);
            f.Body.Position = new Vector2(cro.CollisionRectangle.X * 0.1f + cro.CollisionRectangle.Width * 0.1f * 0.5f, cro.CollisionRectangle.Y * 0.1f + cro.CollisionRectangle.Height * 0.1f * 0.5f);
            f.Body.BodyType = BodyType.Static;
            f.CollisionFilter.CollisionCategories = GameProgress.wallCategory;
            f.Restitution = 0.7f;
        }

        // Collision polygons use the sprite's joints as vertices as they are, with no 0.1 scaling,
        // and become static walls in the wall category with restitution 0.7.
        foreach (VectorSprite vs in Match.map.CollisionVectors)
        {
            Vertices vs1 = new Vertices();
            foreach (Vector2 v2 in vs.VectorSpriteJoints)
            {
                vs1.Add(v2);
            }
            Fixture f = FixtureFactory.CreatePolygon(GameHost.Physics, vs1, 1.0f);
            f.Body.BodyType = BodyType.Static;
            f.CollisionFilter.CollisionCategories = GameProgress.wallCategory;
            f.Restitution = 0.7f;
        }

        // An ambience cue name longer than 3 characters loads the ambience bank and starts the
        // cue; CleanUp stops it.
        if (Match.map.AmbienceCueName.Length > 3)
        {
            SoundManager.LoadBanks(EventCategory.Ambience);
            m_BackgroundSoundCue = SoundManager.GetCue2(EventCategory.Ambience, Match.map.AmbienceCueName);
            m_BackgroundSoundCue.Play();
        }
        #endregion

        #region Post-Clouds-Load
        // Clouds are built only when the map's cloud string is longer than 3 characters;
        // m_CloudsWereLoaded then gates scrolling in UpdateMatch and drawing in DrawWorld.
        if (Match.map.Clouds.Length > 3)
        {
            m_CloudsWereLoaded = true;
            SpriteAtlas atlas = new SpriteAtlas(Match.map.CloudTexture);
            // Region 14 covers the whole cloud texture; every backdrop cell below is set to it.
            atlas.AddRegion(14, new Rectangle(0, 0, Match.map.CloudTexture.Width, Match.map.CloudTexture.Height));

            int layerCount = 1;
            // The layer count comes from key 75 of the local faction's settings, default 1.
            if (Match.localFaction.settings.ContainsKey(75))
            {
                layerCount = (int)Match.localFaction.settings[75];
            }

            this.m_Clouds = new TiledBackdrop[layerCount];
            // Each backdrop is a square grid sized from the map area: a 60 by 40 map gives 2400 /
            // 6 + 1 = 401 cells per side.
            int tileCount = Match.map.MapDimensions.X * Match.map.MapDimensions.Y / 6 + 1;
            for (int c = 0; c < layerCount; c++)
            {
                // (c + 1) / layerCount is integer division, so with three layers the last argument
                // is 0.5, 0.5 and 1.0, and with one layer it is 1.0.
                this.m_Clouds[c] = new TiledBackdrop(Match.map.CloudTexture.Width, Match.map.CloudTexture.Height,
                    tileCount, tileCount,
                    new Vector2(-640f, -360f), atlas,
                    true, 0.5f + (c + 1) / layerCount * 0.5f);
            }
            for (int r = 0; r < tileCount; r++)
            {
                for (int i = 0; i < tileCount; i++)
                {
                    for (int c = 0; c < layerCount; c++)
                    {
                        this.m_Clouds[c].SetTile(r, i, 14);
                    }
                }
            }
        }
        else
            m_CloudsWereLoaded = false;

        // Each present player's name is rendered once into a label texture that DrawWorld draws
        // above nearby ships.
        for (int i = 0; i < Match.players.Length; i++)
        {
            if (Match.players[i] != null)
            {
                Match.players[i].RenderLabel(m_SpriteBatch, m_ResultFont);
            }
        }

        // Lighting is set up only for maps darker than full ambience; each character gets a white
        // light of radius 150 at its position.
        if (Match.map.LightAmbience < 1.0f)
        {
            Match.map.LightSources.LoadContent(graphicsDevice, contentManager);
            Match.map.ConvexHulls.LoadContent(graphicsDevice);
            foreach (PlayerProfile p in Match.players)
            {
                if (p != null && p.Character() != null)
                {
                    LightSource l = new LightSource(new Vector3(1.00f, 1.00f, 1.00f), 150, p.Character().Position);
                    p.Character().SetLight(l);
                    Match.map.LightSources.Add(l);
                }
            }
        }
        #endregion

        // A zero-length step lets the physics world take in the bodies created above without
        // advancing time; the forced collection clears loading garbage before play starts.
        GameHost.Physics.Step(0.0f);
        System.GC.Collect();
        IsMapLoaded = true;
    }

    /// <summary>
    /// Puts one map object into play. An existing powerup is reinitialised at the object's map
    /// position with zero velocity; otherwise the object's faction creates an entity, owned per
    /// FindTeamOwner. Objects with a negative SettingID are skipped. The content and device
    /// arguments are not used, so SpawnMapObject passes nulls.
    /// </summary>
    private void Spawn(
        MapObject mapObject,
        ContentManager contentManager,
        GraphicsDevice graphicsDevice)
    {
        PhysicsItem o = null;

        if (mapObject.SettingID > -1)
        {
            if (mapObject.Powerup != null)
            {
                ((PhysicsItem)mapObject.Powerup).Initialize();
                ((PhysicsItem)mapObject.Powerup).Position = mapObject.MapPosition;
                ((PhysicsItem)mapObject.Powerup).Velocity = Vector2.Zero;
            }
            else
            {
                // The faction must exist for the object's SettingID; the owner may be null when no
                // player matches.
                o = Match.factions[mapObject.SettingID].CreateEntity(mapObject.MapPosition, FindTeamOwner(mapObject.Team));
            }
        }

        // Only newly created entities reach this block, so an existing powerup keeps its ZIndex
        // and layer.
        if (o != null)
        {
            // Key 62 of the faction's settings overrides the object's ZIndex.
            if (Match.factions[mapObject.SettingID].settings.ContainsKey(62))
                mapObject.ZIndex = (int)Match.factions[mapObject.SettingID].settings[62];
            o.Initialize();
            o.Position = mapObject.MapPosition;
            mapObject.Powerup = o;
            // Negative ZIndex puts the entity on layer 9 and ZIndex above 100 on layer 2; 0 to 100
            // keeps the entity's own layer.
            if (mapObject.ZIndex < 0) o.Layer = 9;
            else if (mapObject.ZIndex > 100) o.Layer = 2;
        }
    }

    /// <summary>
    /// Send our packaged session state to the network.
    /// </summary>
    public void SendPositionSnapshot()
    {
        if ((m_NetworkSession != null) &&
            (!m_NetworkSession.IsDisposed) &&
                (m_NetworkSession.LocalGamers.Count > 0))
        {
            // Layout: the packet type, then one Vector2 per roster slot in order, Vector2.Zero for
            // empty slots; ApplyPositionSnapshot reads exactly Match.players.Length vectors, so
            // both sides need the same roster length.
            m_WriteSessionState.Write((int)PacketType.PositionSnapshot);

            // Lobby sparkles are stopped and dropped as play begins.
            for (int i = 0; i < Match.players.Length; i++)
            {
                if (Match.players[i] != null && PlayerEffects[i] != null)
                {
                    PlayerEffects[i].Stop(false);
                    PlayerEffects[i] = null;
                }
            }

            for (int i = 0; i < Match.players.Length; i++)
            {
                PlayerProfile p = Match.players[i];
                Vector2 mapPos = Vector2.Zero;

                if (p != null && p.Character() != null)
                {
                    // Characters are reinitialised before their spawn is chosen; players placed
                    // earlier in the loop already have their new positions when later ones search.
                    p.Character().Initialize();

                    mapPos = p.Character().Position = CollisionHandler.FindSpawnPosition(p.Character(), Match.players, p.Character().GetHalfExtent(), Match.map);
                    p.Character().TargetScore = 0;
                }

                m_WriteSessionState.Write(mapPos);
            }

            // A zero-length step registers the moved bodies before the snapshot goes out.
            GameHost.Physics.Step(0.0f);
            m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
        }
    }

    /// <summary>
    /// Chooses the owner for a newly spawned entity. When config entry 0 equals 4, the first
    /// present, enabled character is used regardless of team; otherwise the first character whose
    /// team index equals teamnr. Returns null when nothing matches.
    /// </summary>
    private PlayerShip FindTeamOwner(int teamnr)
    {
        PlayerShip ret = null;

        if (GameHost.Config[0].SettingValue == 4)
        {
            for (int i = 0; i < Match.players.Length; i++)
            {
                if (Match.players[i] != null && Match.players[i].Character() != null && !Match.players[i].Character().IsDisabled)
                {
                    ret = Match.players[i].Character();
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < Match.players.Length; i++)
            {
                if (Match.players[i] != null && Match.players[i].Character() != null && Match.players[i].Character().GameContext.TeamIndex == teamnr)
                {
                    ret = Match.players[i].Character();
                    break;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Starts a round from a PositionSnapshot already opened in m_ReadSessionState. It clears the
    /// round-end flag, score table, lobby-return flag and final-update guards, places each
    /// character, and sets m_RoundReady last.
    /// </summary>
    public void ApplyPositionSnapshot()
    {
        m_GameEnded = false;

        this.m_MapObjTicks = new List<long[]>();
        this.m_ReturnToLobby = false;
        this.m_PlayerUpdates = new bool[4];
        this.m_TeamUpdates = new bool[2];

        for (int i = 0; i < Match.players.Length; i++)
        {
            if (Match.players[i] != null && PlayerEffects[i] != null)
            {
                PlayerEffects[i].Stop(false);
                PlayerEffects[i] = null;
            }
            PlayerProfile p = Match.players[i];
            // A vector is read for every slot, including empty ones, so the reader stays aligned
            // with the sender's layout.
            Vector2 mapPos = this.m_ReadSessionState.ReadVector2();
            if (p != null && p.Character() != null)
            {
                p.Character().Position = mapPos;
                p.Character().TargetScore = 0;
                p.IsMarked = false;
                p.Character().Initialize();
            }
        }

        m_RoundReady = true;
    }

    /// <summary>
    /// Per-frame match step. Packets are handled before the round-end check so a RoundResult read
    /// this frame takes effect at once.
    /// </summary>
    public void UpdateMatch(float dt, bool IsMapFinished)
    {
        if (m_CloudsWereLoaded)
        {
            for (int i = 0; i < m_Clouds.Length; i++)
                m_Clouds[i].Scroll(dt);
        }

        ProcessPackets();

        if (m_GameEnded)
        {
            // After the round ends, bodies are removed from last to first so removal does not
            // shift the indices still to visit; zero-length steps before and after let the world
            // settle.
            GameHost.Physics.Step(0.0f);
            for (int bi = GameHost.Physics.BodyList.Count - 1; bi >= 0; bi--)
            {
                if (GameHost.Physics.BodyList[bi].UserData is PhysicsItem)
                {
                    PhysicsItem i = GameHost.Physics.BodyList[bi].UserData as PhysicsItem;
                    i.Detach();
                }
                GameHost.Physics.RemoveBody(GameHost.Physics.BodyList[bi]);
            }
            GameHost.Physics.Step(0.0f);
            for (int i = 0; i < Match.players.Length; i++)
            {
                PlayerProfile p = Match.players[i];
                if (p != null && p.Character() != null)
                {
                    if (p.Character().IsInitialized)
                    {
                        p.Character().UpdateScore(dt);
                    }
                    if (p.Character().ReturnProgress < 1.0f)
                    {
                        p.Character().IsDirty = true;
                        // ReturnProgress climbs to 1 at 1 per second: at 0.25 with dt 0.016 it
                        // becomes 0.266.
                        p.Character().ReturnProgress = System.Math.Min(1.0f, p.Character().ReturnProgress + dt);
                    }
                }
            }
            return;
        }

        // Gameplay and the countdown need a ready round in a session that is still playing.
        if (!m_GameEnded && m_RoundReady && m_NetworkSession != null && !m_NetworkSession.IsDisposed && m_NetworkSession.SessionState == NetworkSessionState.Playing)
        {
            // The world advances when the countdown is under 1 second, exactly at the armed value
            // 5, or when a starter gamer began the countdown; between those, only the countdown
            // and camera update.
            if (CountdownTimer < 1.0f || CountdownTimer == 5.0f || starterGamerId > 0)
            {
                #region Map Running Get TimeStamp
                // The score table is refilled from scratch each time: race-style modes rank by
                // finish ticks, DM by PendingPoints, and other modes leave it empty.
                m_MapObjTicks.Clear();
                if (Match.map.MapType == MapTypes.RACE || Match.map.MapType == MapTypes.LAPRACE || Match.map.MapType == MapTypes.CHASE)
                {
                    for (int i = 0; i < Match.players.Length; i++)
                    {
                        if (Match.players[i] != null && Match.players[i].Character() != null)
                            m_MapObjTicks.Add(new long[] { Match.players[i].Character().FinishTime.Ticks, i });
                    }
                }
                else if (Match.map.MapType == MapTypes.DM)
                {
                    for (int i = 0; i < Match.players.Length; i++)
                    {
                        if (Match.players[i] != null && Match.players[i].Character() != null)
                            m_MapObjTicks.Add(new long[] { Match.players[i].Character().PendingPoints, i });
                    }
                }
                #endregion

                #region Update in Host or local
                if (this.m_NetworkSession.IsHost && !m_GameEnded)
                {
                    LocalNetworkGamer gg = this.m_NetworkSession.Host as LocalNetworkGamer;

                    // Counter trace: 0 becomes 1, 1 becomes 2, and at 2 the round is tested and
                    // the counter returns to 0, so the test runs on every third update.
                    if (m_HostCount >= 2)
                    {
                        // On round end the host broadcasts final team and player states and the
                        // RoundResult; the round ends locally once that packet is received.
                        if (MatchRules.IsRoundOver(m_MapObjTicks, Match.players, Match.teams, m_TeamMatch))
                        {
                            this.SendRoundResult(gg);
                        }
                        m_HostCount = 0;
                    }
                    else
                        m_HostCount++;

                    // For missing or inactive objects, RespawnNow advances the object's timer;
                    // when it reports due, the host broadcasts the object's list index and skips
                    // the timer reset for that object.
                    foreach (MapObject mo in Match.map.MapObjects)
                    {
                        if (mo.Powerup == null || !((PhysicsItem)mo.Powerup).IsInitialized)
                        {
                            if (mo.RespawnNow(dt))
                            {
                                this.m_WriteSessionState.Write((int)PacketType.SpawnMapObject);
                                this.m_WriteSessionState.Write(Match.map.MapObjects.IndexOf(mo));
                                gg.SendData(this.m_WriteSessionState, SendDataOptions.ReliableInOrder);
                                continue;
                            }
                        }
                        // Objects that are in play have their respawn timer reset so a full delay
                        // runs after they next vanish.
                        if (mo.Powerup != null && ((PhysicsItem)mo.Powerup).IsInitialized)
                        {
                            mo.ResetTimer();
                        }
                    }
                }
                #endregion

                m_MessageManager.UpdateMessages(dt);

                // Input and AI steering stop once the map is finished, while objects and physics
                // keep running.
                if (!IsMapFinished)
                {
                    UpdateFromInput(dt);
                }

                #region Manage MapObjects
                // Five objective types carry a return flag. When it is raised and the object is
                // more than 2 units from its map position, flame effects mark both points and the
                // object jumps home; the flag is cleared either way, and only the first matching
                // type applies.
                for (int i = 0; i < Match.map.MapObjects.Count; i++)
                {
                    MapObject mo = Match.map.MapObjects[i];

                    if (mo.Powerup != null && ((PhysicsItem)mo.Powerup).IsInitialized)
                    {
                        if (mo.Powerup is FootBall && ((FootBall)mo.Powerup).cycleElapsed)
                        {
                            if (Vector2.Distance(mo.MapPosition, ((FootBall)mo.Powerup).Position) > 2.0f)
                            {
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, ((FootBall)mo.Powerup).Position);
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, mo.MapPosition);
                                ((FootBall)mo.Powerup).Position = mo.MapPosition;
                            }
                            ((FootBall)mo.Powerup).cycleElapsed = false;
                        }
                        else if (mo.Powerup is ChaseObj && ((ChaseObj)mo.Powerup).timerElapsed)
                        {
                            if (Vector2.Distance(mo.MapPosition, ((ChaseObj)mo.Powerup).Position) > 2.0f)
                            {
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, ((ChaseObj)mo.Powerup).Position);
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, mo.MapPosition);
                                ((ChaseObj)mo.Powerup).Position = mo.MapPosition;
                            }
                            ((ChaseObj)mo.Powerup).timerElapsed = false;
                        }
                        else if (mo.Powerup is CTFFlag && ((CTFFlag)mo.Powerup).ReadyToReturn)
                        {
                            if (Vector2.Distance(mo.MapPosition, ((CTFFlag)mo.Powerup).Position) > 2.0f)
                            {
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, ((CTFFlag)mo.Powerup).Position);
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, mo.MapPosition);
                                ((CTFFlag)mo.Powerup).Position = mo.MapPosition;
                            }
                            ((CTFFlag)mo.Powerup).ReadyToReturn = false;
                        }
                        else if (mo.Powerup is FetchObj && ((FetchObj)mo.Powerup).PulseReady)
                        {
                            if (Vector2.Distance(mo.MapPosition, ((FetchObj)mo.Powerup).Position) > 2.0f)
                            {
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, ((FetchObj)mo.Powerup).Position);
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, mo.MapPosition);
                                ((FetchObj)mo.Powerup).Position = mo.MapPosition;
                            }
                            ((FetchObj)mo.Powerup).PulseReady = false;
                        }
                        else if (mo.Powerup is CustomPowerUp && ((CustomPowerUp)mo.Powerup).Pulsed)
                        {
                            if (Vector2.Distance(mo.MapPosition, ((CustomPowerUp)mo.Powerup).Position) > 2.0f)
                            {
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, ((CustomPowerUp)mo.Powerup).Position);
                                this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, mo.MapPosition);
                                ((CustomPowerUp)mo.Powerup).Position = mo.MapPosition;
                            }
                            ((CustomPowerUp)mo.Powerup).Pulsed = false;
                        }
                        ((PhysicsItem)mo.Powerup).Update(dt);
                    }
                }

                foreach (EnergyBase e in Match.energies)
                {
                    if (e != null && e.IsInitialized)
                    {
                        e.Update(dt);
                    }
                }

                foreach (Asteroid a in Match.map.AsteroidObjects)
                {
                    a.Update(dt);
                }

                Match.projectileStore.UpdateAll(dt);
                #endregion

                #region Manage Players
                // Characters outside the map area are respawned: with 50 tiles of 32 units, x must
                // stay within 0 to 1600.
                for (int i = 0; i < Match.players.Length; i++)
                {
                    PlayerProfile p = Match.players[i];
                    if (p != null && p.Character() != null)
                    {
                        if (p.Character().IsInitialized)
                        {
                            if (p.Character().Position.X < 0.0f || p.Character().Position.X > Match.map.MapDimensions.X * Match.map.TileSize.X ||
                                p.Character().Position.Y < 0.0f || p.Character().Position.Y > Match.map.MapDimensions.Y * Match.map.TileSize.Y)
                            {
                                this.RespawnPlayer(i, CollisionHandler.FindSpawnPosition(p.Character(), Match.players, p.Character().GetHalfExtent(), Match.map));
                            }

                            p.Character().Update(dt);

                            // A negative shield sends PlayerDied on each update until the
                            // character is dying; uninitialised characters are respawned at once.
                            if (p.Character().GetShield() < 0 && !p.Character().IsDying)
                            {
                                this.SendPlayerDied(i);
                            }
                        }
                        else
                        {
                            this.RespawnPlayer(i, CollisionHandler.FindSpawnPosition(p.Character(), Match.players, p.Character().GetHalfExtent(), Match.map));
                        }
                    }
                }
                // The step is capped at 0.033 s, so a 0.1 s frame advances physics by only 0.033
                // s; the iteration counts set afterwards apply from the next step.
                GameHost.Physics.Step(System.Math.Min(dt, 0.033f));
                FarseerPhysics.Settings.VelocityIterations = 5;
                FarseerPhysics.Settings.PositionIterations = 3;
                #endregion
            }

            // The countdown and camera update whenever the round is active, even while the world
            // is held.
            UpdateCountdown(dt);
            m_CameraDirector.Update(dt);
        }
    }

    /// <summary>
    /// Advances the start countdown and its digit animation, and ends it when the timer drops below
    /// 0.
    /// </summary>
    private void UpdateCountdown(float dt)
    {
        // Reads as (timer non-zero and camera intro not running) or timer exactly 5, so an armed
        // countdown takes its first tick even during the intro.
        if (CountdownTimer != 0f && !MapController.isEnabled || CountdownTimer == 5f)
        {
            CountdownTimer -= dt;
            // The fraction is above 0.95 just after each whole second (4.98 gives 0.98), so the
            // digit restarts small and opaque, then grows by 2 and fades by 1 per second.
            if (CountdownTimer % 1f > 0.95f)
            {
                m_Scale = 0f;
                m_Alpha = 1f;
            }
            m_Scale += dt * 2f;
            m_Alpha -= dt;

            if (CountdownTimer > 3f && m_ResultAlpha < 1f)
            {
                m_ResultAlpha = System.Math.Min(m_ResultAlpha + dt * 2f, 1f);
            }
            else if (CountdownTimer < 2f && m_ResultAlpha > 0f)
            {
                m_ResultAlpha = System.Math.Max(m_ResultAlpha - dt * 2f, 0f);
            }

            // On expiry the start time is cleared only when no starter gamer began this countdown;
            // then the timer and starter are reset.
            if (CountdownTimer < 0f)
            {
                if (starterGamerId == 0)
                {
                    Match.map.StartTicks = new TimeSpan();
                }
                CountdownTimer = 0f;
                starterGamerId = 0;
                // Each local gamer bound to a profile tells the session its countdown finished,
                // which clears that profile's IsMarked on receivers.
                foreach (LocalNetworkGamer gamer in m_NetworkSession.LocalGamers)
                {
                    if (gamer.Tag != null)
                    {
                        m_WriteSessionState.Write((int)PacketType.CountdownFinished);
                        gamer.SendData(m_WriteSessionState, SendDataOptions.Reliable);
                    }
                }
            }

            // The countdown cue plays once, when the timer first falls below 4.1.
            if (CountdownTimer < 4.1f && !m_CountdownSoundPlayed)
            {
                m_CountdownSoundPlayed = true;
                SoundManager.PlayCue2(EventCategory.Ingame_Events, StringDecoder.GetString(279180772));
            }
        }
    }

    /// <summary>
    /// Moves a character to the given spawn point and reinitialises it; indices past the roster and
    /// empty slots are ignored.
    /// </summary>
    private void RespawnPlayer(int player, Vector2 mapPosition)
    {
        if (player < Match.players.Length)
        {
            PlayerProfile p = Match.players[player];
            if (p != null && p.Character() != null)
            {
                p.Character().Position = mapPosition;
                p.Character().Initialize();
            }
        }
    }

    /// <summary>
    /// Handles the host's spawn request: out-of-range indices are ignored, the object is spawned
    /// and a flame effect marks its powerup.
    /// </summary>
    private void SpawnMapObject(int mapObject)
    {
        if (mapObject < 0 || mapObject >= Match.map.MapObjects.Count)
            return;

        MapObject m = Match.map.MapObjects[mapObject];

        Spawn(m, null, null);
        if (m != null && m.Powerup != null)
            this.m_ParticleManager.SpawnEffect((int)ParticleEffectType.FlameImpact, (PhysicsItem)m.Powerup);
    }

    /// <summary>
    /// Feeds input to characters. In each condition &amp;&amp; binds before ||. Present,
    /// non-respawning profiles qualify when they are neither active nor marked, or on the host for
    /// any profile. Unmarked inactive leaders read this machine's mouse, gamepad and keyboard for
    /// their PlayerIndex; active profiles (unless SkipLocalInput) and marked ones are steered by
    /// their controller.
    /// </summary>
    private void UpdateFromInput(float dt)
    {
        if (m_NetworkSession != null && !m_NetworkSession.IsDisposed)
        {
            if (m_NetworkSession.LocalGamers.Count > 0 || m_NetworkSession.IsHost)
            {
                for (int i = 0; i < Match.players.Length; i++)
                {
                    PlayerProfile p = Match.players[i];
                    // Character() is used without a null check here, so every present profile
                    // needs a character.
                    if (p != null && !p.Character().GetIsRespawning())
                    {
                        if (!p.IsActive && !p.IsMarked || m_NetworkSession.IsHost)
                        {
                            if (!p.IsActive && !p.IsMarked && p.IsLeader)
                            {
                                InputState2 input = new InputState2(
                                    new MouseState?(Mouse.GetState()),
                                    GamePad.GetState(p.Player),
                                    Keyboard.GetState(p.Player));

                                p.Character().SetInput(input);
                            }
                            else if (p.IsActive && !SkipLocalInput || p.IsMarked)
                            {
                                InputState2 bot_input = p.Controller.Steer(this, dt);

                                p.Character().SetInput(bot_input);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends one PlayerState per qualifying roster slot. force sends every present slot; otherwise
    /// the same ownership rules as UpdateFromInput pick the slots this machine sends. positionOnly
    /// drops all fields after velocity, and reliable chooses ReliableInOrder over InOrder.
    /// </summary>
    private void SendPlayerStates(bool positionOnly, bool reliable, bool force)
    {
        if (m_NetworkSession != null && !m_NetworkSession.IsDisposed)
        {
            if (m_NetworkSession.LocalGamers.Count > 0 || m_NetworkSession.IsHost)
            {
                for (int i = 0; i < Match.players.Length; i++)
                {
                    PlayerProfile p = Match.players[i];
                    if (p != null)
                    {
                        if (force || (p.IsActive && m_NetworkSession.IsHost || (!p.IsActive && !p.IsMarked && p.IsLeader || p.IsMarked && m_NetworkSession.IsHost)))
                        {
                            PlayerShip ship = p.Character();
                            // Layout read back by ReceivePlayerState: type, slot, positionOnly
                            // flag, position, velocity, then the full fields in this exact order
                            // ending with the lap count and one tick value per lap.
                            m_WriteSessionState.Write((int)PacketType.PlayerState);
                            m_WriteSessionState.Write(i);
                            m_WriteSessionState.Write(positionOnly);
                            m_WriteSessionState.Write(ship.Position);
                            m_WriteSessionState.Write(ship.Velocity);
                            if (!positionOnly)
                            {
                                m_WriteSessionState.Write(ship.GetRotation());
                                m_WriteSessionState.Write(ship.GetHealth());
                                m_WriteSessionState.Write(ship.GetShield());
                                m_WriteSessionState.Write(ship.TargetScore);
                                m_WriteSessionState.Write(ship.PendingPoints);
                                m_WriteSessionState.Write(ship.RoundKills);
                                m_WriteSessionState.Write(ship.PendingScore);
                                m_WriteSessionState.Write(ship.RoundDeaths);
                                m_WriteSessionState.Write(ship.RoundAssists);
                                m_WriteSessionState.Write(ship.FinishTime.Ticks);
                                // The final-update flag is false here; only SendRoundResult sends
                                // true, which locks the slot on receivers.
                                m_WriteSessionState.Write(false);
                                m_WriteSessionState.Write(ship.NextRacePoint);
                                m_WriteSessionState.Write(ship.LapTimes.Count);
                                for (int lap = 0; lap < ship.LapTimes.Count; lap++)
                                {
                                    m_WriteSessionState.Write(ship.LapTimes[lap].Ticks);
                                }
                            }
                            if (reliable)
                                m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
                            else
                                m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.InOrder);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends one TeamState per team with the final flag false, so receivers keep accepting later
    /// team updates.
    /// </summary>
    private void SendTeamStates(bool reliable)
    {
        if (m_NetworkSession != null && !m_NetworkSession.IsDisposed)
        {
            for (int i = 0; i < Match.teams.Count; i++)
            {
                m_WriteSessionState.Write((int)PacketType.TeamState);
                m_WriteSessionState.Write(i);
                m_WriteSessionState.Write(Match.teams[i].Score);
                m_WriteSessionState.Write(Match.teams[i].Time.Ticks);
                m_WriteSessionState.Write(false);
                if (reliable)
                    m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
                else
                    m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.InOrder);
            }
        }
    }

    /// <summary>
    /// Reports a death: the killer is the roster slot whose character is the last attacker, or -1
    /// when there is no PlayerShip attacker or it is the victim itself.
    /// </summary>
    private void SendPlayerDied(int player)
    {
        if (m_NetworkSession != null && !m_NetworkSession.IsDisposed && m_NetworkSession.LocalGamers.Count > 0)
        {
            PlayerProfile p = Match.players[player];
            if (p != null && p.Character() != null)
            {
                int killer = -1;
                PlayerShip attacker = p.Character().GetLastAttacker() as PlayerShip;
                if (attacker != null && attacker != p.Character())
                {
                    for (int i = 0; i < Match.players.Length; i++)
                    {
                        PlayerProfile other = Match.players[i];
                        if (other != null && other.Character() != null && other.Character() == attacker)
                        {
                            killer = i;
                            break;
                        }
                    }
                }
                // Layout: type, victim slot, killer slot or -1; HandlePlayerDied applies it.
                m_WriteSessionState.Write((int)PacketType.PlayerDied);
                m_WriteSessionState.Write(player);
                m_WriteSessionState.Write(killer);
                m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
            }
        }
    }

    /// <summary>
    /// Sends the round's final data in order: team states with the final flag, player states with
    /// the final flag, then the score table. Receivers lock teams and players on the final flags
    /// before the RoundResult ends the round.
    /// </summary>
    private void SendRoundResult(LocalNetworkGamer host)
    {
        for (int i = 0; i < Match.teams.Count; i++)
        {
            m_WriteSessionState.Write((int)PacketType.TeamState);
            m_WriteSessionState.Write(i);
            m_WriteSessionState.Write(Match.teams[i].Score);
            m_WriteSessionState.Write(Match.teams[i].Time.Ticks);
            m_WriteSessionState.Write(true);
            m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
        }

        for (int i = 0; i < Match.players.Length; i++)
        {
            if (Match.players[i] != null)
            {
                PlayerShip ship = Match.players[i].Character();
                // Any open combo is banked into the ship's score before its final state is
                // written.
                ship.GetCombo().CollectScore(ship);
                m_WriteSessionState.Write((int)PacketType.PlayerState);
                m_WriteSessionState.Write(i);
                m_WriteSessionState.Write(false);
                m_WriteSessionState.Write(ship.Position);
                m_WriteSessionState.Write(ship.Velocity);
                m_WriteSessionState.Write(ship.GetRotation());
                m_WriteSessionState.Write(ship.GetHealth());
                m_WriteSessionState.Write(ship.GetShield());
                m_WriteSessionState.Write(ship.TargetScore);
                m_WriteSessionState.Write(ship.PendingPoints);
                m_WriteSessionState.Write(ship.RoundKills);
                m_WriteSessionState.Write(ship.PendingScore);
                m_WriteSessionState.Write(ship.RoundDeaths);
                m_WriteSessionState.Write(ship.RoundAssists);
                m_WriteSessionState.Write(ship.FinishTime.Ticks);
                m_WriteSessionState.Write(true);
                m_WriteSessionState.Write(ship.NextRacePoint);
                m_WriteSessionState.Write(ship.LapTimes.Count);
                for (int lap = 0; lap < ship.LapTimes.Count; lap++)
                {
                    m_WriteSessionState.Write(ship.LapTimes[lap].Ticks);
                }
                m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
            }
        }

        // Each table entry is written as two Int64 values, 16 bytes, matching the receiver's
        // byte-count clamp.
        m_WriteSessionState.Write((int)PacketType.RoundResult);
        m_WriteSessionState.Write(m_MapObjTicks.Count);
        for (int i = 0; i < m_MapObjTicks.Count; i++)
        {
            m_WriteSessionState.Write(m_MapObjTicks[i][0]);
            m_WriteSessionState.Write(m_MapObjTicks[i][1]);
        }
        host.SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
    }

    /// <summary>
    /// Broadcasts a slot's selected weapon id, or -1 for none, unreliably in order, and clears the
    /// change flag.
    /// </summary>
    private void SendWeaponSelection(int player)
    {
        PlayerProfile p = Match.players[player];
        m_WriteSessionState.Write((int)PacketType.WeaponSelected);
        m_WriteSessionState.Write(player);
        int weaponId = -1;
        if (p.Character().GetWeapons().SelectedWeapon != null)
        {
            weaponId = p.Character().GetWeapons().SelectedWeapon.GetWeaponId();
        }
        m_WriteSessionState.Write(weaponId);
        m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.InOrder);
        p.Character().GetWeapons().SelectionChanged = false;
    }

    /// <summary>
    /// Drains the packets waiting for this machine and dispatches each by type. The host reads
    /// through its host gamer, a client through its first local gamer. Each ReceiveData overwrites
    /// the shared reader, so any bytes a case leaves unread are dropped.
    /// </summary>
    private void ProcessPackets()
    {
        if (m_NetworkSession != null && m_ReadSessionState != null && !m_NetworkSession.IsDisposed && m_NetworkSession.LocalGamers.Count > 0)
        {
            LocalNetworkGamer receiver;
            if (m_NetworkSession.IsHost)
                receiver = (LocalNetworkGamer)m_NetworkSession.Host;
            else
                receiver = m_NetworkSession.LocalGamers[0];

            while (receiver.IsDataAvailable)
            {
                NetworkGamer sender;
                receiver.ReceiveData(m_ReadSessionState, out sender);
                PacketType type = (PacketType)m_ReadSessionState.ReadInt32();

                switch (type)
                {
                    // Full lobby state and team setup come from the host; the host ignores them.
                    case PacketType.FullState:
                        if (!m_NetworkSession.IsHost)
                        {
                            ReadFullState(m_ReadSessionState);
                        }
                        break;

                    case PacketType.TeamSetup:
                        if (!m_NetworkSession.IsHost)
                        {
                            ReadTeamSetup(m_ReadSessionState);
                        }
                        break;

                    // The host answers a data request with FullState and then TeamSetup; SendData
                    // empties the writer between them.
                    case PacketType.RequestSessionData:
                        if (m_NetworkSession.IsHost)
                        {
                            m_WriteSessionState.Write((int)PacketType.FullState);
                            WriteFullState(m_WriteSessionState);
                            m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
                            m_WriteSessionState.Write((int)PacketType.TeamSetup);
                            WriteTeamSetup(m_WriteSessionState);
                            m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
                        }
                        break;

                    // The map name and mode are read for every receiver; the countdown restarts
                    // only when a round is ready and the previous countdown has finished.
                    case PacketType.StartMap:
                        PendingMapName = m_ReadSessionState.ReadString();
                        PendingMapType = (MapTypes)m_ReadSessionState.ReadInt16();
                        if (!m_NetworkSession.IsHost)
                        {
                            IsRemoteStartPending = true;
                        }
                        if (m_RoundReady && CountdownTimer == 0f)
                        {
                            // The countdown is 1 second when a quickplay menu screen is open and 5
                            // otherwise; the sender becomes the starter and the camera intro
                            // starts.
                            if (m_Screenmanager.HasScreenOfType(typeof(QuickplayMenuScreen)))
                                CountdownTimer = 1f;
                            else
                                CountdownTimer = 5f;
                            m_Alpha = 1f;
                            m_Scale = 0f;
                            m_CountdownSoundPlayed = false;
                            starterGamerId = sender.Id;
                            IdleTicks = 0;
                            if (m_CameraDirector != null)
                            {
                                MapController.isEnabled = false;
                                m_CameraDirector.Activate();
                            }
                        }
                        break;

                    case PacketType.AwayPlayers:
                        {
                            // Ids are always read to keep the reader aligned, but only the host
                            // marks those profiles as away; each id must belong to a gamer bound
                            // to a profile.
                            int count = m_ReadSessionState.ReadInt32();
                            for (int i = 0; i < count; i++)
                            {
                                byte id = m_ReadSessionState.ReadByte();
                                if (m_NetworkSession.IsHost)
                                {
                                    ((PlayerProfile)m_NetworkSession.FindGamerById(id).Tag).IsAway = true;
                                }
                            }
                        }
                        break;

                    case PacketType.ProfileUpdate:
                        ReceiveProfile(sender);
                        break;

                    case PacketType.PositionSnapshot:
                        // Applied only once per round: after ApplyPositionSnapshot sets
                        // m_RoundReady, later snapshots are skipped.
                        if (!IsRoundReady())
                        {
                            ApplyPositionSnapshot();
                        }
                        break;

                    case PacketType.PlayerState:
                        // States from local senders are skipped because this machine already holds
                        // them.
                        if (sender != null && !sender.IsLocal)
                        {
                            ReceivePlayerState(sender);
                        }
                        break;

                    case PacketType.TeamState:
                        if (sender != null && !sender.IsLocal)
                        {
                            ReceiveTeamState(sender);
                        }
                        break;

                    case PacketType.StartTime:
                        // Start times are applied on clients during a ready round.
                        if (!m_NetworkSession.IsHost && IsRoundReady())
                        {
                            ReceiveStartTime();
                        }
                        break;

                    case PacketType.ClaimSlot:
                        {
                            // A claim succeeds only when the sender holds no slot yet, the index
                            // is within GamerSlots, and that slot exists with IsActive set.
                            int slot = m_ReadSessionState.ReadInt32();
                            if (sender.Tag == null && slot >= 0 && slot < GamerSlots.Count && GamerSlots[slot] != null && GamerSlots[slot].IsActive)
                            {
                                // The slot becomes marked and its Shade stores the sender's
                                // network Id, which RefreshSlots, ReadFullState and DrawHud use to
                                // find the gamer again.
                                GamerSlots[slot].IsActive = false;
                                GamerSlots[slot].IsMarked = true;
                                GamerSlots[slot].Shade = sender.Id;
                                // The name is replaced and re-rendered only when it differs and
                                // config entry 1 is not 4.
                                if (GamerSlots[slot].Label() != sender.Gamertag && GameHost.Config[1].SettingValue != 4)
                                {
                                    GamerSlots[slot].Label(sender.Gamertag);
                                    GamerSlots[slot].RenderLabel(m_SpriteBatch, m_ResultFont);
                                }
                                // A local claimer's slot follows the signed-in PlayerIndex and
                                // becomes the leader, which routes local input to it.
                                if (sender.IsLocal)
                                {
                                    GamerSlots[slot].Player = ((LocalNetworkGamer)sender).SignedInGamer.PlayerIndex;
                                    GamerSlots[slot].IsLeader = true;
                                }
                                // Binding the profile to the gamer's Tag marks the gamer as
                                // holding a slot for later claims and leaves.
                                sender.Tag = GamerSlots[slot];

                                if (GameHost.Config[1].SettingValue != 4)
                                {
                                    try
                                    {
                                        // Any failure reading the gamer picture falls back to the
                                        // no-avatar texture.
                                        GamerProfile profile = sender.GetProfile();
                                        using (Stream picture = profile.GetGamerPicture())
                                        {
                                            ((PlayerProfile)sender.Tag).Texture = Texture2D.FromStream(m_Screenmanager.GetGraphicsDevice(), picture);
                                            picture.Close();
                                        }
                                    }
                                    catch
                                    {
                                        ((PlayerProfile)sender.Tag).Texture = m_NoAvatarTexture;
                                    }
                                }
                                else
                                {
                                    ((PlayerProfile)sender.Tag).Texture = m_NoAvatarTexture;
                                }

                                // Every peer is sent the updated lobby state, FullState first and
                                // then TeamSetup.
                                m_WriteSessionState.Write((int)PacketType.FullState);
                                WriteFullState(m_WriteSessionState);
                                m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);
                                m_WriteSessionState.Write((int)PacketType.TeamSetup);
                                WriteTeamSetup(m_WriteSessionState);
                                m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder);

                                // A remote gamer joining while a map is pending gets weapon
                                // choices, forced full player states and team states, then a
                                // StartMap addressed to that gamer alone.
                                if (PendingMapName != null && PendingMapName.Length > 0 && !sender.IsLocal)
                                {
                                    for (int i = 0; i < Match.players.Length; i++)
                                    {
                                        PlayerProfile p = Match.players[i];
                                        if (p != null && p.Character() != null && p.Character().GetWeapons() != null && p.Character().GetWeapons().SelectedWeapon != null)
                                        {
                                            SendWeaponSelection(i);
                                        }
                                    }
                                    SendPlayerStates(false, true, true);
                                    SendTeamStates(true);
                                    m_WriteSessionState.Write((int)PacketType.StartMap);
                                    m_WriteSessionState.Write(PendingMapName);
                                    m_WriteSessionState.Write((int)PendingMapType);
                                    m_NetworkSession.LocalGamers[0].SendData(m_WriteSessionState, SendDataOptions.ReliableInOrder, sender);
                                }
                                else if (PendingMapName != null && PendingMapName.Length > 0 && sender.IsLocal)
                                {
                                    // A local claimer during a pending map gets the same countdown
                                    // restart as a StartMap packet.
                                    if (!m_NetworkSession.IsHost)
                                    {
                                        IsRemoteStartPending = true;
                                    }
                                    if (m_RoundReady && CountdownTimer == 0f)
                                    {
                                        if (m_Screenmanager.HasScreenOfType(typeof(QuickplayMenuScreen)))
                                            CountdownTimer = 1f;
                                        else
                                            CountdownTimer = 5f;
                                        m_Alpha = 1f;
                                        m_Scale = 0f;
                                        m_CountdownSoundPlayed = false;
                                        starterGamerId = sender.Id;
                                        IdleTicks = 0;
                                        if (m_CameraDirector != null)
                                        {
                                            MapController.isEnabled = false;
                                            m_CameraDirector.Activate();
                                        }
                                    }
                                }

                                // The host rebuilds the HUD slots; clients do so when TeamSetup
                                // arrives.
                                if (m_NetworkSession.IsHost)
                                {
                                    RefreshSlots();
                                }
                                // The avatar is told to reload for the slot's PlayerIndex unless
                                // config entry 1 is 4.
                                if (GameHost.Config[1].SettingValue != 4 && GamerSlots[slot].Avatar != null)
                                {
                                    GamerSlots[slot].Avatar.PlayerIndex = GamerSlots[slot].Player;
                                    GamerSlots[slot].Avatar.NeedsNewAvatar = true;
                                }
                                if (sender.IsLocal)
                                {
                                    IdleTicks = 0;
                                }
                            }
                        }
                        break;

                    case PacketType.PowerUpState:
                        if (Match.map != null && sender != null && !sender.IsLocal)
                        {
                            // All fields are read before validation so the reader is consumed
                            // either way; an owner of -1 clears ownership.
                            int index = m_ReadSessionState.ReadInt32();
                            Vector2 position = m_ReadSessionState.ReadVector2();
                            Vector2 velocity = m_ReadSessionState.ReadVector2();
                            int owner = m_ReadSessionState.ReadInt32();
                            if (index >= 0 && index < Match.map.MapObjects.Count && Match.map.MapObjects[index].Powerup != null &&
                                (owner < 0 || (owner < Match.players.Length && Match.players[owner] != null)))
                            {
                                PowerUp powerUp = (PowerUp)Match.map.MapObjects[index].Powerup;
                                if (owner < 0)
                                    powerUp.SetOwner((PlayerShip)null);
                                else
                                    powerUp.SetOwner(Match.players[owner].Character());
                                powerUp.Position = position;
                                powerUp.Velocity = velocity;
                            }
                        }
                        break;

                    case PacketType.PlayerDied:
                        // C# evaluates arguments left to right, so the first Int32 is the victim
                        // and the second the killer.
                        HandlePlayerDied(m_ReadSessionState.ReadInt32(), m_ReadSessionState.ReadInt32());
                        break;

                    case PacketType.RoundResult:
                        // The table is applied once per round; the count is clamped to the bytes
                        // left, so 40 remaining bytes allow at most 2 entries of 16 bytes.
                        if (!m_GameEnded && m_RoundReady)
                        {
                            m_MapObjTicks.Clear();
                            int count = m_ReadSessionState.ReadInt32();
                            count = System.Math.Min(count, (m_ReadSessionState.Length - m_ReadSessionState.Position) / 16);
                            for (int i = 0; i < count; i++)
                            {
                                long[] entry = new long[2];
                                entry[0] = m_ReadSessionState.ReadInt64();
                                entry[1] = m_ReadSessionState.ReadInt64();
                                m_MapObjTicks.Add(entry);
                            }
                            SoundManager.PlayCue2(EventCategory.Ingame_Events, StringDecoder.GetString(279180788));
                            m_GameEnded = true;
                            // The ranking built from the received table replaces it.
                            m_MapObjTicks = MatchRules.BuildRanking(m_MapObjTicks, Match.players, Match.teams, m_TeamMatch, m_ParticleManager);
                            // The host ends the session's game only while it is playing and config
                            // entry 0 is not 4.
                            if (m_NetworkSession.IsHost && m_NetworkSession.SessionState == NetworkSessionState.Playing && GameHost.Config[0].SettingValue != 4)
                            {
                                m_NetworkSession.EndGame();
                            }
                        }
                        // Outside the once-per-round guard, every received RoundResult marks each
                        // present character dirty and commits scores for leader profiles.
                        for (int i = 0; i < Match.players.Length; i++)
                        {
                            if (Match.players[i] != null)
                            {
                                Match.players[i].Character().IsDirty = true;
                                if (Match.players[i].IsLeader)
                                {
                                    Match.players[i].Character().CommitScores();
                                }
                            }
                        }
                        break;

                    case PacketType.SpawnMapObject:
                        if (Match.map != null)
                        {
                            SpawnMapObject(m_ReadSessionState.ReadInt16());
                        }
                        break;

                    case PacketType.CountdownFinished:
                        ((PlayerProfile)sender.Tag).IsMarked = false;
                        break;

                    case PacketType.LeaveSlot:
                        // Leaving returns the sender's profile to a free state with IsActive set,
                        // Shade 0, rank 0, not leader or connected, and the empty-slot texture,
                        // and unbinds it from the gamer.
                        if (sender.Tag != null)
                        {
                            PlayerProfile profile = (PlayerProfile)sender.Tag;
                            profile.IsActive = true;
                            profile.Shade = (byte)0;
                            profile.Rank = 0;
                            profile.IsLeader = false;
                            profile.IsConnected = false;
                            if (GameHost.Config[1].SettingValue != 4 && profile.Avatar != null)
                            {
                                profile.Avatar.NeedsNewAvatar = true;
                            }
                            // Reads as (config entry 1 not 4) or (index 0 and the label contains a
                            // fixed string and is 8 or 9 characters long); either way the slot
                            // gets a random AI name.
                            if (GameHost.Config[1].SettingValue != 4 || profile.Index == 0 && profile.Label().Contains(StringDecoder.GetString(279167792)) && (profile.Label().Length == 8 || profile.Label().Length == 9))
                            {
                                profile.Label(AiController.GenerateRandomName());
                                profile.RenderLabel(m_SpriteBatch, m_ResultFont);
                            }
                            profile.Texture = m_EmptySlotTexture;
                            sender.Tag = null;

                            // Readiness is recomputed: any present, non-respawning profile without
                            // IsActive makes it false.
                            AllPlayersReady = true;
                            for (int i = 0; i < Match.players.Length; i++)
                            {
                                if (Match.players[i] != null && !Match.players[i].Character().GetIsRespawning() && !Match.players[i].IsActive)
                                {
                                    AllPlayersReady = false;
                                }
                            }
                            if (sender.IsLocal)
                            {
                                IdleTicks = 0;
                            }
                        }
                        break;

                    case PacketType.ReturnToLobby:
                        // Clients are flagged to return to the lobby; the host ignores the packet.
                        if (!m_NetworkSession.IsHost)
                        {
                            m_ReturnToLobby = true;
                        }
                        break;

                    case PacketType.WeaponSelected:
                        {
                            int playerIndex = m_ReadSessionState.ReadInt32();
                            // Out-of-range indices give no profile, and the weapon id is then left
                            // unread.
                            PlayerProfile p = (playerIndex >= 0 && playerIndex < Match.players.Length) ? Match.players[playerIndex] : null;
                            if (p != null && p.Character() != null && p.Character().GetWeapons() != null)
                            {
                                p.Character().GetWeapons().SetSelectedById(m_ReadSessionState.ReadInt32(), p.Character());
                            }
                        }
                        break;
                }
            }

            // With several local gamers, the others' queues are read and discarded so they do not
            // grow; their packets carry nothing this loop uses.
            if (m_NetworkSession.LocalGamers.Count > 1)
            {
                foreach (LocalNetworkGamer localGamer in m_NetworkSession.LocalGamers)
                {
                    while (localGamer.IsDataAvailable)
                    {
                        NetworkGamer ignored;
                        localGamer.ReceiveData(m_ReadSessionState, out ignored);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes team order and roster layout: team count, each team's number and index, then for each
    /// roster slot the profile's index in GamerSlots, or -1 for empty slots and profiles not in
    /// GamerSlots.
    /// </summary>
    public void WriteTeamSetup(PacketWriter teams)
    {
        if (teams == null)
            throw new ArgumentNullException(StringDecoder.GetString(279172331));

        teams.Write(Match.teams.Count);
        for (int i = 0; i < Match.teams.Count; i++)
        {
            teams.Write(Match.teams[i].TeamNr);
            teams.Write(Match.teams[i].TeamIndex);
        }

        for (int i = 0; i < Match.players.Length; i++)
        {
            if (Match.players[i] != null)
            {
                teams.Write(this.GamerSlots.IndexOf(Match.players[i]));
                Match.players[i].Offset = i;
            }
            else
            {
                teams.Write(-1);
            }
        }
    }

    /// <summary>
    /// Rebuilds Match.teams and the roster from a TeamSetup packet, then refreshes HUD slots. With
    /// an empty GamerSlots the packet is left unread but RefreshSlots still runs.
    /// </summary>
    private void ReadTeamSetup(PacketReader teams)
    {
        if (teams == null)
            throw new ArgumentNullException(StringDecoder.GetString(279172318));

        if (GamerSlots.Count > 0)
        {
            Match.teams.Clear();
            int teamCount = teams.ReadInt32();
            for (int c = 0; c < teamCount; c++)
            {
                int teamNr = teams.ReadInt32();
                int teamIndex = teams.ReadInt32();
                // Teams are resolved by number in TeamList, so every number sent must already
                // exist there.
                Team t = this.TeamList.GetTeam(teamNr);
                t.TeamIndex = teamIndex;
                Match.teams.Add(t);
            }

            for (int i = 0; i < Match.players.Length; i++)
            {
                int pIndex = teams.ReadInt32();

                // Indices outside GamerSlots, including -1, leave that roster slot empty.
                if (pIndex < 0 || pIndex >= this.GamerSlots.Count)
                    Match.players[i] = null;
                else
                {
                    Match.players[i] = this.GamerSlots[pIndex];
                    Match.players[i].Offset = i;
                }
            }
            // Lobby readiness is set only before any map is loaded or pending and while the
            // session is still in the lobby.
            if (!this.m_RoundReady && !this.IsMapLoaded && !this.IsRemoteStartPending && this.m_NetworkSession.SessionState == NetworkSessionState.Lobby)
            {
                for (int i = 0; i < this.m_NetworkSession.LocalGamers.Count; i++)
                {
                    LocalNetworkGamer localGamer = this.m_NetworkSession.LocalGamers[i];
                    // A local gamer is ready when it holds no slot, holds a slot with IsActive
                    // set, or holds a profile not in the roster; it is not ready when its profile
                    // is in the roster.
                    if (localGamer.Tag == null || (localGamer.Tag != null && ((PlayerProfile)localGamer.Tag).IsActive))
                    {
                        localGamer.IsReady = true;
                    }
                    else if (localGamer.Tag != null)
                    {
                        bool l = false;
                        for (int c = 0; c < Match.players.Length; c++)
                        {
                            if (Match.players[c] == (PlayerProfile)localGamer.Tag)
                            {
                                l = true;
                                break;
                            }
                        }
                        if (!l)
                        {
                            localGamer.IsReady = true;
                        }
                        else
                        {
                            localGamer.IsReady = false;
                        }
                    }
                }
            }
        }
        this.RefreshSlots();
    }

    /// <summary>
    /// Writes the lobby: each team behind a presence flag, then each GamerSlots entry behind a
    /// presence flag with profile fields followed by character fields. ReadFullState reads the same
    /// order and widths, so both must change together.
    /// </summary>
    public void WriteFullState(PacketWriter writer)
    {
        if (writer == null) throw new ArgumentNullException(StringDecoder.GetString(279172331));

        writer.Write(TeamList.Count);
        for (int i = 0; i < TeamList.Count; i++)
        {
            Team t = TeamList[i];
            if (t != null)
            {
                writer.Write(true);
                writer.Write(t.Active);
                writer.Write(t.Color.ToVector4());
                writer.Write(t.PlayedMatches);
                writer.Write(t.Score);
                writer.Write(t.TeamIndex);
                writer.Write(t.TeamNr);
                writer.Write(t.Time.Ticks);
                writer.Write(t.TotalScore);
            }
            else
            {
                writer.Write(false);
            }
        }

        writer.Write(this.GamerSlots.Count);
        for (int i = 0; i < this.GamerSlots.Count; i++)
        {
            if (this.GamerSlots[i] != null)
            {
                PlayerProfile p = this.GamerSlots[i];
                writer.Write(true);
                writer.Write(p.IsVisible);
                writer.Write(p.Label());
                writer.Write(p.IsActive);
                writer.Write(p.IsConnected);
                writer.Write(p.Order);
                writer.Write(p.Shade);
                writer.Write(p.Rank);
                writer.Write(p.Index);
                writer.Write(p.Skin);
                writer.Write(p.Level);

                // From here every present slot needs a character; the team number is read by
                // ReadFullState together with the profile fields.
                writer.Write(p.Character().GameContext.TeamNr);
                writer.Write(p.Character().GetAlpha());
                writer.Write(p.Character().BoostTarget);
                writer.Write(p.Character().Kills);
                writer.Write(p.Character().PendingPoints);
                writer.Write(p.Character().IsDying);
                writer.Write(p.Character().GetHealth());
                writer.Write(p.Character().RoundDeaths);
                writer.Write(p.Character().GetIsRespawning());
                writer.Write(p.Character().PendingScore);
                writer.Write(p.Character().NextRacePoint);
                writer.Write(p.Character().Position);
                writer.Write(p.Character().GetRotation());
                writer.Write(p.Character().IsSpawnProtected());
                writer.Write(p.Character().TargetScore);
                writer.Write(p.Character().RoundAssists);
                writer.Write(p.Character().GetShield());
                writer.Write(p.Character().RoundKills);
                writer.Write(p.Character().FinishTime.Ticks);
                writer.Write(p.Character().RoundPoints);
                writer.Write(p.Character().FetchScore);
                writer.Write(p.Character().TotalScore);
            }
            else
            {
                writer.Write(false);
            }
        }
    }

    /// <summary>
    /// Applies a host FullState to TeamList and GamerSlots. Unknown team numbers are added with
    /// their colour. Each present slot is updated in one of three ways, then its character fields
    /// are read in every branch so the stream stays aligned.
    /// </summary>
    private void ReadFullState(PacketReader reader)
    {
        if (reader == null)
            throw new ArgumentNullException(StringDecoder.GetString(279172318));

        int teamCount = reader.ReadInt32();
        for (int teamIndex = 0; teamIndex < teamCount; teamIndex++)
        {
            if (reader.ReadBoolean())
            {
                bool active = reader.ReadBoolean();
                Color teamColor = new Color(reader.ReadVector4());
                int playedMatches = reader.ReadInt32();
                int score = reader.ReadInt32();
                int teamIndex2 = reader.ReadInt32();
                int teamNr = reader.ReadInt32();
                TimeSpan time = TimeSpan.FromTicks(reader.ReadInt64());
                int totalScore = reader.ReadInt32();

                // A team missing locally is created from its number and colour, then all its
                // fields are copied.
                if (this.TeamList.GetTeam(teamNr) == null)
                    TeamList.Add(new Team(teamNr, teamColor));
                Team team = this.TeamList.GetTeam(teamNr);
                team.Active = active;
                team.PlayedMatches = playedMatches;
                team.Score = score;
                team.TeamIndex = teamIndex2;
                team.Time = time;
                team.TotalScore = totalScore;
            }
        }

        int playerCount = reader.ReadInt32();
        for (int playerIndex = 0; playerIndex < playerCount; playerIndex++)
        {
            if (reader.ReadBoolean())
            {
                bool visible = reader.ReadBoolean();
                string gamer = reader.ReadString();
                bool active = reader.ReadBoolean();
                bool connected = reader.ReadBoolean();
                int order = reader.ReadInt32();
                byte uid = reader.ReadByte();
                int rank = reader.ReadInt32();
                int index = reader.ReadInt32();
                byte skin = reader.ReadByte();
                byte level = reader.ReadByte();
                int teamNr = reader.ReadInt32();

                // First branch: an existing slot without IsActive whose Shade already equals the
                // sender's id is updated in place, and a local owner becomes leader with its
                // PlayerIndex.
                if (GamerSlots.Count > playerIndex && this.GamerSlots[playerIndex] != null && !this.GamerSlots[playerIndex].IsActive
                    && GamerSlots[playerIndex].Shade == uid)
                {
                    this.GamerSlots[playerIndex].IsVisible = visible;
                    if (this.GamerSlots[playerIndex].Label() != gamer)
                    {
                        this.GamerSlots[playerIndex].Label(gamer);
                        this.GamerSlots[playerIndex].RenderLabel(m_SpriteBatch, m_ResultFont);
                    }
                    this.GamerSlots[playerIndex].IsActive = active;
                    this.GamerSlots[playerIndex].IsConnected = connected;
                    // FindGamerById must return a gamer for uid here.
                    if (this.m_NetworkSession.FindGamerById(uid).IsLocal)
                    {
                        this.GamerSlots[playerIndex].IsConnected = this.m_NetworkSession.FindGamerById(uid).IsHost;
                        this.GamerSlots[playerIndex].IsLeader = true;
                        this.GamerSlots[playerIndex].Player = ((LocalNetworkGamer)this.m_NetworkSession.FindGamerById(uid)).SignedInGamer.PlayerIndex;
                    }
                    this.GamerSlots[playerIndex].Order = order;
                    this.GamerSlots[playerIndex].Shade = uid;
                    this.GamerSlots[playerIndex].Rank = rank;
                    this.GamerSlots[playerIndex].Index = index;
                    this.GamerSlots[playerIndex].Skin = skin;
                    this.GamerSlots[playerIndex].Level = level;
                }
                else if (active)
                {
                    if (this.GamerSlots.Count <= playerIndex)
                    {
                        this.GamerSlots.Add(new PlayerProfile());
                        this.GamerSlots[playerIndex].Character().GameContext = this.TeamList.GetTeam(teamNr);
                    }
                    this.GamerSlots[playerIndex].IsVisible = visible;
                    if (this.GamerSlots[playerIndex].Label() != gamer)
                    {
                        this.GamerSlots[playerIndex].Label(gamer);
                        this.GamerSlots[playerIndex].RenderLabel(m_SpriteBatch, m_ResultFont);
                    }
                    this.GamerSlots[playerIndex].IsActive = active;
                    this.GamerSlots[playerIndex].IsConnected = connected;
                    this.GamerSlots[playerIndex].Order = order;
                    this.GamerSlots[playerIndex].Shade = uid;
                    this.GamerSlots[playerIndex].Rank = rank;
                    this.GamerSlots[playerIndex].Index = index;
                    this.GamerSlots[playerIndex].Skin = skin;
                    this.GamerSlots[playerIndex].Level = level;
                }
                else
                {
                    if (this.GamerSlots.Count <= playerIndex)
                    {
                        this.GamerSlots.Add(new PlayerProfile());
                        this.GamerSlots[playerIndex].Character().GameContext = this.TeamList.GetTeam(teamNr);
                    }
                    this.GamerSlots[playerIndex].IsVisible = visible;
                    if (this.GamerSlots[playerIndex].Label() != gamer)
                    {
                        this.GamerSlots[playerIndex].Label(gamer);
                        this.GamerSlots[playerIndex].RenderLabel(m_SpriteBatch, m_ResultFont);
                    }
                    this.GamerSlots[playerIndex].IsActive = active;
                    this.GamerSlots[playerIndex].IsConnected = connected;
                    this.GamerSlots[playerIndex].Order = order;
                    this.GamerSlots[playerIndex].Shade = uid;
                    this.GamerSlots[playerIndex].Rank = rank;
                    this.GamerSlots[playerIndex].Index = index;
                    this.GamerSlots[playerIndex].Skin = skin;
                    this.GamerSlots[playerIndex].Level = level;
                    if (this.m_NetworkSession.FindGamerById(uid).IsLocal)
                    {
                        this.GamerSlots[playerIndex].IsConnected = this.m_NetworkSession.FindGamerById(uid).IsHost;
                        this.GamerSlots[playerIndex].IsLeader = true;
                        this.GamerSlots[playerIndex].Player = ((LocalNetworkGamer)this.m_NetworkSession.FindGamerById(uid)).SignedInGamer.PlayerIndex;
                    }
                    this.m_NetworkSession.FindGamerById(uid).Tag = this.GamerSlots[playerIndex];
                }

                // Values match WriteFullState by position: fixedRotation carries the alpha,
                // largestDimension the health, dead the respawning flag, angle the rotation,
                // sensor the spawn protection and hitPoints the shield.
                float fixedRotation = reader.ReadSingle();
                float boostTarget = reader.ReadSingle();
                int kills = reader.ReadInt32();
                int pendingPoints = reader.ReadInt32();
                bool dying = reader.ReadBoolean();
                float largestDimension = reader.ReadSingle();
                int roundDeaths = reader.ReadInt32();
                bool dead = reader.ReadBoolean();
                int pendingScore = reader.ReadInt32();
                int nextRacePoint = reader.ReadInt32();
                Vector2 position = reader.ReadVector2();
                float angle = reader.ReadSingle();
                bool sensor = reader.ReadBoolean();
                int targetScore = reader.ReadInt32();
                int roundAssists = reader.ReadInt32();
                float hitPoints = reader.ReadSingle();
                int roundKills = reader.ReadInt32();
                TimeSpan finishTime = TimeSpan.FromTicks(reader.ReadInt64());
                int roundPoints = reader.ReadInt32();
                int fetch = reader.ReadInt32();
                int totalScore = reader.ReadInt32();

                PlayerShip ship = this.GamerSlots[playerIndex].Character();
                ship.SetAlpha(fixedRotation);
                ship.BoostTarget = boostTarget;
                ship.Kills = kills;
                ship.PendingPoints = pendingPoints;
                ship.IsDying = dying;
                ship.SetHealth(largestDimension);
                ship.RoundDeaths = roundDeaths;
                ship.SetIsRespawning(dead);
                ship.PendingScore = pendingScore;
                ship.NextRacePoint = nextRacePoint;
                ship.Position = position;
                ship.SetEnemyAngle(angle);
                ship.SetSpawnProtected(sensor);
                ship.TargetScore = targetScore;
                ship.RoundAssists = roundAssists;
                ship.SetShield(hitPoints);
                ship.RoundKills = roundKills;
                ship.FinishTime = finishTime;
                ship.RoundPoints = roundPoints;
                ship.FetchScore = fetch;
                ship.TotalScore = totalScore;
            }
        }
    }

    /// <summary>
    /// Applies a death: player is the victim, killed_p the killer or -1. Bad indices and missing
    /// killers are ignored, as are victims already dying or not initialised. Example in free play:
    /// slot 0 kills slot 2, so slot 0's combo gains 500 and PendingScore 1, slot 2's combo loses
    /// 100, and slot 2's PendingPoints rises by 1.
    /// </summary>
    private void HandlePlayerDied(int player, int killed_p)
    {
        if (player < 0 || player >= Match.players.Length || killed_p < -1 || killed_p >= Match.players.Length)
            return;
        if (killed_p != -1 && (Match.players[killed_p] == null || Match.players[killed_p].Character() == null))
            return;

        PlayerProfile victim = Match.players[player];
        if (victim != null && victim.Character() != null && !victim.Character().IsDying && victim.Character().IsInitialized)
        {
            victim.Character().Explode();

            if (!Match.players[player].Character().GetIsRespawning() && player != killed_p && killed_p != -1)
            {
                // The killer's bonus is skipped for a respawning victim and, in team play, for a
                // teammate.
                if (!this.m_TeamMatch || Match.players[player].Character().GameContext != Match.players[killed_p].Character().GameContext)
                {
                    Match.players[killed_p].Character().GetCombo().RegisterHit(500, 1.0f, string.Empty);
                }
            }

            // Suicide or unknown killer: the victim's combo loses 400 with a fixed message and its
            // RoundKills is incremented.
            if (player == killed_p || killed_p == -1)
            {
                Match.players[player].Character().GetCombo().RegisterHit(-400, 0.0f, StringDecoder.GetString(279180682));
                Match.players[player].Character().RoundKills++;
            }
            else if (!Match.players[player].Character().GetIsRespawning())
            {
                Match.players[player].Character().GetCombo().RegisterHit(-100, 0.0f, string.Empty);
                if (killed_p != -1)
                {
                    Match.players[killed_p].Character().PendingScore++;
                }
            }
            // The victim's PendingPoints rises on every accepted death.
            Match.players[player].Character().PendingPoints++;
        }
    }

    /// <summary>
    /// Reads a ProfileUpdate into the profile bound to the sender. With config entry 2 at 0, each
    /// local profile whose skin is no longer unique takes the next skin and rebroadcasts itself;
    /// then slot sparkles take the current team colours.
    /// </summary>
    private void ReceiveProfile(NetworkGamer remoteGamer)
    {
        if (this.m_NetworkSession != null && !this.m_NetworkSession.IsDisposed &&
                this.m_NetworkSession.LocalGamers.Count > 0 && remoteGamer != null)
        {
            PlayerProfile remotePlayerInfo = remoteGamer.Tag as PlayerProfile;
            if (remotePlayerInfo != null)
            {
                remotePlayerInfo.Deserialize(this.m_ReadSessionState);

                if (GameHost.Config[2].SettingValue == 0)
                {
                    PlayerProfile p2;
                    foreach (LocalNetworkGamer lng in this.m_NetworkSession.LocalGamers)
                    {
                        p2 = lng.Tag as PlayerProfile;
                        if (p2 != null && !PlayerShip.IsSkinUnique(lng, m_NetworkSession))
                        {
                            p2.Skin = PlayerShip.GetNextSkinIndex(p2.Skin, GamerSlots);

                            this.m_WriteSessionState.Write((int)PacketType.ProfileUpdate);
                            p2.Serialize(this.m_WriteSessionState);
                            m_NetworkSession.LocalGamers[0].SendData(this.m_WriteSessionState, SendDataOptions.ReliableInOrder);
                        }
                    }
                }

                for (int i = 0; i < this.SlotGamers.Count; i++)
                {
                    if (SlotGamers[i] != null && this.PlayerEffects[i] != null)
                    {
                        this.PlayerEffects[i].Color = SlotGamers[i].Character().GetTeamColor().ToVector4();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies a PlayerState unless the round has ended or that slot already got its final update.
    /// Index and flag are read first; when the flag is set, only position and velocity follow.
    /// </summary>
    private void ReceivePlayerState(NetworkGamer remoteGamer)
    {
        if (remoteGamer != null && m_GameEnded == false)
        {
            int remoteIndex = this.m_ReadSessionState.ReadInt32();
            bool remoteIsPredicted = this.m_ReadSessionState.ReadBoolean();
            if (remoteIndex >= 0 && remoteIndex < Match.players.Length && remoteIndex < m_PlayerUpdates.Length &&
                Match.players[remoteIndex] != null && !m_PlayerUpdates[remoteIndex])
            {
                PlayerShip ship = Match.players[remoteIndex].Character();
                ship.Position = this.m_ReadSessionState.ReadVector2();
                ship.Velocity = this.m_ReadSessionState.ReadVector2();

                if (!remoteIsPredicted)
                {
                    ship.SetEnemyAngle(this.m_ReadSessionState.ReadSingle());
                    ship.SetHealth(this.m_ReadSessionState.ReadSingle());
                    ship.SetShield(this.m_ReadSessionState.ReadSingle());
                    ship.TargetScore = this.m_ReadSessionState.ReadInt32();
                    ship.PendingPoints = this.m_ReadSessionState.ReadInt32();
                    ship.RoundKills = this.m_ReadSessionState.ReadInt32();
                    ship.PendingScore = this.m_ReadSessionState.ReadInt32();
                    ship.RoundDeaths = this.m_ReadSessionState.ReadInt32();
                    ship.RoundAssists = this.m_ReadSessionState.ReadInt32();
                    ship.FinishTime = TimeSpan.FromTicks(this.m_ReadSessionState.ReadInt64());
                    bool finalUpdate = this.m_ReadSessionState.ReadBoolean();
                    ship.NextRacePoint = this.m_ReadSessionState.ReadInt32();
                    int lapCount = this.m_ReadSessionState.ReadInt32();
                    // Lap times are replaced only when more laps arrive than are stored and they
                    // fit in the bytes left, 8 each: 3 laps need 24 bytes.
                    if (ship.LapTimes.Count < lapCount &&
                        lapCount <= (this.m_ReadSessionState.Length - this.m_ReadSessionState.Position) / 8)
                    {
                        ship.LapTimes.Clear();
                        for (int i = 0; i < lapCount; i++)
                        {
                            ship.LapTimes.Add(TimeSpan.FromTicks(this.m_ReadSessionState.ReadInt64()));
                        }
                    }
                    // A final update locks the slot for the rest of the round and resets its
                    // combo.
                    if (finalUpdate)
                    {
                        this.m_PlayerUpdates[remoteIndex] = true;
                        ship.GetCombo().ResetCombo();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies a TeamState for team 0 or 1 unless the round has ended or that team got its final
    /// update; the final flag locks it.
    /// </summary>
    private void ReceiveTeamState(NetworkGamer gamer)
    {
        if (gamer != null && m_GameEnded == false)
        {
            int team_id = this.m_ReadSessionState.ReadInt32();
            if (team_id >= 0 && team_id < this.m_TeamUpdates.Length && Match.teams.Count > team_id && !this.m_TeamUpdates[team_id])
            {
                Match.teams[team_id].Score = m_ReadSessionState.ReadInt32();
                Match.teams[team_id].Time = TimeSpan.FromTicks(m_ReadSessionState.ReadInt64());
                if (m_ReadSessionState.ReadBoolean())
                {
                    this.m_TeamUpdates[team_id] = true;
                }
            }
        }
    }

    /// <summary>
    /// Sets the map's start time from the tick count that follows the packet type.
    /// </summary>
    private void ReceiveStartTime()
    {
        if (this.m_ReadSessionState == null)
            throw new ArgumentNullException(StringDecoder.GetString(279172318));
        Match.map.StartTicks = TimeSpan.FromTicks(this.m_ReadSessionState.ReadInt64());
    }

    #region Draw Methods
    /// <summary>
    /// Draws the world for roster slot index in a fixed order: asteroids, objects of ZIndex up to
    /// 0, tile layers, energy bases, objects of ZIndex 1 to 100, ships, the local player's
    /// indicators, projectiles, higher objects, clouds, then labels, health bars, lights, messages,
    /// combo and countdown. The object bands rely on LoadMap's ZIndex sort.
    /// </summary>
    public void DrawWorld(
        float dt,
        Vector2 mapsize,
        Viewport vp,
        Camera mapCamera,
        int index)
    {
        int mc = 0;
        // During the camera intro the director drives the camera; when the intro ends during this
        // call, IdleTicks is cleared.
        if (MapController.isEnabled)
        {
            mapCamera = this.m_CameraDirector.UpdateCamera(mapCamera, Match.players[index].Character().Position, Match.players[index].Character().GameContext.TeamIndex, ObjectiveObjects, index);
            if (!MapController.isEnabled)
            {
                this.IdleTicks = 0;
            }
        }

        // Zoom moves toward its target at 0.5 per second: 1.0 toward 1.2 with dt 0.016 becomes
        // 1.008, and zooming in stops at the target.
        if (mapCamera.ZoomTarget.X > mapCamera.Zoom.X)
        {
            mapCamera.Zoom = new Vector2(mapCamera.Zoom.X + dt * 0.5f);
            if (mapCamera.Zoom.X > mapCamera.ZoomTarget.X)
            {
                mapCamera.Zoom = mapCamera.ZoomTarget;
            }
        }
        else if (mapCamera.ZoomTarget.X < mapCamera.Zoom.X)
        {
            mapCamera.Zoom = new Vector2(mapCamera.Zoom.X - dt * 0.5f);
        }

        mapCamera.Update(dt);

        foreach (Asteroid a in Match.map.AsteroidObjects)
        {
            a.Draw(dt, this.m_SpriteBatch, mapCamera, this.m_StarPosition);
        }

        for (int i = 0; i < Match.map.MapObjects.Count; i++)
        {
            MapObject o = Match.map.MapObjects[i];
            // mc counts the objects drawn so far so the next band starts where this one stopped.
            if (o.ZIndex > 0) break;
            if (o.Powerup != null && ((WorldMapObject)o.Powerup).IsInitialized)
                ((WorldMapObject)o.Powerup).DrawMarkers(dt, this.m_SpriteBatch, mapCamera);
            mc++;
        }

        // Tile layers advance their animation here as well as draw.
        foreach (TileGrid tileGrid in m_Layers)
        {
            tileGrid.Update(dt);
            tileGrid.Draw(dt);
        }

        foreach (EnergyBase baseitem in Match.energies)
        {
            if (baseitem != null && baseitem.IsInitialized)
                baseitem.DrawMarkers(dt, m_SpriteBatch, mapCamera);
        }

        for (int i = mc; i < Match.map.MapObjects.Count; i++)
        {
            MapObject o = Match.map.MapObjects[i];
            if (o.ZIndex > 100) break;
            if (o.Powerup != null && ((WorldMapObject)o.Powerup).IsInitialized)
                ((WorldMapObject)o.Powerup).DrawMarkers(dt, this.m_SpriteBatch, mapCamera);
            mc++;
        }

        for (int i = 0; i < Match.players.Length; i++)
        {
            PlayerProfile p = Match.players[i];
            if (p != null && p.Character() != null && p.Character().IsInitialized)
            {
                bool dv = false;
                // Only the viewed player's ship gets the local flag.
                if (i == index) dv = true;
                p.Character().Draw(dt, this.m_SpriteBatch, mapCamera, dv);
            }
        }

        PlayerProfile localPlayer = Match.players[index];
        if (localPlayer != null && localPlayer.Character() != null && localPlayer.Character().IsInitialized && !localPlayer.Character().GetIsRespawning())
        {
            localPlayer.Character().DrawIndicators(
                this.m_SpriteBatch, dt, mapCamera, ObjectiveObjects,
                    index, m_ResultFont, MessageRenderer, m_TeamMatch, m_GameEnded);
        }

        for (int i = 0; i < Match.players.Length; i++)
        {
            PlayerProfile p = Match.players[i];
            if (p != null && p.Character() != null && p.Character().IsInitialized)
            {
                List<Projectile> projectiles = p.Character().GetProjectiles();
                for (int c = 0; c < projectiles.Count; c++)
                {
                    if (projectiles[c].IsInitialized)
                    {
                        projectiles[c].Render(dt, this.m_SpriteBatch, mapCamera);
                    }
                }
            }
        }

        for (int i = mc; i < Match.map.MapObjects.Count; i++)
        {
            MapObject o = Match.map.MapObjects[i];
            if (o.Powerup != null && ((WorldMapObject)o.Powerup).IsInitialized)
                ((WorldMapObject)o.Powerup).DrawMarkers(dt, this.m_SpriteBatch, mapCamera);
        }

        // Clouds are drawn after everything in the world so they lie over it.
        if (m_CloudsWereLoaded)
        {
            for (int loop = 0; loop < m_Clouds.Length; loop++)
                m_Clouds[loop].Draw(m_SpriteBatch, mapCamera);
        }

        #region HUD - The not-moved parts
        for (int i = 0; i < Match.players.Length; i++)
        {
            // Labels appear for other players within 400 units of the viewed one and only while
            // their ship is visible; the scale 1 / zoom keeps text size constant on screen.
            if (Match.players[i] != null && i != index && index < 100 && Vector2.Distance(Match.players[i].Character().Position, Match.players[index].Character().Position) < 400 && Match.players[i].Character().GetAlpha() > 0)
            {
                DrawingManager.DrawOnLayer(new DrawRequest(Match.players[i].LabelTexture,
                    Match.players[i].Character().Position + new Vector2(Match.players[i].Character().GetSize().X * 0.2f, Match.players[i].Character().GetSize().Y * 0.2f),
                        false, null, 0, new Vector2(1 / mapCamera.Zoom.X), new Vector2(0, 0),
                            false, (new Color(255, 255, 255)) * Match.players[i].Character().GetAlpha(), false, false, null), 1, DrawingBlendingType.AlphaBlend);
                // Shown below 100 shield; the bar is shield × 0.25 wide, so 60 shield draws 15
                // units over a 27-unit black backing.
                if (!Match.players[i].Character().GetIsRespawning() && Match.players[i].Character().GetShield() < 100.0f)
                {   // black background
                    DrawingManager.DrawFilledRectangle(1,
                       Match.players[i].Character().Position + new Vector2(19, -6),
                          new Vector2(27, 5),
                             Color.Black, false, DrawingBlendingType.AlphaBlend);

                    // actual lifebar
                    DrawingManager.DrawFilledRectangle(1,
                      Match.players[i].Character().Position + new Vector2(20, -5),
                         new Vector2(Match.players[i].Character().GetShield() * 0.25f, 3),
                            Color.Red, false, DrawingBlendingType.AlphaBlend);
                }
            }
        }
        #endregion

        #region Draw Light
        // Light sources are drawn only on maps darker than full ambience, as in LoadMap.
        if (Match.map.LightAmbience < 1.0f)
        {
            Match.map.LightSources.Draw(m_SpriteBatch, mapCamera, index);
        }
        #endregion

        #region Draw Text, Particles
        m_MessageManager.DrawMessages(dt, m_SpriteBatch, mapCamera);
        if (MapController.isEnabled)
        {
            m_CameraDirector.Draw(m_SpriteBatch, mapCamera, m_ResultFont);
        }

        Match.players[index].Character().GetCombo().DrawCombo(m_ResultFont, m_SpriteBatch, dt, mapCamera);

        // The countdown shows while the timer runs without the intro and the viewed player is not
        // hidden by the starter rule on starterGamerId.
        if (CountdownTimer > 0 && !MapController.isEnabled)
        {
            if (starterGamerId <= 0 || index >= 100 || Match.players[index] == null || Match.players[index].IsMarked)
            {
                // The name is drawn twice, 2 pixels apart, black under white, for a shadow.
                float sca = 0.8f;
                Vector2 ss = m_ResultFont.MeasureString(Match.players[index].Label()) * sca;
                DrawingManager.DrawOnLayer(new DrawRequest(m_ResultFont, Match.players[index].Label(), new Vector2((vp.Width - ss.X) * 0.50f - 2.0f, (vp.Height - ss.Y) * 0.4f - 2.0f),
                    true, 0.0f, new Vector2(sca),
                    Color.Black * m_ResultAlpha), 1, DrawingBlendingType.AlphaBlend);

                DrawingManager.DrawOnLayer(new DrawRequest(m_ResultFont, Match.players[index].Label(), new Vector2((vp.Width - ss.X) * 0.50f, (vp.Height - ss.Y) * 0.4f),
                    true, 0.0f, new Vector2(sca),
                    Color.White * m_ResultAlpha), 1, DrawingBlendingType.AlphaBlend);

                string TimeA = string.Empty;
                // Whole-second bands pick the text: above 4, above 3, above 2, above 1; below 1
                // the start image is drawn instead.
                if (CountdownTimer > 4.0f)
                {
                    TimeA = StringDecoder.GetString(279183057);
                }
                else if (CountdownTimer > 3.0f)
                {
                    TimeA = StringDecoder.GetString(279183041);
                }
                else if (CountdownTimer > 2.0f)
                {
                    TimeA = StringDecoder.GetString(279183153);
                }
                else if (CountdownTimer > 1.0f)
                {
                    TimeA = StringDecoder.GetString(279183137);
                }

                // The player's own camera is pinned to its ship during the countdown.
                Match.players[index].Character().GetCamera().Position = Match.players[index].Character().Position;
                if (TimeA.Length == 0)
                {
                    DrawingManager.DrawOnLayer(new DrawRequest(m_StartTexture, new Vector2(vp.Width * 0.5f, vp.Height * 0.5f), new Vector2(0.5f), true, true, 0.0f, new Vector2(m_Scale), Color.White * m_Alpha), 1, DrawingBlendingType.AlphaBlend);
                    return;
                }
                this.MessageRenderer.DrawCentered(TimeA, new Vector2(vp.Width * 0.5f, vp.Height * 0.5f), Color.White * m_Alpha, m_Scale);
            }
        }
        #endregion
    }

    /// <summary>
    /// Draws the four lobby slots and the footer. p_amount from 0 to 1 slides each slot 1000 ×
    /// p_amount pixels diagonally outward and fades it by 1 - p_amount: at 0.25, slot 0 moves by
    /// (-250, -250) at 75% opacity. Slot i needs entry i of m_Positions and of vsChosenMessage.
    /// </summary>
    public void DrawHud(float p_dt, float p_amount, List<LobbyScreen3.SlotBinding> messages, int[] vsChosenMessage, SpriteBatch sbatch, Camera mapCamera, int level)
    {
        float negamount = 1.0f - p_amount;
        Color drawColor = Color.White * negamount;

        Vector2 drawPosition;
        for (int i = 0; i < SlotGamers.Count; i++)
        {
            drawPosition = m_Positions[i];

            switch (i)
            {
                case 0:
                    drawPosition += new Vector2((int)(-1000 * p_amount), (int)(-1000 * p_amount));
                    break;
                case 1:
                    drawPosition += new Vector2((int)(1000 * p_amount), (int)(-1000 * p_amount));
                    break;
                case 2:
                    drawPosition += new Vector2((int)(-1000 * p_amount), (int)(1000 * p_amount));
                    break;
                case 3:
                    drawPosition += new Vector2((int)(1000 * p_amount), (int)(1000 * p_amount));
                    break;
                default:
                    break;
            }

            PlayerProfile playerInfo = SlotGamers[i];

            if (playerInfo != null)
            {
                // Shade holds the owning gamer's network Id and is used to read its ready state.
                NetworkGamer netGamer = this.m_NetworkSession.FindGamerById(playerInfo.Shade);

                float scaleFac = 0.5f;
                float textScale = scaleFac;   //base ratio

                string name = playerInfo.Label();
                // Without a character the name colour comes from the skin's team colour.
                Color nameColor = (playerInfo.Character() == null) ? PlayerShip.TeamColors[(int)playerInfo.Skin] : playerInfo.Character().GetTeamColor();
                nameColor = nameColor * (1 - p_amount);

                Vector2 stringSize = m_ResultFont.MeasureString(name);

                if (m_SlotFrameTexture != null)
                {
                    float langle = 0;
                    bool flip = false;
                    float xDir = -1; // left or right
                    Vector2 messagePosition = new Vector2(drawPosition.X - 178.0f, drawPosition.Y - 77.0f);

                    float avatarYoffset = m_AvatarOverlay.Height * 0.5f;

                    // Slot 0 is the base layout; slot 1 is mirrored, slot 2 turned 180 degrees and
                    // flipped, slot 3 turned 180 degrees. xDir gives the side offsets and the
                    // avatar offset is negated for the lower slots.
                    switch (i)
                    {
                        case 1:
                            flip = true;
                            xDir = 1;
                            messagePosition = new Vector2(drawPosition.X + 180.0f, drawPosition.Y - 77.0f);
                            break;
                        case 2:
                            flip = true;
                            langle = MathHelper.ToRadians(180);
                            messagePosition = new Vector2(drawPosition.X - 178.0f, drawPosition.Y - 107.0f);
                            avatarYoffset = -avatarYoffset;
                            break;
                        case 3:
                            xDir = 1;
                            langle = MathHelper.ToRadians(180);
                            messagePosition = new Vector2(drawPosition.X + 180.0f, drawPosition.Y - 107.0f);
                            avatarYoffset = -avatarYoffset;
                            break;
                    }

                    // Profiles with IsActive set get a grey frame, others green-yellow.
                    Color inRectColor = playerInfo.IsActive ? Color.Gray * negamount : Color.GreenYellow * negamount;

                    DrawingManager.DrawOnHudLayer(new DrawRequest(m_SlotFrameTexture, drawPosition, true, null, langle, Vector2.One, new Vector2(m_SlotFrameTexture.Width * 0.5f, m_SlotFrameTexture.Height * 0.5f), false, inRectColor, flip, false, null), level, DrawingBlendingType.AlphaBlend);

                    DrawingManager.DrawOnHudLayer(new DrawRequest(m_AvatarOverlay,
                            new Vector2(drawPosition.X + 4.0f * xDir, drawPosition.Y), new Vector2(m_AvatarOverlay.Width * 0.5f, m_SlotFrameTexture.Height * 0.5f - 7.0f), false, true, langle,
                                    Vector2.One, nameColor), level, DrawingBlendingType.AlphaBlend);

                    // Offset from the frame centre to the name strip; it is negated for the upper,
                    // unrotated slots.
                    float fff = m_SlotFrameTexture.Height * 0.5f - m_AvatarOverlay.Height * 0.5f - 7.0f;

                    if (langle == 0)
                        fff *= -1;
                    DrawingManager.DrawOnHudLayer(new DrawRequest(m_ResultFont, name, (drawPosition) + new Vector2(0, fff),
                        new Vector2(stringSize.X / 2, stringSize.Y / 2), false, true, 0.0f, new Vector2(textScale), new Color(0, 0, 0) * negamount), level, DrawingBlendingType.AlphaBlend);

                    if (m_EmptySlotTexture != null && m_NoAvatarTexture != null)
                    {
                        Texture2D Texture = playerInfo.IsActive ? m_EmptySlotTexture : m_NoAvatarTexture;
                        Vector2 ww = new Vector2
                            (
                                drawPosition.X - m_AvatarOverlay.Width * 0.5f + 9.0f + 4.0f * xDir, drawPosition.Y + fff
                            );

                        DrawingManager.DrawOnHudLayer(new DrawRequest(Texture, ww, new Vector2(0, Texture.Height * 0.5f), false, true, 0, Vector2.One, new Color(0, 0, 0) * negamount), level, DrawingBlendingType.AlphaBlend);
                    }

                    float messageScale = 0.45f;

                    Vector2 messageDrawPosition = messagePosition;
                    for (int count = 0; count < messages.Count; count++)
                    {
                        // Messages are listed only for slots among their candidates, one per 30
                        // pixels; the chosen one gets the pointer and a green-yellow colour.
                        if (messages[count].Candidates.Contains(i))
                        {
                            messageDrawPosition.X = messagePosition.X;
                            Color textColor = Color.White * negamount;
                            string messageString = messages[count].Label;

                            if (count == vsChosenMessage[i])
                            {
                                // Draw Pointer
                                Vector2 VV;
                                if (i == 1 || i == 3)
                                    VV = new Vector2(messageDrawPosition.X + 4.0f, messageDrawPosition.Y + 3.0f);
                                else
                                    VV = new Vector2(messageDrawPosition.X - 34.0f, messageDrawPosition.Y + 3.0f);
                                textColor = Color.GreenYellow * negamount;
                                DrawingManager.DrawOnHudLayer(new DrawRequest(m_PointerTexture, VV, new Vector2(0, 0), false, true, 0.0f, Vector2.One, drawColor), level, DrawingBlendingType.AlphaBlend);
                            }

                            // Right-hand slots shift each line left by its measured width so the
                            // text ends at the anchor.
                            if (i == 1 || i == 3)
                                messageDrawPosition.X = messageDrawPosition.X - m_Screenmanager.GetFont().MeasureString(messageString).X * messageScale;
                            DrawingManager.DrawOnHudLayer(new DrawRequest(m_Screenmanager.GetFont(), messageString, messageDrawPosition, true, 0.0f, new Vector2(messageScale), textColor), level, DrawingBlendingType.AlphaBlend);
                            messageDrawPosition.Y += 30.0f;
                        }
                    }

                    #region Avatar
                    if (playerInfo.Avatar != null)
                    {
                        Vector2 playerPosition = new Vector2(drawPosition.X + 20.0f * xDir, drawPosition.Y + avatarYoffset);
                        playerInfo.Avatar.DrawOnHud(playerPosition, drawColor, level);
                    }
                    #endregion

                    #region Weapon&Co
                    if (playerInfo.Character() != null)
                    {
                        // The ship preview temporarily takes new shield, health, position, angle
                        // and layer so the ship can be drawn inside the slot; every changed value
                        // is restored after the draw.
                        Vector2 playerPosition = new Vector2(drawPosition.X - 105.0f * xDir, drawPosition.Y);

                        float storehealth = playerInfo.Character().GetShield();
                        float storesize = playerInfo.Character().GetHalfExtent();
                        Vector2 storepos = playerInfo.Character().Position;
                        float storeangle = playerInfo.Character().GetRotation();
                        playerInfo.Character().SetShield(0);
                        playerInfo.Character().SetHealth(50.0f);
                        if (PlayerEffects != null && PlayerEffects.Length > i && PlayerEffects[i] != null)
                        {
                            PlayerEffects[i].Position = playerPosition;
                        }
                        playerInfo.Character().Position = playerPosition;
                        playerInfo.Character().SetEnemyAngle(0);
                        int res = playerInfo.Character().Layer;
                        playerInfo.Character().Layer = level;
                        playerInfo.Character().Draw(0.0f, sbatch, mapCamera, false);
                        playerInfo.Character().Layer = res;
                        playerInfo.Character().SetEnemyAngle(storeangle);
                        playerInfo.Character().Position = storepos;
                        playerInfo.Character().SetShield(storehealth);
                        playerInfo.Character().SetHealth(storesize);

                        #region Sparkle
                        Vector2 spos = new Vector2(drawPosition.X, drawPosition.Y + avatarYoffset);
                        Vector4 sspc = playerInfo.Character().GetTeamColor().ToVector4();
                        sspc.W = negamount;

                        if (m_CheckReadyTexture != null)
                        {
                            // A ready gamer or a profile with IsActive set gets the check mark,
                            // and its sparkle drops to 10% opacity.
                            if (netGamer != null && netGamer.IsReady || playerInfo.IsActive)
                            {
                                DrawingManager.DrawOnHudLayer(new DrawRequest(m_CheckReadyTexture, spos, new Vector2(m_CheckReadyTexture.Width * 0.5f, m_CheckReadyTexture.Height * 0.5f), false, true, 0.0f, Vector2.One, drawColor), level, DrawingBlendingType.AlphaBlend);
                                sspc.W = sspc.W * 0.1f;
                            }
                        }

                        if (PlayerEffects[i] != null)
                        {
                            PlayerEffects[i].Color = sspc;
                        }
                        #endregion
                    }
                    #endregion
                }
            }
        }

        #region HUD
        if (m_ReadyTexture != null)
        {
            DrawingManager.DrawOnHudLayer(
                new DrawRequest(m_StatusTexture, new Vector2(m_Positions[4].X * 0.5f, m_Positions[4].Y * 0.5f - 45.0f), new Vector2(m_StatusTexture.Width * 0.5f, m_StatusTexture.Height * 0.5f), false, true, 0.0f, Vector2.One, drawColor), level, DrawingBlendingType.AlphaBlend);

            // p_dt acts as a phase here: the scale runs between 0.9 and 1.06.
            float scale = 0.9f + 0.08f * (1f + (float)System.Math.Sin(p_dt * 6f));

            DrawingManager.DrawOnHudLayer(
                new DrawRequest(m_ReadyTexture, new Vector2(m_Positions[4].X * 0.5f, m_Positions[4].Y * 0.5f - 48.0f), new Vector2(0.5f), true, true, 0.0f, new Vector2(scale), drawColor), level, DrawingBlendingType.AlphaBlend);

            // The result panel is centred horizontally and its bottom sits 55 pixels above the
            // screen bottom.
            Rectangle resultDraw = new Rectangle((int)((m_Positions[4].X / 2.0f) - (m_ResultTexture.Width / 2.0f)), (int)(m_Positions[4].Y - (m_ResultTexture.Height + 55)), m_ResultTexture.Width, m_ResultTexture.Height);
            DrawingManager.DrawOnHudLayer(new DrawRequest(m_ResultTexture,
                    new Vector2(resultDraw.X, resultDraw.Y), true, 0.0f, new Vector2((float)resultDraw.Width / (float)m_ResultTexture.Width, (float)resultDraw.Height / (float)m_ResultTexture.Height), drawColor), level, DrawingBlendingType.AlphaBlend);

            Vector2 drawpos = new Vector2(resultDraw.X, resultDraw.Y);
            // The offsets add up: the first icon sits at (86, 19) from the panel corner and its
            // text at (132, 16); the skipped steps bring the overlay icon to (885, 19) and its
            // text to (931, 16).
            drawpos.X += 86.0f;
            drawpos.Y += 19.0f;
            DrawingManager.DrawOnHudLayer(new DrawRequest(m_Screenmanager.iconTexture,
                drawpos, true, 0.0f, new Vector2(0.4f), drawColor), level, DrawingBlendingType.AlphaBlend);
            drawpos.X += 46.0f;
            drawpos.Y -= 3.0f;
            DrawingManager.DrawOnHudLayer(new DrawRequest(m_Screenmanager.GetFont(), LocalizedStrings.LocalizedText014(), drawpos, true, 0.0f, new Vector2(0.5f), Color.Black * negamount), level, DrawingBlendingType.AlphaBlend);

            drawpos.X += 266.0f;

            drawpos.X += 161.0f;
            drawpos.Y += 3.0f;

            drawpos.X += 46.0f;
            drawpos.Y -= 3.0f;
            drawpos.X += 280.0f;
            drawpos.Y += 3.0f;

            DrawingManager.DrawOnHudLayer(new DrawRequest(m_Screenmanager.overlayTexture,
                drawpos, true, 0.0f, new Vector2(0.4f), drawColor), level, DrawingBlendingType.AlphaBlend);
            drawpos.X += 46.0f;
            drawpos.Y -= 3.0f;
            DrawingManager.DrawOnHudLayer(new DrawRequest(m_Screenmanager.GetFont(), LocalizedStrings.LocalizedText029, drawpos, true, 0.0f, new Vector2(0.5f), new Color(0, 0, 0) * negamount), level, DrawingBlendingType.AlphaBlend);
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Rebuilds SlotGamers with one entry per roster slot. HUD slot i goes to the local, non-active
    /// profile whose PlayerIndex is i; otherwise to the next active or remote profile in roster
    /// order; otherwise null. The two groups cannot overlap, so no profile fills two slots.
    /// </summary>
    public void RefreshSlots()
    {
        this.SlotGamers.Clear();
        List<PlayerProfile> r = new List<PlayerProfile>();
        for (int i = 0; i < Match.players.Length; i++)
        {
            if (Match.players[i] != null)
            {
                // Every roster profile's Shade must resolve to a gamer in the session.
                if (Match.players[i].IsActive || !m_NetworkSession.FindGamerById(Match.players[i].Shade).IsLocal)
                    r.Add(Match.players[i]);
            }
        }
        for (int i = 0; i < Match.players.Length; i++)
        {
            bool k = false;
            for (int c = 0; c < Match.players.Length; c++)
            {
                if (Match.players[c] != null && (int)(Match.players[c].Player) == i && !Match.players[c].IsActive && this.m_NetworkSession.FindGamerById(Match.players[c].Shade).IsLocal)
                {
                    this.SlotGamers.Add(Match.players[c]);
                    k = true;
                    break;
                }
            }
            if (!k)
            {
                if (r.Count > 0)
                {
                    this.SlotGamers.Add(r[0]);
                    r.Remove(r[0]);
                }
                else
                {
                    this.SlotGamers.Add(null);
                }
            }
        }
        // Before the round, each filled slot without a sparkle gets one at its HUD position, and
        // every sparkle then takes its profile's team colour.
        for (int i = 0; i < this.SlotGamers.Count; i++)
        {
            if (this.SlotGamers[i] != null && this.PlayerEffects[i] == null && !m_RoundReady)
                this.PlayerEffects[i] = m_ParticleManager.SpawnEffect((int)ParticleEffectType.Sparks10x40, m_Positions[i], Vector2.Zero, null, this.SlotGamers[i].Character().GetTeamColor().ToVector4(), 0.0f);
        }
        for (int i = 0; i < this.SlotGamers.Count; i++)
        {
            if (this.SlotGamers[i] != null && this.PlayerEffects[i] != null)
            {
                this.PlayerEffects[i].Color = this.SlotGamers[i].Character().GetTeamColor().ToVector4();
            }
        }
    }

    #region IDisposable

    /// <summary>
    /// Dispose(false) changes nothing: all cleanup sits behind the disposing flag.
    /// </summary>
    ~GameSession()
    {
        Dispose(false);
    }

    /// <summary>
    /// Runs the full cleanup once and tells the runtime to skip the finalizer.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Teardown order: kill characters, close the packet buffers, dispose the SpriteBatch,
            // run CleanUp, empty and drop the map, unload shared type resources, clear static
            // hooks, then unregister particle systems and effects.
            lock (this)
            {
                for (int i = 0; i < Match.players.Length; i++)
                {
                    if (Match.players[i] != null)
                    {
                        Match.players[i].Character().Die(null, true);
                    }
                }

                // The reader and writer are nulled after closing; ProcessPackets checks the reader
                // for null.
                if (m_ReadSessionState != null)
                {
                    m_ReadSessionState.Close();
                    m_ReadSessionState = null;
                }

                if (m_WriteSessionState != null)
                {
                    m_WriteSessionState.Close();
                    m_WriteSessionState = null;
                }

                if (m_SpriteBatch != null)
                {
                    m_SpriteBatch.Dispose();
                    m_SpriteBatch = null;
                }

                // CleanUp runs before the map is dropped because it destroys the map's powerups
                // and light sources.
                this.CleanUp();

                if (Match.map != null)
                {
                    Match.map.MapObjects.Clear();
                }
                if (Match.map != null)
                {
                    Match.map.ModelObjects.Clear();
                }
                if (Match.map != null)
                {
                    Match.map.SpawnMapPositions.Clear();
                }
                Match.map = null;

                PlayerShip.Unload();

                ClusterBombProjectile.UnloadContent();
                ClusterParticleProjectile.UnloadContent();
                RopeLink.UnloadContent();
                RopeMagnet.UnloadContent();
                Spark2.Unregister();
                this.m_StartTexture = null;
                this.MessageRenderer.Unload();
                CustomProjectile.UnloadContent();
                MapController.UnloadContent();
                RopeGun.UnloadContent();
                RopeLink.UnloadContent();
                GravityGun_Attract.UnloadContent();
                GravityGun_Repelle.UnloadContent();
                CustomWeapon.UnloadContent();

                // Static hooks set by LoadContent and the object types are cleared so they stop
                // pointing at this session's resources.
                PlayerShip.ParticleManager = null;
                ClusterBombProjectile.ParticleManager = null;
                ClusterParticleProjectile.ParticleManager = null;
                RopeMagnet.particles = null;
                CTFFlag.GameRef = null;
                RACEFinishLine.Assets = null;
                LapRACEFinishLine.LevelContent = null;

                m_SlotFrameTexture = null;
                m_AvatarOverlay = null;
                m_CheckReadyTexture = null;
                m_PointerTexture = null;
                m_StatusTexture = null;
                m_EmptySlotTexture = null;
                m_NoAvatarTexture = null;
                m_ReadyTexture = null;
                m_RedTexture = null;
                m_RedOverlayTexture = null;
                m_BlueTexture = null;
                m_BlueOverlayTexture = null;
                m_ResultTexture = null;

                // Particle systems and effects are unregistered from the shared manager, including
                // ids registered outside this class.
                this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.ExplosionSmoke);
                this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.AfterBurner);
                this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.CheckPointEffect);

                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.ExplosionSmoke);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.Twinkle);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.Twinkle2);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.FlameExplosion);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.FlameImpact);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.Sparks10x40);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.PlasmaBlast);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.ShieldEffect);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.Sparks20x100);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.HookImpact);
                this.m_ParticleManager.UnregisterParticleEffect((int)ParticleEffectType.CrossTrail);
            }
        }
    }

    /// <summary>
    /// Cleans the game session up.
    /// </summary>
    private void CleanUp()
    {
        // Empties match state while keeping the session and its HUD assets. ClearMatch uses it
        // between matches and Dispose at the end.
        ProjectileSpawner.Prototypes.Clear();

        if (ObjectiveObjects != null)
        {
            for (int x = 0; x < ObjectiveObjects.Length; x++)
            {
                for (int y = 0; y < ObjectiveObjects[x].Length; y++)
                {
                    ObjectiveObjects[x][y] = null;
                }
            }
        }
        // The objective table is emptied row by row, then dropped; LoadMap builds a new one.
        ObjectiveObjects = null;

        // Clean up the team indices.
        Match.teams.Clear();

        // Clean up the players.
        for (int i = 0; i < Match.players.Length; i++)
        {
            // Roster slots are emptied in place because Match.players is shared; RestartMatch
            // saves them first.
            Match.players[i] = null;
        }

        m_MessageManager.ClearMessages();

        // Round flags are cleared so the next round needs a new position snapshot.
        this.m_GameEnded = false;
        this.m_RoundReady = false;
        this.m_MapObjTicks.Clear();

        Match.energies.Clear();
        Match.projectileStore.Clear();

        // Each map powerup is killed and unlinked from its map object.
        if (Match.map != null)
        {
            Match.map.LightSources.Clean();

            // Destroy the map objects
            foreach (MapObject powerup in Match.map.MapObjects)
            {
                if (powerup.Powerup != null)
                {
                    ((PhysicsItem)powerup.Powerup).Die(null, true);
                    powerup.Powerup = null;
                }
            }
        }

        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.EnergyBase);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.HookImpact);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.RopeMagnet);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.Spark);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.BoostTrail);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.Explosion);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.TorpedoExplosion);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.FlameImpact);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.FlameExplosion);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.MortarImpact);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.Smoke);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.PlasmaBlast);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.PlasmaBlast2);
        this.m_ParticleManager.UnregisterParticleSystem((int)ParticleSystemType.HeatSeeker);

        // The camera director is finished, then all physics bodies are removed back to front with
        // zero-length steps around, as in UpdateMatch after round end.
        this.m_ParticleManager.CleanUp(false);
        if (this.m_CameraDirector != null)
        {
            this.m_CameraDirector.Finish();
        }
        GameHost.Physics.Step(0.0f);

        for (int bi = GameHost.Physics.BodyList.Count - 1; bi >= 0; bi--)
        {
            if (GameHost.Physics.BodyList[bi].UserData is PhysicsItem)
            {
                PhysicsItem i = GameHost.Physics.BodyList[bi].UserData as PhysicsItem;
                i.Detach();
            }
            GameHost.Physics.RemoveBody(GameHost.Physics.BodyList[bi]);
        }
        GameHost.Physics.Step(0.0f);

        FloatingMessage.UnloadAssets();
        Asteroid.UnloadContent();
        ForceField.UnloadContent();
        PurifyInputObject.UnloadContent();
        PurifyObject.UnloadContent();
        BoostZone.UnloadContent();
        RACEFinishLine.UnloadContent();
        LapRACEFinishLine.UnloadContent();
        CTFFlag.UnloadContent();
        CTFFlagBase.UnloadContent();
        FetchObj.UnloadContent();
        FetchBase.UnloadContent();
        FootBall.UnloadContent();
        SoccerGoal.UnloadContent();
        ChaseObj.UnloadContent();
        // The ambience cue, when one was started, is stopped at once rather than faded.
        if (m_BackgroundSoundCue != null)
            m_BackgroundSoundCue.Stop(AudioStopOptions.Immediate);
    }
    #endregion

    /// <summary>
    /// Returns to the lobby state: pending map info is cleared, present characters are killed, away
    /// flags and AI controllers are reset, CleanUp runs, and the lobby-return flag is cleared.
    /// </summary>
    public void ClearMatch()
    {
        this.IsMapLoaded = false;
        this.IsRemoteStartPending = false;
        // MapTypes.All and an empty name mark that no map is pending.
        this.PendingMapType = MapTypes.All;
        this.PendingMapName = string.Empty;

        for (int c = 0; c < Match.players.Length; c++)
        {
            if (Match.players[c] != null)
            {
                Match.players[c].Character().Die(null, true);
                Match.players[c].IsAway = false;
                if (Match.players[c].Controller != null)
                    Match.players[c].Controller.Reset();
            }
        }

        this.CleanUp();

        this.m_ReturnToLobby = false;
    }

    /// <summary>
    /// Reloads the current map with the same players. It assumes four roster slots and a loaded
    /// map, saves them before ClearMatch empties the roster, reloads through the screen manager's
    /// content and device, and sends the new spawn positions.
    /// </summary>
    public void RestartMatch()
    {
        string prevmap = Match.map.Name;
        MapTypes prevType = Match.map.MapType;
        PlayerProfile player1 = Match.players[0];
        PlayerProfile player2 = Match.players[1];
        PlayerProfile player3 = Match.players[2];
        PlayerProfile player4 = Match.players[3];
        // The team list is copied to an array before ClearMatch runs.
        Team[] teams = TeamList.ToArray();
        ClearMatch();
        foreach (Team ttt in teams)
        {
            TeamList.Add(ttt);
        }
        Match.players[0] = player1;
        Match.players[1] = player2;
        Match.players[2] = player3;
        Match.players[3] = player4;

        PendingMapName = prevmap;
        PendingMapType = prevType;

        // The pending map name and type are set before the reload so later claimers are told which
        // map is running.
        LoadMap(prevmap, this.m_Screenmanager.GetContent(), this.m_Screenmanager.GetGraphicsDevice());
        SendPositionSnapshot();
    }

    /// <summary>
    /// Sort order for map objects: ascending ZIndex, then ordinal order of the faction material
    /// file names. Equal ZIndex with unknown factions, missing materials or equal files compares as
    /// 0, so objects sharing a material file are grouped within a ZIndex band.
    /// </summary>
    private static int CompareMapObjects(MapObject a, MapObject b)
    {
        if (a.ZIndex > b.ZIndex) return 1;
        if (a.ZIndex < b.ZIndex) return -1;
        if (Match.factions.ContainsKey(a.SettingID) && Match.factions.ContainsKey(b.SettingID) && Match.factions[a.SettingID].Material != null && Match.factions[b.SettingID].Material != null && Match.factions[a.SettingID].Material.Filename != Match.factions[b.SettingID].Material.Filename)
            return string.Compare(Match.factions[a.SettingID].Material.Filename, Match.factions[b.SettingID].Material.Filename, StringComparison.Ordinal);
        return 0;
    }
}
