/*
 * Holds the rules of the current match as static state. StartMap must run first: it resets
 * progress, reads the local faction's settings for time limit, quota, cooldown and score goal,
 * fills defaults by map type and sizes ScoreLimits and ScoreCaps. IsRoundOver is then polled with
 * result rows of [value, player index]. It checks each mode's end condition and also writes
 * placements into each ship's Kills and counts down the phase. BuildRanking sorts results or team
 * values and awards TargetScore through the placement helpers. The Text fields hold string copies
 * that the setters refresh only when a value changes.
 */
using System;
using System.Collections.Generic;
using Abronium;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.ScreenItems;
using Microsoft.Xna.Framework.Media;
using AbroniumData;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

internal sealed class MatchRules
{
	private enum PlacementMode
	{
		Standard,
		Race,
		Elimination
	}

	/// <summary>
	/// StartMap allocates these only for DEFENSE, CLAIM, RECLAIM, COLLECT, CLEAN and BOSS, and
	/// IsRoundOver reads index 0 only in those modes; other map types keep whatever arrays were
	/// there before.
	/// </summary>
	public static int[] ScoreLimits;
	public static int[] ScoreCaps;

	public static TimeSpan TimeLimit;

	public static int Quota;

	public static bool TimerActive;

	public static bool LastStanding;

	/// <summary>
	/// Changed through SetPhase, which marks every character dirty.
	/// </summary>
	private static int phase;

	private static MapTypes mapType;

	public static string QuotaText = StringDecoder.GetString(279173841);

	private static int laps;

	public static string LapsText = StringDecoder.GetString(279173841);

	private static int scoreGoal;

	public static string ScoreGoalText = StringDecoder.GetString(279173841);

	public static int Progress;

	public static bool Started;

	private static int cooldown;

	public static string CooldownText = StringDecoder.GetString(279173841);

	public static int GetQuota()
	{
		return Quota;
	}

	public static void SetQuota(int value)
	{
		if (value != Quota)
		{
			Quota = value;
			QuotaText = Quota.ToString();
		}
	}

	public static int GetLaps()
	{
		return laps;
	}

	public static void SetLaps(int value)
	{
		if (value != laps)
		{
			laps = value;
			LapsText = laps.ToString();
		}
	}

	public static int GetScoreGoal()
	{
		return scoreGoal;
	}

	public static void SetScoreGoal(int value)
	{
		if (value != scoreGoal)
		{
			scoreGoal = value;
			ScoreGoalText = scoreGoal.ToString();
		}
	}

	/// <summary>
	/// Requires GameSession.Match.players to be non-null; null players or characters are skipped.
	/// An unchanged value marks nothing dirty.
	/// </summary>
	public static void SetPhase(int value)
	{
		if (value != phase)
		{
			phase = value;
			for (int i = 0; i < GameSession.Match.players.Length; i++)
			{
				if (GameSession.Match.players[i] != null && GameSession.Match.players[i].Character() != null)
				{
					GameSession.Match.players[i].Character().IsDirty = true;
				}
			}
		}
	}

	public static int GetPhase()
	{
		return phase;
	}

	public static int GetCooldown()
	{
		return cooldown;
	}

	public static void SetCooldown(int value)
	{
		if (value != cooldown)
		{
			cooldown = value;
			CooldownText = cooldown.ToString();
		}
	}

	public static void StartMap(Map map)
	{
		mapType = map.MapType;
		Progress = 0;
		Started = false;
		TimeLimit = TimeSpan.Zero;
		SetQuota(0);
		SetScoreGoal(0);
		SetLaps(0);
		// Set directly rather than through SetPhase, so resetting the phase marks no character
		// dirty.
		phase = 0;
		TimerActive = true;
		LastStanding = true;
		// LastStanding stays true only when config entry 0 holds 4, and a quota of zero clears it
		// again at the end.
		if (GameHost.Config[0].SettingValue != 4)
		{
			LastStanding = false;
		}

		// Missing keys leave the reset values. Cooldown is not reset above, so without key 69 it
		// keeps its value from the previous map.
		var settings = GameSession.Match.localFaction.settings;
		if (settings.ContainsKey(70))
		{
			TimeLimit = TimeSpan.FromSeconds((int)settings[70]);
		}
		if (settings.ContainsKey(67))
		{
			SetQuota((int)settings[67]);
		}
		if (settings.ContainsKey(69))
		{
			SetCooldown((int)settings[69]);
		}
		if (settings.ContainsKey(68))
		{
			SetScoreGoal((int)settings[68]);
		}

		switch (mapType)
		{
			case MapTypes.DEFENSE:
				if (cooldown == 0)
				{
					SetCooldown(20);
				}
				ScoreLimits = new int[2];
				ScoreCaps = new int[1];
				break;
			case MapTypes.FLEE:
			case MapTypes.CHECKPOINTORDER:
				// The timer flag is switched off for these modes even with a limit, so the generic
				// time check at the end of IsRoundOver skips them. CHECKPOINTORDER compares its
				// limit against team time itself.
				if (TimeLimit == TimeSpan.Zero)
				{
					TimeLimit = TimeSpan.FromSeconds(120.0);
				}
				TimerActive = false;
				break;
			case MapTypes.DM:
				if (Quota == 0)
				{
					SetQuota(3);
				}
				break;
			case MapTypes.CTF:
			case MapTypes.LAPRACE:
			case MapTypes.FB:
				if (GetScoreGoal() == 0)
				{
					SetScoreGoal(3);
				}
				break;
			case MapTypes.CHECKPOINTFREE:
				if (GetScoreGoal() == 0)
				{
					if (Map.currentTeamMatch)
					{
						SetScoreGoal(10);
					}
					else
					{
						SetScoreGoal(5);
					}
				}
				break;
			case MapTypes.FETCH:
				// FETCH always gets 120 seconds, overriding any setting.
				TimeLimit = TimeSpan.FromSeconds(120.0);
				break;
			case MapTypes.CLAIM:
			case MapTypes.RECLAIM:
			case MapTypes.COLLECT:
				if (mapType == MapTypes.RECLAIM && TimeLimit == TimeSpan.Zero)
				{
					TimeLimit = TimeSpan.FromSeconds(180.0);
				}
				if (mapType == MapTypes.COLLECT && Map.currentTeamMatch)
				{
					// For example, a 180 s setting becomes 90 s in a team COLLECT match; a zero
					// limit stays zero.
					TimeLimit = TimeSpan.FromSeconds(TimeLimit.TotalSeconds * 0.5);
				}
				ScoreLimits = new int[1];
				ScoreCaps = new int[1];
				break;
			case MapTypes.CLEAN:
			case MapTypes.BOSS:
				if (Map.currentTeamMatch)
				{
					TimeLimit = TimeSpan.FromSeconds(TimeLimit.TotalSeconds * 0.5);
					// A quota of 3 becomes 2. A quota of 0 becomes -1, which fails the positive
					// check below and clears LastStanding.
					SetQuota(GetQuota() - 1);
				}
				ScoreLimits = new int[1];
				ScoreCaps = new int[1];
				break;
			case MapTypes.RACE:
				if (GetQuota() > 0 && Map.currentTeamMatch)
				{
					SetQuota(GetQuota() - 1);
				}
				break;
		}

		// A zero limit disables the timer whatever the mode set.
		if (TimeLimit.TotalSeconds == 0.0)
		{
			TimerActive = false;
		}
		// Laps copies a positive quota; for example, the DM default of 3 gives 3 laps.
		if (GetQuota() > 0)
		{
			SetLaps(GetQuota());
		}
		else
		{
			LastStanding = false;
		}
	}

	public static bool IsRoundOver(List<long[]> results, PlayerProfile[] players, Teams teams, bool teamMatch)
	{
		switch (mapType)
		{
			case MapTypes.RACE:
			case MapTypes.LAPRACE:
			case MapTypes.CHASE:
			{
				if (GameHost.Config[0].SettingValue == 4)
				{
					if (teams.GetTeambyTeamIndexA(2).Score > 0)
					{
						return true;
					}
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null && players[i].Character().GetIsFinished())
						{
							for (int j = 0; j < players.Length; j++)
							{
								if (players[j] != null)
								{
									players[j].Character().Kills = 1;
								}
							}
							return true;
						}
					}
				}

				// Ascending sort, so rows with value zero or below come first; those rows count as
				// unfinished.
				results.Sort(new Comparison<long[]>(CompareByFirst));
				int nextPlace = 1;
				TimeSpan zero = default(TimeSpan);
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						teams[i].Time = zero;
					}
				}

				for (int i = 0; i < results.Count; i++)
				{
					PlayerShip ship = players[results[i][1]].Character();
					// Before the match clock starts, scores and times are cleared each poll.
					if (Map.startTicks.Ticks == 0L)
					{
						ship.GameContext.Score = 0;
						ship.GameContext.Time = default(TimeSpan);
						ship.FinishTime = default(TimeSpan);
					}
					else if (!ship.GetIsFinished())
					{
						if (teamMatch)
						{
							if (ship.FinishTime > zero)
							{
								ship.GameContext.Time += ship.FinishTime;
							}
							else if (GameHost.Config[0].SettingValue == 4)
							{
								ship.GameContext.Time = Map.startTicks;
							}
							else
							{
								ship.GameContext.Time += Map.startTicks;
							}
							if (results[i][0] > 0L)
							{
								ship.SetIsFinished(true);
							}
						}
						else if (results[i][0] > 0L)
						{
							ship.SetIsFinished(true);
							if (i > 0 && players[results[i - 1][1]] != null && players[results[i - 1][1]].Character().FinishTime == ship.FinishTime)
							{
								ship.Kills = players[results[i - 1][1]].Character().Kills;
							}
							else
							{
								ship.Kills = nextPlace;
								nextPlace++;
							}
						}
					}
					else
					{
						// Already-finished ships keep their place and move nextPlace past it, so
						// later finishers continue the count.
						ship.GameContext.Time += ship.FinishTime;
						nextPlace = ship.Kills + 1;
					}
					if (results[i][0] > 0L)
					{
						ship.GetIsFinished();
					}
				}

				// Counts down from all rows for each positive value; lastUnfinished ends up as the
				// player index of the last non-positive row.
				int unfinished = results.Count;
				int lastUnfinished = 0;
				bool allFinished = true;
				for (int i = 0; i < results.Count; i++)
				{
					if (results[i][0] <= 0L)
					{
						allFinished = false;
						lastUnfinished = (int)results[i][1];
					}
					else
					{
						unfinished--;
					}
				}
				// When exactly one racer is still out, it gets a single spin, which is applied
				// only while GetTimeRemaining reads zero.
				if (unfinished == 1 && players[lastUnfinished].Character().GetTimeRemaining() == 0f)
				{
					players[lastUnfinished].Character().SetTimeRemaining(20f);
				}
				if (allFinished)
				{
					return true;
				}
				break;
			}
			case MapTypes.CTF:
			case MapTypes.FB:
			case MapTypes.CHECKPOINTFREE:
				// A team match ends when any team score reaches the goal; a solo match compares
				// each character's RoundDeaths with the goal.
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						if (teams[i].Score >= scoreGoal)
						{
							return true;
						}
					}
				}
				else
				{
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null && players[i].Character().RoundDeaths >= scoreGoal)
						{
							return true;
						}
					}
				}
				break;
			case MapTypes.DM:
			{
				int eliminated = 0;
				int firstTeam = -1;
				bool sameTeam = true;
				for (int i = 0; i < results.Count; i++)
				{
					PlayerShip ship = players[results[i][1]].Character();
					// A player is out once finished or once its row value reaches Quota. Its place
					// is set only once, while Kills is still 0.
					if (ship.GetIsFinished() || results[i][0] >= Quota)
					{
						if (ship.Kills == 0)
						{
							if (!teamMatch)
							{
								// Solo place is 1 plus the number of other unfinished rows. With
								// four players, the first one out gets place 4.
								int place = 1;
								for (int j = 0; j < results.Count; j++)
								{
									if (!players[results[j][1]].Character().GetIsFinished() && j != i)
									{
										place++;
									}
								}
								ship.Kills = place;
							}
							else
							{
								// In a team match the eliminated ship gets place 4, and the team
								// that GetNextTeamA returns gains a point.
								ship.Kills = 4;
								teams.GetNextTeamA(ship.GameContext).Score += 1;
							}
							ship.SetIsFinished(true);
						}
					}
					if (ship.GetIsFinished())
					{
						if (teamMatch)
						{
							if (firstTeam < 0)
							{
								firstTeam = ship.GameContext.TeamNr;
							}
							else if (firstTeam != ship.GameContext.TeamNr)
							{
								sameTeam = false;
							}
						}
						eliminated++;
					}
				}
				// Integer division: with 5 rows, 2 eliminated from one team is enough. Any match
				// also ends once at most one row is left in.
				if (eliminated >= results.Count / 2 && teamMatch && sameTeam)
				{
					return true;
				}
				if (eliminated >= results.Count - 1)
				{
					return true;
				}
				break;
			}
			case MapTypes.FETCH:
				if (TimerActive)
				{
					// Whole seconds left. Values under 10 feed SetPhase, and each change marks
					// characters dirty; the value goes negative once time runs out.
					int remaining = (int)(TimeLimit.TotalSeconds - Map.startTicks.TotalSeconds);
					if (remaining < 10)
					{
						SetPhase(remaining);
					}
				}
				if (Map.startTicks > TimeLimit)
				{
					return true;
				}
				break;
			case MapTypes.FLEE:
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						if (teams[i].Time > TimeLimit)
						{
							return true;
						}
					}
				}
				else
				{
					// Solo row values are compared directly with TimeLimit ticks.
					for (int i = 0; i < results.Count; i++)
					{
						if (results[i][0] > TimeLimit.Ticks)
						{
							return true;
						}
					}
				}
				break;
			case MapTypes.CLEAN:
			case MapTypes.BOSS:
			case MapTypes.COLLECT:
				if (TimerActive)
				{
					int remaining = (int)(TimeLimit.TotalSeconds - Map.startTicks.TotalSeconds);
					if (remaining < 10)
					{
						SetPhase(remaining);
					}
				}
				// The round ends when team index 1 reaches the first score limit; every present
				// player then gets Kills 1.
				if (ScoreLimits[0] <= teams.GetTeambyTeamIndexA(1).Score)
				{
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null)
						{
							players[i].Character().Kills = 1;
						}
					}
					return true;
				}
				break;
			case MapTypes.CLAIM:
			case MapTypes.RECLAIM:
				if (TimerActive)
				{
					int remaining = (int)(TimeLimit.TotalSeconds - Map.startTicks.TotalSeconds);
					if (remaining < 10)
					{
						SetPhase(remaining);
					}
				}
				// Only CLAIM ends on the cap; RECLAIM relies on the timer check below.
				if (mapType == MapTypes.CLAIM && ScoreLimits[0] <= ScoreCaps[0])
				{
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null)
						{
							players[i].Character().Kills = 1;
						}
					}
					return true;
				}
				break;
			case MapTypes.DEFENSE:
				if (ScoreLimits[0] == ScoreCaps[0])
				{
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null)
						{
							players[i].Character().Kills = 1;
						}
					}
					return true;
				}
				if (teams.GetTeambyTeamIndexA(2).Score > 0)
				{
					return true;
				}
				break;
			case MapTypes.CHECKPOINTORDER:
				// Team index 1's accumulated time exceeding the limit ends the round with Kills 1
				// for all.
				if (TimeLimit < teams.GetTeambyTeamIndexA(1).Time)
				{
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null)
						{
							players[i].Character().Kills = 1;
						}
					}
					return true;
				}
				if (teams.GetTeambyTeamIndexA(2).Score > 0)
				{
					return true;
				}
				break;
		}

		// The generic timeout applies only to modes that left TimerActive on.
		if (TimerActive && TimeLimit < Map.startTicks)
		{
			return true;
		}
		// While laps is below 1, the round ends when every present character is finished.
		if (LastStanding && laps < 1)
		{
			bool allDone = true;
			for (int i = 0; i < players.Length; i++)
			{
				if (players[i] != null && !players[i].Character().GetIsFinished())
				{
					allDone = false;
				}
			}
			if (allDone)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Rows are [value, index]. The index is a team index for team rankings and a player index for
	/// solo race, claim and flee rankings. Solo race and flee rankings are the results list itself,
	/// sorted in place. Solo CTF, FB and FETCH return an empty list.
	/// </summary>
	public static List<long[]> BuildRanking(List<long[]> results, PlayerProfile[] players, Teams teams, bool teamMatch, ParticleEffectManager effects)
	{
		List<long[]> ranking = new List<long[]>();
		switch (mapType)
		{
			case MapTypes.RACE:
			case MapTypes.LAPRACE:
			case MapTypes.CHASE:
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						ranking.Add(new long[] { teams[i].Time.Ticks, i });
					}
					// Ascending time, so the lowest team time ranks first.
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					AwardTeamPlacements(ranking, players, teams);
				}
				else
				{
					ranking = results;
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					AwardPlacements(ranking, players, PlacementMode.Race);
					ranking = results;
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
				}
				break;
			case MapTypes.CLAIM:
			case MapTypes.RECLAIM:
			case MapTypes.CHECKPOINTFREE:
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						ranking.Add(new long[] { teams[i].Score, i });
					}
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					// Reversing the ascending sort puts the highest score first.
					ranking.Reverse();
					AwardTeamPlacements(ranking, players, teams);
				}
				else
				{
					for (int i = 0; i < players.Length; i++)
					{
						if (players[i] != null)
						{
							ranking.Add(new long[] { players[i].Character().RoundDeaths, i });
						}
					}
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					ranking.Reverse();
					AwardPlacements(ranking, players);
				}
				break;
			case MapTypes.DM:
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						ranking.Add(new long[] { teams[i].Score, i });
					}
				}
				else
				{
					for (int i = 0; i < results.Count; i++)
					{
						ranking.Add(new long[] { players[results[i][1]].Character().Kills, i });
					}
				}
				ranking.Sort(new Comparison<long[]>(CompareByFirst));
				if (teamMatch)
				{
					ranking.Reverse();
					AwardTeamPlacements(ranking, players, teams);
				}
				else
				{
					// The lowest row is forced to place 1 and value 1. Elimination mode then gives
					// rows with value 4 no points.
					players[ranking[0][1]].Character().Kills = 1;
					ranking[0][0] = 1L;
					AwardPlacements(ranking, players, PlacementMode.Elimination);
				}
				break;
			case MapTypes.FLEE:
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						ranking.Add(new long[] { teams[i].Time.Ticks, i });
					}
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					ranking.Reverse();
					AwardTeamPlacements(ranking, players, teams);
					for (int i = 0; i < results.Count; i++)
					{
						// Every member of the top-ranked team gets effect 13 at their position.
						if (players[results[i][1]].Character().GameContext.TeamNr == teams[(int)ranking[0][1]].TeamNr)
						{
							effects.SpawnEffect(13, players[results[i][1]].Character().Position, Color.Yellow);
						}
					}
				}
				else
				{
					ranking = results;
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					ranking.Reverse();
					AwardPlacements(ranking, players);
					// The top solo row's FinishTime is set to the full time limit.
					players[results[0][1]].Character().FinishTime = TimeSpan.FromMinutes(TimeLimit.TotalMinutes);
					effects.SpawnEffect(13, players[ranking[0][1]].Character().Position, Color.Yellow);
				}
				break;
			case MapTypes.CTF:
			case MapTypes.FB:
			case MapTypes.FETCH:
				if (teamMatch)
				{
					for (int i = 0; i < teams.Count; i++)
					{
						ranking.Add(new long[] { teams[i].Score, i });
					}
					ranking.Sort(new Comparison<long[]>(CompareByFirst));
					ranking.Reverse();
					AwardTeamPlacements(ranking, players, teams);
				}
				break;
		}
		return ranking;
	}

	private static void AwardPlacements(List<long[]> ranking, PlayerProfile[] players)
	{
		AwardPlacements(ranking, players, PlacementMode.Standard);
	}

	/// <summary>
	/// Points start at 10000 and drop to 5500, 2500 and then 0 each time the value changes; place
	/// rises by one, capped at 4. Ties share points and place: values 9, 9, 7, 5, 3 give 10000,
	/// 10000, 5500, 2500, 0 and places 1, 1, 2, 3, 4.
	/// </summary>
	private static void AwardPlacements(List<long[]> ranking, PlayerProfile[] players, PlacementMode mode)
	{
		int points = 10000;
		int place = 1;
		for (int i = 0; i < ranking.Count; i++)
		{
			if (i > 0 && ranking[i - 1][0] != ranking[i][0])
			{
				if (points > 5500)
				{
					points = 5500;
				}
				else if (points > 2500)
				{
					points = 2500;
				}
				else
				{
					points = 0;
				}
				place = Math.Min(4, place + 1);
			}
			PlayerShip ship = players[ranking[i][1]].Character();
			// A forced row sets points to 0 and place to 4. The drop rules keep them there, so
			// every later row also gets 0 and 4.
			if (ranking[i][0] == 0L
				|| (mode == PlacementMode.Elimination && ranking[i][0] == 4L)
				|| (mode == PlacementMode.Race && (ship.Kills == 0 || ship.Kills == 4)))
			{
				points = 0;
				place = 4;
			}
			ship.TargetScore += points;
			ship.Kills = place;
		}
	}

	/// <summary>
	/// Needs at least two rows, with ranking[0] as the top team. Members of that team, or everyone
	/// when the top two values tie, get place 1 and 10000 points when the top value is positive;
	/// all others get Kills 0.
	/// </summary>
	private static void AwardTeamPlacements(List<long[]> ranking, PlayerProfile[] players, Teams teams)
	{
		for (int i = 0; i < players.Length; i++)
		{
			if (players[i] == null)
			{
				continue;
			}
			if (players[i].Character().GameContext.TeamNr == teams[(int)ranking[0][1]].TeamNr || ranking[0][0] == ranking[1][0])
			{
				if (ranking[0][0] > 0L)
				{
					players[i].Character().Kills = 1;
					players[i].Character().TargetScore += 10000;
					continue;
				}
			}
			players[i].Character().Kills = 0;
		}
	}

	/// <summary>
	/// Ascending order by element 0 only; element 1 is ignored.
	/// </summary>
	private static int CompareByFirst(long[] left, long[] right)
	{
		if (left[0] > right[0])
		{
			return 1;
		}
		if (left[0] < right[0])
		{
			return -1;
		}
		return 0;
	}

	/// <summary>
	/// Returns false if any present player's character is closer than 750 units to the position,
	/// and true when there are no players.
	/// </summary>
	public static bool IsClearOfUnits(Vector2 position)
	{
		if (GameSession.Match.players == null)
		{
			return true;
		}
		for (int i = 0; i < GameSession.Match.players.Length; i++)
		{
			if (GameSession.Match.players[i] != null && Vector2.Distance(GameSession.Match.players[i].Character().Position, position) < 750f)
			{
				return false;
			}
		}
		return true;
	}
}
