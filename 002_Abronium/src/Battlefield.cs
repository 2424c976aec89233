/*
 * Holds the shared state of one match: spawners keyed by int, the local spawner, players, teams,
 * energy bases and two pools. DrawFactions first sets hasPowerUp from the local spawner's settings
 * and then runs every spawner's static hook. ResetFactions runs every spawner's initializer.
 */
using System.Collections.Generic;
using Abronium;
using AbroniumData;
using FloodedRenderEngine;

public sealed class Battlefield
{
	public Dictionary<int, ProjectileSpawner> factions = new Dictionary<int, ProjectileSpawner>();

	public bool hasPowerUp;

	public Map map;

	public ProjectileSpawner localFaction;

	public PlayerProfile[] players;

	public Teams teams;

	public List<EnergyBase> energies = new List<EnergyBase>();

	public MapPool effectPool = new MapPool();

	public SparkList projectileStore = new SparkList();

	public Battlefield()
	{
	}

	public void DrawFactions(GameRoot gameRoot, IngameMessageManager messages, ParticleEffectManager particles, Map currentMap)
	{
		// localFaction must be assigned before this runs. hasPowerUp is recomputed on each call
		// from whether key 50 is present, so it never lags behind the current settings.
		if (localFaction.settings.ContainsKey(50))
		{
			hasPowerUp = true;
		}
		else
		{
			hasPowerUp = false;
		}
		foreach (ProjectileSpawner value in factions.Values)
		{
			value.InvokeStaticHook(gameRoot, messages, particles, currentMap);
		}
	}

	public void ResetFactions()
	{
		foreach (ProjectileSpawner value in factions.Values)
		{
			value.InvokeStaticInitializer();
		}
	}
}
