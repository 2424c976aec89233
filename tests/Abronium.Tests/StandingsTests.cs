/*
 * Checks the comparers that order lobby standings, and the placement rules that turn a ranking
 * into points and places. Profile builds a player whose ship carries a team and a target score.
 * Invoke calls non-public static methods of the MatchRules type by name. In the placement tests, a
 * ranking row holds a value and an index into players or teams. A placement shows in the ship's
 * Kills, and its points are added to TargetScore.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Abronium;
using AbroniumData;
using GameTypes;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("GameSession.Match")]
public class StandingsTests
{
    private static PlayerProfile Profile(Team team, int targetScore)
    {
        PlayerShip ship = (PlayerShip)RuntimeHelpers.GetUninitializedObject(typeof(PlayerShip));
        ship.GameContext = team;
        ship.TargetScore = targetScore;
        PlayerProfile profile = (PlayerProfile)RuntimeHelpers.GetUninitializedObject(typeof(PlayerProfile));
        profile.Character(ship);
        return profile;
    }

    private static void Invoke(string name, params object[] args)
    {
        // The method is chosen by name and parameter count. If its last parameter is an enum, the
        // int passed for it is converted to that enum first.
        Type rules = typeof(PlayerShip).Assembly.GetType("MatchRules");
        MethodInfo method = Array.Find(rules.GetMethods(BindingFlags.NonPublic | BindingFlags.Static), m => m.Name == name && m.GetParameters().Length == args.Length);
        Assert.NotNull(method);
        ParameterInfo[] parameters = method.GetParameters();
        if (parameters[args.Length - 1].ParameterType.IsEnum)
            args[args.Length - 1] = Enum.ToObject(parameters[args.Length - 1].ParameterType, args[args.Length - 1]);
        method.Invoke(null, args);
    }

    [Fact]
    public void RoundScoreboardPutsTheLeaderFirst()
    {
        Team one = new Team(1, Color.Red) { Score = 5 };
        Team two = new Team(2, Color.Blue) { Score = 5 };
        Team three = new Team(3, Color.Green) { Score = 7 };
        PlayerProfile a = Profile(one, 100), b = Profile(two, 50), c = Profile(three, 0), d = Profile(one, 200);
        List<PlayerProfile> list = new List<PlayerProfile> { a, b, c, d };

        // Sorting with the comparer and then reversing gives descending order. The team on 7 comes
        // first, then, of the teams tied on 5, team two's player, then team one's players with 200
        // ahead of 100.
        list.Sort(LobbyScreen3.CompareByRoundScore);
        list.Reverse();

        Assert.Equal(new[] { c, b, d, a }, list);
    }

    [Fact]
    public void RaceStandingsOrderByFinishTimeThenScore()
    {
        PlayerProfile slow = Profile(null, 0), fast = Profile(null, 9), fastLow = Profile(null, 1);
        slow.Character().FinishTime = TimeSpan.FromSeconds(30);
        fast.Character().FinishTime = TimeSpan.FromSeconds(10);
        fastLow.Character().FinishTime = TimeSpan.FromSeconds(10);
        List<PlayerProfile> list = new List<PlayerProfile> { slow, fast, fastLow };

        list.Sort(LobbyScreen3.CompareByTime);

        // Equal finish times of 10 s are ordered by score ascending, 1 before 9, and the 30 s
        // finish comes last.
        Assert.Equal(new[] { fastLow, fast, slow }, list);
    }

    [Fact]
    public void CupStandingsOrderByMatchesThenTeamTotalOrByRank()
    {
        Team busy = new Team(1, Color.Red) { PlayedMatches = 3, TotalScore = 0 };
        Team rich = new Team(2, Color.Blue) { PlayedMatches = 2, TotalScore = 900 };
        Team poor = new Team(3, Color.Green) { PlayedMatches = 2, TotalScore = 100 };
        PlayerProfile a = Profile(busy, 0), b = Profile(rich, 0), c = Profile(poor, 0);
        List<PlayerProfile> list = new List<PlayerProfile> { a, b, c };

        // Fewer played matches come first. At 2 matches each, the team total of 100 sorts ahead of
        // 900, and the team with 3 matches comes last.
        list.Sort(LobbyScreen3.CompareByMatchesPlayed);
        Assert.Equal(new[] { c, b, a }, list);

        a.Index = 2;
        b.Index = 1;
        c.Index = 1;
        c.Character().TotalScore = 5;
        // Profiles are ordered by Index ascending, and of the two at Index 1, b sorts ahead of c.
        list.Sort(LobbyScreen3.CompareByRank);
        Assert.Equal(new[] { b, c, a }, list);
    }

    [Fact]
    public void PlacementsShareTiedPointsAndStopAtFourthPlace()
    {
        PlayerProfile[] players = new PlayerProfile[6];
        for (int i = 0; i < players.Length; i++)
            players[i] = Profile(null, 100);
        List<long[]> ranking = new List<long[]> { new long[] { 9, 0 }, new long[] { 9, 1 }, new long[] { 7, 2 }, new long[] { 5, 3 }, new long[] { 3, 4 }, new long[] { 2, 5 } };

        // Mode 0 with values 9, 9, 7, 5, 3, 2: both 9s share place 1 and 10000 points, 7 takes
        // place 2 with 5500, and 5 takes place 3 with 2500. The rest get place 4 and nothing on
        // top of their base 100.
        Invoke("AwardPlacements", ranking, players, 0);

        Assert.Equal(new[] { 10100, 10100, 5600, 2600, 100, 100 }, Array.ConvertAll(players, p => p.Character().TargetScore));
        Assert.Equal(new[] { 1, 1, 2, 3, 4, 4 }, Array.ConvertAll(players, p => p.Character().Kills));
    }

    [Theory]
    [InlineData(0, 0, 2)]
    [InlineData(1, 4, 0)]
    [InlineData(2, 4, 2)]
    public void PlacementsSendZeroEliminatedOrUnfinishedEntriesLast(int mode, long value, int kills)
    {
        PlayerProfile[] players = { Profile(null, 0), Profile(null, 0) };
        players[0].Character().Kills = kills;
        players[1].Character().Kills = 2;
        List<long[]> ranking = new List<long[]> { new long[] { value, 0 }, new long[] { 6, 1 } };

        // In each of the three modes, both players end at place 4 with no points.
        Invoke("AwardPlacements", ranking, players, mode);

        Assert.Equal(new[] { 0, 0 }, Array.ConvertAll(players, p => p.Character().TargetScore));
        Assert.Equal(new[] { 4, 4 }, Array.ConvertAll(players, p => p.Character().Kills));
    }

    [Fact]
    public void TeamPlacementsRewardTheWinningTeamOrEveryoneOnATopTie()
    {
        Teams teams = new Teams { new Team(1, Color.Red), new Team(2, Color.Blue) };
        PlayerProfile[] players = { Profile(teams[0], 0), null, Profile(teams[1], 0) };

        // The team at index 1 scoring 3 against 2 gives only its player place 1 and 10000 points,
        // and the null slot in players is skipped. A 2 to 2 top tie gives both players place 1,
        // and a 0 to 0 result leaves both at 0.
        Invoke("AwardTeamPlacements", new List<long[]> { new long[] { 3, 1 }, new long[] { 2, 0 } }, players, teams);
        Assert.Equal(new[] { 0, 1 }, new[] { players[0].Character().Kills, players[2].Character().Kills });
        Assert.Equal(new[] { 0, 10000 }, new[] { players[0].Character().TargetScore, players[2].Character().TargetScore });

        Invoke("AwardTeamPlacements", new List<long[]> { new long[] { 2, 0 }, new long[] { 2, 1 } }, players, teams);
        Assert.Equal(new[] { 1, 1 }, new[] { players[0].Character().Kills, players[2].Character().Kills });

        Invoke("AwardTeamPlacements", new List<long[]> { new long[] { 0, 0 }, new long[] { 0, 1 } }, players, teams);
        Assert.Equal(new[] { 0, 0 }, new[] { players[0].Character().Kills, players[2].Character().Kills });
    }

    [Fact]
    public async Task NextRoundSeatsTheFewestPlayedTogetherWithTheGroupAddedToThem()
    {
        GameProgress config = (GameProgress)RuntimeHelpers.GetUninitializedObject(typeof(GameProgress));
        typeof(Dictionary<int, GameSetting>).GetConstructor(Type.EmptyTypes).Invoke(config, null);
        // Settings 1 and 2 are set to 0 in the lobby's config.
        config.SetGameSetting((GameSettingType)1, 0);
        config.SetGameSetting((GameSettingType)2, 0);
        GameSession cup = (GameSession)RuntimeHelpers.GetUninitializedObject(typeof(GameSession));
        cup.GamerSlots = new List<PlayerProfile>();
        for (int i = 0; i < 4; i++)
        {
            PlayerProfile slot = Profile(null, 0);
            slot.IsVisible = true;
            slot.IsActive = i < 3;
            slot.Index = i < 3 ? 1 : 0;
            cup.GamerSlots.Add(slot);
        }
        LobbyScreen3 lobby = (LobbyScreen3)RuntimeHelpers.GetUninitializedObject(typeof(LobbyScreen3));
        typeof(LobbyScreen3).GetField("config", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lobby, config);
        typeof(LobbyScreen3).GetField("cup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lobby, cup);
        PlayerProfile[] saved = GameSession.Match.players;
        GameSession.Match.players = new PlayerProfile[4];
        try
        {
            MethodInfo assignSlots = typeof(LobbyScreen3).GetMethod("assignSlots", BindingFlags.Instance | BindingFlags.NonPublic);
            // assignSlots runs on a worker task with a 5 s limit, so a call that never returns
            // fails the test instead of hanging it.
            Task seating = Task.Run(() => assignSlots.Invoke(lobby, null));
            Assert.Same(seating, await Task.WhenAny(seating, Task.Delay(5000)));
            // All four slots end up seated, including the inactive one with Index 0.
            Assert.Equal(cup.GamerSlots.Count, Array.FindAll(GameSession.Match.players, p => p != null).Length);
        }
        finally
        {
            GameSession.Match.players = saved;
        }
    }
}
