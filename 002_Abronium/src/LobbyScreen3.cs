/*
 * A lobby screen that runs between rounds of a networked session. The constructor wraps the
 * NetworkSession in a GameSession (cup) that holds the slots, teams and current match. LoadContent
 * hooks the session events and builds six SlotBindings that each local gamer's cursor in
 * controllerMapTable moves through. Update pumps the session, starts a worker thread for avatar
 * loads, and at round end scores the round, broadcasts state and queues scoreboards; otherwise it
 * drives the match and sets the ready status text. refreshMenuEntries rebuilds each binding's
 * Candidates every focused Update, and HandleInput reads those lists and cup.PlayerLimit to route
 * button presses. LoadContent must run before HandleInput or Draw, because both index
 * stickyMethodMap and controllerMapTable, which LoadContent creates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using AbroniumData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Abronium;

/// <summary>
/// Owns the GameSession in cup and disposes it on exit, on session end, on leave, after the final
/// scoreboard and in Dispose. Most paths that dispose it then set cup to null, so later code checks
/// for null. The finalizer path releases nothing, because Dispose(Boolean) only acts when disposing
/// is true.
/// </summary>
public sealed class LobbyScreen3 : GameScreen2, IDisposable {
    /// <summary>
    /// Carries the position of a gamer in networkSession.LocalGamers, not a PlayerIndex.
    /// HandleInput passes its loop counter, and each handler uses it to index LocalGamers.
    /// </summary>
    public sealed class GamerSlotEventArgs : EventArgs {
        public Int32 GamerIndex;
        public GamerSlotEventArgs(Int32 gamerIndex) {
            GamerIndex = gamerIndex;
        }
    }
    /// <summary>
    /// One row of the per-gamer action menu: the label drawn by DrawHud, the handler run on A, and
    /// the slot indices allowed to use it. Candidates holds indices into cup.SlotGamers filled by
    /// refreshMenuEntries, while HandleInput tests it with the gamer's PlayerIndex number, so slot
    /// j and controller j are treated as the same seat.
    /// </summary>
    public sealed class SlotBinding {
        public String Label;
        public EventHandler<GamerSlotEventArgs> Handler;
        public List<Int32> Candidates;
        public SlotBinding(String label, EventHandler<GamerSlotEventArgs> handler, List<Int32> candidates) {
            Label = label;
            Handler = handler;
            Candidates = candidates;
        }
    }

    /// <summary>
    /// Texture given to a slot whose gamer leaves the session; UnloadContent sets it back to null.
    /// </summary>
    private Texture2D white;
    /// <summary>
    /// Full-screen background that Draw puts on the HUD layer, tinted by the transition alpha so it
    /// fades with the screen.
    /// </summary>
    private Texture2D scan = null;

    /// <summary>
    /// Shared with LobbyScreen2, with DrawHud and with the avatar worker thread; it becomes null
    /// after the teardown paths dispose it.
    /// </summary>
    private GameSession cup;
    /// <summary>
    /// Indexed game settings read all over this screen; the branches test entries 0, 1, 2, 6 and 9
    /// against fixed numbers.
    /// </summary>
    private GameProgress config;
    /// <summary>
    /// Camera slot 4 of the DrawingManager, handed to cup.DrawHud each frame.
    /// </summary>
    private Camera camera;

    /// <summary>
    /// The network session
    /// </summary>
    private NetworkSession networkSession = null;
    /// <summary>
    /// Networking communicator
    /// </summary>
    private PacketWriter packetWriter = new PacketWriter();

    /// <summary>
    /// Messages
    /// </summary>
    private String m_messageMap = String.Empty;
    /// <summary>
    /// Text drawn centered near the bottom of the screen; Update rewrites it from the ready state,
    /// and Draw skips it while it is empty.
    /// </summary>
    private String m_status = String.Empty;
    /// <summary>
    /// Team cursor used while a gamer picks a team; it only moves onto active teams that have an
    /// active slot, and Draw passes it to ScoreboardDrawer for highlighting.
    /// </summary>
    private Int32 currentIndex;
    /// <summary>
    /// LocalGamers position kept between OnKickRequested and OnKickConfirmed; -1 means no
    /// confirmation is waiting.
    /// </summary>
    private Int32 pendingGamerIndex = -1;

    /// <summary>
    /// Static prompt built in LoadContent, rendered in PreRender, and drawn by Draw only when a
    /// place for another gamer exists.
    /// </summary>
    private static IconText controlsText;

    /// <summary>
    /// Maps names and id's of controllers
    /// </summary>
    private List<SlotBinding> stickyMethodMap;
    /// <summary>
    /// One entry per PlayerIndex (four in all), holding the stickyMethodMap index where that
    /// controller's cursor sits; DrawHud receives it to draw the cursors.
    /// </summary>
    private Int32[] controllerMapTable;

    /// <summary>
    /// The delegates are kept in fields so ExitScreen removes the same instances it added.
    /// GamerLeft is built anew on both add and remove, which C# still matches, because delegates
    /// with the same target and method compare equal.
    /// </summary>
    private EventHandler<NetworkSessionEndedEventArgs> sessionEndedEventHandler;
    private EventHandler<GameStartedEventArgs> gameStartedEventHandler;
    private EventHandler<GamerJoinedEventArgs> gamerJoinedEventHandler;
    /// <summary>
    /// Set before the avatar thread starts and cleared by loadAvatar when it ends, so Update does
    /// not start a second loader while this flag is up.
    /// </summary>
    private Boolean running;

    /// <summary>
    /// Together with m_messageMap, it remembers the finished round's map, so OnMapSelected can
    /// replay it when not all slots have played the same number of rounds.
    /// </summary>
    MapTypes m_mapType;

    /// <summary>
    /// Rejects a null session with ArgumentNullException. It then builds a fresh GameSession from
    /// the given slots and teams, and creates the event delegates. The delegates are only
    /// subscribed in LoadContent, so no session event reaches this screen before content is loaded.
    /// </summary>
    public LobbyScreen3(NetworkSession networkSession, List<PlayerProfile> availiablePawns, Teams teams) {
        if (networkSession == null) {
            throw new ArgumentNullException(StringDecoder.GetString(279175115));
        }

        this.networkSession = networkSession;
        config = GameHost.Config;

        if (cup == null) {
            cup = new GameSession(networkSession);
            cup.GamerSlots = availiablePawns;
            cup.TeamList = teams;
        }

        if (networkSession.IsHost) {
            networkSession.SessionProperties[3] = 1;
        }
        camera = DrawingManager.Cameras[4];
        // Gives the base menu a single blank entry; ActivateItem ignores it, and all real actions
        // go through stickyMethodMap.
        GetMenuEntries().Add(new TextureSet(String.Empty));

        // Both transitions last one second; Draw squares the transition position and uses the
        // alpha to fade the background and status text.
        SetTransitionOffTime(TimeSpan.FromSeconds(1d));
        SetTransitionOnTime(TimeSpan.FromSeconds(1d));

        gamerJoinedEventHandler = new EventHandler<GamerJoinedEventArgs>(NetworkSession_GamerJoined);
        gameStartedEventHandler = new EventHandler<GameStartedEventArgs>(NetworkSession_GameStarted);
        sessionEndedEventHandler = new EventHandler<NetworkSessionEndedEventArgs>(NetworkSession_SessionEnded);
    }

    /// <summary>
    /// Loads the textures and music banks, then loads cup content before AssignAvatars, so slots
    /// exist when avatars are created. A client announces itself to the host, then the session
    /// events are hooked, then the action bindings are built.
    /// </summary>
    public override void LoadContent() {
        base.LoadContent();

        // The prompt text formats a localized template with a string from StringDecoder, at half
        // scale.
        controlsText = new IconText(String.Format(LocalizedStrings.LocalizedText120, StringDecoder.GetString(279174499)), 0.5f, GetScreenManager().GetSpriteBatch());

        scan = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279171289));
        white = GetScreenManager().GetContent().Load<Texture2D>(StringDecoder.GetString(279167761));

        SoundManager.LoadBanks(EventCategory.Music_MainMenu);

        cup.LoadContent(GetScreenManager().GetGraphicsDevice(), GetScreenManager().GetContent(), GetScreenManager());
        AssignAvatars();

        foreach (PlayerProfile p in cup.GamerSlots) {
            Byte readyState = p.Level;
            if (readyState != (Byte)2) {
                p.Level = (Byte)2;
            }
            else {
                p.Level = (Byte)1;
            }
            p.Level = readyState;
        }
        // A client sends a packet whose only content is the type code 1, reliable and in order,
        // from its first local gamer to the host alone.
        if (!networkSession.IsHost) {
            packetWriter.Write(1);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
        }
        networkSession.GamerJoined += gamerJoinedEventHandler;
        networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(NetworkSession_GamerLeft);
        networkSession.GameStarted += gameStartedEventHandler;
        networkSession.SessionEnded += sessionEndedEventHandler;

        // All four cursors start at 0, the first binding added below.
        controllerMapTable = new Int32[4];
        stickyMethodMap = new List<SlotBinding>();
        // The position of each Add matters: refreshMenuEntries picks a filter rule by list
        // position 0 to 5, so reordering these lines changes which slots may use which handler.
        stickyMethodMap.Add(new SlotBinding(LocalizedStrings.LocalizedText220, new EventHandler<GamerSlotEventArgs>(OnReadyToggled), new List<Int32>()));
        stickyMethodMap.Add(new SlotBinding(LocalizedStrings.LocalizedText219, new EventHandler<GamerSlotEventArgs>(OnTeamSwitched), new List<Int32>()));
        stickyMethodMap.Add(new SlotBinding(LocalizedStrings.LocalizedText222, new EventHandler<GamerSlotEventArgs>(OnColorCycled), new List<Int32>()));
        stickyMethodMap.Add(new SlotBinding(LocalizedStrings.LocalizedText218, new EventHandler<GamerSlotEventArgs>(OnRandomTeamRequested), new List<Int32>()));
        stickyMethodMap.Add(new SlotBinding(LocalizedStrings.LocalizedText217, new EventHandler<GamerSlotEventArgs>(OnAvatarRequested), new List<Int32>()));
        stickyMethodMap.Add(new SlotBinding(LocalizedStrings.LocalizedText221, new EventHandler<GamerSlotEventArgs>(OnKickRequested), new List<Int32>()));
        GC.Collect();
    }

    public override void UnloadContent() {
        white = null;
        base.UnloadContent();
    }
    /// <summary>
    /// Flips the local gamer's IsReady only while the session is in the Lobby state, the gamer has
    /// a profile, nobody holds cup.PlayerLimit and the profile is not IsActive. The inner test also
    /// needs the sticky view hidden for everyone, so the outer "not visible for this player"
    /// alternative never lets a toggle through on its own.
    /// </summary>
    protected void OnReadyToggled(Object sender, GamerSlotEventArgs e) {
        PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[e.GamerIndex].Tag;

        if ((pawn != null) && (networkSession.SessionState == NetworkSessionState.Lobby)) {
            if ((GetScreenManager().GetStickyView().Visible == false) || (GetScreenManager().GetStickyView().IsVisibleFor(networkSession.LocalGamers[e.GamerIndex].SignedInGamer.PlayerIndex) == false)) {
                if ((cup.PlayerLimit == 0) && (pawn.IsActive == false) && (GetScreenManager().GetStickyView().Visible == false)) {
                    networkSession.LocalGamers[e.GamerIndex].IsReady = !networkSession.LocalGamers[e.GamerIndex].IsReady;
                }
            }
        }
    }
    /// <summary>
    /// Opens the sticky view for this gamer's controller when config[1] is 4, the view is not
    /// already open for him and his profile is in the current match. HandleInput later copies the
    /// entered text back into the label, when the view's state for that controller reaches 1.
    /// </summary>
    protected void OnTeamSwitched(Object sender, GamerSlotEventArgs e) {
        if (config[1].SettingValue == 4 && GetScreenManager().GetStickyView().IsVisibleFor(networkSession.LocalGamers[e.GamerIndex].SignedInGamer.PlayerIndex) == false) {
            PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[e.GamerIndex].Tag;
            if (pawn != null) {
                Boolean inMatch = false;
                // Linear scan of the match's player array by reference, because only profiles
                // taking part this round may be edited.
                for (Int32 i = 0; i < cup.GetMatch().players.Length; i++) {
                    if (cup.GetMatch().players[i] == pawn) {
                        inMatch = true;
                        break;
                    }
                }
                if (inMatch) {
                    String text = String.Empty;
                    // && binds tighter than ||, so the label is kept unless it contains the
                    // StringDecoder substring and is 8 or 9 characters long. Example: a
                    // 9-character label with that substring gives an empty prefill, while a
                    // 12-character label with it is kept.
                    if (!pawn.Label().Contains(StringDecoder.GetString(279167792)) || pawn.Label().Length != 8 && pawn.Label().Length != 9) {
                        text = pawn.Label();
                    }
                    GetScreenManager().GetStickyView().Open(networkSession.LocalGamers[e.GamerIndex].SignedInGamer.PlayerIndex, text);
                }
            }
        }
    }
    /// <summary>
    /// Cycles Level through 0 to 8, so (8 + 1) % 9 wraps to 0. The profile is then sent under type
    /// code 5, and SendData without a recipient sends it to every gamer in the session.
    /// </summary>
    protected void OnColorCycled(Object sender, GamerSlotEventArgs e) {
        PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[e.GamerIndex].Tag;

        if ((pawn != null) && (networkSession.SessionState == NetworkSessionState.Lobby)) {
            if ((GetScreenManager().GetStickyView().Visible == false) || (GetScreenManager().GetStickyView().IsVisibleFor(networkSession.LocalGamers[e.GamerIndex].SignedInGamer.PlayerIndex) == false)) {
                pawn.Level = (Byte)((pawn.Level + 1) % 9);
                packetWriter.Write(5);
                pawn.Serialize(packetWriter);
                networkSession.LocalGamers[e.GamerIndex].SendData(packetWriter, SendDataOptions.ReliableInOrder);
            }
        }
    }
    /// <summary>
    /// Only when config[2] is 0: asks PlayerShip for the next skin index against all slots, then
    /// broadcasts the profile under the same type code 5 as a color change.
    /// </summary>
    protected void OnRandomTeamRequested(Object sender, GamerSlotEventArgs e) {
        PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[e.GamerIndex].Tag;

        if ((pawn != null) && (networkSession.SessionState == NetworkSessionState.Lobby)) {
            if ((GetScreenManager().GetStickyView().Visible == false) || (GetScreenManager().GetStickyView().IsVisibleFor(networkSession.LocalGamers[e.GamerIndex].SignedInGamer.PlayerIndex) == false)) {
                if (config[2].SettingValue == 0) {
                    pawn.Skin = PlayerShip.GetNextSkinIndex(pawn.Skin, cup.GamerSlots);
                    packetWriter.Write(5);
                    pawn.Serialize(packetWriter);
                    networkSession.LocalGamers[e.GamerIndex].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                }
            }
        }
    }
    /// <summary>
    /// Starts an avatar description request with a null gamer for this profile; nothing is sent
    /// over the network.
    /// </summary>
    protected void OnAvatarRequested(Object sender, GamerSlotEventArgs e) {
        PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[e.GamerIndex].Tag;

        if (pawn != null && networkSession.SessionState == NetworkSessionState.Lobby) {
            if ((GetScreenManager().GetStickyView().Visible == false)
                || (GetScreenManager().GetStickyView().IsVisibleFor(networkSession.LocalGamers[e.GamerIndex].SignedInGamer.PlayerIndex) == false)) {
                pawn.Avatar.BeginGetAvatarDescription(null);
            }
        }
    }
    /// <summary>
    /// Remembers which local gamer asked and opens a confirmation box naming the profile's label.
    /// Only the accept path is hooked, so nothing happens until OnKickConfirmed runs.
    /// </summary>
    protected void OnKickRequested(Object sender, GamerSlotEventArgs e) {
        pendingGamerIndex = e.GamerIndex;
        PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[pendingGamerIndex].Tag;
        MessageBoxScreen box = new MessageBoxScreen(LocalizedStrings.LocalizedText182, String.Format(LocalizedStrings.LocalizedText183, pawn.Label()), pendingGamerIndex);
        box.AddAccepted(new EventHandler<EventArgs>(OnKickConfirmed));
        GetScreenManager().AddScreen(box);
    }
    /// <summary>
    /// The conditions are checked again because the session state or the sticky view can change
    /// while the box is open. For a profile that is not IsActive, it sends type code 19 to everyone
    /// and marks that local gamer ready. It then clears the pending index and rebuilds the
    /// candidate lists.
    /// </summary>
    private void OnKickConfirmed(Object sender, EventArgs e) {
        PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[pendingGamerIndex].Tag;

        if (pawn != null && networkSession.SessionState == NetworkSessionState.Lobby) {
            if ((GetScreenManager().GetStickyView().Visible == false)
                || (GetScreenManager().GetStickyView().IsVisibleFor(networkSession.LocalGamers[pendingGamerIndex].SignedInGamer.PlayerIndex) == false)) {
                if (pawn.IsActive == false) {
                    packetWriter.Write(19);
                    networkSession.LocalGamers[pendingGamerIndex].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    networkSession.LocalGamers[pendingGamerIndex].IsReady = true;
                }
            }
        }
        pendingGamerIndex = -1;
        refreshMenuEntries();
    }
    /// <summary>
    /// Rebuilds every binding's Candidates from cup.SlotGamers, skipping null slots. A continue
    /// inside the switch applies to the inner for loop, so it skips the Add for that slot. Rules by
    /// position: 0 and 5 need a slot that is not IsActive. 2 also needs Index of 0 or less. 1 and 4
    /// also need config[1] to be 4, and 3 needs config[2] to be 0. Example: a slot with IsActive
    /// false and Index 1 ends up only in bindings 0 and 5.
    /// </summary>
    private void refreshMenuEntries() {
        for (Int32 i = 0; i < stickyMethodMap.Count; i++) {
            stickyMethodMap[i].Candidates.Clear();
            for (Int32 j = 0; j < cup.SlotGamers.Count; j++) {
                PlayerProfile pawn = cup.SlotGamers[j];
                if (pawn != null) {
                    switch (i) {
                        case 0:
                            if (pawn.IsActive) {
                                continue;
                            }
                            break;
                        case 1:
                            if (pawn.IsActive || config[1].SettingValue != 4) {
                                continue;
                            }
                            if (pawn.Index > 0) {
                                continue;
                            }
                            break;
                        case 2:
                            if (pawn.IsActive) {
                                continue;
                            }
                            if (pawn.Index > 0) {
                                continue;
                            }
                            break;
                        case 3:
                            if (pawn.IsActive || config[2].SettingValue != 0) {
                                continue;
                            }
                            if (pawn.Index > 0) {
                                continue;
                            }
                            break;
                        case 4:
                            if (pawn.IsActive || config[1].SettingValue != 4) {
                                continue;
                            }
                            if (pawn.Index > 0) {
                                continue;
                            }
                            break;
                        case 5:
                            if (pawn.IsActive) {
                                continue;
                            }
                            break;
                    }
                    stickyMethodMap[i].Candidates.Add(j);
                }
            }
        }
    }
    /// <summary>
    /// Only the host reassigns match slots and refreshes them. Every peer then gives each non-null
    /// slot that lacks an avatar a new one, using the slot number as its PlayerIndex, at (187, 243)
    /// and scale 0.8. Avatars already present are kept.
    /// </summary>
    public void AssignAvatars() {
        if (networkSession.IsHost) {
            assignSlots();
        }
        if (networkSession.IsHost) {
            cup.RefreshSlots();
        }
        for (Int32 i = 0; i < cup.SlotGamers.Count; i++) {
            PlayerProfile pawn = cup.SlotGamers[i];
            if (pawn != null && pawn.Avatar == null) {
                pawn.Avatar = new Avatar((PlayerIndex)i, new Point(187, 243));
                pawn.Avatar.Scale = new Vector2(0.8f);
            }
        }
    }
    /// <summary>
    /// Host-side match assignment in three steps: fill the match's player array (by team, or by a
    /// random draw), bind local controllers to profiles when config[1] is 4, and broadcast the team
    /// setup.
    /// </summary>
    private void assignSlots() {
        // Clears every entry first, so profiles from the previous round cannot stay in the match.
        for (Int32 i = 0; i < cup.GetMatch().players.Length; i++) {
            cup.GetMatch().players[i] = null;
        }
        if (config[2].SettingValue > 0) {
            // Team mode: the comparison reads teams[0] and teams[1], so GetActiveTeams must return
            // at least two teams. Matching slots are packed into the player array in slot order,
            // and Offset records each one's packed position.
            cup.GetMatch().teams = cup.TeamList.GetActiveTeams();
            Int32 slot = 0;
            for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
                if (cup.GamerSlots[i].Character().GameContext.TeamNr == cup.GetMatch().teams[0].TeamNr || cup.GamerSlots[i].Character().GameContext.TeamNr == cup.GetMatch().teams[1].TeamNr) {
                    cup.GetMatch().players[slot] = cup.GamerSlots[i];
                    cup.GetMatch().players[slot].Offset = slot;
                    slot++;
                }
            }
        }
        else {
            // Free-for-all: candidates ends holding the visible slots with the lowest Index.
            // previous is the group that held the minimum just before the last new minimum
            // appeared. Example: visible Indexes 2,1,1,0 give previous [1,1] and candidates [0].
            // activeCount counts IsActive members of candidates. A slot seen after the minimum
            // with a higher Index is not kept in either list.
            List<PlayerProfile> previous = new List<PlayerProfile>();
            List<PlayerProfile> candidates = new List<PlayerProfile>();
            Int32 lowest = 100;
            Int32 activeCount = 0;
            for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
                if (cup.GamerSlots[i].IsVisible && lowest == cup.GamerSlots[i].Index) {
                    candidates.Add(cup.GamerSlots[i]);
                    if (cup.GamerSlots[i].IsActive) {
                        activeCount++;
                    }
                }
                else if (cup.GamerSlots[i].IsVisible && lowest > cup.GamerSlots[i].Index) {
                    activeCount = 0;
                    previous.Clear();
                    previous.AddRange(candidates.ToArray());
                    candidates.Clear();
                    candidates.Add(cup.GamerSlots[i]);
                    lowest = cup.GamerSlots[i].Index;
                    if (cup.GamerSlots[i].IsActive) {
                        activeCount++;
                    }
                }
            }
            // A group of fewer than two cannot make a round on its own, so the next-lowest group
            // is added, and activeCount then counts the merged group.
            if (candidates.Count < 2) {
                candidates.AddRange(previous.ToArray());
                activeCount = candidates.FindAll(p => p.IsActive).Count;
            }
            // Quotas follow the share of active candidates. Example: 8 candidates with 3 active: 8
            // is not 3*2, 3 is not 0 or 8, 3 > 6 and 3 > 4 fail, 3 > 2 holds, so 2 active and 3
            // others. The quotas can add up to more than the seats filled below.
            Int32 activeToPick = 0;
            Int32 othersToPick = 0;
            if (candidates.Count == activeCount * 2) {
                activeToPick = 2;
                othersToPick = 2;
            }
            else if (activeCount == 0) {
                othersToPick = 4;
                activeToPick = 0;
            }
            else if (activeCount == candidates.Count) {
                activeToPick = 4;
            }
            else if (activeCount > candidates.Count / 4f * 3f) {
                activeToPick = 4;
                othersToPick = 1;
            }
            else if (activeCount > candidates.Count / 4f * 2f) {
                activeToPick = 3;
                othersToPick = 2;
            }
            else if (activeCount > candidates.Count / 4f * 1f) {
                activeToPick = 2;
                othersToPick = 3;
            }
            else {
                activeToPick = 1;
                othersToPick = 4;
            }
            // Seats are 4 when the count divides by 4, else 3, else 2, and otherwise 4. Example: 6
            // candidates: 6 % 4 is 2 and 6 % 3 is 0, so 3 seats; 5 candidates fall through to 4.
            Int32 slots = 4;
            if (candidates.Count % 4 == 0) {
                slots = 4;
            }
            else if (candidates.Count % 3 == 0) {
                slots = 3;
            }
            else if (candidates.Count % 2 == 0) {
                slots = 2;
            }
            Int32 filled = 0;
            // Draws random candidates until the seats are filled. A draw is kept only if it fits a
            // remaining quota, and it is then removed, so no profile is seated twice. The loop has
            // no attempt limit and ends only when enough candidates match the quotas.
            while (filled < slots) {
                Int32 pick = RandomMath.Random.Next(candidates.Count);
                // Read as (activeToPick > 0 and non-null and IsActive) or (othersToPick > 0 and
                // not IsActive).
                if (activeToPick > 0 && candidates[pick] != null && candidates[pick].IsActive || othersToPick > 0 && !candidates[pick].IsActive) {
                    cup.GetMatch().players[filled] = candidates[pick];
                    if (candidates[pick].IsActive) {
                        activeToPick--;
                    }
                    else {
                        othersToPick--;
                    }
                    candidates.RemoveAt(pick);
                    filled++;
                }
            }
        }
        // Local controller binding: the free list starts with the PlayerIndex stored in
        // GameHost.Config[4], then adds signed-in controllers 0 to 3 in order. The first pass lets
        // matching profiles keep a controller that is still free. The second pass hands the
        // remaining ones the next free controllers in list order.
        if (config[1].SettingValue == 4) {
            List<PlayerIndex> freeIndices = new List<PlayerIndex>();
            freeIndices.Add((PlayerIndex)GameHost.Config[4].SettingValue);
            for (Int32 i = 0; i < 4; i++) {
                if (!freeIndices.Contains((PlayerIndex)i) && Gamer.SignedInGamers[(PlayerIndex)i] != null) {
                    freeIndices.Add((PlayerIndex)i);
                }
            }
            List<Int32> assigned = new List<Int32>();
            PlayerProfile[] players = cup.GetMatch().players;
            for (Int32 i = 0; i < players.Length; i++) {
                // Only profiles that are not IsActive and whose Order equals this peer's
                // config.GetPlayerIndex() are bound. Each bound profile's Shade takes the local
                // gamer's Id, and that gamer's Tag points back to the profile.
                if (players[i] != null && !players[i].IsActive && players[i].Order == config.GetPlayerIndex() && freeIndices.Contains(players[i].Player)) {
                    assigned.Add(i);
                    freeIndices.Remove(players[i].Player);
                    for (Int32 j = 0; j < networkSession.LocalGamers.Count; j++) {
                        if (networkSession.LocalGamers[j].SignedInGamer.PlayerIndex == players[i].Player) {
                            players[i].Shade = networkSession.LocalGamers[j].Id;
                            networkSession.LocalGamers[j].Tag = players[i];
                        }
                    }
                }
            }
            // next walks freeIndices in step with the unbound profiles, so there must be at least
            // as many free controllers left as such profiles.
            Int32 next = 0;
            for (Int32 i = 0; i < players.Length; i++) {
                if (players[i] != null && !assigned.Contains(i) && !players[i].IsActive && players[i].Order == config.GetPlayerIndex()) {
                    players[i].Player = freeIndices[next];
                    for (Int32 j = 0; j < networkSession.LocalGamers.Count; j++) {
                        if (networkSession.LocalGamers[j].SignedInGamer.PlayerIndex == freeIndices[next]) {
                            players[i].Shade = networkSession.LocalGamers[j].Id;
                            networkSession.LocalGamers[j].Tag = players[i];
                        }
                    }
                    next++;
                }
            }
        }
        // The host sends type code 3 followed by the team setup to every gamer, reliable and in
        // order.
        if (networkSession != null && networkSession.IsDisposed == false && networkSession.IsHost && cup != null) {
            packetWriter.Write(3);
            cup.WriteTeamSetup(packetWriter);
            networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        }
    }

    /// <summary>
    /// Pumps the network session first. A NetworkException is logged and ends the screen, and the
    /// session is disposed and nulled. The rest of the update runs only while the screen has focus
    /// and is not covered.
    /// </summary>
    public override void Update(float time, Boolean otherScreenHasFocus, Boolean coveredByOtherScreen) {
        if (networkSession != null && networkSession.IsDisposed == false) {
            try {
                networkSession.Update();
            }
            catch (NetworkException e) {
                Console.WriteLine(StringDecoder.GetString(279167683) + e.ToString());
                if (IsExiting() == false) {
                    ExitScreen();
                }
                if (networkSession != null && networkSession.IsDisposed == false) {
                    networkSession.Dispose();
                    networkSession = null;
                }
            }
        }
        // Avatar updates, round-end handling and candidate rebuilding are all skipped while
        // another screen is on top.
        if (cup != null && otherScreenHasFocus == false && coveredByOtherScreen == false) {
            Boolean usable = false;
            for (Int32 i = 0; i < cup.SlotGamers.Count; i++) {
                PlayerProfile pawn = cup.SlotGamers[i];
                if (pawn != null && pawn.Avatar != null) {
                    pawn.Avatar.Update(time);
                    // usable is set when any avatar still needs loading or a new description; the
                    // worker thread does that work off the main thread.
                    if (pawn.Avatar.NeedsNewAvatar || pawn.Avatar.IsLoadComplete == false) {
                        usable = true;
                    }
                }
            }
            if (usable && running == false) {
                running = true;
                new Thread(new ThreadStart(loadAvatar)).Start();
            }
            // Round end: keep the map for a possible replay. On the host, each match character
            // explodes, then updateTeams runs before WriteFullState, so the sent state includes
            // the new counts. The host sends type code 2 with the full state and then a bare type
            // code 20, both to everyone.
            if (cup.IsRoundOver()) {
                m_messageMap = cup.GetMatch().map.Name;
                m_mapType = cup.GetMatch().map.MapType;
                if (networkSession.IsHost) {
                    foreach (PlayerProfile pawn in cup.GetMatch().players) {
                        if (pawn != null) {
                            pawn.Character().Explode();
                        }
                    }
                    updateTeams();
                    packetWriter.Write(2);
                    cup.WriteFullState(packetWriter);
                    networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                    packetWriter.Write(20);
                    networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
                }
                // Session end rules. Team mode with config[0] == 2: over once every team's
                // PlayedMatches reaches config[6]; team mode otherwise: over when fewer than two
                // teams stay Active. Free-for-all with config[0] == 2: over when every slot's
                // Index reaches config[6]; otherwise over when fewer than two slots stay visible.
                // Example: config[6] of 3 and teams at 3,3,2: 3 > 2, so not over.
                Boolean sessionOver = false;
                if (config[2].SettingValue > 0) {
                    if (config[0].SettingValue == 2) {
                        // the teams should not have the same amount of played matches
                        sessionOver = true;
                        for (Int32 i = 0; i < cup.TeamList.Count; i++) {
                            if (config[6].SettingValue > cup.TeamList[i].PlayedMatches) {
                                sessionOver = false;
                            }
                        }
                    }
                    else {
                        Int32 activeTeams = 0;
                        for (Int32 i = 0; i < cup.TeamList.Count; i++) {
                            if (cup.TeamList[i].Active) {
                                activeTeams++;
                            }
                        }
                        if (activeTeams < 2) {
                            sessionOver = true;
                        }
                    }
                }
                else if (config[0].SettingValue == 2) {
                    sessionOver = true;
                    for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
                        if (config[6].SettingValue > cup.GamerSlots[i].Index) {
                            sessionOver = false;
                        }
                    }
                }
                else {
                    Int32 activePawns = 0;
                    for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
                        if (cup.GamerSlots[i].IsVisible) {
                            activePawns++;
                        }
                    }
                    if (activePawns < 2) {
                        sessionOver = true;
                    }
                }
                // Reuses the shared scoreboard cue unless it is missing or stopped, then makes
                // sure it is playing.
                if (ScoreboardScreen.Music == null || ScoreboardScreen.Music.IsStopped) {
                    ScoreboardScreen.Music = SoundManager.GetCue2(EventCategory.Music_MainMenu, StringDecoder.GetString(279174333));
                }
                if (ScoreboardScreen.Music.IsPlaying == false) {
                    ScoreboardScreen.Music.Play();
                }

                // The closed handler decides what follows this scoreboard: the final and awards
                // boards on the last round, or a round restart otherwise. On the last round the
                // host also stops join-in-progress.
                ScoreboardScreen match = new ScoreboardScreen();
                if (sessionOver) {
                    if (networkSession.IsHost) {
                        networkSession.AllowJoinInProgress = false;
                    }
                    match.AddClosedHandler(new EventHandler<EventArgs>(OnLastRoundScoreboardClosed));
                }
                else {
                    match.AddClosedHandler(new EventHandler<EventArgs>(OnRoundScoreboardClosed));
                }
                GetScreenManager().AddScreen(match);

                // When all slots have played equally (every mode except config[0] == 2 counts as
                // equal), the standings are sorted and built into the screen that carries the
                // closed handler. A second ScoreboardScreen is added for the round results built
                // below.
                if (haveAllPlayedEqually()) {
                    sortStandings();
                    match.BuildScoreboard(cup.GetMatch().map.MapType, cup.TeamList, ScoreboardScreen.ScoreboardMode.Standings, cup.GamerSlots.ToArray(), networkSession);
                    match = new ScoreboardScreen();
                    GetScreenManager().AddScreen(match);
                }

                // Round results cover only the non-null entries of the match's player array.
                List<PlayerProfile> listD = new List<PlayerProfile>();

                for (Int32 i = 0; i < cup.GetMatch().players.Length; i++) {
                    if (cup.GetMatch().players[i] != null) {
                        listD.Add(cup.GetMatch().players[i]);
                    }
                }

                // The comparers sort ascending, and the unconditional Reverse below flips every
                // branch once more. So a branch with its own Reverse ends ascending, and a branch
                // without one ends descending.
                if (cup.TeamList.Count > 1) {
                    if (cup.GetMatch().map.MapType == MapTypes.RACE || cup.GetMatch().map.MapType == MapTypes.LAPRACE) {
                        listD.Sort(LobbyScreen3.CompareByRoundTime);
                        listD.Reverse();
                    }
                    else if (cup.GetMatch().map.MapType == MapTypes.CHASE) {
                        listD.Sort(LobbyScreen3.CompareByRoundTime);
                    }
                    else {
                        listD.Sort(LobbyScreen3.CompareByRoundScore);
                    }
                }
                else {
                    if (cup.GetMatch().map.MapType == MapTypes.RACE || cup.GetMatch().map.MapType == MapTypes.LAPRACE) {
                        listD.Sort(LobbyScreen3.CompareByTime);
                        listD.Reverse();
                    }
                    else if (cup.GetMatch().map.MapType == MapTypes.CHASE) {
                        listD.Sort(LobbyScreen3.CompareByTime);
                    }
                    else if (cup.GetMatch().map.MapType == MapTypes.DM) {
                        listD.Sort(LobbyScreen3.CompareByPoints);
                        listD.Reverse();
                    }
                    else {
                        listD.Sort(LobbyScreen3.CompareByScore);
                    }
                }

                listD.Reverse();

                match.BuildScoreboard(cup.GetMatch().map.MapType, cup.TeamList, ScoreboardScreen.ScoreboardMode.Round, listD.ToArray(), networkSession);
            }
            else {
                // Lobby return tears everything down and returns after base.Update, so
                // refreshMenuEntries and the status code never touch the disposed cup or session.
                if (cup.IsLobbyReturn()) {
                    if (IsExiting() == false) {
                        ExitScreen();
                    }
                    if (cup != null) {
                        cup.Dispose();
                        cup = null;
                    }
                    if (networkSession != null && networkSession.IsDisposed == false) {
                        networkSession.Dispose();
                        networkSession = null;
                    }
                    base.Update(time, otherScreenHasFocus, coveredByOtherScreen);
                    return;
                }

                // A client with a pending remote start opens LobbyScreen2 with the pending map,
                // then clears the flag so the screen opens only once.
                if (cup != null && networkSession.IsHost == false && cup.IsRemoteStartPending) {
                    LobbyScreen2.Show(GetScreenManager(), null, true, cup, networkSession, cup.PendingMapName, cup.PendingMapType);
                    cup.IsRemoteStartPending = false;
                }

                cup.UpdateMatch(time, true);
            }
            // Runs every focused frame, so the bindings follow IsActive, Index and config changes
            // at once.
            refreshMenuEntries();
        }
        // Status order: the first local gamer not ready shows nothing; someone in the session not
        // ready shows one text; a ready client shows another. A ready host replays the last map
        // directly when slots have played unequal rounds, or opens map selection otherwise.
        if (otherScreenHasFocus == false && networkSession != null && networkSession.IsDisposed == false) {
            if (networkSession.LocalGamers.Count > 0 && networkSession.SessionState == NetworkSessionState.Lobby) {
                if (networkSession.LocalGamers[0].IsReady == false) {
                    m_status = String.Empty;
                }
                else if (networkSession.IsEveryoneReady == false) {
                    m_status = LocalizedStrings.LocalizedText198;
                }
                else if (networkSession.IsHost == false) {
                    m_status = LocalizedStrings.LocalizedText201;
                }
                else {
                    m_status = LocalizedStrings.LocalizedText200;
                    if (haveAllPlayedEqually() == false) {
                        OnMapSelected(this, new MapEventArgs(m_messageMap, m_mapType));
                    }
                    else {
                        MapSelectionScreen selection = new MapSelectionScreen();
                        selection.MapSelected += new EventHandler<MapEventArgs>(OnMapSelected);
                        selection.Cancelled += new EventHandler<EventArgs>(OnMapSelectionCancelled);
                        GetScreenManager().AddScreen(selection);
                    }
                }
            }
            else if (networkSession.SessionState == NetworkSessionState.Playing && cup != null && cup.IsRemoteStartPending) {
                m_status = LocalizedStrings.LocalizedText114;
            }
        }
        base.Update(time, otherScreenHasFocus, coveredByOtherScreen);
    }
    /// <summary>
    /// Only in config[0] == 2 mode: it takes the first slot's Index and returns false as soon as
    /// another slot differs. Example: Indexes 2,2,3 give false. An empty slot list and every other
    /// mode give true.
    /// </summary>
    private Boolean haveAllPlayedEqually() {
        Boolean equal = true;
        if (config[0].SettingValue == 2) {
            Int32 played = -1;
            foreach (PlayerProfile pawn in cup.GamerSlots) {
                if (played != pawn.Index) {
                    if (played < 0) {
                        played = pawn.Index;
                    }
                    else {
                        equal = false;
                        break;
                    }
                }
            }
        }
        return equal;
    }
    /// <summary>
    /// Builds the confirmation text from StringDecoder strings. When config[1] is not 4 it uses the
    /// gamertag; when config[1] is 4 it uses the slot's label. A further string is appended when
    /// the slot is not in cup.SlotGamers.
    /// </summary>
    private void showAssignmentMessage(Int32 slotIndex, String gamertag) {
        String text;
        if (GameHost.Config[1].SettingValue != 4) {
            text = gamertag + StringDecoder.GetString(279167713);
        }
        else {
            text = StringDecoder.GetString(279167622) + cup.GamerSlots[slotIndex].Label();
        }
        if (cup.SlotGamers != null && !cup.SlotGamers.Contains(cup.GamerSlots[slotIndex])) {
            text += StringDecoder.GetString(279167658);
        }
        MessageBoxScreen box = new MessageBoxScreen(StringDecoder.GetString(279167571), text);
        GetScreenManager().AddScreen(box);
    }
    /// <summary>
    /// Picks a comparer by mode and then reverses, because the comparers sort ascending and the
    /// standings list highest first. Team mode uses matches played or team score; otherwise it uses
    /// rank or total score.
    /// </summary>
    private void sortStandings() {
        if (config[2].SettingValue > 0) {
            if (config[0].SettingValue == 1) {
                cup.GamerSlots.Sort(LobbyScreen3.CompareByMatchesPlayed);
            }
            else {
                cup.GamerSlots.Sort(LobbyScreen3.CompareByTotalScore);
            }
        }
        else if (config[0].SettingValue == 1) {
            cup.GamerSlots.Sort(LobbyScreen3.CompareByRank);
        }
        else {
            cup.GamerSlots.Sort(LobbyScreen3.CompareByNumber);
        }
        cup.GamerSlots.Reverse();
    }
    private Boolean isSlotFree(List<Team> teams, out Int32 autoTeam) {
        autoTeam = -1;
        return false;
    }
    /// <summary>
    /// Handles input in stages: sign-in prompts for unsigned pads, per-local-gamer menu and team
    /// choice, join-in-progress on X, ready marking on A, and sticky view results. The base menu
    /// only gets the input while the sticky view is hidden.
    /// </summary>
    public override void HandleInput(InputState input) {
        Boolean teamChosen = false;
        if (input == null) {
            throw new ArgumentNullException(StringDecoder.GetString(279174218));
        }

        if (networkSession != null && networkSession.IsDisposed == false && networkSession.LocalGamers.Count > 0) {
            // A connected pad with no signed-in gamer that holds A, B, X or Y opens the sign-in
            // guide for one pane.
            for (Int32 j = 0; j < input.CurrentGamePad.Length; j++) {
                if (input.CurrentGamePad[j].IsConnected) {
                    PlayerIndex playerIndex = (PlayerIndex)(j);
                    if (Gamer.SignedInGamers[playerIndex] == null) {
                        if (input.CurrentGamePad[j].IsButtonDown(Buttons.A) == true
                            || input.CurrentGamePad[j].IsButtonDown(Buttons.B) == true
                            || input.CurrentGamePad[j].IsButtonDown(Buttons.X) == true
                            || input.CurrentGamePad[j].IsButtonDown(Buttons.Y) == true) {
                            Guide.ShowSignIn(1, false);
                        }
                    }
                }
            }

            // i is the gamer's LocalGamers position, which is passed to the handlers; slot is the
            // PlayerIndex number, which indexes controllerMapTable and is tested against
            // Candidates.
            for (Int32 i = 0; i < networkSession.LocalGamers.Count; i++) {
                LocalNetworkGamer gamer = networkSession.LocalGamers[i];
                PlayerIndex playerIndex = gamer.SignedInGamer.PlayerIndex;
                PlayerProfile pawn = gamer.Tag as PlayerProfile;

                // A fresh snapshot of this controller's pad and the keyboard, used for the repeat
                // checks of held up and down input.
                InputState2 input2 = new InputState2(null, GamePad.GetState(playerIndex), Keyboard.GetState());
                input.ResetRepeat(playerIndex, input2);

                if (pawn != null) {
                    if (networkSession.SessionState == NetworkSessionState.Lobby
                        && ((GetScreenManager().GetStickyView().Visible == false) || (GetScreenManager().GetStickyView().IsVisibleFor(playerIndex) == false))) {
                        Int32 slot = (Int32)playerIndex;
                        // Snaps the cursor back to binding 0 when the current binding no longer
                        // offers this slot, or when the gamer is ready; ready gamers can only
                        // reach binding 0.
                        if (stickyMethodMap[controllerMapTable[slot]].Candidates.Contains(slot) == false) {
                            controllerMapTable[slot] = 0;
                        }
                        if (gamer.IsReady) {
                            controllerMapTable[slot] = 0;
                        }

                        // On a new A press, the current binding's handler runs with the
                        // LocalGamers position. If the binding does not offer this slot, the
                        // cursor steps forward instead. The cap of 10 steps covers all six
                        // bindings and stops the loop when none offers the slot. Example: cursor
                        // at 2 with the slot only in 0 and 5: the steps go 3, 4, 5 and stop.
                        if (input.IsNewButtonPress(Buttons.A, playerIndex) || input.IsNewKeyPress(Keys.A, playerIndex)) {
                            if (stickyMethodMap[controllerMapTable[slot]].Candidates.Contains(slot)) {
                                if (stickyMethodMap[controllerMapTable[slot]].Handler != null) {
                                    stickyMethodMap[controllerMapTable[slot]].Handler(this, new GamerSlotEventArgs(i));
                                }
                            }
                            else {
                                for (Int32 j = 0; j < 10 && (stickyMethodMap[controllerMapTable[slot]].Candidates.Contains(slot) == false); j++) {
                                    if (++controllerMapTable[slot] >= stickyMethodMap.Count) {
                                        controllerMapTable[slot] = 0;
                                    }
                                }
                            }
                        }
                        else if (input.CheckDownRepeat(playerIndex, input2)) {
                            if (gamer.IsReady == false) {
                                if (++controllerMapTable[slot] >= stickyMethodMap.Count) {
                                    controllerMapTable[slot] = 0;
                                }
                                for (Int32 j = 0; j < 10 && (stickyMethodMap[controllerMapTable[slot]].Candidates.Contains(slot) == false); j++) {
                                    if (++controllerMapTable[slot] >= stickyMethodMap.Count) {
                                        controllerMapTable[slot] = 0;
                                    }
                                }
                            }
                        }
                        else if (input.CheckUpRepeat(playerIndex, input2) && gamer.IsReady == false) {
                            if (--controllerMapTable[slot] < 0) {
                                controllerMapTable[slot] = (Int32)(stickyMethodMap.Count - 1);
                            }
                            for (Int32 j = 0; j < 10 && (stickyMethodMap[controllerMapTable[slot]].Candidates.Contains(slot) == false); j++) {
                                if (--controllerMapTable[slot] < 0) {
                                    controllerMapTable[slot] = (Int32)(stickyMethodMap.Count - 1);
                                }
                            }
                        }
                        // For keyboard users with no chooser active, IsReady on the profile is
                        // rewritten every frame: true only on the frame a new A key press is seen,
                        // false otherwise.
                        if (cup.PlayerLimit == 0 && input.IsUsingKeyboard(playerIndex) && pawn.IsActive == false && GetScreenManager().GetStickyView().Visible == false) {
                            if (input.IsNewKeyPress(Keys.A)) {
                                pawn.IsReady = true;
                            }
                            else {
                                pawn.IsReady = false;
                            }
                        }
                    }
                }
                else if (config[1].SettingValue == 4) {
                    PlayerProfile[] players = cup.GetMatch().players;
                    Boolean selectable = false;
                    Int32 autoTeam = -1;
                    for (Int32 j = 0; j < players.Length; j++) {
                        if (players[j] != null && players[j].IsActive) {
                            selectable = true;
                        }
                    }
                    if (selectable) {
                        selectable = false;
                        // There is room to join when the session allows it, is below MaxGamers,
                        // and has more signed-in gamers than local ones.
                        if (networkSession.AllowJoinInProgress && networkSession.MaxGamers > networkSession.AllGamers.Count && Gamer.SignedInGamers.Count > networkSession.LocalGamers.Count) {
                            selectable = true;
                        }
                        else if (networkSession.LocalGamers.Count == 4) {
                            selectable = true;
                        }
                        else if (config[0].SettingValue == 1) {
                            Int32 leadersInMatch = 0;
                            for (Int32 j = 0; j < players.Length; j++) {
                                if (players[j] != null && players[j].IsLeader) {
                                    leadersInMatch++;
                                }
                            }
                            Int32 leaders = 0;
                            for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                if (cup.GamerSlots[j] != null && cup.GamerSlots[j].IsLeader) {
                                    leaders++;
                                }
                            }
                            // Team mode counts, for each team, the IsLeader slots whose character
                            // belongs to it: two make a full team, one a half team. Example: three
                            // teams with 2, 1 and 0 such slots give fullTeams 1 and halfTeams 1.
                            if (config[2].SettingValue == 0) {
                                if (leaders < networkSession.LocalGamers.Count) {
                                    selectable = true;
                                }
                            }
                            else {
                                Int32 halfTeams = 0;
                                Int32 fullTeams = 0;
                                for (Int32 t = 0; t < cup.TeamList.Count; t++) {
                                    Int32 members = 0;
                                    for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                        if (cup.GamerSlots[j] != null && cup.GamerSlots[j].IsLeader && cup.GamerSlots[j].Character().GameContext == cup.TeamList[t]) {
                                            members++;
                                        }
                                    }
                                    if (members == 2) {
                                        fullTeams++;
                                    }
                                    else if (members == 1) {
                                        halfTeams++;
                                    }
                                }
                                // With three local gamers, a place is open when no team is full,
                                // or when fewer than TeamList.Count - 1 teams are half full.
                                // autoTeam is set when exactly one match team has all its match
                                // entries IsActive; two or more such teams reset it to -1.
                                if (networkSession.LocalGamers.Count == 3 && (fullTeams == 0 || fullTeams > 0 && halfTeams < cup.TeamList.Count - 1)) {
                                    selectable = true;
                                    if (fullTeams > 0 && leadersInMatch > 0) {
                                        Int32 completeTeams = 0;
                                        foreach (Team team in cup.GetMatch().teams) {
                                            Boolean complete = true;
                                            foreach (PlayerProfile player in players) {
                                                if (player != null && player.Character().GameContext == team && !player.IsActive) {
                                                    complete = false;
                                                }
                                            }
                                            if (complete) {
                                                completeTeams++;
                                                autoTeam = team.TeamNr;
                                            }
                                        }
                                        if (completeTeams > 1) {
                                            autoTeam = -1;
                                        }
                                    }
                                }
                                else if (networkSession.LocalGamers.Count == 2 && (fullTeams == 0 && halfTeams < cup.TeamList.Count || halfTeams == 0 && fullTeams == 0)) {
                                    selectable = true;
                                    if (halfTeams > 0) {
                                        Int32 completeTeams = 0;
                                        foreach (Team team in cup.GetMatch().teams) {
                                            Boolean complete = true;
                                            foreach (PlayerProfile player in players) {
                                                if (player != null && player.Character().GameContext == team && !player.IsActive) {
                                                    complete = false;
                                                }
                                            }
                                            if (complete) {
                                                completeTeams++;
                                                autoTeam = team.TeamNr;
                                            }
                                        }
                                        if (completeTeams > 1) {
                                            autoTeam = -1;
                                        }
                                    }
                                }
                                else if (networkSession.LocalGamers.Count == 1 && leaders == 0) {
                                    selectable = true;
                                }
                            }
                        }
                        else if (config[0].SettingValue == 2) {
                            Int32 leadersInMatch = 0;
                            for (Int32 j = 0; j < players.Length; j++) {
                                if (players[j] != null && players[j].IsLeader) {
                                    leadersInMatch++;
                                }
                            }
                            if (leadersInMatch < networkSession.LocalGamers.Count) {
                                selectable = true;
                            }
                        }
                    }
                    // cup.PlayerLimit acts as a single chooser lock: 0 means free, and X claims it
                    // with the gamer's Id. While it holds this gamer's Id, team mode lets him pick
                    // a team, and other modes pick a slot at once.
                    if (selectable) {
                        if (gamer.Tag == null && cup.GamerSlots.Count > 0 && cup.PlayerLimit == gamer.Id && config[2].SettingValue > 0) {
                            Teams teams = cup.GetMatch().teams;
                            // With one candidate team, the pick happens without input. The choice
                            // goes to the host alone as type code 4 plus the slot index, and the
                            // lock is released even if no slot was found.
                            if (autoTeam > -1) {
                                teamChosen = true;
                                Int32 selectedPawn = -1;
                                // selectedPawn ends on the first matching slot that is also in
                                // SlotGamers, or on the last matching slot if none is. Example:
                                // matching slots 1 and 4 with only 4 in SlotGamers give 4.
                                for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                    if (cup.GamerSlots[j].IsActive && cup.GamerSlots[j].Character().GameContext.TeamNr == autoTeam) {
                                        selectedPawn = j;
                                        if (cup.SlotGamers != null && cup.SlotGamers.Contains(cup.GamerSlots[j])) {
                                            break;
                                        }
                                    }
                                }
                                //Send the ask that this player has selected a team, so the host can process.
                                if (selectedPawn >= 0) {
                                    packetWriter.Write(4);
                                    packetWriter.Write(selectedPawn);
                                    gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                                    showAssignmentMessage(selectedPawn, gamer.Gamertag);
                                }
                                cup.PlayerLimit = 0;
                            }
                            else if (input.IsNewButtonPress(Buttons.A, playerIndex) || input.IsNewKeyPress(Keys.A, playerIndex)) {
                                if (currentIndex < teams.Count && teams[currentIndex].Active) {
                                    for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                        if (cup.GamerSlots[j].IsActive && cup.GamerSlots[j].Character().GameContext == teams[currentIndex]) {
                                            teamChosen = true;
                                            cup.PlayerLimit = 0;
                                            packetWriter.Write(4);
                                            packetWriter.Write(j);
                                            gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                                            showAssignmentMessage(j, gamer.Gamertag);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (input.CheckDownRepeat(playerIndex, input2) && currentIndex < teams.Count - 1) {
                                for (Int32 t = currentIndex + 1; t < teams.Count; t++) {
                                    Boolean indexValueChanged = false;
                                    if (teams[t].Active) {
                                        for (Int32 j = 0; j < players.Length; j++) {
                                            if (players[j] != null && players[j].IsActive && players[j].Character().GameContext == teams[t]) {
                                                currentIndex = t;
                                                indexValueChanged = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (indexValueChanged) {
                                        break;
                                    }
                                }
                            }
                            else if (input.CheckUpRepeat(playerIndex, input2) && currentIndex > 0) {
                                for (Int32 t = currentIndex - 1; t >= 0; t--) {
                                    Boolean indexValueChanged = false;
                                    if (teams[t].Active) {
                                        for (Int32 j = 0; j < players.Length; j++) {
                                            if (players[j] != null && players[j].IsActive && players[j].Character().GameContext == teams[t]) {
                                                currentIndex = t;
                                                indexValueChanged = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (indexValueChanged) {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (cup.PlayerLimit == 0) {
                            if (input.IsNewButtonPress(Buttons.X, playerIndex) || input.IsNewKeyPress(Keys.X, playerIndex)) {
                                cup.PlayerLimit = gamer.Id;
                            }
                        }
                        else if (gamer.Tag == null && cup.GamerSlots.Count > 0 && cup.PlayerLimit == gamer.Id) {
                            Int32 selectedPawn = -1;
                            for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                if (cup.GamerSlots[j].IsActive) {
                                    selectedPawn = j;
                                    if (cup.SlotGamers != null && cup.SlotGamers.Contains(cup.GamerSlots[j])) {
                                        break;
                                    }
                                }
                            }
                            //Send the ask that this player has selected a team, so the host can process.
                            if (selectedPawn >= 0) {
                                packetWriter.Write(4);
                                packetWriter.Write(selectedPawn);
                                gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                                showAssignmentMessage(selectedPawn, gamer.Gamertag);
                            }
                            cup.PlayerLimit = 0;
                        }
                    }
                }
                else if (gamer.Tag == null && cup.GamerSlots.Count > 0 && cup.PlayerLimit == gamer.Id && config[2].SettingValue > 0) {
                    if (input.IsNewButtonPress(Buttons.A, playerIndex) || input.IsNewKeyPress(Keys.A, playerIndex)) {
                        if (currentIndex < cup.TeamList.Count && cup.TeamList[currentIndex].Active) {
                            for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                if (cup.GamerSlots[j].IsActive && cup.GamerSlots[j].Character().GameContext == cup.TeamList[currentIndex]) {
                                    cup.PlayerLimit = 0;
                                    packetWriter.Write(4);
                                    packetWriter.Write(j);
                                    gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                                    teamChosen = true;
                                    showAssignmentMessage(j, gamer.Gamertag);
                                    break;
                                }
                            }
                        }
                    }
                    else if (input.CheckDownRepeat(playerIndex, input2) && currentIndex < cup.TeamList.Count - 1) {
                        for (Int32 t = currentIndex + 1; t < cup.TeamList.Count; t++) {
                            Boolean indexValueChanged = false;
                            if (cup.TeamList[t].Active) {
                                for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                    if (cup.GamerSlots[j].IsActive && cup.GamerSlots[j].Character().GameContext == cup.TeamList[t]) {
                                        currentIndex = t;
                                        indexValueChanged = true;
                                        break;
                                    }
                                }
                            }
                            if (indexValueChanged) {
                                break;
                            }
                        }
                    }
                    else if (input.CheckUpRepeat(playerIndex, input2) && currentIndex > 0) {
                        for (Int32 t = currentIndex - 1; t >= 0; t--) {
                            Boolean indexValueChanged = false;
                            if (cup.TeamList[t].Active) {
                                for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                    if (cup.GamerSlots[j].IsActive && cup.GamerSlots[j].Character().GameContext == cup.TeamList[t]) {
                                        currentIndex = t;
                                        indexValueChanged = true;
                                        break;
                                    }
                                }
                            }
                            if (indexValueChanged) {
                                break;
                            }
                        }
                    }
                }
                else if (cup.PlayerLimit == 0) {
                    if (input.IsNewButtonPress(Buttons.X, playerIndex) || input.IsNewKeyPress(Keys.X, playerIndex)) {
                        cup.PlayerLimit = gamer.Id;
                    }
                }
                else if (gamer.Tag == null && cup.GamerSlots.Count > 0 && cup.PlayerLimit == gamer.Id) {
                    Int32 selectedPawn = -1;
                    for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                        if (cup.GamerSlots[j].IsActive) {
                            selectedPawn = j;
                            if (cup.SlotGamers != null && cup.SlotGamers.Contains(cup.GamerSlots[j])) {
                                break;
                            }
                        }
                    }
                    //Send the ask that this player has selected a team, so the host can process.
                    if (selectedPawn >= 0) {
                        packetWriter.Write(4);
                        packetWriter.Write(selectedPawn);
                        gamer.SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                        showAssignmentMessage(selectedPawn, gamer.Gamertag);
                    }
                    cup.PlayerLimit = 0;
                }
            }

            // Join-in-progress. A signed-in gamer with no Tag who presses X is added as a local
            // gamer. Failures from AddLocalGamer are swallowed, and the following lookup then
            // finds nothing, so PlayerLimit stays 0 and no slot is asked for.
            if (cup.PlayerLimit == 0 && networkSession.AllowJoinInProgress && networkSession.MaxGamers > networkSession.AllGamers.Count) {
                // Only signed-in gamers with no Tag are considered, and the joined check keeps a
                // gamer already in LocalGamers from being added twice.
                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers) {
                    if (signedInGamer.Tag == null) {
                        if (input.IsNewButtonPress(Buttons.X, signedInGamer.PlayerIndex) || input.IsNewKeyPress(Keys.X, signedInGamer.PlayerIndex)) {
                            Boolean joined = false;
                            for (Int32 j = 0; j < networkSession.LocalGamers.Count; j++) {
                                if (signedInGamer == networkSession.LocalGamers[j].SignedInGamer) {
                                    joined = true;
                                    break;
                                }
                            }
                            if (joined == false) {
                                try {
                                    networkSession.AddLocalGamer(signedInGamer);
                                    networkSession.Update();
                                }
                                catch {
                                }
                                // The new local gamer's Id becomes the chooser lock. In team mode
                                // it stays set, so the team picker above runs on later frames.
                                for (Int32 j = 0; j < networkSession.LocalGamers.Count; j++) {
                                    if (signedInGamer == networkSession.LocalGamers[j].SignedInGamer) {
                                        cup.PlayerLimit = networkSession.LocalGamers[j].Id;
                                    }
                                }
                                // Outside team mode, a slot is picked and requested right away on
                                // behalf of the newly added gamer, found again by Id, and the lock
                                // is released.
                                if (config[2].SettingValue == 0 && cup.PlayerLimit != 0) {
                                    Int32 selectedPawn = -1;
                                    for (Int32 j = 0; j < cup.GamerSlots.Count; j++) {
                                        if (cup.GamerSlots[j].IsActive) {
                                            selectedPawn = j;
                                            if (cup.SlotGamers != null && cup.SlotGamers.Contains(cup.GamerSlots[j])) {
                                                break;
                                            }
                                        }
                                    }
                                    if (selectedPawn >= 0) {
                                        packetWriter.Write(4);
                                        packetWriter.Write(selectedPawn);
                                        ((LocalNetworkGamer)networkSession.FindGamerById(cup.PlayerLimit)).SendData(packetWriter, SendDataOptions.ReliableInOrder, networkSession.Host);
                                        showAssignmentMessage(selectedPawn, ((LocalNetworkGamer)networkSession.FindGamerById(cup.PlayerLimit)).Gamertag);
                                    }
                                    cup.PlayerLimit = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        // An A press from any controller or the keyboard counts here.
        Boolean acceptPressed = input.IsNewButtonPress(Buttons.A) || input.IsNewKeyPress(Keys.A);
        // Read as (no team chosen this frame and A pressed) or (this peer is a client), with no
        // chooser active and the session in Lobby. Gamers without a profile, with an IsActive
        // profile, or whose profile is not in the match become ready. The others are left to
        // toggle themselves through binding 0.
        if (cup.PlayerLimit == 0 && networkSession.SessionState == NetworkSessionState.Lobby
            && ((teamChosen == false && acceptPressed) || networkSession.IsHost == false)) {
            for (Int32 i = 0; i < networkSession.LocalGamers.Count; i++) {
                LocalNetworkGamer gamer = networkSession.LocalGamers[i];
                if (gamer.Tag == null || ((PlayerProfile)gamer.Tag).IsActive) {
                    gamer.IsReady = true;
                }
                else {
                    Boolean found = false;
                    for (Int32 j = 0; j < cup.GetMatch().players.Length; j++) {
                        if (cup.GetMatch().players[j] == (PlayerProfile)gamer.Tag) {
                            found = true;
                            break;
                        }
                    }
                    if (found == false) {
                        gamer.IsReady = true;
                    }
                }
            }
        }

        // Sticky view state 1 for a controller brings in entered text. It becomes the label of
        // that gamer's profile if the profile is not IsActive, and the view is reset by the
        // profile's Player index. State 2 only resets the view.
        for (Int32 i = 0; i < networkSession.LocalGamers.Count; i++) {
            Int32 slot = (Int32)networkSession.LocalGamers[i].SignedInGamer.PlayerIndex;
            if (GetScreenManager().GetStickyView().GetStates()[slot] == 1) {
                PlayerProfile pawn = (PlayerProfile)networkSession.LocalGamers[i].Tag;
                if (pawn.IsActive == false) {
                    pawn.Label(GetScreenManager().GetStickyView().GetTexts()[(Int32)pawn.Player]);
                    GetScreenManager().GetStickyView().Reset((Int32)pawn.Player);
                }
            }
            if (GetScreenManager().GetStickyView().GetStates()[slot] == 2) {
                GetScreenManager().GetStickyView().Reset(slot);
            }
        }
        // While the sticky view is open, the base menu input, including CancelItem, is withheld.
        if (GetScreenManager().GetStickyView().Visible == false) {
            base.HandleInput(input);
        }
    }
    protected override void ActivateItem(Int32 index) {
    }
    /// <summary>
    /// ExitScreen runs first, while the session is still alive, because it only unhooks the session
    /// events when the session is not disposed. The cup and then the session are disposed
    /// afterwards.
    /// </summary>
    private void OnLeaveConfirmed(Object sender, EventArgs e) {
        if (IsExiting() == false) {
            ExitScreen();
        }
        if (cup != null) {
            cup.Dispose();
            cup = null;
        }
        if (networkSession != null && networkSession.IsDisposed == false) {
            networkSession.Dispose();
            networkSession = null;
        }
    }
    /// <summary>
    /// Unhooks the session events only on the first exit while the session is alive, and disposes
    /// cup. Unless a sign-out is in progress, it pushes the main menu scene, the main menu (with
    /// its settings loaded) and the multiplayer menu, in that order.
    /// </summary>
    public override void ExitScreen() {
        if (IsExiting() == false && networkSession != null && networkSession.IsDisposed == false) {
            networkSession.GamerJoined -= gamerJoinedEventHandler;
            networkSession.GamerLeft -= new EventHandler<GamerLeftEventArgs>(NetworkSession_GamerLeft);
            networkSession.GameStarted -= gameStartedEventHandler;
            networkSession.SessionEnded -= sessionEndedEventHandler;
        }
        if (cup != null) {
            cup.Dispose();
            cup = null;
        }
        if (GetScreenManager().IsSigningOut() == false) {
            GetScreenManager().AddScreen(new MainMenuScene());
            MainMenuScreen2 menu = new MainMenuScreen2();
            GetScreenManager().AddScreen(menu);
            menu.LoadSettings();
            GetScreenManager().AddScreen(new MultiplayerMenuScreen());
        }
        base.ExitScreen();
    }
    /// <summary>
    /// Renders the controls prompt and every slot avatar in the pre-render pass, before Draw
    /// composes the HUD.
    /// </summary>
    public override void PreRender(float time) {
        controlsText.Render(GetScreenManager().GetSpriteBatch());
        if (cup != null) {
            for (Int32 i = 0; i < cup.SlotGamers.Count; i++) {
                PlayerProfile pawn = cup.SlotGamers[i];
                if (pawn != null && pawn.Avatar != null) {
                    pawn.Avatar.Render();
                }
            }
        }
        base.PreRender(time);
    }
    /// <summary>
    /// Draws on HUD layer 2. The transition position is squared before DrawHud gets it, so 0.5
    /// becomes 0.25.
    /// </summary>
    public override void Draw(float time) {
        Int32 layer = 2;
        DrawingManager.DrawGPUParticles(layer);
        Single transition = (Single)Math.Pow(GetTransitionPosition(), 2d);
        DrawingManager.DrawOnHudLayer(new DrawRequest(scan, Vector2.Zero, true, 0f, Vector2.One, new Color(255, 255, 255) * GetTransitionAlpha()), layer, DrawingBlendingType.AlphaBlend);
        if (networkSession != null && networkSession.IsDisposed == false) {
            cup.DrawHud(GetScreenManager().GetTotalTime(), transition, stickyMethodMap, controllerMapTable, GetScreenManager().GetSpriteBatch(), camera, layer);
        }

        // Decides whether to show the join prompt while nobody holds the chooser lock. In
        // config[1] == 4 mode it repeats HandleInput's room rules, so the prompt appears when X
        // would claim a place. In other modes it appears on join-in-progress room or when a local
        // gamer has no Tag.
        if (networkSession != null && networkSession.IsDisposed == false && cup != null && cup.PlayerLimit == 0) {
            Boolean placesAvaliable = false;
            if (config[1].SettingValue != 4) {
                if (networkSession.AllowJoinInProgress && networkSession.MaxGamers > networkSession.AllGamers.Count && Gamer.SignedInGamers.Count > networkSession.LocalGamers.Count) {
                    placesAvaliable = true;
                }
                else {
                    for (Int32 i = 0; i < networkSession.LocalGamers.Count; i++) {
                        if (networkSession.LocalGamers[i].Tag == null) {
                            placesAvaliable = true;
                            break;
                        }
                    }
                }
            }
            else {
                PlayerProfile[] players = cup.GetMatch().players;
                for (Int32 i = 0; i < players.Length; i++) {
                    if (players[i] != null && players[i].IsActive) {
                        placesAvaliable = true;
                    }
                }
                if (placesAvaliable) {
                    placesAvaliable = false;
                    if (networkSession.AllowJoinInProgress && networkSession.MaxGamers > networkSession.AllGamers.Count && Gamer.SignedInGamers.Count > networkSession.LocalGamers.Count) {
                        placesAvaliable = true;
                    }
                    else if (networkSession.LocalGamers.Count == 4) {
                        placesAvaliable = true;
                    }
                    else if (config[0].SettingValue == 1) {
                        Int32 leaders = 0;
                        for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
                            if (cup.GamerSlots[i] != null && cup.GamerSlots[i].IsLeader) {
                                leaders++;
                            }
                        }
                        if (config[2].SettingValue == 0) {
                            if (leaders < networkSession.LocalGamers.Count) {
                                placesAvaliable = true;
                            }
                        }
                        else {
                            Int32 halfTeams = 0;
                            Int32 fullTeams = 0;
                            for (Int32 t = 0; t < cup.TeamList.Count; t++) {
                                Int32 members = 0;
                                for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
                                    if (cup.GamerSlots[i] != null && cup.GamerSlots[i].IsLeader && cup.GamerSlots[i].Character().GameContext == cup.TeamList[t]) {
                                        members++;
                                    }
                                }
                                if (members == 2) {
                                    fullTeams++;
                                }
                                else if (members == 1) {
                                    halfTeams++;
                                }
                            }
                            if (networkSession.LocalGamers.Count == 3 && (fullTeams == 0 || fullTeams > 0 && halfTeams < cup.TeamList.Count - 1)) {
                                placesAvaliable = true;
                            }
                            else if (networkSession.LocalGamers.Count == 2 && (fullTeams == 0 && halfTeams < cup.TeamList.Count || halfTeams == 0 && fullTeams == 0)) {
                                placesAvaliable = true;
                            }
                            else if (networkSession.LocalGamers.Count == 1 && leaders == 0) {
                                placesAvaliable = true;
                            }
                        }
                    }
                    else if (config[0].SettingValue == 2) {
                        Int32 leadersInMatch = 0;
                        for (Int32 i = 0; i < players.Length; i++) {
                            if (players[i] != null && players[i].IsLeader) {
                                leadersInMatch++;
                            }
                        }
                        if (leadersInMatch < networkSession.LocalGamers.Count) {
                            placesAvaliable = true;
                        }
                    }
                }
            }
            if (placesAvaliable) {
                controlsText.DrawOnHud(new Vector2(400f, (Single)(GetScreenManager().GetGraphicsDevice().Viewport.Height - 105)), 1f, layer);
            }
        }

        // While a gamer holds the chooser lock in team mode, the team scoreboard is drawn for him.
        // If that gamer is gone, the lock is cleared and the method returns, skipping the status
        // text and base.Draw for this frame.
        if (networkSession != null && networkSession.IsDisposed == false && cup != null && cup.PlayerLimit > 0 && config[2].SettingValue > 0) {
            LocalNetworkGamer chooser = (LocalNetworkGamer)networkSession.FindGamerById(cup.PlayerLimit);
            if (chooser == null) {
                cup.PlayerLimit = 0;
                return;
            }
            Teams selectedTeam = null;
            PlayerProfile[] availablePawns = null;

            // Outside config[1] == 4 mode, all teams and slots are offered; in that mode, only the
            // match's teams and players.
            if (config[1].SettingValue != 4) {
                selectedTeam = cup.TeamList;
                availablePawns = cup.GamerSlots.ToArray();
            }
            else {
                selectedTeam = cup.GetMatch().teams;
                availablePawns = cup.GetMatch().players;
            }

            ScoreboardDrawer.DrawScoreboard(GetScreenManager(), layer, new Vector2(GameProgress.viewportSize.X * 0.5f, GameProgress.viewportSize.Y * 0.435f), selectedTeam, availablePawns, currentIndex, chooser.Gamertag);
        }

        Viewport viewPort = GetScreenManager().GetGraphicsDevice().Viewport;
        // The status is drawn at 0.6 scale, centered horizontally, with its bottom 120 pixels
        // above the viewport bottom. Example: a 720-pixel viewport and a measured height of 30 put
        // it at y = 570.
        if (m_status.Length > 0) {
            Vector2 vector = GetScreenManager().GetFont().MeasureString(m_status) * 0.6f;
            DrawingManager.DrawOnHudLayer(new DrawRequest(GetScreenManager().GetFont(), m_status, new Vector2((viewPort.Width - vector.X) / 2f, viewPort.Height - (vector.Y + 120f)), true, 0f, new Vector2(0.6f), new Color(255, 255, 255) * GetTransitionAlpha()), layer, DrawingBlendingType.AlphaBlend);
        }
        base.Draw(time);
    }
    /// <summary>
    /// Backing out asks for confirmation; only the accept path leaves, through OnLeaveConfirmed.
    /// </summary>
    protected override void CancelItem() {
        MessageBoxScreen box = new MessageBoxScreen(LocalizedStrings.LocalizedText179, String.Empty);
        box.AddAccepted(new EventHandler<EventArgs>(OnLeaveConfirmed));
        GetScreenManager().AddScreen(box);
    }
    /// <summary>
    /// When the session ends, the screen runs the same teardown as leaving: exit first, then
    /// dispose the cup and the session.
    /// </summary>
    private void NetworkSession_SessionEnded(Object sender, NetworkSessionEndedEventArgs e) {
        if (IsExiting() == false) {
            ExitScreen();
        }

        if (cup != null) {
            cup.Dispose();
            cup = null;
        }

        if (networkSession != null && networkSession.IsDisposed == false) {
            networkSession.Dispose();
            networkSession = null;
        }
    }
    /// <summary>
    /// Sends type code 16 with the map name and map type to every gamer, then opens LobbyScreen2
    /// locally on the same cup and session. Update also calls it directly to replay the remembered
    /// map.
    /// </summary>
    private void OnMapSelected(Object sender, MapEventArgs e) {
        packetWriter.Write(16);
        packetWriter.Write(e.GetMapName());
        packetWriter.Write((Int32)e.GetMapType());
        networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
        LobbyScreen2.Show(GetScreenManager(), null, true, cup, networkSession, e.GetMapName(), e.GetMapType());
    }
    /// <summary>
    /// Clearing IsReady for every local gamer stops Update's everyone-ready branch from reopening
    /// map selection on the next frame.
    /// </summary>
    private void OnMapSelectionCancelled(Object sender, EventArgs e) {
        for (Int32 i = 0; i < networkSession.LocalGamers.Count; i++) {
            networkSession.LocalGamers[i].IsReady = false;
        }
    }
    /// <summary>
    /// Sorts the standings, then queues the final board, which carries the closing handler, and the
    /// awards board. Both are built from all slots.
    /// </summary>
    private void OnLastRoundScoreboardClosed(Object sender, EventArgs e) {
        sortStandings();
        ScoreboardScreen scoreboard = new ScoreboardScreen();
        scoreboard.AddClosedHandler(new EventHandler<EventArgs>(OnFinalScoreboardClosed));
        GetScreenManager().AddScreen(scoreboard);
        scoreboard.BuildScoreboard(cup.GetMatch().map.MapType, cup.TeamList, ScoreboardScreen.ScoreboardMode.Final, cup.GamerSlots.ToArray(), networkSession);
        scoreboard = new ScoreboardScreen();
        GetScreenManager().AddScreen(scoreboard);
        scoreboard.BuildScoreboard(cup.GetMatch().map.MapType, cup.TeamList, ScoreboardScreen.ScoreboardMode.Awards, cup.GamerSlots.ToArray(), networkSession);
    }
    /// <summary>
    /// Comparers return +1 when the first profile ranks higher, so List.Sort orders ascending. This
    /// one orders by Index, then by character TotalScore. Example: Indexes equal at 3, with scores
    /// 50 and 40, gives +1.
    /// </summary>
    public static Int32 CompareByRank(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Index > pawn2.Index)
            return +1;
        if (pawn1.Index < pawn2.Index)
            return -1;
        if (pawn1.Character().TotalScore > pawn2.Character().TotalScore)
            return +1;
        if (pawn1.Character().TotalScore < pawn2.Character().TotalScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by character TotalScore alone; equal scores compare as 0, so their order after
    /// sorting is not fixed.
    /// </summary>
    public static Int32 CompareByNumber(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().TotalScore > pawn2.Character().TotalScore)
            return +1;
        if (pawn1.Character().TotalScore < pawn2.Character().TotalScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by team TotalScore, then team number, then the character's own TotalScore, so members
    /// of tied teams stay grouped by team.
    /// </summary>
    public static Int32 CompareByTotalScore(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().GameContext.TotalScore > pawn2.Character().GameContext.TotalScore)
            return +1;
        if (pawn1.Character().GameContext.TotalScore < pawn2.Character().GameContext.TotalScore)
            return -1;
        if (pawn1.Character().GameContext.TeamNr > pawn2.Character().GameContext.TeamNr)
            return +1;
        if (pawn1.Character().GameContext.TeamNr < pawn2.Character().GameContext.TeamNr)
            return -1;
        if (pawn1.Character().TotalScore > pawn2.Character().TotalScore)
            return +1;
        if (pawn1.Character().TotalScore < pawn2.Character().TotalScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by team PlayedMatches first, then falls back to the same keys as CompareByTotalScore.
    /// </summary>
    public static Int32 CompareByMatchesPlayed(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().GameContext.PlayedMatches > pawn2.Character().GameContext.PlayedMatches)
            return +1;
        if (pawn1.Character().GameContext.PlayedMatches < pawn2.Character().GameContext.PlayedMatches)
            return -1;
        if (pawn1.Character().GameContext.TotalScore > pawn2.Character().GameContext.TotalScore)
            return +1;
        if (pawn1.Character().GameContext.TotalScore < pawn2.Character().GameContext.TotalScore)
            return -1;
        if (pawn1.Character().GameContext.TeamNr > pawn2.Character().GameContext.TeamNr)
            return +1;
        if (pawn1.Character().GameContext.TeamNr < pawn2.Character().GameContext.TeamNr)
            return -1;
        if (pawn1.Character().TotalScore > pawn2.Character().TotalScore)
            return +1;
        if (pawn1.Character().TotalScore < pawn2.Character().TotalScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by FinishTime, then by TargetScore.
    /// </summary>
    public static Int32 CompareByTime(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().FinishTime > pawn2.Character().FinishTime)
            return +1;
        if (pawn1.Character().FinishTime < pawn2.Character().FinishTime)
            return -1;
        if (pawn1.Character().TargetScore > pawn2.Character().TargetScore)
            return +1;
        if (pawn1.Character().TargetScore < pawn2.Character().TargetScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by TargetScore only.
    /// </summary>
    public static Int32 CompareByScore(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().TargetScore > pawn2.Character().TargetScore)
            return +1;
        if (pawn1.Character().TargetScore < pawn2.Character().TargetScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by Kills only.
    /// </summary>
    public static Int32 CompareByPoints(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().Kills > pawn2.Character().Kills)
            return +1;
        if (pawn1.Character().Kills < pawn2.Character().Kills)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by team Time, then team number, then the character's FinishTime and TargetScore.
    /// </summary>
    public static Int32 CompareByRoundTime(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().GameContext.Time > pawn2.Character().GameContext.Time)
            return +1;
        if (pawn1.Character().GameContext.Time < pawn2.Character().GameContext.Time)
            return -1;
        if (pawn1.Character().GameContext.TeamNr > pawn2.Character().GameContext.TeamNr)
            return +1;
        if (pawn1.Character().GameContext.TeamNr < pawn2.Character().GameContext.TeamNr)
            return -1;
        if (pawn1.Character().FinishTime > pawn2.Character().FinishTime)
            return +1;
        if (pawn1.Character().FinishTime < pawn2.Character().FinishTime)
            return -1;
        if (pawn1.Character().TargetScore > pawn2.Character().TargetScore)
            return +1;
        if (pawn1.Character().TargetScore < pawn2.Character().TargetScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// Orders by team Score, then team number, then TargetScore.
    /// </summary>
    public static Int32 CompareByRoundScore(PlayerProfile pawn1, PlayerProfile pawn2) {
        if (pawn1.Character().GameContext.Score > pawn2.Character().GameContext.Score)
            return +1;
        if (pawn1.Character().GameContext.Score < pawn2.Character().GameContext.Score)
            return -1;
        if (pawn1.Character().GameContext.TeamNr > pawn2.Character().GameContext.TeamNr)
            return +1;
        if (pawn1.Character().GameContext.TeamNr < pawn2.Character().GameContext.TeamNr)
            return -1;
        if (pawn1.Character().TargetScore > pawn2.Character().TargetScore)
            return +1;
        if (pawn1.Character().TargetScore < pawn2.Character().TargetScore)
            return -1;
        return 0;
    }
    /// <summary>
    /// If the session is still in the Playing state, it only ends the game and returns, leaving the
    /// teardown for a later call. Otherwise it exits, then disposes the cup and the session.
    /// </summary>
    private void OnFinalScoreboardClosed(Object sender, EventArgs e) {
        if (ScoreboardScreen.Music != null) {
            ScoreboardScreen.Music = null;
            MainMenuScene.ForceMusicRestart = true;
        }

        if (networkSession.SessionState == NetworkSessionState.Playing) {
            networkSession.EndGame();
            return;
        }
        if (IsExiting() == false) {
            ExitScreen();
        }
        if (cup != null) {
            cup.Dispose();
            cup = null;
        }
        if (ScoreboardScreen.Music != null) {
            ScoreboardScreen.Music = null;
            MainMenuScene.ForceMusicRestart = true;
        }
        if (networkSession != null && networkSession.IsDisposed == false) {
            networkSession.Dispose();
            networkSession = null;
        }
    }
    /// <summary>
    /// Clears the match, cuts the music off at once, kills and resets every slot character, and
    /// steps physics with zero time. It then runs AssignAvatars, which on the host also reassigns
    /// the match slots for the next round.
    /// </summary>
    private void RestartRound(Object sender, EventArgs e) {
        cup.ClearMatch();
        if (ScoreboardScreen.Music != null) {
            ScoreboardScreen.Music.Stop(AudioStopOptions.Immediate);
        }

        foreach (PlayerProfile pawn in cup.GamerSlots) {
            if (pawn != null && pawn.Character() != null) {
                pawn.Character().Die(null, true);
                pawn.Character().ResetForMatch();
            }
        }

        GameHost.Physics.Step(0f);

        AssignAvatars();
    }
    /// <summary>
    /// Drops the scoreboard music reference and flags the main menu music for restart before the
    /// next round is set up.
    /// </summary>
    private void OnRoundScoreboardClosed(Object sender, EventArgs e) {
        if (ScoreboardScreen.Music != null) {
            ScoreboardScreen.Music = null;
            MainMenuScene.ForceMusicRestart = true;
        }
        RestartRound(null, EventArgs.Empty);
    }
    /// <summary>
    /// Scores the finished round. Each GetScoreSnapshot entry pairs a value ([0]) with an index
    /// ([1]), and entry 0's index is never eliminated. Team mode updates team PlayedMatches and
    /// Active; free-for-all raises each match player's Index and may hide players.
    /// </summary>
    private void updateTeams() {
        Boolean teamGame = false;

        if (config[0].SettingValue == 1) {
            teamGame = true;
        }

        MapTypes mapType = cup.GetMatch().map.MapType;
        List<long[]> scores = cup.GetScoreSnapshot();

        if (config[2].SettingValue > 0) {
            Teams teams = cup.GetMatch().teams;
            Boolean clearTeams = true;

            for (Int32 i = 0; i < teams.Count; i++) {
                if (teams[i] != null) {
                    // Outside config[0] == 1, every team in the match counts one more played
                    // match.
                    if (teamGame == false) {
                        teams[i].PlayedMatches++;
                    }

                    // Read as (map not FB, FLEE, DM, RACE or LAPRACE) or (the first two values
                    // differ): each other team is deactivated. Example: DM with values 10 and 10:
                    // a tie, so nobody drops, clearTeams stays true, and neither PlayedMatches nor
                    // Index changes. This branch reads scores[1] for those map types.
                    if (teamGame && i != scores[0][1]) {
                        if (mapType != MapTypes.FB
                            && mapType != MapTypes.FLEE
                            && mapType != MapTypes.DM
                            && mapType != MapTypes.RACE
                            && mapType != MapTypes.LAPRACE
                            || (scores[0][0] != scores[1][0])) {
                            teams[i].Active = false;
                            clearTeams = false;
                        }
                    }
                }
            }
            if (teamGame && clearTeams == false) {
                foreach (Team team in teams) {
                    if (team != null) {
                        team.PlayedMatches++;
                    }
                }
            }

            // Player Index rises unless a config[0] == 1 round eliminated nobody; players on teams
            // that became inactive are hidden.
            for (Int32 i = 0; i < cup.GetMatch().players.Length; i++) {
                if (cup.GetMatch().players[i] != null) {
                    if (teamGame == false || clearTeams == false) {
                        cup.GetMatch().players[i].Index++;
                    }

                    if (teamGame && cup.GetMatch().players[i].Character().GameContext.Active == false) {
                        cup.GetMatch().players[i].IsVisible = false;
                    }
                }
            }
            return;
        }
        for (Int32 i = 0; i < cup.GetMatch().players.Length; i++) {
            if (cup.GetMatch().players[i] != null) {
                PlayerProfile pawn = cup.GetMatch().players[i];
                pawn.Index++;

                // In config[0] == 1 mode, each match player other than entry 0's index may be
                // hidden; when its index is missing from the snapshot, nothing happens.
                if (teamGame && i != scores[0][1]) {
                    Int32 index = -1;
                    // With config[9] == 1, every non-leading player is hidden, except in DM, RACE
                    // or LAPRACE when tied with entry 0.
                    if (config[9].SettingValue == 1) {
                        for (Int32 j = 0; j < scores.Count; j++) {
                            if (scores[j][1] == i) {
                                index = j;
                                break;
                            }
                        }
                        if (index > -1 && (mapType != MapTypes.DM
                            && mapType != MapTypes.RACE
                            && mapType != MapTypes.LAPRACE
                            || scores[0][0] != scores[index][0])) {
                            cup.GetMatch().players[i].IsVisible = false;
                        }
                    }
                    else {
                        for (Int32 j = 0; j < scores.Count; j++) {
                            if (scores[j][1] == i) {
                                index = j;
                                break;
                            }
                        }
                        // Otherwise only the last entry is hidden, or, in DM, RACE or LAPRACE,
                        // anyone tied with the last value but not with entry 0. Example: DM values
                        // 10,7,7: both 7s are hidden.
                        if (index > -1) {
                            if (mapType != MapTypes.DM
                                && mapType != MapTypes.RACE
                                && mapType != MapTypes.LAPRACE
                                || scores[0][0] != scores[index][0]) {
                                if (scores.Count - 1 == index
                                    || (mapType == MapTypes.DM
                                    || mapType == MapTypes.RACE
                                    || mapType == MapTypes.LAPRACE) && scores[scores.Count - 1][0] == scores[index][0]) {
                                    cup.GetMatch().players[i].IsVisible = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// When the game starts, the host sends a position snapshot through cup.
    /// </summary>
    private void NetworkSession_GameStarted(Object sender, GameStartedEventArgs e) {
        if (networkSession != null && networkSession.IsDisposed == false && networkSession.IsHost && cup != null) {
            cup.SendPositionSnapshot();
        }
    }
    /// <summary>
    /// Each slot whose Shade matches the leaving gamer's Id is released: marked IsActive, unbound
    /// and given the white texture. It is renamed when config[1] is not 4, or when its label has
    /// the StringDecoder substring with length 8 or 9 at Index 0. AllPlayersReady is then
    /// recomputed. Afterward the full state goes to everyone under type code 2.
    /// </summary>
    private void NetworkSession_GamerLeft(Object sender, GamerLeftEventArgs e) {
        for (Int32 i = 0; i < cup.GamerSlots.Count; i++) {
            if (cup.GamerSlots[i].Shade == e.Gamer.Id) {
                cup.GamerSlots[i].IsActive = true;
                cup.GamerSlots[i].Shade = (Byte)0;
                cup.GamerSlots[i].Rank = 0;
                cup.GamerSlots[i].IsLeader = false;
                cup.GamerSlots[i].IsConnected = false;

                if (config[1].SettingValue != 4 && cup.GamerSlots[i].Avatar != null) {
                    cup.GamerSlots[i].Avatar.NeedsNewAvatar = true;
                }
                if (GameHost.Config[1].SettingValue != 4 || (cup.GamerSlots[i].Index == 0 && cup.GamerSlots[i].Label().Contains(StringDecoder.GetString(279167792)) && (cup.GamerSlots[i].Label().Length == 8 || cup.GamerSlots[i].Label().Length == 9))) {
                    cup.GamerSlots[i].Label(AiController.GenerateRandomName());
                    cup.GamerSlots[i].RenderLabel(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont());
                }
                cup.GamerSlots[i].Texture = white;
                cup.AllPlayersReady = true;

                for (Int32 k = 0; k < cup.GetMatch().players.Length; k++) {
                    // AllPlayersReady stays true only if every match entry has either finished or
                    // is IsActive.
                    if (cup.GetMatch().players[k] != null && !cup.GetMatch().players[k].Character().GetIsFinished() && !cup.GetMatch().players[k].IsActive) {
                        cup.AllPlayersReady = false;
                    }
                }

                if (e.Gamer.IsLocal) {
                    cup.IdleTicks = 0;
                }
            }
        }
        packetWriter.Write(2);
        cup.WriteFullState(packetWriter);
        networkSession.LocalGamers[0].SendData(packetWriter, SendDataOptions.ReliableInOrder);
    }
    private void NetworkSession_GamerJoined(Object sender, GamerJoinedEventArgs e) {
    }
    ~LobbyScreen3() {
        Dispose(false);
    }
    #region IDisposable Members
    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    /// <summary>
    /// Only the disposing path does work: under a lock on this instance, it disposes cup and
    /// releases the shared scoreboard music, flagging the main menu music to restart.
    /// </summary>
    private void Dispose(Boolean disposing) {
        if (disposing) {
            lock (this) {
                if (cup != null) {
                    cup.Dispose();
                    cup = null;
                }
                if (ScoreboardScreen.Music != null) {
                    ScoreboardScreen.Music = null;
                    MainMenuScene.ForceMusicRestart = true;
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Runs on the worker thread started by Update. It loads content for avatars that are not
    /// loaded yet, and requests new descriptions where needed. A leader slot that is not IsActive
    /// asks with its signed-in gamer outside config[1] == 4 mode, and falls back to null if that
    /// throws. It clears running at the end, so Update can start another pass.
    /// </summary>
    private void loadAvatar() {
        // The main thread may null cup while this runs, so the lobby is read once.
        GameSession lobby = cup;
        if (lobby == null) {
            running = false;
            return;
        }

        for (Int32 i = 0; i < lobby.SlotGamers.Count; i++) {
            PlayerProfile pawn = lobby.SlotGamers[i];
            if (pawn != null && pawn.Avatar != null) {
                if (pawn.Avatar.IsLoadComplete == false || pawn.Avatar.NeedsNewAvatar) {
                    if (pawn.Avatar.IsLoadComplete == false) {
                        pawn.Avatar.LoadContent(GetScreenManager().GetContent(), GetScreenManager().GetGraphicsDevice());
                    }

                    if (pawn.Avatar.NeedsNewAvatar) {
                        if (pawn.IsLeader && pawn.IsActive == false && config[1].SettingValue != 4) {
                            try {
                                pawn.Avatar.BeginGetAvatarDescription(Gamer.SignedInGamers[pawn.Player]);
                            }
                            catch {
                                pawn.Avatar.BeginGetAvatarDescription(null);
                            }
                        }
                        else {
                            pawn.Avatar.BeginGetAvatarDescription(null);
                        }
                    }
                }
            }
        }

        running = false;
    }
}
