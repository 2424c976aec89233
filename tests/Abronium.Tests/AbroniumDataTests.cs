/*
 * Covers the map and team data with small hand-built inputs, and checks each result against values
 * traced by hand. A team list of three and a map list of four are built fresh in each test. Only
 * public members are exercised. The expected lists also fix the order in which lookups and filters
 * return their items.
 */
using System;
using System.Collections.Generic;
using AbroniumData;
using Microsoft.Xna.Framework;
using Xunit;

public class AbroniumDataTests
{
    [Fact]
    public void TeamLookupsFindByNumberAndIndexAndWrapToNext()
    {
        // teams[1] is team number 2. It is made inactive and given TeamIndex 7, so one team covers
        // both the active filter and the index lookup.
        Teams teams = new Teams { new Team(1, Color.Red), new Team(2, Color.Blue), new Team(3, Color.Green) };
        teams[1].Active = false;
        teams[1].TeamIndex = 7;

        // Team numbers are looked up by TeamNr, not by list position, so asking for number 4 gives
        // null. GetTeambyTeamIndexA finds a team by its TeamIndex. GetNextTeamA still returns the
        // inactive team 2 after team 1, and it wraps from the last team back to the first.
        Assert.Equal(new[] { 1, 3 }, teams.GetActiveTeams().ConvertAll(t => t.TeamNr));
        Assert.Same(teams[1], teams.GetTeam(2));
        Assert.Null(teams.GetTeam(4));
        Assert.Same(teams[1], teams.GetTeambyTeamIndexA(7));
        Assert.Same(teams[1], teams.GetNextTeamA(teams.GetTeamA(1)));
        Assert.Same(teams[0], teams.GetNextTeamA(teams[2]));
    }

    [Fact]
    public void MapListFiltersByTypeAndCount()
    {
        MapList list = NewMapList();

        // With true, only maps of the given type come back; a count of 3 cuts the All list after
        // "c". With false, the type is not applied and all four maps return.
        Assert.Equal(new[] { "a", "c" }, list.GetFilteredMapList(true, MapTypes.CTF, 100).ConvertAll(m => m.Name));
        Assert.Equal(new[] { "a", "b", "c" }, list.GetFilteredMapList(true, MapTypes.All, 3).ConvertAll(m => m.Name));
        Assert.Equal(4, list.GetFilteredMapList(false, MapTypes.CTF, 100).Count);
    }

    [Fact]
    public void NextMapStepsToTheNextOfTheTypeAndWraps()
    {
        MapList list = NewMapList();

        // The first step with All lands on "a". Stepping with RACE lands on "b", the only race
        // map. Two CTF steps go to "c" and then wrap to "a".
        list.NextMap(true, MapTypes.All);
        Assert.Equal("a", list.SelectedMap.Name);
        list.NextMap(true, MapTypes.RACE);
        Assert.Equal("b", list.SelectedMap.Name);
        list.NextMap(true, MapTypes.CTF);
        list.NextMap(true, MapTypes.CTF);
        Assert.Equal("a", list.SelectedMap.Name);
    }

    [Fact]
    public void MapObjectRespawnsOnceItsTimerRunsOut()
    {
        // InitMapObjects starts the 5 s timer. 3 s leaves 2 s and no respawn. The next 3 s passes
        // zero, so the slot respawns and the timer reads 0, not -1.
        Map map = new Map();
        MapObject slot = new MapObject { RespawnTime = 5f };
        map.MapObjects.Add(slot);
        map.InitMapObjects(null);

        Assert.False(slot.RespawnNow(3f));
        Assert.Equal(2f, slot.TimerValue());
        Assert.True(slot.RespawnNow(3f));
        Assert.Equal(0f, slot.TimerValue());
    }

    [Fact]
    public void CloneKeepsTheLoadedMapApartFromTheRound()
    {
        Map loaded = new Map();
        loaded.MapObjects.Add(new MapObject { RespawnTime = 5f });
        loaded.ModelObjects.Add(new object());
        loaded.SpawnMapPositions.Add(new SpawnMapPosition());
        loaded.LightSources.Add(new LightSource());

        // Starting the round's timers leaves the loaded map's timer at 0, and clearing the clone's
        // lists leaves one item in each list of the loaded map. So the clone holds its own lists
        // and map objects.
        Map round = (Map)loaded.Clone();
        round.InitMapObjects(null);
        Assert.Equal(0f, loaded.MapObjects[0].TimerValue());

        round.MapObjects.Clear();
        round.ModelObjects.Clear();
        round.SpawnMapPositions.Clear();
        round.LightSources.Clean();
        Assert.Single(loaded.MapObjects);
        Assert.Single(loaded.ModelObjects);
        Assert.Single(loaded.SpawnMapPositions);
        Assert.Single(loaded.LightSources);
    }

    [Fact]
    public void RacePositionsOrderByLapsThenRemaining()
    {
        // The fourth field only tags each entry. Entry 1, with 2 in its first field, leads.
        // Entries 2 and 0 tie there, and entry 2 sorts first.
        List<int[]> positions = new List<int[]> { new[] { 1, 0, 4000, 0 }, new[] { 2, 0, 5000, 1 }, new[] { 1, 3, 3000, 2 } };

        positions.Sort(new Comparison<int[]>(Map.RACEPositionComparer));

        Assert.Equal(new[] { 1, 2, 0 }, positions.ConvertAll(p => p[3]));
    }

    [Fact]
    public void StepDistanceAndOpenTilesFollowTheBlockRules()
    {
        // The grid is 3 by 3. It has value 1 at (1,2) and value 3 at (1,0), and every other tile
        // is 0.
        Map map = new Map { AIBlockTiles = new int[3, 3] };
        map.AIBlockTiles[1, 2] = 1;
        map.AIBlockTiles[1, 0] = 3;

        // StepDistance sums the axis gaps: |4-1| + |5-1| = 3 + 4 = 7.
        Assert.Equal(7, Map.StepDistance(new Point(4, 5), new Point(1, 1)));
        // Around (1,1), the value-1 tile never comes back in these calls. The value-3 tile at
        // (1,0) is left out with 2 and false, but included with 3, or with 0 and true. Off-grid
        // neighbours of the corners (2,0) and (0,2) are dropped. The results keep the order (1,0),
        // (2,1), (0,1).
        Assert.Equal(new[] { new Point(2, 1), new Point(0, 1) }, map.OpenMapTiles(new Point(1, 1), 2, false));
        Assert.Equal(new[] { new Point(1, 0), new Point(2, 1), new Point(0, 1) }, map.OpenMapTiles(new Point(1, 1), 3, false));
        Assert.Equal(new[] { new Point(1, 0), new Point(2, 1), new Point(0, 1) }, map.OpenMapTiles(new Point(1, 1), 0, true));
        Assert.Equal(new[] { new Point(2, 1) }, map.OpenMapTiles(new Point(2, 0), 0, false));
        Assert.Equal(new[] { new Point(0, 1) }, map.OpenMapTiles(new Point(0, 2), 0, false));
    }

    [Fact]
    public void FindCommonIntReturnsTheFirstSharedRoadOrMinusOne()
    {
        // The first list's order decides. 3 is not shared, and 5 is shared, so 5 wins even though
        // 7 comes first in the second list.
        Assert.Equal(5, AIPoints.FindCommonInt(new List<int> { 3, 5, 7 }, new List<int> { 7, 5 }));
        Assert.Equal(-1, AIPoints.FindCommonInt(new List<int> { 1 }, new List<int> { 2 }));
    }

    /// <summary>
    /// Gives two CTF maps ("a", "c"), one RACE map ("b") and one DM map ("d"), in that order.
    /// </summary>
    private static MapList NewMapList()
    {
        MapList list = new MapList { Maps = new List<MapListItem>() };
        list.Maps.Add(new MapListItem { Name = "a", MapType = MapTypes.CTF });
        list.Maps.Add(new MapListItem { Name = "b", MapType = MapTypes.RACE });
        list.Maps.Add(new MapListItem { Name = "c", MapType = MapTypes.CTF });
        list.Maps.Add(new MapListItem { Name = "d", MapType = MapTypes.DM });
        return list;
    }
}
