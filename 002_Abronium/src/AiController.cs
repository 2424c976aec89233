/*
 * Turns the game state into one frame of input for a computer-controlled PlayerShip. Each Steer
 * call first refreshes the opponent and the obstacle scan. A map-type block then picks a movement
 * state and a combat state, and a switch on that state fills in Move, Sprint, Use or Aim. Movement
 * comes either from the map's AIPoint graph (PlanRoute and getNextAIPoint) or from the grid
 * Pathfinder (SetGoal on 64-unit cells, then Tick). All plan data lives in fields between calls:
 * combat then overwrites Aim and Fire, Reset returns everything to NotRecalculating, and
 * GenerateRandomName stands apart as a static helper.
 */
using Abronium;
using AbroniumData;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public sealed partial class AiController
{
    /// <summary>
    /// Word pool for the first half of GenerateRandomName. The enum member's own name becomes the
    /// text, so renaming a member changes the names it produces.
    /// </summary>
    private enum NameAdjective
    {
        Razor,
        Bomber,
        Extreme,
        Mega,
        Power,
        Party,
        Negative,
        Wonder,
        Love,
        X,
        Fire,
        Pink,
        Tech,
        Patient,
        Fanged,
        Silly,
        International,
        Overloaded,
        Angry,
        Purple,
        Wicked,
        Super,
        Ultimate,
        /// <summary>
        /// Equals the number of members before it (23). GenerateRandomName passes the literal 23,
        /// which never returns this value; a member added above would never be picked unless that
        /// literal changed too.
        /// </summary>
        SizeOfEnum
    }

    /// <summary>
    /// Word pool for the second half of GenerateRandomName; as with the first pool, member names
    /// are used as text exactly as written.
    /// </summary>
    private enum MapEntity
    {
        bomber,
        mouse,
        hedgehog,
        gymnast,
        boss,
        monster,
        daemon,
        devil,
        angel,
        elefant,
        plumber,
        zebra,
        lion,
        beetle,
        spider,
        librarian,
        potato,
        turtle,
        sun,
        bird,
        buddy,
        dragon,
        tooth,
        hiker,
        rat,
        beaver,
        troll,
        penguin,
        /// <summary>
        /// Equals the 28 members before it. GenerateRandomName passes the literal 28, so this value
        /// is never produced and a new member would need that literal raised.
        /// </summary>
        SizeOfEnum
    }

    /// <summary>
    /// Index of the objective this bot is heading for, or -1 when none. In CLAIM and RECLAIM it
    /// indexes session.ObjectiveObjects[0], and other controllers read it to skip towers already
    /// picked. In CHECKPOINTFREE it holds effectPool.selectedIndex. Reset leaves it unchanged, so a
    /// stale pick stays visible to others until a new one replaces it.
    /// </summary>
    public int targetIndex = -1;

    /// <summary>
    /// Seconds of sprint left for the current leg. It is spent only while the current AI point is
    /// Small, and it is set back to 1 on a new LAPRACE goal, a stuck recovery or a new FETCH route.
    /// </summary>
    private float boostTime = 1f;

    /// <summary>
    /// The ship being steered. Its position, velocity, weapons, rope gun and team are read on every
    /// frame, and the pathfinder is built on it.
    /// </summary>
    private PlayerShip ship;

    /// <summary>
    /// Position used only by the ControlTournament state. It is set from a highlighted power-up
    /// when combat is dropped, and cleared to Zero when ReadyToFire ends or on Reset.
    /// </summary>
    private Vector2 controlPoint = Vector2.Zero;

    /// <summary>
    /// Final AI point of the current plan. Besides points from AIPointsHolder, the code builds
    /// ad-hoc AIPoints here: Objective 100 plus a tower index for CLAIM and RECLAIM, and Objective
    /// 9 for an energy base when dying.
    /// </summary>
    private AIPoint goalPoint = null;

    /// <summary>
    /// Intermediate target given to getNextAIPoint: either goalPoint itself, when it shares a road
    /// with currentPoint, or the navigator's direction point. The arrival step in Steer only
    /// advances while this is non-null. In CTF an AIPoint with Objective 100 stored here marks the
    /// bot that goes for the enemy flag.
    /// </summary>
    private AIPoint routePoint = null;

    /// <summary>
    /// Last AI point reached. PlanRoute reads its Roads, so it must be set before any plan is made.
    /// </summary>
    private AIPoint currentPoint = null;

    /// <summary>
    /// AI point currently steered to. Coming within its Size moves it into currentPoint and fetches
    /// the following hop.
    /// </summary>
    private AIPoint nextPoint = null;

    /// <summary>
    /// Seconds spent on the current leg or plan. Many branches set it to 0 on progress. The stuck
    /// checks compare it with stuckTimeout (7 s), with 4 s for pathfinder legs and with 1.3 s in
    /// CHECKPOINTFREE.
    /// </summary>
    private float stateTimer = 0f;

    /// <summary>
    /// Movement state: the map-type block chooses it and the second switch acts on it.
    /// NotRecalculating has no case in that switch, so a bot in it produces no movement until the
    /// map-type block picks a new state.
    /// </summary>
    private AiState state = AiState.NotRecalculating;

    /// <summary>
    /// Only ever NotRecalculating or RecalculatingInterval_Fight here. The latter makes Steer aim
    /// and fire at the opponent after movement has been decided.
    /// </summary>
    private AiState combatState = AiState.NotRecalculating;

    /// <summary>
    /// Used in DM only. It counts down so that the weapon upgrade check runs at most once per
    /// second.
    /// </summary>
    private float weaponSwitchTimer = 0f;

    /// <summary>
    /// Current target. It is replaced by FindNearestOpponent when null, not initialized, dying, or
    /// when the refresh timer runs out, and it may stay null when no candidate exists.
    /// </summary>
    private PlayerProfile opponent;

    /// <summary>
    /// Counts down from 0.8 s and is only decremented while the opponent is still valid, so a new
    /// search runs on the first frame it drops below zero.
    /// </summary>
    private float opponentRefreshTimer = 0f;

    /// <summary>
    /// Closest static hit from ScanObstacles, scaled into ship.Position units (ray-cast point
    /// divided by 0.1). Vector2.Zero means none yet. Only the Overtake state reads it.
    /// </summary>
    private Vector2 nearestObstacle = Vector2.Zero;

    /// <summary>
    /// The nearestObstacle value that the latest closer hit displaced; Overtake may use it as the
    /// second threat.
    /// </summary>
    private Vector2 previousObstacle = Vector2.Zero;

    /// <summary>
    /// Set by FindNearestOpponent to the candidate that was best just before the final pick
    /// replaced it, or Zero when no replacement happened. Overtake may use it as the second threat.
    /// </summary>
    private Vector2 previousOpponentPosition = Vector2.Zero;

    /// <summary>
    /// Used in CHASE only. It counts down so that the eight rays are cast every 0.3 s instead of
    /// every frame.
    /// </summary>
    private float scanTimer = 0f;

    /// <summary>
    /// Grid path planner for the pathfinder-driven states. Goals are handed over as cells of 64
    /// units with a 32-unit offset, and its waypoint queues are read and popped directly by Steer.
    /// </summary>
    private Pathfinder pathfinder;

    /// <summary>
    /// The controller is bound to one ship for its lifetime. The opponent starts null, so the first
    /// Steer call always searches for one.
    /// </summary>
    public AiController(PlayerShip ship)
    {
        this.ship = ship;
        this.opponent = null;
        this.opponentRefreshTimer = 0f;
        this.pathfinder = new Pathfinder(ship);
    }

    /// <summary>
    /// Seconds a leg may take in FollowAIPoints, RecalculationRandomizer and the FETCH branch of
    /// ReadyToFire before the bot falls back a point. It is static, so every controller shares one
    /// value.
    /// </summary>
    private static float stuckTimeout = 7f;

    /// <summary>
    /// Call once per frame with elapsed in seconds, because every timer here counts down or up with
    /// it. The steps run in a fixed order: opponent refresh, obstacle scan, AI-point arrival, the
    /// map-type block, the state switch, combat, and finally the linking check. Later steps
    /// overwrite earlier ones, so combat's Aim always wins over an Aim set by a state.
    /// </summary>
    public InputState2 Steer(GameSession session, float elapsed)
    {
        // Every field starts at its default, so a state branch that sets nothing yields no
        // movement and no buttons for this frame.
        InputState2 result = default(InputState2);
        // A null result from the search leaves opponent null, and this test then runs the search
        // again on the next frame.
        if (this.opponent == null || this.opponentRefreshTimer < 0f || !this.opponent.Character().IsInitialized || this.opponent.Character().IsDying)
        {
            this.opponent = this.FindNearestOpponent(session);
            this.opponentRefreshTimer = 0.8f;
        }
        else
        {
            this.opponentRefreshTimer -= elapsed;
        }
        // Obstacle data matters only to Overtake, which only CHASE reaches. scanTimer starts at 0,
        // which is not below 0, so the first scan happens on the second frame, after one elapsed
        // has been subtracted.
        if (session.GetMatch().map.MapType == MapTypes.CHASE)
        {
            if (this.scanTimer < 0f)
            {
                this.ScanObstacles();
                this.scanTimer = 0.3f;
            }
            this.scanTimer -= elapsed;
        }
        // Seeds the bot's place in the AI-point graph for the three map types that move by AI
        // points. currentPoint becomes null at start, after Reset and after a stuck recovery that
        // clears it.
        if (this.currentPoint == null && session.GetMatch().map.AIPointsHolder.Count > 0)
        {
            if (session.GetMatch().map.MapType == MapTypes.RACE || session.GetMatch().map.MapType == MapTypes.LAPRACE || session.GetMatch().map.MapType == MapTypes.FETCH)
            {
                this.stateTimer = 0f;
                this.currentPoint = session.GetMatch().map.AIPointsHolder.getClosestAIPoint(this.ship.Position);
            }
        }
        // True on the frame the bot is at its goal. FollowAIPoints reads it for LAPRACE, and
        // RecalculationRandomizer uses it to skip re-seeding currentPoint.
        bool reachedGoal = false;
        // Arrival means being within the point's own Size radius. Example: Size 64 and the ship 50
        // units away gives 50 ≤ 64, so the point counts as reached.
        if (this.nextPoint != null && this.routePoint != null && Vector2.Distance(this.ship.Position, this.nextPoint.MapPosition) <= (float)this.nextPoint.Size)
        {
            // In FETCH, reaching the goal leaves currentPoint and nextPoint where they are, so the
            // bot keeps reporting arrival instead of stepping past the goal.
            if (this.nextPoint == this.goalPoint && session.GetMatch().map.MapType == MapTypes.FETCH)
            {
                reachedGoal = true;
            }
            else
            {
                // Advancing restarts the stuck timer, and the next hop is taken toward routePoint,
                // with the shrink flag passed just as in PlanRoute.
                this.stateTimer = 0f;
                this.currentPoint = this.nextPoint;
                this.nextPoint = session.GetMatch().map.AIPointsHolder.getNextAIPoint(this.currentPoint, this.routePoint, this.ship.shrinkTimer > 0f);
            }
        }
        // Clearing goalPoint and routePoint makes the mode-specific code choose a new goal. With
        // routePoint null, the arrival step above stops advancing until PlanRoute sets it again.
        if (this.goalPoint != null && this.currentPoint == this.goalPoint)
        {
            this.stateTimer = 0f;
            this.goalPoint = null;
            this.routePoint = null;
            reachedGoal = true;
        }
        // Forced on every frame while dying. The map-type blocks below only re-plan from
        // NotRecalculating or ControlTournament, so they never overwrite ReadyToFire, but they may
        // still set combatState again.
        if (this.ship.IsDying)
        {
            this.state = AiState.ReadyToFire;
            this.combatState = AiState.NotRecalculating;
        }
        // Added after any reset above, so a leg that was just reset starts at this frame's elapsed
        // rather than 0.
        this.stateTimer += elapsed;
        switch (session.GetMatch().map.MapType)
        {
            case MapTypes.CTF:
                {
                    int enemyTeamIndex = session.GetMatch().teams.GetNextTeamA(session.GetMatch().teams.GetTeamA(this.ship.GameContext.TeamNr)).TeamIndex;
                    // Runs only when idle or in ControlTournament. It picks objective 4 when the
                    // team from GetNextTeamA has index 1 and objective 5 otherwise, then hands the
                    // goal cell to the pathfinder and enters CheckObjectives, which updates the
                    // goal on every later frame.
                    if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                    {
                        this.stateTimer = 0f;
                        if (enemyTeamIndex == 1)
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(4);
                        }
                        else
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(5);
                        }
                        // Goal cell is (position - 32) / 64 rounded by Convert.ToInt32, which
                        // rounds halves to even. Example: X 352 gives 5.0, so cell 5; X 320 gives
                        // 4.5, so cell 4. The ChaseObject and ChaseEnemy goals use an (int) cast,
                        // which truncates instead.
                        this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                        this.state = AiState.CheckObjectives;
                    }
                    // Nearest map object with that name on team enemyTeamIndex. A null result
                    // stays null through the cast.
                    WorldMapObject enemyFlag = (CTFFlag)this.FindNearestNamedPowerUp(session, StringDecoder.GetString(279172245), enemyTeamIndex);
                    // When the flag is within 300 units this branch replaces the combat test, so
                    // combatState keeps last frame's value.
                    if (enemyFlag != null && enemyFlag.IsInitialized && Vector2.Distance(this.ship.Position, enemyFlag.Position) < 300f)
                    {
                        // Grab the enemy flag only when three things hold: the ship is not already
                        // carrying a CTF flag, the flag is not already held by a teammate, and
                        // IsHeld() is false.
                        if ((this.ship.GetRopeGun().GetMagnet() == null || !(this.ship.GetRopeGun().GetMagnet().GetAttached() is CTFFlag)) && (enemyFlag.GetOwner() == null || enemyFlag.GetOwner().GameContext != this.ship.GameContext || enemyFlag.GetOwner().GetRopeGun().GetMagnet() == null || enemyFlag.GetOwner().GetRopeGun().GetMagnet().GetAttached() != enemyFlag) && !this.ship.GetRopeGun().IsHeld())
                        {
                            Vector2 shipPosition = this.ship.Position;
                            Vector2 flagPosition = enemyFlag.Position;
                            // Angle from the ship to the flag plus 90 degrees. Example: a flag
                            // straight along +X gives atan2 of 0, so π/2 is passed.
                            this.ship.SetObjectiveAngle((float)Math.Atan2((double)(flagPosition.Y - shipPosition.Y), (double)(flagPosition.X - shipPosition.X)) + MathHelper.ToRadians(90f));
                            result.Use = true;
                        }
                    }
                    else if (this.ship.GetWeapons() != null && this.ship.GetWeapons().SelectedWeapon != null)
                    {
                        if (this.ship.GetRopeGun().GetMagnet() == null || this.ship.GetRopeGun().GetMagnet().GetAttached() == null || !(this.ship.GetRopeGun().GetMagnet().GetAttached() is CTFFlag))
                        {
                            // The engagement test used in every mode: an opponent within 500
                            // units, not dying, and with tractorTimer not positive.
                            if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                            {
                                this.combatState = AiState.RecalculatingInterval_Fight;
                            }
                            else
                            {
                                this.combatState = AiState.NotRecalculating;
                            }
                        }
                    }
                    break;
                }
            case MapTypes.FETCH:
                {
                    // Set up once per plan: re-seed currentPoint from the ship, take objective 6
                    // for TeamIndex 1 or 7 otherwise, and hand movement to
                    // RecalculationRandomizer, which steers along AI points rather than the
                    // pathfinder.
                    if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                    {
                        this.stateTimer = 0f;
                        this.currentPoint = session.GetMatch().map.AIPointsHolder.getClosestAIPoint(this.ship.Position);
                        if (this.ship.GameContext.TeamIndex == 1)
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(6);
                        }
                        else
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(7);
                        }
                        this.PlanRoute(session);
                        this.state = AiState.RecalculationRandomizer;
                    }
                    // The team argument is 0 here, whereas CTF passes the enemy team index.
                    WorldMapObject fetchObject = (FetchObj)this.FindNearestNamedPowerUp(session, StringDecoder.GetString(279172263), 0);
                    if (fetchObject != null && Vector2.Distance(this.ship.Position, fetchObject.Position) < 300f)
                    {
                        // Unlike CTF, the object counts as taken when any ship's magnet holds it,
                        // not only a teammate's.
                        if ((this.ship.GetRopeGun().GetMagnet() == null || !(this.ship.GetRopeGun().GetMagnet().GetAttached() is FetchObj)) && (fetchObject.GetOwner() == null || fetchObject.GetOwner().GetRopeGun().GetMagnet() == null || fetchObject.GetOwner().GetRopeGun().GetMagnet().GetAttached() != fetchObject) && !this.ship.GetRopeGun().IsHeld())
                        {
                            Vector2 shipPosition = this.ship.Position;
                            Vector2 objectPosition = fetchObject.Position;
                            this.ship.SetObjectiveAngle((float)Math.Atan2((double)(objectPosition.Y - shipPosition.Y), (double)(objectPosition.X - shipPosition.X)) + MathHelper.ToRadians(90f));
                            result.Use = true;
                        }
                    }
                    else if (this.ship.GetRopeGun().GetMagnet() == null || !(this.ship.GetRopeGun().GetMagnet().GetAttached() is FetchObj))
                    {
                        if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                        {
                            this.combatState = AiState.RecalculatingInterval_Fight;
                        }
                        else
                        {
                            this.combatState = AiState.NotRecalculating;
                        }
                    }
                    break;
                }
            case MapTypes.CLAIM:
            case MapTypes.RECLAIM:
                {
                    // Tower choice runs only when idle. Over ObjectiveObjects[0] it tracks three
                    // picks: the nearest eligible tower, the nearest eligible tower no other
                    // active player has picked, and, in RECLAIM, the nearest unowned tower no one
                    // has picked.
                    if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                    {
                        int nearestIndex = -1;
                        float nearestDistance = 3.40282347E+38f;
                        int freeIndex = -1;
                        float freeDistance = 3.40282347E+38f;
                        int unclaimedIndex = -1;
                        float unclaimedDistance = 3.40282347E+38f;
                        for (int towerIndex = 0; towerIndex < session.ObjectiveObjects[0].Length; towerIndex++)
                        {
                            // Eligible means no owner or, in RECLAIM only, an owner on another
                            // team in a team match or in another squad otherwise.
                            if (((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][towerIndex].Powerup).GetOwner() == null || (session.GetMatch().map.MapType == MapTypes.RECLAIM && ((session.IsTeamMatch() && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][towerIndex].Powerup).GetOwner().GameContext.TeamNr != this.ship.GameContext.TeamNr) || (!session.IsTeamMatch() && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][towerIndex].Powerup).GetOwner().SquadId != this.ship.SquadId))))
                            {
                                float distance = Vector2.Distance(session.ObjectiveObjects[0][towerIndex].MapPosition, this.ship.Position);
                                if (distance < nearestDistance)
                                {
                                    nearestDistance = distance;
                                    nearestIndex = towerIndex;
                                }
                                // The scan over players runs only when this tower could improve
                                // the free or unclaimed pick, so most towers cost just one
                                // distance check.
                                if (distance < freeDistance || (session.GetMatch().map.MapType == MapTypes.RECLAIM && distance < unclaimedDistance && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][towerIndex].Powerup).GetOwner() == null))
                                {
                                    bool claimed = false;
                                    for (int playerIndex = 0; playerIndex < session.GetMatch().players.Length; playerIndex++)
                                    {
                                        // A tower counts as picked when another active player's
                                        // controller has it as targetIndex. This ship's own
                                        // earlier pick is skipped by the Character() check.
                                        if (session.GetMatch().players[playerIndex] != null && session.GetMatch().players[playerIndex].IsActive && session.GetMatch().players[playerIndex].Character() != this.ship && session.GetMatch().players[playerIndex].Controller.targetIndex == towerIndex)
                                        {
                                            claimed = true;
                                            break;
                                        }
                                    }
                                    if (!claimed)
                                    {
                                        if (distance < freeDistance)
                                        {
                                            freeDistance = distance;
                                            freeIndex = towerIndex;
                                        }
                                        if (session.GetMatch().map.MapType == MapTypes.RECLAIM && distance < unclaimedDistance && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][towerIndex].Powerup).GetOwner() == null)
                                        {
                                            unclaimedDistance = distance;
                                            unclaimedIndex = towerIndex;
                                        }
                                    }
                                }
                            }
                        }
                        // Priority is unclaimed, then free, then nearest even if taken. Example in
                        // RECLAIM: tower 0 owned by the enemy at 100 units, tower 1 unowned at
                        // 300, nobody targeting either, gives nearest 0, free 0 and unclaimed 1,
                        // so tower 1 wins. With no eligible tower, state stays NotRecalculating
                        // and the bot does not move.
                        if (nearestIndex >= 0)
                        {
                            if (unclaimedIndex != -1)
                            {
                                nearestIndex = unclaimedIndex;
                            }
                            else
                            {
                                if (freeIndex != -1)
                                {
                                    nearestIndex = freeIndex;
                                }
                            }
                            // Synthetic goal whose Objective is 100 plus the index;
                            // DestroyTowerBlocks subtracts 100 to find the tower again.
                            this.goalPoint = new AIPoint();
                            this.goalPoint.Objective = 100 + nearestIndex;
                            this.goalPoint.MapPosition = session.ObjectiveObjects[0][nearestIndex].MapPosition;
                            // Published so that other controllers' claim scans skip this tower.
                            this.targetIndex = nearestIndex;
                            this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            this.state = AiState.DestroyTowerBlocks;
                        }
                    }
                    if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                    {
                        this.combatState = AiState.RecalculatingInterval_Fight;
                    }
                    else
                    {
                        this.combatState = AiState.NotRecalculating;
                    }
                    break;
                }
            case MapTypes.RACE:
            case MapTypes.LAPRACE:
                {
                    // Plans once from the nearest AI point toward objective 2. In LAPRACE,
                    // FollowAIPoints later switches to objective 10 and back to NotRecalculating,
                    // which brings the bot here again.
                    if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                    {
                        this.stateTimer = 0f;
                        this.currentPoint = session.GetMatch().map.AIPointsHolder.getClosestAIPoint(this.ship.Position);
                        this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(2);
                        this.PlanRoute(session);
                        this.state = AiState.FollowAIPoints;
                    }
                    if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                    {
                        this.combatState = AiState.RecalculatingInterval_Fight;
                    }
                    else
                    {
                        this.combatState = AiState.NotRecalculating;
                    }
                    break;
                }
            case MapTypes.CHECKPOINTFREE:
                // Retargets when the pool has a selection that differs from targetIndex, or when
                // idle; the goal cell comes from the selected entry's Position.
                if (session.GetMatch().effectPool.selectedIndex >= 0 && (this.targetIndex != session.GetMatch().effectPool.selectedIndex || this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament))
                {
                    this.stateTimer = 0f;
                    this.targetIndex = session.GetMatch().effectPool.selectedIndex;
                    this.pathfinder.SetGoal(new Point(Convert.ToInt32((session.GetMatch().effectPool[session.GetMatch().effectPool.selectedIndex].Position.X - 32f) / 64f), Convert.ToInt32((session.GetMatch().effectPool[session.GetMatch().effectPool.selectedIndex].Position.Y - 32f) / 64f)));
                    this.state = AiState.LeadSheep;
                }
                else if (this.targetIndex >= 0 && this.pathfinder.planState != Pathfinder.PathStatus.Searching && this.state == AiState.LeadSheep)
                {
                    if (this.stateTimer > 1.3f)
                    {
                        this.pathfinder.Reset(false);
                    }
                }
                else
                {
                    this.stateTimer = 0f;
                }
                if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                {
                    this.combatState = AiState.RecalculatingInterval_Fight;
                }
                else
                {
                    this.combatState = AiState.NotRecalculating;
                }
                break;
            case MapTypes.DM:
                {
                    this.weaponSwitchTimer -= elapsed;
                    if (this.weaponSwitchTimer < 0f)
                    {
                        this.weaponSwitchTimer = 1f;
                        // Only when IsLinked() is false, there is more than one weapon, GetHealth() exceeds 5,
                        // and a weapon is selected.
                        if (!this.ship.IsLinked() && this.ship.GetWeapons().Count > 1 && this.ship.GetHealth() > 5f && this.ship.GetWeapons().SelectedWeapon != null)
                        {
                            // The starting bar is the current weapon's GetAmmo() if GetHealth() exceeds it, else
                            // 0. The loop switches to the first usable weapon that GetHealth() can afford
                            // and whose GetAmmo() beats the bar, then stops. This is a first fit, not
                            // the maximum.
                            float bestCost = (this.ship.GetHealth() > this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.GetAmmo()) ? this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.GetAmmo() : 0f;
                            foreach (ConnectedWeapons weapon in this.ship.GetWeapons())
                            {
                                if (weapon.PrimaryWeapon.IsArmed())
                                {
                                    if ((float)weapon.PrimaryWeapon.GetAmmo() < this.ship.GetHealth())
                                    {
                                        if ((float)weapon.PrimaryWeapon.GetAmmo() > bestCost)
                                        {
                                            this.ship.GetWeapons().Select(weapon);
                                            bestCost = (float)weapon.PrimaryWeapon.GetAmmo();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // With an armed weapon selected, the bot fights when close. When idle it plans
                    // ChaseEnemy if shield is above 50 and an opponent exists, otherwise Wander to
                    // a random AI point.
                    if (this.ship.GetWeapons() != null && this.ship.GetWeapons().SelectedWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.IsArmed())
                    {
                        if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                        {
                            this.combatState = AiState.RecalculatingInterval_Fight;
                        }
                        else
                        {
                            this.combatState = AiState.NotRecalculating;
                        }
                        if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                        {
                            this.stateTimer = 0f;
                            // It chases only when GetShield() is above 50. ChaseEnemy drops out when GetShield()
                            // falls below 40 and the opponent's is higher, so the two thresholds
                            // leave a 10-point band.
                            if (this.ship.GetShield() > 50f && this.opponent != null)
                            {
                                this.state = AiState.ChaseEnemy;
                            }
                            else
                            {
                                this.goalPoint = session.GetMatch().map.AIPointsHolder.getRandomAIPoint();
                                this.state = AiState.Wander;
                                this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            }
                        }
                    }
                    else
                    {
                        // Nothing armed: step through the weapons at most Count times with
                        // SelectNext, stopping on the first that is armed and either costs less
                        // than GetHealth() or has weapon id 19.
                        if (this.ship.GetWeapons() != null)
                        {
                            for (int weaponIndex = 0; weaponIndex < this.ship.GetWeapons().Count; weaponIndex++)
                            {
                                if (this.ship.GetWeapons() != null && this.ship.GetWeapons().SelectedWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon != null && (this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.GetAmmo() < this.ship.GetHealth() || this.ship.GetWeapons().SelectedWeapon.GetWeaponId() == 19) && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.IsArmed())
                                {
                                    break;
                                }
                                this.ship.GetWeapons().SelectNext();
                            }
                        }
                        // A usable weapon was found: same combat test as above, but the plan here
                        // is always Wander, never ChaseEnemy.
                        if (this.ship.GetWeapons() != null && this.ship.GetWeapons().SelectedWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.IsArmed())
                        {
                            if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                            {
                                this.combatState = AiState.RecalculatingInterval_Fight;
                            }
                            else
                            {
                                this.combatState = AiState.NotRecalculating;
                            }
                            if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                            {
                                this.stateTimer = 0f;
                                this.goalPoint = session.GetMatch().map.AIPointsHolder.getRandomAIPoint();
                                this.state = AiState.Wander;
                                this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            }
                        }
                        else if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                        {
                            this.stateTimer = 0f;
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(8);
                            this.state = AiState.PickupWaffe;
                            this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                        }
                    }
                    break;
                }
            case MapTypes.FB:
                // FB movement is worked out entirely in ManOverboard, without the pathfinder or AI
                // points.
                if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                {
                    this.stateTimer = 0f;
                    this.state = AiState.ManOverboard;
                }
                if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                {
                    this.combatState = AiState.RecalculatingInterval_Fight;
                }
                else
                {
                    this.combatState = AiState.NotRecalculating;
                }
                break;
            case MapTypes.CHASE:
                // CHASE starts in ChaseObject; from then on ChaseObject and Overtake switch
                // between each other depending on chaseTarget.
                if (this.state == AiState.NotRecalculating || this.state == AiState.ControlTournament)
                {
                    this.stateTimer = 0f;
                    this.state = AiState.ChaseObject;
                }
                if (this.opponent != null && Vector2.Distance(this.ship.Position, this.opponent.Character().Position) < 500f && !this.opponent.Character().IsDying && this.opponent.Character().tractorTimer <= 0f)
                {
                    this.combatState = AiState.RecalculatingInterval_Fight;
                }
                else
                {
                    this.combatState = AiState.NotRecalculating;
                }
                break;
        }
        switch (this.state)
        {
            case AiState.FollowAIPoints:
                // Only LAPRACE acts on arrival. At objective 2 the goal becomes objective 10, with
                // nextPoint and routePoint pointing straight at it. At objective 10 the state
                // returns to NotRecalculating, so the RACE block re-plans toward objective 2 on
                // the next frame and the laps repeat.
                if (reachedGoal)
                {
                    if (session.GetMatch().map.MapType == MapTypes.LAPRACE)
                    {
                        if (this.currentPoint.Objective == 2)
                        {
                            this.boostTime = 1f;
                            this.stateTimer = 0f;
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(10);
                            this.nextPoint = this.goalPoint;
                            this.routePoint = this.goalPoint;
                        }
                        if (this.currentPoint.Objective == 10)
                        {
                            this.state = AiState.NotRecalculating;
                        }
                    }
                }
                else if (this.stateTimer > AiController.stuckTimeout)
                {
                    this.boostTime = 1f;
                    this.stateTimer = 0f;
                    if (this.currentPoint == this.nextPoint)
                    {
                        this.currentPoint = null;
                        this.nextPoint = null;
                    }
                    else
                    {
                        AIPoint previousPoint = this.currentPoint;
                        this.nextPoint = previousPoint;
                        this.currentPoint = previousPoint;
                    }
                }
                else
                {
                    if (this.nextPoint != null)
                    {
                        // Every steering vector in this method keeps the X offset and negates the
                        // Y offset. Example: ship at (0,0), point at (100,50) gives (100,−50),
                        // normalized to about (0.894,−0.447).
                        Vector2 direction = new Vector2(this.nextPoint.MapPosition.X - this.ship.Position.X, this.ship.Position.Y - this.nextPoint.MapPosition.Y);
                        direction.Normalize();
                        result.Move = direction;
                        // Sprint spends the 1 s budget only while the bot is leaving a Small
                        // point.
                        if (this.currentPoint != null && this.currentPoint.Small && this.boostTime > 0f)
                        {
                            result.Sprint = true;
                            this.boostTime -= elapsed;
                        }
                    }
                }
                break;
            case AiState.ControlTournament:
                // Not normalized: the offset to controlPoint with its components swapped and signs
                // changed, so its length grows with distance. Only the combat fallback enters this
                // state in this code.
                result.Move = new Vector2(this.ship.Position.Y - this.controlPoint.Y, this.controlPoint.X - this.ship.Position.X);
                break;
            // These states share one body. State-specific goal updates come first. A common
            // pathfinder step follows that ticks the planner, follows its waypoints and returns to
            // NotRecalculating on final arrival; DestroyTowerBlocks instead stays put.
            case AiState.CheckObjectives:
            case AiState.PickupWaffe:
            case AiState.ChaseObject:
            case AiState.ReadyToFire:
            case AiState.LeadSheep:
            case AiState.Wander:
            case AiState.ChaseEnemy:
            case AiState.DestroyTowerBlocks:
                // ReadyToFire is only set while dying. On the first frame the ship is not dying,
                // the bot does not move, and the map-type block re-plans on the next frame.
                if (this.state == AiState.ReadyToFire)
                {
                    if (!this.ship.IsDying)
                    {
                        this.state = AiState.NotRecalculating;
                        this.controlPoint = Vector2.Zero;
                        break;
                    }
                    // FETCH while dying moves by AI points toward objective 9, not by the
                    // pathfinder, and always breaks before the common pathfinder step.
                    if (session.GetMatch().map.MapType == MapTypes.FETCH)
                    {
                        // Stuck: swapping current and next sends the bot back toward the point it
                        // last reached.
                        if (this.stateTimer > AiController.stuckTimeout)
                        {
                            this.stateTimer = 0f;
                            AIPoint swapPoint = this.currentPoint;
                            this.currentPoint = this.nextPoint;
                            this.nextPoint = swapPoint;
                        }
                        else
                        {
                            // At an objective-9 point the bot steers straight to the nearest
                            // energy base if it is within 350 units; otherwise it re-plans from
                            // the nearest AI point.
                            if (this.currentPoint.Objective == 9)
                            {
                                EnergyBaseObject energyBase = this.FindNearestEnergyBase(session);
                                if (energyBase != null && Vector2.Distance(this.ship.Position, energyBase.MapPosition) < 350f)
                                {
                                    Vector2 baseDirection = new Vector2(energyBase.MapPosition.X - this.ship.Position.X, this.ship.Position.Y - energyBase.MapPosition.Y);
                                    baseDirection.Normalize();
                                    result.Move = baseDirection;
                                }
                                else
                                {
                                    this.stateTimer = 0f;
                                    this.currentPoint = session.GetMatch().map.AIPointsHolder.getClosestAIPoint(this.ship.Position);
                                    this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(9);
                                    this.PlanRoute(session);
                                }
                            }
                            else if (this.nextPoint != null && this.goalPoint != null && this.goalPoint.Objective == 9)
                            {
                                Vector2 pointDirection = new Vector2(this.nextPoint.MapPosition.X - this.ship.Position.X, this.ship.Position.Y - this.nextPoint.MapPosition.Y);
                                pointDirection.Normalize();
                                result.Move = pointDirection;
                            }
                            else
                            {
                                this.stateTimer = 0f;
                                this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(9);
                                this.PlanRoute(session);
                            }
                        }
                        break;
                    }
                    // In other modes, when the bot is not yet aimed at an energy base, or the
                    // planner has no goal and no queued waypoints, every energy base is queued
                    // nearest first. After the loop goalPoint holds the last, farthest base, and
                    // the first Dequeue gives the nearest cell as the goal.
                    if (this.goalPoint == null || this.goalPoint.Objective != 9 || (this.pathfinder.GetGoal() == Point.Zero && this.pathfinder.waypoints.Count == 0))
                    {
                        if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                        {
                            this.pathfinder.waypoints.Clear();
                            List<Vector2> basePositions = this.SortEnergyBasesByDistance(session);
                            for (int baseIndex = 0; baseIndex < basePositions.Count; baseIndex++)
                            {
                                Vector2 basePosition = basePositions[baseIndex];
                                this.goalPoint = new AIPoint();
                                this.goalPoint.Objective = 9;
                                this.goalPoint.MapPosition = basePosition;
                                this.pathfinder.waypoints.Enqueue(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            }
                            this.pathfinder.Reset(true);
                            this.pathfinder.SetGoal(this.pathfinder.waypoints.Dequeue());
                        }
                    }
                    // Within 150 units of goalPoint the bot steers straight at it and skips the
                    // pathfinder step.
                    if (this.goalPoint != null && this.goalPoint.Objective == 9 && Vector2.Distance(this.ship.Position, this.goalPoint.MapPosition) < 150f)
                    {
                        Vector2 goalDirection = new Vector2(this.goalPoint.MapPosition.X - this.ship.Position.X, this.ship.Position.Y - this.goalPoint.MapPosition.Y);
                        goalDirection.Normalize();
                        result.Move = goalDirection;
                        break;
                    }
                }
                // CTF plan, updated every frame. A carrier heads for objective 4 on TeamIndex 1
                // and 5 on TeamIndex 2, and the pathfinder goal is only set when the planner is
                // not searching.
                if (this.state == AiState.CheckObjectives)
                {
                    if (this.ship.GetRopeGun().GetMagnet() != null && this.ship.GetRopeGun().GetMagnet().GetAttached() != null && this.ship.GetRopeGun().GetMagnet().GetAttached() is CTFFlag)
                    {
                        if (this.goalPoint == null || (this.goalPoint != null && ((this.goalPoint.Objective != 4 && this.ship.GameContext.TeamIndex == 1) || (this.goalPoint.Objective != 5 && this.ship.GameContext.TeamIndex == 2))))
                        {
                            this.stateTimer = 0f;
                            result.Aim = Vector2.Zero;
                            if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                            {
                                if (this.ship.GameContext.TeamIndex == 1)
                                {
                                    this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(4);
                                }
                                else
                                {
                                    this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(5);
                                }
                                this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            }
                        }
                        else if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                        {
                            this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                        }
                    }
                    else
                    {
                        // Only the first teammate found is used, and only in a team match; with
                        // more teammates the others are not considered.
                        PlayerProfile teammate = null;
                        for (int playerIndex = 0; playerIndex < session.GetMatch().players.Length; playerIndex++)
                        {
                            PlayerProfile candidate = session.GetMatch().players[playerIndex];
                            if (candidate != null && candidate.Character() != this.ship && session.IsTeamMatch() && candidate.Character().GameContext.TeamNr == this.ship.GameContext.TeamNr)
                            {
                                teammate = candidate;
                                break;
                            }
                        }
                        // Flag hunting is split between two bots. If the teammate is active, not
                        // carrying a flag and not already marked with a routePoint Objective of
                        // 100, this bot marks itself with such an AIPoint and paths to the enemy
                        // flag's current position. The teammate then sees the mark and takes the
                        // other branch.
                        if (teammate != null && teammate.IsActive && (teammate.Character().GetRopeGun().GetMagnet() == null || teammate.Character().GetRopeGun().GetMagnet().GetAttached() == null || !(teammate.Character().GetRopeGun().GetMagnet().GetAttached() is CTFFlag)) && (teammate.Controller.routePoint == null || teammate.Controller.routePoint.Objective != 100))
                        {
                            this.stateTimer = 0f;
                            if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                            {
                                if (this.routePoint == null || this.routePoint.Objective != 100)
                                {
                                    this.routePoint = new AIPoint();
                                    this.routePoint.Objective = 100;
                                    this.goalPoint = this.routePoint;
                                }
                                // ObjectiveObjects is indexed by team index minus 1, and slot [0]
                                // of the next team's row is cast to CTFFlag.
                                CTFFlag opposingFlag = (CTFFlag)session.ObjectiveObjects[session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1][0].Powerup;
                                this.pathfinder.SetGoal(new Point(Convert.ToInt32((opposingFlag.Position.X - 32f) / 64f), Convert.ToInt32((opposingFlag.Position.Y - 32f) / 64f)));
                            }
                        }
                        else
                        {
                            // Otherwise the bot heads to objective 5 on TeamIndex 1 and 4 on
                            // TeamIndex 2, the reverse of the carrier's choice.
                            if (this.goalPoint == null || (this.goalPoint != null && ((this.goalPoint.Objective != 5 && this.ship.GameContext.TeamIndex == 1) || (this.goalPoint.Objective != 4 && this.ship.GameContext.TeamIndex == 2))))
                            {
                                this.stateTimer = 0f;
                                if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                                {
                                    if (this.ship.GameContext.TeamIndex == 2)
                                    {
                                        this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(4);
                                    }
                                    else
                                    {
                                        this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(5);
                                    }
                                    this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                                }
                            }
                            else if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                            {
                                this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            }
                        }
                    }
                }
                // The bot steers straight at the object when within 150 units, else paths to its
                // cell. When the object's chaseTarget is this ship it switches to Overtake and
                // skips the pathfinder step.
                if (this.state == AiState.ChaseObject)
                {
                    if (((ChaseObj)session.ObjectiveObjects[0][0].Powerup).chaseTarget != this.ship)
                    {
                        if (Vector2.Distance(this.ship.Position, ((ChaseObj)session.ObjectiveObjects[0][0].Powerup).Position) < 150f)
                        {
                            Vector2 chaseDirection = new Vector2(((ChaseObj)session.ObjectiveObjects[0][0].Powerup).Position.X - this.ship.Position.X, this.ship.Position.Y - ((ChaseObj)session.ObjectiveObjects[0][0].Powerup).Position.Y);
                            chaseDirection.Normalize();
                            result.Move = chaseDirection;
                            break;
                        }
                        if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                        {
                            this.pathfinder.SetGoal(new Point((int)((((ChaseObj)session.ObjectiveObjects[0][0].Powerup).Position.X - 32f) / 64f), (int)((((ChaseObj)session.ObjectiveObjects[0][0].Powerup).Position.Y - 32f) / 64f)));
                        }
                    }
                    else
                    {
                        this.state = AiState.Overtake;
                        break;
                    }
                }
                // The tower is dropped when the goal is missing, is not a tower goal (below 100),
                // is a CLAIM tower owned by anyone, or is a RECLAIM tower owned by this ship's
                // team or squad. The CLAIM/RECLAIM block then picks again on the next frame.
                if (this.state == AiState.DestroyTowerBlocks)
                {
                    if (this.goalPoint == null || this.goalPoint.Objective < 100 || (this.goalPoint.Objective >= 100 && ((session.GetMatch().map.MapType == MapTypes.CLAIM && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][this.goalPoint.Objective - 100].Powerup).GetOwner() != null) || (session.GetMatch().map.MapType == MapTypes.RECLAIM && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][this.goalPoint.Objective - 100].Powerup).GetOwner() != null && ((session.IsTeamMatch() && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][this.goalPoint.Objective - 100].Powerup).GetOwner().GameContext.TeamNr == this.ship.GameContext.TeamNr) || (!session.IsTeamMatch() && ((WorldMapObject)(PurifyObject)session.ObjectiveObjects[0][this.goalPoint.Objective - 100].Powerup).GetOwner().SquadId == this.ship.SquadId))))))
                    {
                        this.state = AiState.NotRecalculating;
                    }
                }
                if (this.state == AiState.ChaseEnemy)
                {
                    // Give up the chase when the opponent is dying, or when GetShield() is below 40 and
                    // the opponent's GetShield() is higher.
                    if (this.opponent.Character().IsDying || (this.ship.GetShield() < 40f && this.opponent.Character().GetShield() > this.ship.GetShield()))
                    {
                        this.state = AiState.NotRecalculating;
                        break;
                    }
                    // The path goal follows the opponent's current cell whenever the planner is
                    // not searching.
                    if (this.pathfinder.planState != Pathfinder.PathStatus.Searching)
                    {
                        this.pathfinder.SetGoal(new Point((int)((this.opponent.Character().Position.X - 32f) / 64f), (int)((this.opponent.Character().Position.Y - 32f) / 64f)));
                    }
                }
                // The planner gets a second Tick with 0 elapsed when no plan is found yet and the
                // bot is dying in DM, is slower than 20, or has no found path. Passing 0 keeps
                // time from being counted twice, and a true return from Tick stops early.
                int tickCount = 1;
                if (this.pathfinder.planState != Pathfinder.PathStatus.Found)
                {
                    if (this.state == AiState.ReadyToFire && AbroniumData.Map.currentGameMode == MapTypes.DM)
                    {
                        tickCount = 2;
                    }
                    else
                    {
                        if (this.ship.Velocity.Length() < 20f)
                        {
                            tickCount = 2;
                        }
                        else
                        {
                            if (this.pathfinder.pathState != Pathfinder.PathStatus.Found)
                            {
                                tickCount = 2;
                            }
                        }
                    }
                }
                float tickTime = elapsed;
                for (int tick = 0; tick < tickCount; tick++)
                {
                    if (this.pathfinder.Tick(tickTime))
                    {
                        break;
                    }
                    tickTime = 0f;
                }
                // The front of the waypoint queue is the target, and an entry already reached is
                // popped.
                if (this.pathfinder.pathState == Pathfinder.PathStatus.Found)
                {
                    if (this.pathfinder.waypointPositions.Count >= 1)
                    {
                        this.pathfinder.target = this.pathfinder.waypointPositions.Peek();
                    }
                    if (this.pathfinder.HasArrived() && this.pathfinder.waypointPositions.Count >= 1)
                    {
                        this.pathfinder.waypointPositions.Dequeue();
                    }
                    if (!this.pathfinder.HasArrived())
                    {
                        Vector2 targetDirection = new Vector2(this.pathfinder.target.X - this.ship.Position.X, this.ship.Position.Y - this.pathfinder.target.Y);
                        targetDirection.Normalize();
                        result.Move = targetDirection;
                        // No arrival for more than 4 s, with stateTimer cleared on each arrival,
                        // so the planner is reset.
                        if (this.stateTimer > 4f)
                        {
                            this.stateTimer = 0f;
                            this.pathfinder.Reset(true);
                        }
                    }
                    else
                    {
                        // Arrived with an empty queue. A dying bot (FETCH excluded) goes on to the
                        // nearest energy base, DestroyTowerBlocks stays at the tower, and other
                        // states return to NotRecalculating so the map-type block re-plans.
                        this.stateTimer = 0f;
                        if (this.pathfinder.waypointPositions.Count == 0)
                        {
                            if (this.state == AiState.ReadyToFire && this.ship.IsDying)
                            {
                                Vector2 nearestBasePosition = this.FindNearestEnergyBase(session).MapPosition;
                                this.goalPoint = new AIPoint();
                                this.goalPoint.Objective = 9;
                                this.goalPoint.MapPosition = nearestBasePosition;
                                this.pathfinder.Reset(true);
                                this.pathfinder.SetGoal(new Point(Convert.ToInt32((this.goalPoint.MapPosition.X - 32f) / 64f), Convert.ToInt32((this.goalPoint.MapPosition.Y - 32f) / 64f)));
                            }
                            else if (this.state != AiState.DestroyTowerBlocks)
                            {
                                this.state = AiState.NotRecalculating;
                            }
                        }
                    }
                }
                break;
            // ObjectiveObjects[1][0] is the object in play, and ObjectiveObjects[0][team index −
            // 1] holds one object per team, the enemy's being the next team's. When the object
            // exists and is initialized, the bot either goes around it or drives straight at it.
            case AiState.ManOverboard:
                if (session.ObjectiveObjects[1][0].Powerup != null && ((PhysicsItem)session.ObjectiveObjects[1][0].Powerup).IsInitialized)
                {
                    // True when the ship lies strictly between the object and the enemy team's
                    // object, on X or on Y; the ship is then on the wrong side and must go around.
                    if ((((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X > this.ship.Position.X && ((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.X < this.ship.Position.X) || (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y > this.ship.Position.Y && ((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.Y < this.ship.Position.Y) || (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X < this.ship.Position.X && ((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.X > this.ship.Position.X) || (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y < this.ship.Position.Y && ((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.Y > this.ship.Position.Y))
                    {
                        // The enemy's object lies more than 100 to the right of this team's, so
                        // the bot goes left past the object. While more than 50 to its right, X is
                        // −1, and within 40 of its Y the bot also steps vertically away from it.
                        // Once past, it lines up with the object's Y to within 30.
                        if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.X - 100f > ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.X)
                        {
                            Vector2 approachLeft = new Vector2(0f, 0f);
                            if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X + 50f < this.ship.Position.X)
                            {
                                approachLeft.X = -1f;
                                if ((float)Math.Abs(((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - this.ship.Position.Y) < 40f)
                                {
                                    if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - this.ship.Position.Y < 0f)
                                    {
                                        approachLeft.Y = -1f;
                                    }
                                    else
                                    {
                                        approachLeft.Y = 1f;
                                    }
                                }
                            }
                            else
                            {
                                if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y + 30f < this.ship.Position.Y)
                                {
                                    approachLeft.Y = 1f;
                                }
                                else
                                {
                                    if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - 30f > this.ship.Position.Y)
                                    {
                                        approachLeft.Y = -1f;
                                    }
                                }
                            }
                            approachLeft.Normalize();
                            result.Move = approachLeft;
                        }
                        else
                        {
                            // Mirror case: the enemy's object lies more than 100 to the left, so
                            // the bot goes right past the object.
                            if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.X + 100f < ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.X)
                            {
                                Vector2 approachRight = new Vector2(0f, 0f);
                                if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - 50f > this.ship.Position.X)
                                {
                                    approachRight.X = 1f;
                                    if ((float)Math.Abs(((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - this.ship.Position.Y) < 40f)
                                    {
                                        if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - this.ship.Position.Y < 0f)
                                        {
                                            approachRight.Y = -1f;
                                        }
                                        else
                                        {
                                            approachRight.Y = 1f;
                                        }
                                    }
                                }
                                else
                                {
                                    if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y + 30f < this.ship.Position.Y)
                                    {
                                        approachRight.Y = 1f;
                                    }
                                    else
                                    {
                                        if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - 30f > this.ship.Position.Y)
                                        {
                                            approachRight.Y = -1f;
                                        }
                                    }
                                }
                                approachRight.Normalize();
                                result.Move = approachRight;
                            }
                            else
                            {
                                // The enemy's object is more than 100 further along world Y. Since
                                // Move negates Y, Y = 1 moves toward smaller world Y, past the
                                // object, with the same 50, 40 and 30 margins.
                                if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.Y - 100f > ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.Y)
                                {
                                    Vector2 approachUp = new Vector2(0f, 0f);
                                    if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y + 50f < this.ship.Position.Y)
                                    {
                                        approachUp.Y = 1f;
                                        if ((float)Math.Abs(((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - this.ship.Position.X) < 40f)
                                        {
                                            if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - this.ship.Position.X < 0f)
                                            {
                                                approachUp.X = 1f;
                                            }
                                            else
                                            {
                                                approachUp.X = -1f;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X + 30f < this.ship.Position.X)
                                        {
                                            approachUp.X = -1f;
                                        }
                                        else
                                        {
                                            if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - 30f > this.ship.Position.X)
                                            {
                                                approachUp.X = 1f;
                                            }
                                        }
                                    }
                                    approachUp.Normalize();
                                    result.Move = approachUp;
                                }
                                else
                                {
                                    // Mirror case for smaller world Y. If the two team objects lie
                                    // within 100 of each other on both axes, none of the four
                                    // branches applies and Move stays zero.
                                    if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.Y + 100f < ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.Y)
                                    {
                                        Vector2 approachDown = new Vector2(0f, 0f);
                                        if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y - 50f > this.ship.Position.Y)
                                        {
                                            approachDown.Y = -1f;
                                            if ((float)Math.Abs(((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - this.ship.Position.X) < 40f)
                                            {
                                                if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - this.ship.Position.X < 0f)
                                                {
                                                    approachDown.X = 1f;
                                                }
                                                else
                                                {
                                                    approachDown.X = -1f;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X + 30f < this.ship.Position.X)
                                            {
                                                approachDown.X = -1f;
                                            }
                                            else
                                            {
                                                if (((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - 30f > this.ship.Position.X)
                                                {
                                                    approachDown.X = 1f;
                                                }
                                            }
                                        }
                                        approachDown.Normalize();
                                        result.Move = approachDown;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The ship is not between them, so it drives straight at the object.
                        Vector2 ballDirection = new Vector2(((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.X - this.ship.Position.X, this.ship.Position.Y - ((PowerUp)session.ObjectiveObjects[1][0].Powerup).Position.Y);
                        ballDirection.Normalize();
                        result.Move = ballDirection;
                    }
                }
                else
                {
                    // Object absent: the bot waits 100 units on its own side of the object's map
                    // position, along the axis that separates the two team objects.
                    Vector2 waitDirection = Vector2.Zero;
                    if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.X - 100f > ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.X)
                    {
                        waitDirection = new Vector2(session.ObjectiveObjects[1][0].MapPosition.X - 100f - this.ship.Position.X, this.ship.Position.Y - session.ObjectiveObjects[1][0].MapPosition.Y);
                    }
                    else
                    {
                        if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.X + 100f < ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.X)
                        {
                            waitDirection = new Vector2(session.ObjectiveObjects[1][0].MapPosition.X + 100f - this.ship.Position.X, this.ship.Position.Y - session.ObjectiveObjects[1][0].MapPosition.Y);
                        }
                        else
                        {
                            if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.Y - 100f > ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.Y)
                            {
                                waitDirection = new Vector2(session.ObjectiveObjects[1][0].MapPosition.X - this.ship.Position.X, this.ship.Position.Y - (session.ObjectiveObjects[1][0].MapPosition.Y - 100f));
                            }
                            else
                            {
                                if (((PowerUp)session.ObjectiveObjects[0][session.GetMatch().teams.GetNextTeamA(this.ship.GameContext).TeamIndex - 1].Powerup).Position.Y + 100f < ((PowerUp)session.ObjectiveObjects[0][this.ship.GameContext.TeamIndex - 1].Powerup).Position.Y)
                                {
                                    waitDirection = new Vector2(session.ObjectiveObjects[1][0].MapPosition.X - this.ship.Position.X, this.ship.Position.Y - (session.ObjectiveObjects[1][0].MapPosition.Y + 100f));
                                }
                            }
                        }
                    }
                    waitDirection.Normalize();
                    result.Move = waitDirection;
                }
                break;
            case AiState.Overtake:
                // Overtake lasts only while this ship is the chase target.
                if (((ChaseObj)session.ObjectiveObjects[0][0].Powerup).chaseTarget != this.ship)
                {
                    this.state = AiState.ChaseObject;
                }
                else
                {
                    Vector2 primaryThreat = this.opponent.Character().Position;
                    Vector2 secondaryThreat = this.nearestObstacle;
                    // The bot flees from the midpoint of two threats. The opponent is primary
                    // unless the nearest obstacle is closer than it or within 150; then the
                    // obstacle is primary, and the opponent, or the previous obstacle if it is
                    // closer than the opponent and within 150, is secondary.
                    if (this.nearestObstacle != Vector2.Zero && (Vector2.Distance(this.ship.Position, this.nearestObstacle) < Vector2.Distance(this.ship.Position, this.opponent.Character().Position) || Vector2.Distance(this.ship.Position, this.nearestObstacle) < 150f))
                    {
                        primaryThreat = this.nearestObstacle;
                        secondaryThreat = this.opponent.Character().Position;
                        if (this.previousObstacle != Vector2.Zero && Vector2.Distance(this.ship.Position, this.previousObstacle) < Vector2.Distance(this.ship.Position, this.opponent.Character().Position) && Vector2.Distance(this.ship.Position, this.previousObstacle) < 150f)
                        {
                            secondaryThreat = this.previousObstacle;
                        }
                    }
                    else if (this.previousOpponentPosition != Vector2.Zero && Vector2.Distance(this.ship.Position, this.previousOpponentPosition) < Vector2.Distance(this.ship.Position, this.nearestObstacle))
                    {
                        secondaryThreat = this.previousOpponentPosition;
                    }
                    // Example: ship at (0,0), opponent at (100,0), obstacle at (0,100) within 150
                    // gives the centre (50,50), so escape is (−50,50), about (−0.707,0.707), away
                    // from both.
                    Vector2 threatCenter = primaryThreat;
                    if (secondaryThreat.Length() > 0f)
                    {
                        threatCenter = new Vector2((primaryThreat.X + secondaryThreat.X) * 0.5f, (primaryThreat.Y + secondaryThreat.Y) * 0.5f);
                    }
                    Vector2 escapeDirection = new Vector2(this.ship.Position.X - threatCenter.X, threatCenter.Y - this.ship.Position.Y);
                    escapeDirection.Normalize();
                    result.Move = escapeDirection;
                    if (this.ship.BoostTarget > 0f)
                    {
                        result.Sprint = true;
                    }
                }
                break;
            case AiState.RecalculationRandomizer:
                // FETCH route following, with the same steering and sprint budget as
                // FollowAIPoints.
                if (this.nextPoint != null)
                {
                    Vector2 routeDirection = new Vector2(this.nextPoint.MapPosition.X - this.ship.Position.X, this.ship.Position.Y - this.nextPoint.MapPosition.Y);
                    routeDirection.Normalize();
                    result.Move = routeDirection;
                    if (this.currentPoint != null && this.currentPoint.Small && this.boostTime > 0f)
                    {
                        result.Sprint = true;
                        this.boostTime -= elapsed;
                    }
                    PlayerProfile teammate = null;
                    for (int playerIndex = 0; playerIndex < session.GetMatch().players.Length; playerIndex++)
                    {
                        PlayerProfile candidate = session.GetMatch().players[playerIndex];
                        if (candidate != null && candidate.Character() != this.ship && session.IsTeamMatch() && candidate.Character().GameContext.TeamNr == this.ship.GameContext.TeamNr)
                        {
                            teammate = candidate;
                            break;
                        }
                    }
                    // A teammate within 400 units moving the opposite way along the same dominant
                    // axis adds 0.4 sideways, without renormalizing. Example: a route with X > 0
                    // and a teammate with MoveInput.X < 0 turns Move (1,0) into (1,−0.4), while
                    // the teammate gets (−1,0.4), so both shift to the clockwise side of their own
                    // heading and pass.
                    if (teammate != null && Vector2.Distance(teammate.Character().Position, this.ship.Position) < 400f)
                    {
                        bool movingHorizontally = false;
                        if (Math.Abs(routeDirection.X) > Math.Abs(routeDirection.Y))
                        {
                            movingHorizontally = true;
                        }
                        bool teammateHorizontally = false;
                        if (Math.Abs(teammate.Character().MoveInput.X) > Math.Abs(teammate.Character().MoveInput.Y))
                        {
                            teammateHorizontally = true;
                        }
                        if (teammateHorizontally == movingHorizontally)
                        {
                            if (movingHorizontally)
                            {
                                if ((teammate.Character().MoveInput.X < 0f && routeDirection.X > 0f) || (teammate.Character().MoveInput.X > 0f && routeDirection.X < 0f))
                                {
                                    if (routeDirection.X > 0f)
                                    {
                                        result.Move.Y -= 0.4f;
                                    }
                                    else
                                    {
                                        result.Move.Y += 0.4f;
                                    }
                                }
                            }
                            else
                            {
                                if ((teammate.Character().MoveInput.Y < 0f && routeDirection.Y > 0f) || (teammate.Character().MoveInput.Y > 0f && routeDirection.Y < 0f))
                                {
                                    if (routeDirection.Y > 0f)
                                    {
                                        result.Move.X -= 0.4f;
                                    }
                                    else
                                    {
                                        result.Move.X += 0.4f;
                                    }
                                }
                            }
                        }
                    }
                }
                // While carrying, Aim is held down (Y −1) and the goal is objective 11 on
                // TeamIndex 1 or 12 on TeamIndex 2. On the frame the goal changes Aim is zeroed
                // instead, and combat below can still overwrite Aim.
                if (this.ship.GetRopeGun().GetMagnet() != null && this.ship.GetRopeGun().GetMagnet().GetAttached() is FetchObj)
                {
                    result.Aim.Y = -1f;
                    if (this.goalPoint == null || (this.goalPoint != null && ((this.goalPoint.Objective != 11 && this.ship.GameContext.TeamIndex == 1) || (this.goalPoint.Objective != 12 && this.ship.GameContext.TeamIndex == 2))))
                    {
                        this.boostTime = 1f;
                        this.stateTimer = 0f;
                        // Cleared so that the re-seed at the end of this case can run if PlanRoute
                        // leaves nextPoint null.
                        reachedGoal = false;
                        result.Aim = Vector2.Zero;
                        if (this.ship.GameContext.TeamIndex == 1)
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(11);
                        }
                        else
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(12);
                        }
                        this.PlanRoute(session);
                    }
                    else
                    {
                        // The goal is right but no next point is left, as after a stuck fallback
                        // or an arrival, so the route is planned again.
                        if (this.nextPoint == null)
                        {
                            this.boostTime = 1f;
                            this.stateTimer = 0f;
                            this.PlanRoute(session);
                        }
                    }
                }
                else
                {
                    // Not carrying: the goal is objective 6 on TeamIndex 1 and 7 on TeamIndex 2.
                    if (this.goalPoint == null || (this.goalPoint != null && ((this.goalPoint.Objective != 6 && this.ship.GameContext.TeamIndex == 1) || (this.goalPoint.Objective != 7 && this.ship.GameContext.TeamIndex == 2))))
                    {
                        this.boostTime = 1f;
                        this.stateTimer = 0f;
                        if (this.ship.GameContext.TeamIndex == 1)
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(6);
                        }
                        else
                        {
                            this.goalPoint = session.GetMatch().map.AIPointsHolder.getAIPointbyObjective(7);
                        }
                        this.PlanRoute(session);
                    }
                }
                // Stuck for 7 s: nextPoint becomes the previous currentPoint, and currentPoint
                // becomes the unreached next point unless that point was the goal.
                if (this.stateTimer > AiController.stuckTimeout)
                {
                    this.boostTime = 1f;
                    this.stateTimer = 0f;
                    AIPoint previousPoint = this.currentPoint;
                    if (this.nextPoint != this.goalPoint)
                    {
                        this.currentPoint = this.nextPoint;
                    }
                    this.nextPoint = previousPoint;
                }
                // The bot has lost its place in the graph, so it re-seeds from the nearest point
                // and the next PlanRoute starts near the ship.
                if (!reachedGoal && this.nextPoint == null)
                {
                    this.currentPoint = session.GetMatch().map.AIPointsHolder.getClosestAIPoint(this.ship.Position);
                }
                break;
        }
        if (this.combatState == AiState.RecalculatingInterval_Fight)
        {
            // If the selected weapon costs more than GetHealth() allows, cycle through at most Count
            // weapons looking for one that can be afforded. If none fits, give up fighting this
            // frame and circle the nearest highlighted power-up.
            if (this.ship.GetWeapons().SelectedWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.GetAmmo() > this.ship.GetHealth() && this.ship.GetWeapons().SelectedWeapon.GetWeaponId() != 19)
            {
                for (int weaponIndex = 0; weaponIndex < this.ship.GetWeapons().Count; weaponIndex++)
                {
                    if (this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.GetAmmo() <= this.ship.GetHealth())
                    {
                        break;
                    }
                    this.ship.GetWeapons().SelectNext();
                }
                // Still unaffordable after a full cycle. Combat is dropped, and an idle bot is
                // sent to circle a highlighted power-up when there is one.
                if (this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon != null && this.ship.GetWeapons().SelectedWeapon.PrimaryWeapon.GetAmmo() > this.ship.GetHealth())
                {
                    // A power-up is only looked for when the bot is idle; otherwise it keeps its
                    // plan and just stops fighting.
                    PowerUp powerUp = this.state == AiState.NotRecalculating ? this.FindNearestActivePowerUp(session) : null;
                    if (powerUp != null)
                    {
                        this.state = AiState.ControlTournament;
                        this.controlPoint = powerUp.Position;
                    }
                    this.combatState = AiState.NotRecalculating;
                }
            }
            if (this.combatState == AiState.RecalculatingInterval_Fight)
            {
                // Aim is the unit vector toward the opponent, with Y negated as in Move. Example:
                // an offset of (30,40) gives an angle of about 0.927, then (0.6,0.8), then Aim
                // (0.6,−0.8).
                Vector2 opponentPosition = this.opponent.Character().Position;
                float aimAngle = (float)Math.Atan2((double)(opponentPosition.Y - this.ship.Position.Y), (double)(opponentPosition.X - this.ship.Position.X));
                Vector2 aimDirection = new Vector2((float)Math.Cos((double)aimAngle), (float)Math.Sin((double)aimAngle));
                aimDirection = new Vector2(aimDirection.X, -aimDirection.Y);
                result.Aim = aimDirection;
                result.Fire = true;
                // Weapon id 19 also sets Action, and it is exempt from the cost check above.
                if (this.ship.GetWeapons().SelectedWeapon != null && this.ship.GetWeapons().SelectedWeapon.GetWeaponId() == 19)
                {
                    result.Action = true;
                }
            }
        }
        // While IsLinking() is true, movement is zeroed but aim, fire and use still apply.
        if (this.ship.IsLinking())
        {
            result.Move = Vector2.Zero;
        }
        return result;
    }

    /// <summary>
    /// When goalPoint is set, currentPoint must be non-null because its Roads are read. When
    /// goalPoint is null, nothing changes.
    /// </summary>
    private void PlanRoute(GameSession session)
    {
        if (this.goalPoint != null)
        {
            // With a shared road the bot goes straight for the goal; otherwise the navigator
            // returns the point to route through first.
            int commonRoad = AIPoints.FindCommonInt(this.goalPoint.Roads, this.currentPoint.Roads);
            if (commonRoad >= 0)
            {
                this.routePoint = this.goalPoint;
            }
            else
            {
                this.routePoint = session.GetMatch().map.AIPointsHolder.getNavigatorDirection(this.currentPoint, this.goalPoint);
            }
            // The last argument says whether shrinkTimer is positive, and it is passed the same
            // way wherever the next point is computed.
            this.nextPoint = session.GetMatch().map.AIPointsHolder.getNextAIPoint(this.currentPoint, this.routePoint, this.ship.shrinkTimer > 0f);
        }
    }

    /// <summary>
    /// Scans every player slot. In team matches players of the same team are skipped; otherwise
    /// every other player counts. Dying players get 10000 added, so any live one within 10000 wins:
    /// a live player at 800 beats a dying one at 50, which scores 10050. A distance of 0 doubles as
    /// the not-found marker. Returns null when no candidate exists.
    /// </summary>
    private PlayerProfile FindNearestOpponent(GameSession session)
    {
        float nearestDistance = 0f;
        PlayerProfile result = null;
        // Cleared on each search and only set when a better candidate replaces an earlier one.
        this.previousOpponentPosition = Vector2.Zero;
        for (int playerIndex = 0; playerIndex < session.GetMatch().players.Length; playerIndex++)
        {
            PlayerProfile candidate = session.GetMatch().players[playerIndex];
            if (candidate != null)
            {
                if (candidate.Character() != this.ship)
                {
                    if (!session.IsTeamMatch() || candidate.Character().GameContext.TeamNr != this.ship.GameContext.TeamNr)
                    {
                        float distance = Vector2.Distance(this.ship.Position, candidate.Character().Position);
                        if (candidate.Character().IsDying)
                        {
                            distance += 10000f;
                        }
                        if (distance < nearestDistance || nearestDistance == 0f)
                        {
                            if (result != null)
                            {
                                this.previousOpponentPosition = result.Character().Position;
                            }
                            nearestDistance = distance;
                            result = candidate;
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Nearest highlighted map object, or null when none is highlighted; only the combat fallback
    /// calls it.
    /// </summary>
    private PowerUp FindNearestActivePowerUp(GameSession session)
    {
        float nearestDistance = 0f;
        PowerUp result = null;
        for (int objectIndex = 0; objectIndex < session.GetMatch().map.MapObjects.Count; objectIndex++)
        {
            MapObject mapObject = session.GetMatch().map.MapObjects[objectIndex];
            if (mapObject.Powerup != null && ((PhysicsItem)mapObject.Powerup).IsHighlighted())
            {
                float distance = Vector2.Distance(this.ship.Position, ((PhysicsItem)mapObject.Powerup).Position);
                if (distance < nearestDistance || nearestDistance == 0f)
                {
                    nearestDistance = distance;
                    result = (PowerUp)mapObject.Powerup;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Selection-style sort. For each slot it picks the nearest base not yet in the list, so n
    /// bases cost n² distance checks. Contains compares by value, so if two bases share a position,
    /// a later slot finds nothing and adds Vector2.Zero. The result has one entry per base, nearest
    /// first.
    /// </summary>
    private List<Vector2> SortEnergyBasesByDistance(GameSession session)
    {
        List<Vector2> list = new List<Vector2>();
        for (int slot = 0; slot < session.GetMatch().map.EnergyBaseObjects.Count; slot++)
        {
            float nearestDistance = 0f;
            Vector2 item = Vector2.Zero;
            for (int baseIndex = 0; baseIndex < session.GetMatch().map.EnergyBaseObjects.Count; baseIndex++)
            {
                Vector2 mapPosition = session.GetMatch().map.EnergyBaseObjects[baseIndex].MapPosition;
                if (!list.Contains(mapPosition))
                {
                    float distance = Vector2.Distance(this.ship.Position, mapPosition);
                    if (distance < nearestDistance || nearestDistance == 0f)
                    {
                        nearestDistance = distance;
                        item = mapPosition;
                    }
                }
            }
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// Nearest energy base by MapPosition, or null when the map has none.
    /// </summary>
    private EnergyBaseObject FindNearestEnergyBase(GameSession session)
    {
        float nearestDistance = 0f;
        EnergyBaseObject result = null;
        for (int baseIndex = 0; baseIndex < session.GetMatch().map.EnergyBaseObjects.Count; baseIndex++)
        {
            float distance = Vector2.Distance(this.ship.Position, session.GetMatch().map.EnergyBaseObjects[baseIndex].MapPosition);
            if (distance < nearestDistance || nearestDistance == 0f)
            {
                nearestDistance = distance;
                result = session.GetMatch().map.EnergyBaseObjects[baseIndex];
            }
        }
        return result;
    }

    /// <summary>
    /// Exact match on Name and Team. The result is cast to PowerUp here and cast further by the
    /// callers.
    /// </summary>
    private PowerUp FindNearestNamedPowerUp(GameSession session, string name, int team)
    {
        float nearestDistance = 0f;
        PowerUp result = null;
        for (int objectIndex = 0; objectIndex < session.GetMatch().map.MapObjects.Count; objectIndex++)
        {
            MapObject mapObject = session.GetMatch().map.MapObjects[objectIndex];
            if (mapObject.Powerup != null && mapObject.Name == name && mapObject.Team == team)
            {
                float distance = Vector2.Distance(this.ship.Position, ((PowerUp)mapObject.Powerup).Position);
                if (distance < nearestDistance || nearestDistance == 0f)
                {
                    nearestDistance = distance;
                    result = (PowerUp)mapObject.Powerup;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Eight rays from the body position: four along the axes and four diagonals, each reaching 200
    /// on every axis it moves along in physics coordinates, so the diagonals are about 283 long.
    /// Each ray reports its hits to ReportObstacle.
    /// </summary>
    private void ScanObstacles()
    {
        float range = 200f;
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X, this.ship.GetBody().Position.Y - range));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X, this.ship.GetBody().Position.Y + range));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X - range, this.ship.GetBody().Position.Y));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X + range, this.ship.GetBody().Position.Y));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X - range, this.ship.GetBody().Position.Y - range));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X + range, this.ship.GetBody().Position.Y + range));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X + range, this.ship.GetBody().Position.Y - range));
        GameHost.Physics.RayCast(new RayCastCallback(this.ReportObstacle), this.ship.GetBody().Position, new Vector2(this.ship.GetBody().Position.X - range, this.ship.GetBody().Position.Y + range));
    }

    /// <summary>
    /// Farseer ray-cast callback. Returning −1 skips this fixture and the ray continues, while
    /// returning 0 ends the ray at this hit. Only enabled, static, non-sensor fixtures count.
    /// </summary>
    protected float ReportObstacle(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
    {
        if (fixture.Body.BodyType != BodyType.Static)
        {
            return -1f;
        }
        if (fixture.IsSensor)
        {
            return -1f;
        }
        if (!fixture.Body.Enabled)
        {
            return -1f;
        }
        // Hit points are in physics coordinates, and dividing by 0.1 scales them by 10 to match
        // ship.Position: a hit at (12,30) becomes (120,300). The stored obstacle only changes for
        // a closer hit, and Reset clears neither obstacle field.
        if (this.nearestObstacle == Vector2.Zero || Vector2.Distance(this.ship.Position, point / 0.1f) < Vector2.Distance(this.ship.Position, this.nearestObstacle))
        {
            this.previousObstacle = this.nearestObstacle;
            this.nearestObstacle = point / 0.1f;
        }
        return 0f;
    }

    /// <summary>
    /// Adjective followed by creature name, with no separator. Example: draws of 4 and 2 give
    /// "Power" plus "hedgehog", so "Powerhedgehog". Both draws use the shared RandomMath.Random.
    /// </summary>
    public static string GenerateRandomName()
    {
        string text = string.Empty;
        text += (AiController.NameAdjective)RandomMath.Random.Next(23);
        return text + (AiController.MapEntity)RandomMath.Random.Next(28);
    }

    /// <summary>
    /// Returns the controller to idle, so the map-type block re-plans on the next Steer. The
    /// opponent, targetIndex, boostTime, the obstacle fields and every timer except stateTimer keep
    /// their values.
    /// </summary>
    public void Reset()
    {
        this.state = AiState.NotRecalculating;
        this.combatState = AiState.NotRecalculating;
        this.controlPoint = Vector2.Zero;
        this.goalPoint = null;
        this.routePoint = null;
        this.currentPoint = null;
        this.nextPoint = null;
        this.stateTimer = 0f;
        this.pathfinder.Reset(true);
    }
}
