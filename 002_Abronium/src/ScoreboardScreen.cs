/*
 * Builds and shows an end-of-round scoreboard screen, either as a podium with animated avatars and
 * swinging spotlights or as a table with one line per player. The static LoadTextures must run
 * before BuildScoreboard, because BuildScoreboard reads the panel size. Until the shared textures
 * are flagged as loaded, Update, HandleInput and Draw do nothing. BuildScoreboard turns the player
 * list into parallel lists of cell strings, pictures, colours, ranks and measured text sizes,
 * choosing headers and column positions by scoreboard mode and map type. Each frame Update
 * advances timers and avatar animations, PreRender renders the podium avatars, and Draw lays
 * everything out from those lists. HandleInput closes the screen and raises the closed handlers
 * once the entry delay has run out.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using AbroniumData;
using System.IO;

public sealed partial class ScoreboardScreen : GameScreen
{
    /// <summary>
    /// Textures shared by every instance of the screen. LoadTextures fills them once and
    /// UnloadTextures drops them again.
    /// </summary>
    static Texture2D backgroundTexture;
    static Texture2D panelTexture;
    static Texture2D defaultPictureTexture;
    static Texture2D botPictureTexture;
    /// <summary>
    /// Podium blocks are picked by rank 0 to 2, so tied players stand on blocks of the same height;
    /// medals are picked by Character().Kills - 1.
    /// </summary>
    static Texture2D[] podiumTextures;
    static Texture2D[] medalTextures;
    static Texture2D spotlightTexture;

    /// <summary>
    /// Cleared in UnloadContent only when Config[0] is 3, and the main menu is then told to restart
    /// its music.
    /// </summary>
    public static Cue Music;

    /// <summary>
    /// While true, the confirm buttons neither close the screen nor show the hint.
    /// </summary>
    bool inputBlocked = false;
    /// <summary>
    /// One list of cell strings per row; cell j is drawn at columnPositions[j]. Row i also lines up
    /// with pictures[i], rowColors[i], cellSizes[i] and, in Draw, players[i].
    /// </summary>
    List<List<string>> rows = new List<List<string>>();
    /// <summary>
    /// In the table layouts with Config[2] equal to 0 this holds one rank per row. Otherwise it
    /// holds one rank per change of team number, so it can be shorter than rows.
    /// </summary>
    List<int> ranks = new List<int>();
    List<string> headers = new List<string>();
    List<string> extraTexts = new List<string>();
    /// <summary>
    /// Text sizes measured at full font scale, used to centre names on the podium. Null cells get
    /// no entry.
    /// </summary>
    List<List<Vector2>> cellSizes = new List<List<Vector2>>();

    List<Texture2D> pictures = new List<Texture2D>();
    List<Color> rowColors = new List<Color>();
    List<Vector2> headerSizes = new List<Vector2>();
    /// <summary>
    /// Absolute screen positions of each column's left edge, derived from the centred panel
    /// position and fractions of the panel width.
    /// </summary>
    List<Vector2> columnPositions = new List<Vector2>();
    List<bool> botFlags = new List<bool>();

    ScoreboardMode mode;
    bool hintRequested;
    float hintAlpha = 0;

    /// <summary>
    /// Moves 20 units per second on X down to -600; Y starts moving only after X passes -400.
    /// </summary>
    Vector2 scrollOffset = new Vector2(0, 0);

    Color whiteColor;
    Color blackColor;
    Color grayColor;

    SpriteFont font;

    /// <summary>
    /// Non-null entries of the list given to BuildScoreboard, in the same order, so players[i]
    /// matches row i when the input list has no gaps.
    /// </summary>
    PlayerProfile[] players;

    NetworkSession session;

    Vector2 panelPosition;

    /// <summary>
    /// Grows by one eighth per second until it reaches 1.5, which takes four seconds from the
    /// starting value of 1.
    /// </summary>
    float zoom = 1;
    /// <summary>
    /// Seconds that must pass, while this screen is on top, before HandleInput reacts; this stops a
    /// button press from the previous screen from closing the scoreboard at once.
    /// </summary>
    float inputDelay = 0.5f;

    public ScoreboardScreen()
    {
    }

    /// <summary>
    /// Shared by all instances. The per-frame methods check it so they stay inert after
    /// UnloadTextures has dropped the textures.
    /// </summary>
    static bool texturesLoaded = false;

    //event handler
    EventHandler<EventArgs> closed;

    /// <summary>
    /// Handlers are invoked right after ExitScreen, when the controlling player presses A or Start.
    /// </summary>
    public void AddClosedHandler(EventHandler<EventArgs> handler)
    {
        closed += handler;//dodaje funkcje do eventu, bedzie wywolywana po wywolaniu eventu
    }

    public void RemoveClosedHandler(EventHandler<EventArgs> handler)
    {
        closed -= handler;//usuwa funkcje z eventu, nie bedzie wywolywana po wywolaniu eventu
    }

    /// <summary>
    /// Fills the row, picture, colour, rank and layout lists from playerList. Podium, Summary and
    /// Ranking modes share one standings layout; every other mode picks a layout by mapType. Called
    /// once on a fresh instance, because the lists are only appended to. The panel texture must
    /// already be loaded. Entries of playerList are dereferenced without null checks except in the
    /// CLAIM group, so callers pass a list with no gaps there.
    /// </summary>
    public void BuildScoreboard(MapTypes mapType, Teams teams, ScoreboardMode scoreboardMode, PlayerProfile[] playerList, NetworkSession networkSession)
    {
        mode = scoreboardMode;
        // The viewport is used only to centre the panel.
        Viewport viewport = GetScreenManager().GetGraphicsDevice().Viewport;
        Vector2 screenSize = new Vector2(viewport.Width, viewport.Height);

        this.players = Array.FindAll(playerList, p => p != null);
        this.session = networkSession;

        // Centres the panel on screen. For example, a 1280x720 viewport and a 1000x600 panel give
        // a top-left corner at (140, 60).
        this.panelPosition = new Vector2((screenSize.X - panelTexture.Width) / 2, (screenSize.Y - panelTexture.Height) / 2);

        GetScreenManager().GetFont().MeasureString(StringDecoder.GetString(279182450));

        // The first header is added in every mode and sits over cell 0, the player label.
        headers.Add(LocalizedStrings.LocalizedText228); headerSizes.Add(GetScreenManager().GetFont().MeasureString(headers[0]));

        // cc, dc and forColor keep the compared values of the previous row (or team) so that a
        // change starts a new rank; by keeps the previous team number. A value of -1 means nothing
        // has been seen yet.
        int cc = -1;
        bool dc = false;
        int forColor = -1;

        int by = -1;

        if (mode == ScoreboardMode.Podium || mode == ScoreboardMode.Summary || mode == ScoreboardMode.Ranking)
        {
            // With Config[0] equal to 1 a fifth column is added; its cell is filled further down
            // and its x position is added after the loop.
            if (GameHost.Config[0].SettingValue == 1)
                headers.AddRange(new string[] { LocalizedStrings.LocalizedText226, LocalizedStrings.LocalizedText223, LocalizedStrings.LocalizedText229, LocalizedStrings.LocalizedText234 });
            else
                headers.AddRange(new string[] { LocalizedStrings.LocalizedText226, LocalizedStrings.LocalizedText223, LocalizedStrings.LocalizedText229 });

            // Zero-based rank of the current row; it grows only when the compared values change,
            // so tied rows share a rank.
            int rankCounter = 0;
            foreach (PlayerProfile ef in playerList)
            {
                // Profiles with IsActive set always get the bot picture and never touch
                // ef.Texture.
                if (ef.IsActive)
                {
                    pictures.Add(botPictureTexture);
                }
                else
                {
                    // With Config[1] equal to 4, every non-bot row shows the default picture, and
                    // no network picture is fetched.
                    if (GameHost.Config[1].SettingValue == 4)
                        pictures.Add(defaultPictureTexture);
                    else
                    {
                        // The fetched picture is cached on the profile, so later scoreboards built
                        // for the same profile skip the stream read.
                        if (ef.Texture == null)
                        {
                            if (ef.Shade > 0)
                            {
                                // Looks up the gamer by the id in Shade and loads the profile
                                // picture into a texture. Any exception along the chain leaves the
                                // default picture in the cache instead.
                                try
                                {
                                    Stream stream = session.FindGamerById(ef.Shade).GetProfile().GetGamerPicture();
                                    ef.Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                    stream.Close();
                                }
                                catch
                                {
                                    ef.Texture = defaultPictureTexture;
                                }
                            }
                            else
                                ef.Texture = defaultPictureTexture;
                        }
                        pictures.Add(ef.Texture);
                    }
                }

                // The team colour tints the whole row's text in Draw.
                rowColors.Add(ef.Character().GetTeamColor());

                rows.Add(new List<string>());
                rows[rows.Count - 1].Add(ef.Label());
                // The cells are label, AccumulatedScore, RoundPoints, TotalScore and the optional
                // fifth cell, matching the header order above.
                rows[rows.Count - 1].Add(NumberText.ToCachedText(ef.Character().AccumulatedScore));
                rows[rows.Count - 1].Add(NumberText.ToCachedText(ef.Character().RoundPoints));
                rows[rows.Count - 1].Add(ef.Character().TotalScore.ToString());
                if (GameHost.Config[0].SettingValue == 1)
                {
                    // The fifth cell shows Index, one lower when IsVisible is false. Draw also
                    // crosses out such rows with a red line.
                    int kills = 0;
                    kills = ef.Index;
                    if (!ef.IsVisible)
                        kills--;

                    string ss = kills.ToString();

                    // rows.Count already includes the current row, so an even count means the
                    // second row of each pair; with Config[2] non-zero, that second row's fifth
                    // cell is left blank. For example, rows 1, 3 and 5 keep the value and rows 2,
                    // 4 and 6 are blank.
                    if (GameHost.Config[2].SettingValue != 0)
                        if (rows.Count % 2 == 0)
                            ss = string.Empty;

                    rows[rows.Count - 1].Add(ss);
                }

                cellSizes.Add(new List<Vector2>());

                // Per-row ranking, where a row starts a new rank when Index, IsVisible or
                // TotalScore differs from the row before. Ranking assumes playerList is already
                // sorted; it only looks at neighbours.
                if (GameHost.Config[2].SettingValue == 0)
                {
                    // Seeding from the first row means the first comparison below never fires, so
                    // the first row is rank 0.
                    if (cc == -1)
                    {
                        cc = ef.Index;
                        dc = ef.IsVisible;
                        forColor = ef.Character().TotalScore;
                    }
                    // Example: three rows with the same Index and visibility and totals 10, 10 and
                    // 7 get ranks 0, 0 and 1.
                    if (cc != ef.Index || dc != ef.IsVisible || forColor != ef.Character().TotalScore)
                    {
                        rankCounter++;
                        cc = ef.Index;
                        dc = ef.IsVisible;
                        forColor = ef.Character().TotalScore;
                    }

                    // Stores the place as 1 to 4 on the character, capped at 4 so that Kills - 1
                    // stays inside the four medal textures Draw indexes. Summary mode leaves the
                    // stored value alone.
                    if (mode != ScoreboardMode.Summary)
                        ef.Character().Kills = Math.Min(rankCounter + 1, 4);

                    ranks.Add(rankCounter);
                }
                else
                {
                    // Team ranking compares the shared GameContext of consecutive teams. A rank is
                    // recorded only when the team number changes, so ranks holds one entry per
                    // team.
                    if (by == -1)
                    {
                        by = ef.Character().GameContext.TeamNr;
                        cc = ef.Character().GameContext.PlayedMatches;
                        dc = ef.Character().GameContext.Active;
                        forColor = ef.Character().GameContext.TotalScore;

                        ranks.Add(rankCounter);
                    }

                    // Rows of the same team never advance the counter. A new team advances it only
                    // if its PlayedMatches, Active or TotalScore differs from the previous team's.
                    if (ef.Character().GameContext.TeamNr != by)
                    {
                        if (cc != ef.Character().GameContext.PlayedMatches || dc != ef.Character().GameContext.Active || forColor != ef.Character().GameContext.TotalScore)
                        {
                            rankCounter++;
                            cc = ef.Character().GameContext.PlayedMatches;
                            dc = ef.Character().GameContext.Active;
                            forColor = ef.Character().GameContext.TotalScore;
                        }
                    }

                    // Example: team numbers 1, 1, 2, 2 with different team totals give ranks [0,
                    // 1]. The first team's entry is added during seeding and the second entry is
                    // added here.
                    if (ef.Character().GameContext.TeamNr != by)
                    {
                        ranks.Add(rankCounter);
                        cc = ef.Character().GameContext.PlayedMatches;
                        dc = ef.Character().GameContext.Active;
                        forColor = ef.Character().GameContext.TotalScore;
                        by = ef.Character().GameContext.TeamNr;
                    }

                    // Every row of a team gets the same place value, which Draw later turns into a
                    // medal.
                    if (mode != ScoreboardMode.Summary)
                        ef.Character().Kills = Math.Min(rankCounter + 1, 4);
                }
            }

            // Columns step right by integer fractions of the panel width. With a 1000-pixel panel
            // the offsets from panelPosition.X are 100, 350, 450 and 616, and 741 for the optional
            // fifth column.
            columnPositions.Add(new Vector2(panelPosition.X + panelTexture.Width / 10, panelPosition.Y + panelTexture.Height / 25));
            columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 4, columnPositions[columnPositions.Count - 1].Y));
            columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 10, columnPositions[columnPositions.Count - 1].Y));
            columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 6, columnPositions[columnPositions.Count - 1].Y));
            if (GameHost.Config[0].SettingValue == 1)
                columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 8, columnPositions[columnPositions.Count - 1].Y));

            // Starts loading 3 podium avatars, or 6 when Config[2] is positive, capped by the list
            // length.
            if (mode == ScoreboardMode.Podium)
            {
                int numberOfReplications = Math.Min(3, playerList.Length);
                if (GameHost.Config[2].SettingValue > 0)
                    numberOfReplications = Math.Min(6, playerList.Length);

                for (int i = 0; i < numberOfReplications; i++)
                {
                    // start is declared inside the loop, so it is always null here and a new
                    // delegate is created for each avatar.
                    ThreadStart start = null;

                    // ef2 is a fresh variable per iteration, so each thread's delegate captures
                    // its own profile rather than the last one.
                    PlayerProfile ef2 = playerList[i];
                    if ((ef2 != null) && (ef2.Avatar == null))
                    {
                        // The avatar object is created on this thread, so Avatar is non-null right
                        // away. Update and PreRender then work with it while its content loads on
                        // the background thread.
                        ef2.Avatar = new FloodedRenderEngine.Avatar(ef2.Player, new Point(187, 243));
                        ef2.Avatar.Scale = new Vector2(0.8f);

                        if (start == null)
                        {
                            start = delegate
                                                 {
                                                     ef2.Avatar.LoadContent(GetScreenManager().GetContent(), GetScreenManager().GetGraphicsDevice());
                                                     // A signed-in gamer is passed only for a leader that
                                                     // is not a bot; every other avatar gets a null
                                                     // gamer.
                                                     ef2.Avatar.BeginGetAvatarDescription(ef2.IsLeader && !ef2.IsActive ? (Gamer)Gamer.SignedInGamers[ef2.Player] : (Gamer)null);
                                                 };
                        }
                        // One thread per avatar. BuildScoreboard returns without waiting for any
                        // of them.
                        new Thread(start).Start();
                    }
                }
            }
        }
        else
        {
            // Index of the next row to fill. Rows are pre-allocated, so cells are assigned by
            // index rather than appended.
            int localsCounter = 0;

            switch (mapType)
            {

                case MapTypes.RACE:
                case MapTypes.LAPRACE:
                case MapTypes.CHASE:
                case MapTypes.FLEE:
                    {
                        // The team-time column is added only when there is more than one team,
                        // which shifts the target score from cell 2 to cell 3.
                        headers.Add(LocalizedStrings.LocalizedText233);
                        if (teams.Count > 1)
                            headers.Add(LocalizedStrings.LocalizedText232);
                        headers.Add(LocalizedStrings.LocalizedText229);

                        // One empty row per player, then each row is padded with null cells up to
                        // headers.Count so the indexed assignments below stay in range.
                        for (int i = 0; i < playerList.Length; i++)
                        {
                            rows.Add(new List<string>());
                            cellSizes.Add(new List<Vector2>());
                        }
                        foreach (List<string> innerList in rows)
                            innerList.AddRange(new string[headers.Count]);

                        // Four columns for label, time, optional team time and target score. When
                        // there is only one team the fourth position is left without a header or
                        // cell.
                        columnPositions.Add(new Vector2(panelPosition.X + panelTexture.Width / 10, panelPosition.Y + panelTexture.Height / 25));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 4, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 10, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 6, columnPositions[columnPositions.Count - 1].Y));

                        foreach (PlayerProfile ef in playerList)
                        {
                            // The picture choice matches the standings branch above: bot picture,
                            // forced default, or the cached or fetched gamer picture.
                            if (ef.IsActive)
                            {
                                pictures.Add(botPictureTexture);
                            }
                            else
                            {
                                if (GameHost.Config[1].SettingValue == 4)
                                    pictures.Add(defaultPictureTexture);
                                else
                                {
                                    if (ef.Texture == null)
                                    {
                                        if (ef.Shade > 0)
                                        {
                                            try
                                            {
                                                Stream stream = session.FindGamerById(ef.Shade).GetProfile().GetGamerPicture();
                                                ef.Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                                stream.Close();
                                            }
                                            catch
                                            {
                                                ef.Texture = defaultPictureTexture;
                                            }
                                        }
                                        else
                                            ef.Texture = defaultPictureTexture;
                                    }
                                    pictures.Add(ef.Texture);
                                }
                            }

                            // botFlags is filled in the per-map layouts only; the standings layout
                            // does not add to it.
                            botFlags.Add(ef.IsActive);
                            rowColors.Add(ef.Character().GetTeamColor());
                            rows[localsCounter][0] = ef.Label();

                            // Finish times over 90 hours show a fixed string instead of a time.
                            if (ef.Character().FinishTime.Hours > 90)
                                rows[localsCounter][1] = StringDecoder.GetString(279182360);
                            else
                            {
                                // Drops the leading hours field of TimeSpan.ToString. For example,
                                // "00:01:23.4560000" becomes "01:23.45" and "00:01:23" becomes
                                // "01:23", and each form gets its own suffix.
                                if (ef.Character().FinishTime.ToString().Length >= 11)
                                    rows[localsCounter][1] = (ef.Character().FinishTime.ToString()).Substring(3, 8) + StringDecoder.GetString(279173471);
                                else
                                    rows[localsCounter][1] = (ef.Character().FinishTime.ToString()).Substring(3, 5) + StringDecoder.GetString(279182382);
                            }

                            if (teams.Count > 1)
                            {
                                if (ef.Character().FinishTime.Hours > 90)
                                    rows[localsCounter][2] = StringDecoder.GetString(279182360);
                                else
                                {
                                    // The team column formats GameContext.Time the same way, but
                                    // the over-90-hours test still reads the player's FinishTime.
                                    TimeSpan t = ef.Character().GameContext.Time;
                                    if (t.ToString().Length >= 11)
                                        rows[localsCounter][2] = (ef.Character().GameContext.Time.ToString()).Substring(3, 8) + StringDecoder.GetString(279173471);
                                    else
                                        rows[localsCounter][2] = (ef.Character().GameContext.Time.ToString()).Substring(3, 5) + StringDecoder.GetString(279182382);
                                }

                                rows[localsCounter][3] = ef.Character().TargetScore.ToString();
                            }
                            else
                                rows[localsCounter][2] = ef.Character().TargetScore.ToString();

                            localsCounter++;
                        }
                        break;
                    }
                case MapTypes.CLAIM:
                case MapTypes.CTF:
                case MapTypes.FETCH:
                case MapTypes.FB:
                case MapTypes.COLLECT:
                case MapTypes.CHECKPOINTFREE:
                    {
                        // Each map group gets six more headers after the label, giving seven cells
                        // per row. Empty header strings keep the column slots so cell indices stay
                        // fixed across map types.
                        if (mapType == MapTypes.CTF || mapType == MapTypes.FETCH)
                            headers.AddRange(new string[] { string.Empty, string.Empty, string.Empty, LocalizedStrings.LocalizedText225, LocalizedStrings.LocalizedText230, LocalizedStrings.LocalizedText229 });
                        else if (mapType == MapTypes.CHECKPOINTFREE)
                            headers.AddRange(new string[] { LocalizedStrings.LocalizedText226, LocalizedStrings.LocalizedText223, LocalizedStrings.LocalizedText231, LocalizedStrings.LocalizedText225, string.Empty, LocalizedStrings.LocalizedText229 });
                        else if (mapType == MapTypes.FB || mapType == MapTypes.COLLECT)
                            headers.AddRange(new string[] { LocalizedStrings.LocalizedText226, LocalizedStrings.LocalizedText223, LocalizedStrings.LocalizedText231, LocalizedStrings.LocalizedText227, string.Empty, LocalizedStrings.LocalizedText229 });
                        else
                            headers.AddRange(new string[] { LocalizedStrings.LocalizedText226, LocalizedStrings.LocalizedText223, LocalizedStrings.LocalizedText231, LocalizedStrings.LocalizedText224, LocalizedStrings.LocalizedText230, LocalizedStrings.LocalizedText229 });

                        for (int i = 0; i < playerList.Length; i++)
                        {
                            rows.Add(new List<string>());
                            cellSizes.Add(new List<Vector2>());
                        }
                        foreach (List<string> innerList in rows)
                            innerList.AddRange(new string[headers.Count]);

                        // Seven column positions for the seven cells. The steps use float
                        // divisors, so for a 1000-pixel panel the offsets are 100, 350, about 462,
                        // about 575, 675, about 779 and 879.
                        columnPositions.Add(new Vector2(panelPosition.X + panelTexture.Width / 10, panelPosition.Y + panelTexture.Height / 25));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 4, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 8.9f, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 8.9f, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 10f, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 9.6f, columnPositions[columnPositions.Count - 1].Y));
                        columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 10f, columnPositions[0].Y));

                        foreach (PlayerProfile ef in playerList)
                        {
                            // Only non-null entries advance localsCounter, so filled rows pack at
                            // the top. Trailing pre-allocated rows keep their null cells and get
                            // no picture or colour.
                            if (ef != null)
                            {
                                if (ef.IsActive)
                                {
                                    pictures.Add(botPictureTexture);
                                }
                                else
                                {
                                    if (GameHost.Config[1].SettingValue == 4)
                                        pictures.Add(defaultPictureTexture);
                                    else
                                    {
                                        if (ef.Texture == null)
                                        {
                                            if (ef.Shade > 0)
                                            {
                                                try
                                                {
                                                    Stream stream = session.FindGamerById(ef.Shade).GetProfile().GetGamerPicture();
                                                    ef.Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                                    stream.Close();
                                                }
                                                catch
                                                {
                                                    ef.Texture = defaultPictureTexture;
                                                }
                                            }
                                            else
                                                ef.Texture = defaultPictureTexture;
                                        }
                                        pictures.Add(ef.Texture);
                                    }
                                }

                                rowColors.Add(ef.Character().GetTeamColor());

                                botFlags.Add(ef.IsActive);
                                // Concatenating a null cell with a string yields just that string,
                                // so this assigns the label to the empty slot.
                                rows[localsCounter][0] = rows[localsCounter][0] + ef.Label();

                                if (mapType == MapTypes.CTF || mapType == MapTypes.FETCH)
                                {
                                    // The unused score columns for CTF and FETCH become empty
                                    // strings rather than null. They are then measured like other
                                    // cells and keep cellSizes aligned with the columns.
                                    rows[localsCounter][1] = rows[localsCounter][1] ?? string.Empty;
                                    rows[localsCounter][2] = rows[localsCounter][2] ?? string.Empty;
                                    rows[localsCounter][3] = rows[localsCounter][3] ?? string.Empty;
                                }
                                else
                                {
                                    rows[localsCounter][1] = rows[localsCounter][1] + ef.Character().PendingScore.ToString();
                                    rows[localsCounter][2] = rows[localsCounter][2] + ef.Character().PendingPoints.ToString();
                                    rows[localsCounter][3] = rows[localsCounter][3] + ef.Character().RoundKills.ToString();
                                }
                                rows[localsCounter][4] = rows[localsCounter][4] + ef.Character().RoundDeaths.ToString();

                                // These three map types show no assists, so cell 5 becomes an
                                // empty string under the empty header.
                                if (mapType == MapTypes.CHECKPOINTFREE || mapType == MapTypes.FB || mapType == MapTypes.COLLECT)
                                    rows[localsCounter][5] = rows[localsCounter][5] ?? string.Empty;
                                else
                                    rows[localsCounter][5] = rows[localsCounter][5] + ef.Character().RoundAssists.ToString();

                                rows[localsCounter][6] = rows[localsCounter][6] + ef.Character().TargetScore.ToString();

                                localsCounter++;
                            }
                        }
                        break;
                    }
                // Deathmatch shows label, PendingScore, PendingPoints, RoundKills and TargetScore
                // in five columns.
                case MapTypes.DM:
                    headers.Add(LocalizedStrings.LocalizedText226);
                    headers.Add(LocalizedStrings.LocalizedText223);
                    headers.Add(LocalizedStrings.LocalizedText231);
                    headers.Add(LocalizedStrings.LocalizedText229);

                    // columnPositions is still empty at this point, so clearing it only makes sure
                    // the five positions below are the whole list.
                    columnPositions.Clear();
                    for (int i = 0; i < playerList.Length; i++)
                    {
                        rows.Add(new List<string>());
                        cellSizes.Add(new List<Vector2>());
                    }
                    foreach (List<string> innerList in rows)
                        innerList.AddRange(new string[headers.Count]);

                    columnPositions.Add(new Vector2(panelPosition.X + panelTexture.Width / 10, panelPosition.Y + panelTexture.Height / 25));
                    columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 4, columnPositions[columnPositions.Count - 1].Y));
                    columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 8, columnPositions[columnPositions.Count - 1].Y));
                    columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 8, columnPositions[columnPositions.Count - 1].Y));
                    columnPositions.Add(new Vector2(columnPositions[columnPositions.Count - 1].X + panelTexture.Width / 8, columnPositions[columnPositions.Count - 1].Y));

                    foreach (PlayerProfile ef in playerList)
                    {
                        if (ef.IsActive)
                        {
                            pictures.Add(botPictureTexture);
                        }
                        else
                        {
                            if (GameHost.Config[1].SettingValue == 4)
                                pictures.Add(defaultPictureTexture);
                            else
                            {
                                if (ef.Texture == null)
                                {
                                    if (ef.Shade > 0)
                                    {
                                        try
                                        {
                                            Stream stream = session.FindGamerById(ef.Shade).GetProfile().GetGamerPicture();
                                            ef.Texture = Texture2D.FromStream(GetScreenManager().GetGraphicsDevice(), stream);
                                            stream.Close();
                                        }
                                        catch
                                        {
                                            ef.Texture = defaultPictureTexture;
                                        }
                                    }
                                    else
                                        ef.Texture = defaultPictureTexture;
                                }
                                pictures.Add(ef.Texture);
                            }
                        }

                        rowColors.Add(ef.Character().GetTeamColor());

                        botFlags.Add(ef.IsActive);
                        rows[localsCounter][0] = rows[localsCounter][0] + ef.Label();
                        rows[localsCounter][1] = rows[localsCounter][1] + ef.Character().PendingScore.ToString();
                        rows[localsCounter][2] = rows[localsCounter][2] + ef.Character().PendingPoints.ToString();
                        rows[localsCounter][3] = rows[localsCounter][3] + ef.Character().RoundKills.ToString();
                        rows[localsCounter][4] = rows[localsCounter][4] + ef.Character().TargetScore.ToString();
                        localsCounter++;
                    }
                    break;

            }
        }

        // Measures each header and each non-null cell column by column. A row with a null cell
        // gets a shorter size list, so later entries shift left; Draw reads only entry 0, the
        // label, which every filled row has.
        for (int j = 0; j < headers.Count; j++)
        {
            headerSizes.Add(GetScreenManager().GetFont().MeasureString(headers[j]));
            for (int g = 0; g < cellSizes.Count; g++)
                if (rows[g][j] != null)
                {
                    cellSizes[g].Add(GetScreenManager().GetFont().MeasureString(rows[g][j]));
                }
        }

        // Takes focus and sets 0.25-second fades in both directions. GetTransitionAlpha uses these
        // fades to scale every colour in Draw.
        SetFocused(true);

        SetTransitionOffTime(TimeSpan.FromSeconds(0.25));
        SetTransitionOnTime(TimeSpan.FromSeconds(0.25));
    }

    /// <summary>
    /// The font object comes from the screen manager and is shared, so the letter spacing set here
    /// is put back to 0 in UnloadContent.
    /// </summary>
    public override void LoadContent()
    {
        font = GetScreenManager().GetFont();
        font.Spacing = 1;

        base.LoadContent();
    }

    /// <summary>
    /// The flag makes repeat calls cheap. Update, HandleInput and Draw check the same flag and do
    /// nothing until this has run.
    /// </summary>
    public static void LoadTextures(ContentManager content)
    {
        if (texturesLoaded)
            return;

        panelTexture = content.Load<Texture2D>(StringDecoder.GetString(279182371));
        botPictureTexture = content.Load<Texture2D>(StringDecoder.GetString(279167761));
        defaultPictureTexture = content.Load<Texture2D>(StringDecoder.GetString(279182277));
        backgroundTexture = content.Load<Texture2D>(StringDecoder.GetString(279171289));

        podiumTextures = new Texture2D[3];
        podiumTextures[0] = content.Load<Texture2D>(StringDecoder.GetString(279182310));
        podiumTextures[1] = content.Load<Texture2D>(StringDecoder.GetString(279182210));
        podiumTextures[2] = content.Load<Texture2D>(StringDecoder.GetString(279182268));

        medalTextures = new Texture2D[4];
        medalTextures[0] = content.Load<Texture2D>(StringDecoder.GetString(279182167));
        medalTextures[1] = content.Load<Texture2D>(StringDecoder.GetString(279182201));
        medalTextures[2] = content.Load<Texture2D>(StringDecoder.GetString(279182105));
        medalTextures[3] = content.Load<Texture2D>(StringDecoder.GetString(279182138));

        spotlightTexture = content.Load<Texture2D>(StringDecoder.GetString(279182046));

        texturesLoaded = true;
    }

    /// <summary>
    /// Only drops the static references and clears the flag. The textures themselves belong to the
    /// ContentManager that LoadTextures used.
    /// </summary>
    public static void UnloadTextures()
    {
        defaultPictureTexture = null;
        botPictureTexture = null;
        panelTexture = null;
        backgroundTexture = null;

        podiumTextures[0] = null;
        podiumTextures[1] = null;
        podiumTextures[2] = null;

        medalTextures[0] = null;
        medalTextures[1] = null;
        medalTextures[2] = null;
        medalTextures[3] = null;

        spotlightTexture = null;

        texturesLoaded = false;
    }

    /// <summary>
    /// Restores the shared font spacing and drops per-instance lists. With Config[0] equal to 3 it
    /// also clears the music cue and asks the main menu to restart its music.
    /// </summary>
    public override void UnloadContent()
    {
        font.Spacing = 0;
        font = null;

        for (int i = 0; i < pictures.Count; i++)
            pictures[i] = null;
        pictures.Clear();

        extraTexts.Clear();

        rowColors.Clear();

        if (GameHost.Config[0].SettingValue == 3 && Music != null)
        {
            Music = null;
            MainMenuScene.ForceMusicRestart = true;
        }

        // Forces a collection, then resets the game's elapsed time so the pause is not handed to
        // the next update as one long frame.
        GC.Collect();
        GetScreenManager().GetGame().ResetElapsedTime();

        base.UnloadContent();
    }

    public override void Update(float elapsed, bool otherScreenHasFocus, bool coveredByOtherScreen)
    {
        if (!texturesLoaded)
            return;

        // Example: from 0, X reaches -400 after 20 seconds, after which Y starts falling too; X
        // stops at -600 and Y stops at -800.
        if (this.scrollOffset.X > -600)
            this.scrollOffset.X -= elapsed * 20;
        if (this.scrollOffset.X < -400 && this.scrollOffset.Y > -800)
            this.scrollOffset.Y -= elapsed * 20;

        if (this.zoom < 1.5)
            this.zoom += elapsed / 8;

        // The delay counts down only while this screen has focus and is uncovered, so time spent
        // under another screen does not use it up.
        if (!otherScreenHasFocus && !coveredByOtherScreen)
            this.inputDelay = Math.Max(this.inputDelay - elapsed, 0);


        // Fades the hint in at one unit per second. Math.Min returns exactly 1 once the sum passes
        // 1, so the equality test is reached and the fade-out starts. The whole hint shows for
        // about two seconds unless it is requested again.
        if (this.hintRequested)
        {
            hintAlpha = Math.Min(1, hintAlpha += elapsed);

            if (hintAlpha == 1)
                this.hintRequested = false;
        }
        else
            hintAlpha = Math.Max(0, hintAlpha -= elapsed);

        // Uses the same 3-or-6 count as the avatar loading in BuildScoreboard. Avatars not yet
        // created are skipped.
        if (this.mode == ScoreboardMode.Podium)
        {
            int numberOfReplications = Math.Min(3, players.Length);
            if (GameHost.Config[2].SettingValue > 0)
                numberOfReplications = Math.Min(6, players.Length);

            for (int i = 0; i < numberOfReplications; i++)
            {
                PlayerProfile ef = players[i];
                if (ef != null)
                    if (ef.Avatar != null)
                    {
                        ef.Avatar.Update(elapsed);

                        // The first avatar, or the first two when Config[2] is positive, is told
                        // to play Emote1 again every frame.
                        if ((GameHost.Config[2].SettingValue > 0 && i < 2) || i == 0)
                            ef.Avatar.NextAvatarAnimation = FloodedRenderEngine.AnimationType.Emote1;
                    }
            }
        }

        base.Update(elapsed, otherScreenHasFocus, coveredByOtherScreen);
    }

    /// <summary>
    /// Acts only once the screen is fully transitioned on and inputDelay has reached 0. The
    /// controlling player is checked first, and the return keeps the same press from also
    /// requesting the hint.
    /// </summary>
    public override void HandleInput(InputState input)
    {
        if (!texturesLoaded)
            return;

        if (GetTransitionPosition() == 0 && this.inputDelay == 0)
        {
            // The controlling player index is read from Config[4] and cast straight to
            // PlayerIndex.
            PlayerIndex aa = (PlayerIndex)GameHost.Config[4].SettingValue;

            if (input.IsNewButtonPress(Buttons.A, aa) || input.IsNewButtonPress(Buttons.Start, aa) || input.IsNewKeyPress(Keys.A, aa))
                if (!this.inputBlocked)
                {
                    ExitScreen();

                    // ExitScreen starts the transition off before the handlers run, so handlers
                    // see a screen that is already closing.
                    if (closed != null)
                        closed(this, EventArgs.Empty);
                    return;
                }

            // Any other pad pressing A or Start only fades in the hint naming the controlling
            // player, and the screen stays open.
            if (input.IsNewButtonPress(Buttons.A) || input.IsNewButtonPress(Buttons.Start))
            {
                if (!this.inputBlocked)
                    this.hintRequested = true;
            }
        }
    }

    /// <summary>
    /// Avatars are rendered here, ahead of Draw, which then places the rendered avatars on the HUD
    /// with DrawOnHud. Only podium mode has avatars.
    /// </summary>
    public override void PreRender(float elapsed)
    {
        if (!texturesLoaded)
            return;

        if (this.mode == ScoreboardMode.Podium)
        {
            int numberOfReplications = Math.Min(3, players.Length);
            if (GameHost.Config[2].SettingValue > 0)
                numberOfReplications = Math.Min(6, players.Length);

            for (int i = 0; i < numberOfReplications; i++)
            {
                PlayerProfile ef = players[i];
                if (ef != null)
                    if (ef.Avatar != null)
                        ef.Avatar.Render();
            }
        }

        base.PreRender(elapsed);
    }

    /// <summary>
    /// Draws background, panel and the overlay label, then either the podium or the table, then the
    /// hint and finally the row separators. All colours are scaled by the transition alpha so the
    /// whole screen fades together.
    /// </summary>
    public override void Draw(float elapsed)
    {
        if (!texturesLoaded)
            return;

        // Text scales for names on the podium, js for the centre block and jr for the side blocks.
        float jr = 0.45f;
        float js = 0.45f;

        blackColor = new Color(0, 0, 0) * GetTransitionAlpha();
        whiteColor = new Color(255, 255, 255) * GetTransitionAlpha();
        grayColor = new Color(128, 128, 128) * GetTransitionAlpha();

        DrawingManager.DrawOnHudLayer(backgroundTexture, Vector2.Zero, whiteColor, 1);
        List<Rectangle> rectanglesToDrawList = new List<Rectangle>();

        DrawingManager.DrawOnHudLayer(panelTexture, new Rectangle((int)panelPosition.X, (int)panelPosition.Y, panelTexture.Width, panelTexture.Height), whiteColor, 1);

        // The overlay icon sits 902 right and 600 down from the panel corner at 0.4 scale, with
        // its label 43 to the right and 3 up at half scale.
        Vector2 vcc = panelPosition;
        vcc.X += 902;
        vcc.Y += 600;

        DrawingManager.DrawOnHudLayer(GetScreenManager().overlayTexture, vcc, null, new Color(255, 255, 255) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.4f, SpriteEffects.None, 0f, 1);
        vcc.X += 43;
        vcc.Y -= 3;
        DrawingManager.DrawOnHudLayer(GetScreenManager().GetFont(), LocalizedStrings.LocalizedText019, vcc, new Color(0, 0, 0) * GetTransitionAlpha(), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f, 1);

        // Podium mode recomputes ranks from players every frame with the same rules as
        // BuildScoreboard, but leaves Character().Kills untouched.
        if (this.mode == ScoreboardMode.Podium)
        {
            int localCounter = 0;

            ranks.Clear();

            int cc = -1;
            bool dc = false;
            int forColor = -1;

            int by = -1;

            foreach (PlayerProfile ef in players)
            {

                if (GameHost.Config[2].SettingValue == 0)
                {
                    if (cc == -1)
                    {
                        cc = ef.Index;
                        dc = ef.IsVisible;
                        forColor = ef.Character().TotalScore;
                    }
                    if (cc != ef.Index || dc != ef.IsVisible || forColor != ef.Character().TotalScore)
                    {
                        localCounter++;
                        cc = ef.Index;
                        dc = ef.IsVisible;
                        forColor = ef.Character().TotalScore;
                    }

                    ranks.Add(localCounter);
                }
                else
                {
                    if (by == -1)
                    {
                        by = ef.Character().GameContext.TeamNr;
                        cc = ef.Character().GameContext.PlayedMatches;
                        dc = ef.Character().GameContext.Active;
                        forColor = ef.Character().GameContext.TotalScore;

                        ranks.Add(localCounter);
                    }

                    if (ef.Character().GameContext.TeamNr != by)
                    {
                        if (cc != ef.Character().GameContext.PlayedMatches || dc != ef.Character().GameContext.Active || forColor != ef.Character().GameContext.TotalScore)
                        {
                            localCounter++;
                            cc = ef.Character().GameContext.PlayedMatches;
                            dc = ef.Character().GameContext.Active;
                            forColor = ef.Character().GameContext.TotalScore;
                        }
                    }

                    if (ef.Character().GameContext.TeamNr != by)
                    {
                        ranks.Add(localCounter);
                        by = ef.Character().GameContext.TeamNr;
                    }
                }
            }

            // Three blocks share one base height, panel height / 1.9: the centre one at width /
            // 2.45, the left one at width / 7 and the right one at width / 1.5.
            int index = 0;
            float[] addZ = new float[3];

            Vector2 Vizard_standingPosition = new Vector2(panelPosition.X + panelTexture.Width / 2.45f, panelPosition.Y + panelTexture.Height / 1.9f);
            if (this.ranks.Count > 1)
                index = this.ranks[1];
            // Shorter blocks are pushed down by the height difference so their bottoms line up
            // with the first block. Example: heights 200 and 150 give a 50-pixel drop; a tie in
            // ranks [0, 0, 1] picks block 0 and gives no drop.
            addZ[1] = podiumTextures[0].Height - podiumTextures[index].Height;
            Vector2 Kov_standingPosition = new Vector2(panelPosition.X + panelTexture.Width / 7, panelPosition.Y + panelTexture.Height / 1.9f + addZ[1]);
            if (this.ranks.Count > 2)
                index = this.ranks[2];
            addZ[2] = podiumTextures[0].Height - podiumTextures[index].Height;
            Vector2 Asarni_standingPosition = new Vector2(panelPosition.X + panelTexture.Width / 1.5f, panelPosition.Y + panelTexture.Height / 1.9f + addZ[2]);

            // Each block gets two spotlights with their origin at the bottom centre, placed 100
            // below the block's top. They swing by sin(time × speed) × 0.3 - 0.04 radians, so
            // between about -0.34 and 0.26, and the different speeds make the beams cross.
            Vector2 VizardBe_standingPosition = new Vector2(Vizard_standingPosition.X + podiumTextures[index].Width * 0.5f, Vizard_standingPosition.Y + 100);
            DrawingManager.DrawOnHudLayer(spotlightTexture, VizardBe_standingPosition, null, whiteColor, (float)Math.Sin(GetScreenManager().GetTotalTime() * 1.0f) * .3f - .04f, new Vector2(spotlightTexture.Width * 0.5f, spotlightTexture.Height), 1f, SpriteEffects.None, 0f, 1);
            DrawingManager.DrawOnHudLayer(spotlightTexture, VizardBe_standingPosition, null, whiteColor, (float)Math.Sin(GetScreenManager().GetTotalTime() * 1.5f) * .3f - .04f, new Vector2(spotlightTexture.Width * 0.5f, spotlightTexture.Height), 1f, SpriteEffects.None, 0f, 1);

            // The centre block uses the first rank, which is 0 unless ranks is empty.
            index = ranks[0];

            DrawingManager.DrawOnHudLayer(podiumTextures[index], new Rectangle((int)Vizard_standingPosition.X, (int)Vizard_standingPosition.Y, podiumTextures[index].Width, podiumTextures[index].Height), whiteColor, 1);

            Vector2 KovBe_standingPosition = new Vector2(Kov_standingPosition.X + podiumTextures[index].Width * 0.5f, Kov_standingPosition.Y + 100);
            DrawingManager.DrawOnHudLayer(spotlightTexture, KovBe_standingPosition, null, whiteColor, (float)Math.Sin(GetScreenManager().GetTotalTime() * 1.1f) * .3f - .04f, new Vector2(spotlightTexture.Width * 0.5f, spotlightTexture.Height), 1f, SpriteEffects.None, 0f, 1);
            DrawingManager.DrawOnHudLayer(spotlightTexture, KovBe_standingPosition, null, whiteColor, (float)Math.Sin(GetScreenManager().GetTotalTime() * 1.4f) * .3f - .04f, new Vector2(spotlightTexture.Width * 0.5f, spotlightTexture.Height), 1f, SpriteEffects.None, 0f, 1);

            if (this.ranks.Count > 1)
                index = this.ranks[1];

            DrawingManager.DrawOnHudLayer(podiumTextures[index], new Rectangle((int)Kov_standingPosition.X, (int)Kov_standingPosition.Y, podiumTextures[index].Width, podiumTextures[index].Height), whiteColor, 1);

            // The right-hand block and its spotlights are drawn only when there are at least three
            // ranks.
            if (this.ranks.Count > 2)
            {
                Vector2 AsarniBe_standingPosition = new Vector2(Asarni_standingPosition.X + podiumTextures[index].Width * 0.5f, Asarni_standingPosition.Y + 100);
                DrawingManager.DrawOnHudLayer(spotlightTexture, AsarniBe_standingPosition, null, whiteColor, (float)Math.Sin(GetScreenManager().GetTotalTime() * 0.9f) * .3f - .04f, new Vector2(spotlightTexture.Width * 0.5f, spotlightTexture.Height), 1f, SpriteEffects.None, 0f, 1);
                DrawingManager.DrawOnHudLayer(spotlightTexture, AsarniBe_standingPosition, null, whiteColor, (float)Math.Sin(GetScreenManager().GetTotalTime() * 1.6f) * .3f - .04f, new Vector2(spotlightTexture.Width * 0.5f, spotlightTexture.Height), 1f, SpriteEffects.None, 0f, 1);

                if (this.ranks.Count > 2)
                    index = this.ranks[2];
                else
                    index = 2;

                DrawingManager.DrawOnHudLayer(podiumTextures[index], new Rectangle((int)Asarni_standingPosition.X, (int)Asarni_standingPosition.Y, podiumTextures[index].Width, podiumTextures[index].Height), whiteColor, 1);
            }

            // With Config[2] positive, each block carries two names and two avatars at a quarter
            // and three quarters of its width. The second name sits 25 pixels lower. Rows 0-1 go
            // on the centre block, rows 2-3 on the left and rows 4-5 on the right.
            if (GameHost.Config[2].SettingValue > 0)
            {
                index = ranks[0];
                // Names are centred under the block using their measured width times the scale.
                // Example: a 200-wide block and a 300-wide name at 0.45 give an offset of (200 -
                // 135) / 2 = 32.5.
                NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[0][0], new Vector2(Vizard_standingPosition.X + (podiumTextures[index].Width - cellSizes[0][0].X * js) / 2, Vizard_standingPosition.Y + podiumTextures[index].Height), whiteColor, js);
                this.players[0].Avatar.DrawOnHud(new Vector2(Vizard_standingPosition.X + podiumTextures[0].Width * 0.25f + 8, Vizard_standingPosition.Y - 81), whiteColor, 1);

                NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[1][0], new Vector2(Vizard_standingPosition.X + (podiumTextures[index].Width - cellSizes[1][0].X * js) / 2, 25 + Vizard_standingPosition.Y + podiumTextures[index].Height), whiteColor, js);
                this.players[1].Avatar.DrawOnHud(new Vector2(Vizard_standingPosition.X + podiumTextures[0].Width * 0.75f + 8, Vizard_standingPosition.Y - 81), whiteColor, 1);

                NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[2][0], new Vector2(Kov_standingPosition.X + (podiumTextures[1].Width - cellSizes[2][0].X * jr) / 2, Kov_standingPosition.Y + podiumTextures[1].Height), whiteColor, jr);
                this.players[2].Avatar.DrawOnHud(new Vector2(Kov_standingPosition.X + podiumTextures[1].Width * 0.25f + 8, Kov_standingPosition.Y - 81), whiteColor, 1);

                NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[3][0], new Vector2(Kov_standingPosition.X + (podiumTextures[1].Width - cellSizes[3][0].X * jr) / 2, 25 + Kov_standingPosition.Y + podiumTextures[1].Height), whiteColor, jr);
                this.players[3].Avatar.DrawOnHud(new Vector2(Kov_standingPosition.X + podiumTextures[1].Width * 0.75f + 8, Kov_standingPosition.Y - 81), whiteColor, 1);

                if (this.rows.Count > 4)
                {
                    NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[4][0], new Vector2(Asarni_standingPosition.X + (podiumTextures[1].Width - cellSizes[4][0].X * jr) / 2, Asarni_standingPosition.Y + podiumTextures[1].Height), whiteColor, jr);
                    this.players[4].Avatar.DrawOnHud(new Vector2(Asarni_standingPosition.X + podiumTextures[2].Width * 0.25f + 8, Asarni_standingPosition.Y - 81), whiteColor, 1);

                    NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[5][0], new Vector2(Asarni_standingPosition.X + (podiumTextures[1].Width - cellSizes[5][0].X * jr) / 2, 25 + Asarni_standingPosition.Y + podiumTextures[1].Height), whiteColor, jr);
                    this.players[5].Avatar.DrawOnHud(new Vector2(Asarni_standingPosition.X + podiumTextures[2].Width * 0.75f + 8, Asarni_standingPosition.Y - 81), whiteColor, 1);
                }
            }
            else
            {
                // One name per block, centred both ways inside the block face. The avatar's scale
                // is reset to 1 each frame and it stands centred 102 pixels above the block's top.
                NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[0][0], new Vector2(Vizard_standingPosition.X + (podiumTextures[0].Width - cellSizes[0][0].X * js) / 2, Vizard_standingPosition.Y + podiumTextures[0].Height / 2 - cellSizes[0][0].Y * js / 2), whiteColor, js);
                this.players[0].Avatar.Scale = new Vector2(1, 1);
                this.players[0].Avatar.DrawOnHud(new Vector2(Vizard_standingPosition.X + podiumTextures[0].Width * 0.5f, Vizard_standingPosition.Y - 102), whiteColor, 1);

                if (this.rows.Count > 1)
                {
                    NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[1][0], new Vector2(Kov_standingPosition.X + (podiumTextures[1].Width - cellSizes[1][0].X * jr) / 2, Kov_standingPosition.Y + podiumTextures[1].Height / 2 - cellSizes[1][0].Y * jr / 2), whiteColor, jr);
                    this.players[1].Avatar.Scale = new Vector2(1, 1);
                    this.players[1].Avatar.DrawOnHud(new Vector2(Kov_standingPosition.X + podiumTextures[1].Width * 0.5f, Kov_standingPosition.Y - 102), whiteColor, 1);
                }

                if (this.rows.Count > 2)
                {
                    NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), rows[2][0], new Vector2(Asarni_standingPosition.X + (podiumTextures[1].Width - cellSizes[2][0].X * jr) / 2, Asarni_standingPosition.Y + podiumTextures[1].Height / 2 - cellSizes[2][0].Y * jr / 2), whiteColor, jr);
                    this.players[2].Avatar.Scale = new Vector2(1, 1);
                    this.players[2].Avatar.DrawOnHud(new Vector2(Asarni_standingPosition.X + podiumTextures[2].Width * 0.5f, Asarni_standingPosition.Y - 102), whiteColor, 1);
                }
            }
        }
        else
        {
            // Table layout: each header is drawn at its column at 0.43 scale, then rows start 35
            // or 45 pixels below the header line and step down 33 pixels each.
            for (int i = 0; i < headers.Count; i++)
                DrawingManager.DrawOnHudLayer(font, headers[i], columnPositions[i], blackColor, 0f, new Vector2(0, 0), 0.43f, SpriteEffects.None, 1f, 1);

            Vector2 vc = columnPositions[0];
            if (mode == ScoreboardMode.Podium || mode == ScoreboardMode.Ranking || mode == ScoreboardMode.Summary)
                vc.Y += 35;
            else
                vc.Y += 45;

            // Rows are drawn only while the network session is not disposed, because the per-map
            // layouts were built from that session's players.
            if (session.IsDisposed == false)
                for (int i = 0; i < rows.Count; i++)
                {
                    // Rows without a colour entry, such as the trailing unused rows of the CLAIM
                    // group, are skipped and do not advance vc.Y.
                    if (rowColors.Count > i)
                    {
                        vc.X = columnPositions[0].X;
                        // Outside Podium and Summary modes a medal 90 pixels left of the first
                        // column shows the stored place. It appears only when Kills is from 1 to
                        // the number of medal textures and is drawn at the bot picture's size.
                        if (mode != ScoreboardMode.Podium && mode != ScoreboardMode.Summary)
                            if (i < players.Length)
                                if (players[i] != null)
                                    if (players[i].Character() != null)
                                        if (players[i].Character().Kills > 0)
                                            if (players[i].Character().Kills - 1 < medalTextures.Length)
                                                DrawingManager.DrawOnHudLayer(medalTextures[players[i].Character().Kills - 1], new Rectangle((int)columnPositions[0].X - 90, (int)vc.Y + 4, botPictureTexture.Width, botPictureTexture.Height), whiteColor, 1);


                        Color rColor = rowColors[i];
                        // Rebuilds the team colour fully opaque and then scales it by the
                        // transition alpha, so row text fades with the rest of the screen.
                        Color mw = new Color((int)rColor.R, (int)rowColors[i].G, (int)rowColors[i].B) * GetTransitionAlpha();

                        // The player picture sits 60 pixels left of the first column, sized like
                        // the bot picture.
                        DrawingManager.DrawOnHudLayer(pictures[i], new Rectangle((int)columnPositions[0].X - 60, (int)vc.Y + 4, botPictureTexture.Width, botPictureTexture.Height), whiteColor, 1);

                        for (int j = 0; j < rows[i].Count; j++)
                        {
                            vc.X = columnPositions[j].X;
                            DrawingManager.DrawOnHudLayer(font, rows[i][j], vc, mw, 0f, new Vector2(0, 0), 0.43f, SpriteEffects.None, 1f, 1);
                        }

                        // Separator lines are collected here and drawn after the hint, 35 pixels
                        // below each of the first 15 rows and 37 pixels narrower than the panel.
                        int stripesWidth = panelTexture.Width - 37;
                        if (i < 15)
                            rectanglesToDrawList.Add(new Rectangle((int)columnPositions[0].X - 90, (int)vc.Y + 35, stripesWidth, 1));

                        // With Config[0] equal to 1, a translucent red line through the middle of
                        // the row marks players whose IsVisible is false.
                        if (GameHost.Config[0].SettingValue == 1 && !players[i].IsVisible)
                            DrawingManager.DrawFilledRectangle(1, new Rectangle((int)columnPositions[0].X - 90, (int)vc.Y + 16, stripesWidth, 2), new Color(255, 0, 0) * (0.7f * GetTransitionAlpha()), true, DrawingBlendingType.Alpha);
                        vc.Y += 33;
                    }
                }
        }

        // Centres the hint on screen at 0.6 scale, measuring the string to subtract its scaled
        // size. It shows a fixed prefix followed by the controlling PlayerIndex name.
        if (this.hintAlpha > 0)
        {
            float re = 0.6f;
            PlayerIndex fc2 = (PlayerIndex)GameHost.Config[4].SettingValue;

            string total = StringDecoder.GetString(279182049) + fc2.ToString();
            NumberText.DrawShadowedText(GetScreenManager().GetSpriteBatch(), GetScreenManager().GetFont(), total, new Vector2((GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Width - GetScreenManager().GetFont().MeasureString(total).X * re) / 2, (GetScreenManager().GetSpriteBatch().GraphicsDevice.Viewport.Height - GetScreenManager().GetFont().MeasureString(total).Y * re) / 2), new Color(1f, 1f, 1f) * hintAlpha, re);
        }

        // With Config[2] non-zero, every even-indexed separator is drawn at half intensity, so
        // lines alternate in pairs like the blanked cells built in BuildScoreboard.
        for (int i = 0; i < rectanglesToDrawList.Count; i++)
        {
            Rectangle rc = rectanglesToDrawList[i];
            Color am = grayColor;
            if (GameHost.Config[2].SettingValue != 0)
                if (i % 2 == 0)
                    am = new Color((int)grayColor.R, (int)grayColor.G, (int)grayColor.B) * .5f;
            DrawingManager.DrawFilledRectangle(1, rc, am, true, DrawingBlendingType.Alpha);
        }
    }
}
