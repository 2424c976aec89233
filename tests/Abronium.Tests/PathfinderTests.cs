/*
 * Drives the tile pathfinder and the bot's steering against small hand-built maps written into the
 * static GameSession.Match. The collection attribute keeps these tests from running in parallel
 * with others in that collection, and Dispose restores the saved map after each test. Search
 * builds a square grid in which a tile value of 1 is a wall, and Ship places the start at (60,
 * 60). Each test then calls Tick until it reports completion, a waypoint appears or a cap is
 * reached.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Abronium;
using AbroniumData;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("GameSession.Match")]
public class PathfinderTests : IDisposable
{
    /// <summary>
    /// Captured once per test, since xUnit builds a new instance of the class for each test.
    /// </summary>
    private readonly Map savedMap = GameSession.Match.map;

    public void Dispose()
    {
        GameSession.Match.map = savedMap;
    }

    private static Pathfinder Search(int size, Point goal, params Point[] walls)
    {
        // AIBlockTiles is indexed [x, y] and sized size by size, and tiles left at zero are open.
        GameSession.Match.map = new Map { AIBlockTiles = new int[size, size], AIBlockMaxOverrideIndex = 3 };
        foreach (Point wall in walls)
            GameSession.Match.map.AIBlockTiles[wall.X, wall.Y] = 1;
        Pathfinder pathfinder = new Pathfinder(Ship());
        pathfinder.SetGoal(goal);
        return pathfinder;
    }

    private static PlayerShip Ship()
    {
        PlayerShip ship = (PlayerShip)RuntimeHelpers.GetUninitializedObject(typeof(PlayerShip));
        // The waypoint centres below show 64-unit tiles, so (60, 60) lies in tile (0, 0).
        ship.Position = new Vector2(60f, 60f);
        return ship;
    }

    [Fact]
    public void OpenGridGivesTheTilePathAndItsCentres()
    {
        Pathfinder pathfinder = Search(5, new Point(2, 2));

        // ticks counts the calls to Tick, including the one that returns true.
        int ticks = 1;
        while (!pathfinder.Tick(0.7f) && ticks < 20)
            ticks++;

        Assert.Equal(5, ticks);
        Assert.Equal(Pathfinder.PathStatus.Found, pathfinder.pathState);
        // Waypoints are tile centres at tile * 64 + 32. The path runs from (0, 0) down column 0 to
        // (0, 2), then across to (2, 2), giving (32, 32) through (160, 160).
        Assert.Equal(new[] { new Vector2(32f, 32f), new Vector2(32f, 96f), new Vector2(32f, 160f), new Vector2(96f, 160f), new Vector2(160f, 160f) }, pathfinder.waypointPositions);
    }

    [Fact]
    public void WalledOffGoalFailsAndHeadsForAnOpenNeighbour()
    {
        Pathfinder pathfinder = Search(3, new Point(2, 0), new Point(1, 0), new Point(1, 1), new Point(1, 2));

        int ticks = 1;
        while (!pathfinder.Tick(0.7f) && pathfinder.waypointPositions.Count == 0 && ticks < 20)
            ticks++;

        // With column 1 walled, the goal (2, 0) is unreachable. The search stops at the fourth
        // tick with one waypoint at the centre of tile (0, 1), next to the start.
        Assert.Equal(4, ticks);
        Assert.Equal(new[] { new Vector2(32f, 96f) }, pathfinder.waypointPositions);
        Assert.Equal(Pathfinder.PathStatus.Idle, pathfinder.planState);
        Assert.Equal(3, pathfinder.searchDepth);
    }

    [Theory]
    [InlineData(MapTypes.DM, 301)]
    [InlineData(MapTypes.CLAIM, 601)]
    public void ShipGivesUpAfterTheExpansionLimitOfTheMode(MapTypes mode, int expected)
    {
        // Both neighbours of the corner goal (29, 29) are walls, so the search runs until the
        // mode's limit: 301 ticks in DM and 601 in CLAIM. currentGameMode is static and is put
        // back to All afterwards.
        Pathfinder pathfinder = Search(30, new Point(29, 29), new Point(28, 29), new Point(29, 28));
        Map.currentGameMode = mode;
        try
        {
            int ticks = 1;
            while (!pathfinder.Tick(0.7f) && pathfinder.waypointPositions.Count == 0 && ticks < 1000)
                ticks++;

            Assert.Equal(expected, ticks);
        }
        finally
        {
            Map.currentGameMode = MapTypes.All;
        }
    }

    [Fact]
    public void ArrivalRadiusGrowsAboveSpeed400()
    {
        PlayerShip ship = Ship();
        // The target is 68 units from the ship. That is outside the arrival radius at rest and
        // inside it at speed 500.
        Pathfinder pathfinder = new Pathfinder(ship) { target = new Vector2(128f, 60f) };

        Assert.False(pathfinder.HasArrived());
        ship.Velocity = new Vector2(500f, 0f);
        Assert.True(pathfinder.HasArrived());
    }

    private static InputState2 SteerOnce(MapTypes mode, Weapon primary, int cost, bool fighting)
    {
        // Builds a bot and a foe 1940 units away on a 4 by 4 map with a single AI point. The bot's
        // ship gets the given primary weapon with its Ammo field set to cost, and the helper
        // returns one 0.1 s steering step.
        GameSession.Match.map = new Map { MapType = mode, AIBlockTiles = new int[4, 4] };
        GameSession.Match.map.AIPointsHolder.Add(new AIPoint { Objective = 8, MapPosition = new Vector2(96f, 96f) });
        PlayerShip ship = Ship();
        PlayerShip foe = Ship();
        foe.Position = new Vector2(2000f, 60f);
        foe.IsInitialized = true;
        PlayerProfile own = (PlayerProfile)RuntimeHelpers.GetUninitializedObject(typeof(PlayerProfile));
        PlayerProfile other = (PlayerProfile)RuntimeHelpers.GetUninitializedObject(typeof(PlayerProfile));
        own.Character(ship);
        other.Character(foe);
        GameSession.Match.players = new[] { own, other };
        ConnectedWeapons weapon = new ConnectedWeapons(null, ship) { PrimaryWeapon = primary };
        if (primary != null)
            typeof(Weapon).GetField("Ammo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(primary, cost);
        typeof(PlayerShip).GetField("weapons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ship, new WeaponSelection(weapon, ship));
        GameSession session = (GameSession)RuntimeHelpers.GetUninitializedObject(typeof(GameSession));
        session.ObjectiveObjects = new[] { new MapObject[0] };
        AiController bot = new AiController(ship);
        FieldInfo combatState = typeof(AiController).GetField("combatState", BindingFlags.Instance | BindingFlags.NonPublic);
        // When fighting, combatState is set from its underlying value 2 through Enum.ToObject on
        // the field's own type.
        if (fighting)
            combatState.SetValue(bot, Enum.ToObject(combatState.FieldType, 2));
        return bot.Steer(session, 0.1f);
    }

    [Fact]
    public void BotStopsFightingWithoutANearOpponentOrAWeaponItCanUse()
    {
        PlayerProfile[] savedPlayers = GameSession.Match.players;
        try
        {
            // No weapon, a weapon with 0 ammo, and a far foe with ammo 10 all leave Fire false.
            // The static players array is restored afterwards.
            Assert.False(SteerOnce(MapTypes.DM, null, 0, false).Fire);
            Assert.False(SteerOnce(MapTypes.CLAIM, (Weapon)RuntimeHelpers.GetUninitializedObject(typeof(CustomWeapon)), 0, true).Fire);
            Assert.False(SteerOnce(MapTypes.CLEAN, (Weapon)RuntimeHelpers.GetUninitializedObject(typeof(CustomWeapon)), 10, true).Fire);
        }
        finally
        {
            GameSession.Match.players = savedPlayers;
        }
    }
}
