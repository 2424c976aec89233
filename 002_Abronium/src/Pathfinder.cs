/*
 * Plans a tile route for one moving PhysicsItem on a grid of 64-pixel tiles, spreading the search
 * over frames so that each Tick expands at most one tile. SetGoal marks a target and forces a
 * search. Tick seeds the open list from the current tile, and Expand and TryGetNext grow it. Once
 * the goal is reached, BuildPath follows cameFrom back to the start and the tiles become centre
 * positions in waypointPositions. On failure, Tick queues one step onto an unblocked neighbour and
 * adjusts searchDepth, the depth passed to the map's OpenMapTiles.
 */
using AbroniumData;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

public sealed partial class Pathfinder
{
	/// <summary>
	/// Game modes in which player ships may search 600 iterations rather than 300.
	/// </summary>
	private const MapTypes LongSearchMapTypeA = MapTypes.CLAIM;

	private const MapTypes LongSearchMapTypeB = MapTypes.RECLAIM;

	private const MapTypes LongSearchMapTypeC = MapTypes.CHECKPOINTFREE;

	private SearchMode mode = SearchMode.Greedy;

	/// <summary>
	/// Pending goals: a failed search dequeues the next one as the goal, and a built path clears
	/// them.
	/// </summary>
	public Queue<Point> waypoints;

	private Dictionary<Point, Point> cameFrom;

	public Queue<Vector2> waypointPositions;

	public Vector2 target;

	public PathStatus pathState;

	public PathStatus planState;

	private int iterations;

	private Point goal;

	private List<Actor> openList;

	private List<Actor> closedList;

	private PhysicsItem character;

	private float arrivalRadius = 60f;

	private float updateTimer = 0.6f;

	public int searchDepth;

	private bool usingOverride;

	public Pathfinder(PhysicsItem ghost)
	{
		character = ghost;
		openList = new List<Actor>();
		closedList = new List<Actor>();
		cameFrom = new Dictionary<Point, Point>();
		waypointPositions = new Queue<Vector2>();
		waypoints = new Queue<Point>();
	}

	public Point GetGoal()
	{
		return goal;
	}

	/// <summary>
	/// Replans when the goal changes or more than 3 seconds have passed since updateTimer was last
	/// reset by a built path. Existing positions stay in use while the new search runs, and setting
	/// updateTimer to 10 lets the next Tick start at once.
	/// </summary>
	public void SetGoal(Point newGoal)
	{
		if (goal != newGoal || updateTimer > 3f)
		{
			goal = newGoal;

			if (pathState != PathStatus.Found || waypointPositions.Count == 0)
				pathState = PathStatus.Searching;

			updateTimer = 10f;
			Reset(false);
		}
	}

	public void Reset(bool clearPath)
	{
		if (clearPath)
			pathState = PathStatus.Idle;

		planState = PathStatus.Idle;
		iterations = 0;
		openList.Clear();
		closedList.Clear();
		cameFrom.Clear();
	}

	/// <summary>
	/// Returns true only on the call that built a new path. Nothing happens until updateTimer
	/// reaches 0.6, and a plan already marked Failed waits one call before a new search starts.
	/// </summary>
	public bool Tick(float elapsed)
	{
		updateTimer += elapsed;

		if (updateTimer < 0.6f)
			return false;

		bool pathBuilt = false;

		if (planState == PathStatus.Idle)
		{
			Reset(false);
			planState = PathStatus.Searching;

			Point start = CurrentTile();
			openList.Add(new Actor(start, Map.StepDistance(start, goal), 0));
			arrivalRadius = 60f;
		}
		else if (planState == PathStatus.Failed)
		{
			planState = PathStatus.Idle;
		}

		if (planState == PathStatus.Searching)
		{
			bool forceExpand = false;

			// A shrinking player ship searches at depth 2; forceExpand is set only when the depth
			// was 0 before.
			if (character is PlayerShip && ((PlayerShip)character).shrinkTimer > 0f)
			{
				if (searchDepth == 0)
					forceExpand = true;

				searchDepth = 2;
			}

			int depth = searchDepth;

			if (usingOverride)
				depth = 0;

			Expand(depth, forceExpand);

			if (character is PlayerShip)
			{
				bool longSearchMode = Map.currentGameMode == LongSearchMapTypeB || Map.currentGameMode == LongSearchMapTypeA || Map.currentGameMode == LongSearchMapTypeC;

				if (iterations > 600 || (iterations > 300 && !longSearchMode))
					planState = PathStatus.Failed;
			}

			if (planState == PathStatus.Found)
			{
				waypointPositions.Clear();

				LinkedList<Point> path = BuildPath();
				int skip = 0;

				// When a path was already being followed and the character moves faster than 20,
				// leading tiles already behind it are dropped. At least one is dropped, the tile
				// it stands on.
				if (pathState == PathStatus.Found && path.Count > 1 && character.Velocity.Length() > 20f)
				{
					skip = CountTilesBehind(path);

					if (skip == 0)
						skip = 1;
				}

				foreach (Point tile in path)
				{
					if (skip > 0)
						skip--;
					else
						waypointPositions.Enqueue(new Vector2(tile.X * 64f + 32f, tile.Y * 64f + 32f));
				}

				waypoints.Clear();
				arrivalRadius = 60f;

				// A path found with a nonzero depth sets usingOverride, so the next search runs at
				// depth 0, and if that succeeds the depth returns to 0. Depth-based paths replan
				// after 0.24 more seconds, others after 0.6.
				if (usingOverride)
				{
					usingOverride = false;
					searchDepth = 0;
				}
				else if (searchDepth != 0)
				{
					usingOverride = true;
				}
				else
				{
					searchDepth = 0;
				}

				pathState = PathStatus.Found;
				pathBuilt = true;

				if (searchDepth != 0)
					updateTimer = 0.36f;
				else
					updateTimer = 0f;
			}
			else if (planState == PathStatus.Failed)
			{
				Reset(false);

				// Neighbours are tried down, up, right, then left, with a value of 1 counting as
				// blocked; if all four are blocked, escape stays at tile 0,0. Without a queued
				// goal, a depth above 2 drops by one, and a depth of 2 or less becomes the map's
				// AIBlockMaxOverrideIndex.
				if (!usingOverride)
				{
					Point current = CurrentTile();
					Point escape = Point.Zero;

					if (GameSession.Match.map.AIBlockTiles[current.X, current.Y + 1] != 1)
						escape = new Point(current.X, current.Y + 1);
					else if (GameSession.Match.map.AIBlockTiles[current.X, current.Y - 1] != 1)
						escape = new Point(current.X, current.Y - 1);
					else if (GameSession.Match.map.AIBlockTiles[current.X + 1, current.Y] != 1)
						escape = new Point(current.X + 1, current.Y);
					else if (GameSession.Match.map.AIBlockTiles[current.X - 1, current.Y] != 1)
						escape = new Point(current.X - 1, current.Y);

					waypointPositions.Clear();
					waypointPositions.Enqueue(new Vector2(escape.X * 64f + 32f, escape.Y * 64f + 32f));
					arrivalRadius = 20f;
					planState = PathStatus.Idle;
					pathState = PathStatus.Found;

					if (waypoints.Count > 0)
						SetGoal(waypoints.Dequeue());
					else if (searchDepth > 2)
						searchDepth = Math.Max(2, searchDepth - 1);
					else
						searchDepth = GameSession.Match.map.AIBlockMaxOverrideIndex;
				}

				usingOverride = false;
			}
		}

		if (planState == PathStatus.Found && waypointPositions.Count == 0)
			Reset(true);

		return pathBuilt;
	}

	private Point CurrentTile()
	{
		// Inverse of the tile-centre formula, rounded to the nearest tile: x 100 gives (100 - 32)
		// / 64 = 1.06, which is tile 1.
		return new Point(Convert.ToInt32((character.Position.X - 32f) / 64f), Convert.ToInt32((character.Position.Y - 32f) / 64f));
	}

	/// <summary>
	/// Counts leading path tiles whose centres lie behind the character along its dominant velocity
	/// axis, stopping at the first that is not. Moving right at x 200, centres 96 and 160 count and
	/// 224 stops the count, giving 2.
	/// </summary>
	private int CountTilesBehind(LinkedList<Point> path)
	{
		int count = 0;
		Vector2 velocity = character.Velocity;
		Vector2 position = character.Position;

		if (Math.Abs(velocity.X) > Math.Abs(velocity.Y))
		{
			if (velocity.X > 0f)
			{
				foreach (Point tile in path)
				{
					if (!(tile.X * 64f + 32f < position.X))
						break;
					count++;
				}
			}
			else
			{
				foreach (Point tile in path)
				{
					if (!(tile.X * 64f + 32f > position.X))
						break;
					count++;
				}
			}
		}
		else if (velocity.Y > 0f)
		{
			foreach (Point tile in path)
			{
				if (!(tile.Y * 64f + 32f < position.Y))
					break;
				count++;
			}
		}
		else
		{
			foreach (Point tile in path)
			{
				if (!(tile.Y * 64f + 32f > position.Y))
					break;
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// Takes the best open tile and adds each neighbour not already open or closed, with its map
	/// heuristic and one more step, recording its parent; the first parent recorded is kept. The
	/// goal check follows the neighbour pass, and an empty open list marks the plan Failed.
	/// </summary>
	private void Expand(int depth, bool forceExpand)
	{
		Actor current;

		if (!TryGetNext(out current))
		{
			planState = PathStatus.Failed;
			return;
		}

		Point tile = current.Tile;

		foreach (Point neighbour in GameSession.Match.map.OpenMapTiles(tile, depth, forceExpand))
		{
			Actor next = new Actor(neighbour, GameSession.Match.map.StepDistanceToEnd(neighbour, goal), current.Steps + 1);

			if (!Contains(openList, neighbour) && !Contains(closedList, neighbour))
			{
				openList.Add(next);
				cameFrom[neighbour] = current.Tile;
			}
		}

		if (tile == goal)
			planState = PathStatus.Found;

		openList.Remove(current);
		closedList.Add(current);
	}

	private static bool Contains(List<Actor> list, Point tile)
	{
		bool found = false;

		foreach (Actor entry in list)
		{
			if (entry.Tile == tile)
				found = true;
		}

		return found;
	}

	/// <summary>
	/// Each call counts one iteration. Greedy picks the smallest heuristic and keeps the first of
	/// equal ones; A* uses steps plus heuristic and breaks ties toward more steps.
	/// </summary>
	private bool TryGetNext(out Actor next)
	{
		next = default(Actor);
		bool found = false;
		float best = float.PositiveInfinity;
		float cost = 0f;

		if (openList.Count == 0)
			return false;

		switch (mode)
		{
			case SearchMode.BreadthFirst:
				iterations++;
				next = openList[0];
				found = true;
				break;
			case SearchMode.Greedy:
				iterations++;
				foreach (Actor candidate in openList)
				{
					cost = candidate.Distance;

					if (cost < best)
					{
						found = true;
						next = candidate;
						best = cost;
					}
				}
				break;
			case SearchMode.AStar:
				iterations++;
				foreach (Actor candidate in openList)
				{
					cost = TotalCost(candidate);

					if (cost < best || (cost == best && candidate.Steps > next.Steps))
					{
						found = true;
						next = candidate;
						best = cost;
					}
				}
				break;
		}

		return found;
	}

	private static float TotalCost(Actor actor)
	{
		return actor.Steps + actor.Distance;
	}

	/// <summary>
	/// Walks parents back from the goal; the start tile has none, so the list runs from start to
	/// goal. It is empty unless the plan is Found.
	/// </summary>
	public LinkedList<Point> BuildPath()
	{
		LinkedList<Point> path = new LinkedList<Point>();

		if (planState == PathStatus.Found)
		{
			Point tile = goal;
			path.AddFirst(tile);

			while (cameFrom.ContainsKey(tile))
			{
				tile = cameFrom[tile];
				path.AddFirst(tile);
			}
		}

		return path;
	}

	public float DistanceToTarget()
	{
		return Vector2.Distance(character.Position, target);
	}

	/// <summary>
	/// Measures to target, not to the queued positions. At speed 400 or more the radius grows by
	/// half, so 60 becomes 90.
	/// </summary>
	public bool HasArrived()
	{
		if (character.Velocity.Length() < 400f)
			return DistanceToTarget() < arrivalRadius;

		return DistanceToTarget() < arrivalRadius * 1.5f;
	}

	private struct Actor
	{
		public Point Tile;

		public int Distance;

		public int Steps;

		public Actor(Point start, int distance, int steps)
		{
			Tile = start;
			Distance = distance;
			Steps = steps;
		}
	}
}
