using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// An AI waypoint. Roads are the numbers of the roads it lies on; Objective says what it
    /// marks (compare GameTypes.AIPointObjectives).
    /// </summary>
    public class AIPoint
    {
        public Vector2 MapPosition { get; set; }
        public int Objective { get; set; }
        public List<int> Roads { get; set; }
        public int Size { get; set; }
        public bool Small { get; set; }

        public AIPoint()
        {
            Roads = new List<int>();
        }
    }

    /// <summary>
    /// The AI waypoints of a map, with the lookups the AI plans its routes with.
    /// </summary>
    public class AIPoints : List<AIPoint>
    {
        /// <summary>
        /// The first number of a that b also holds, or -1 when they share none.
        /// </summary>
        public static int FindCommonInt(List<int> a, List<int> b)
        {
            foreach (int value in a)
            {
                if (b.Contains(value))
                    return value;
            }
            return -1;
        }

        public AIPoint getClosestAIPoint(Vector2 position)
        {
            AIPoint closest = null;
            float closestDistance = float.MaxValue;
            foreach (AIPoint point in this)
            {
                float distance = Vector2.DistanceSquared(position, point.MapPosition);
                if (distance < closestDistance)
                {
                    closest = point;
                    closestDistance = distance;
                }
            }
            return closest;
        }

        /// <summary>
        /// The first point with that objective, or null.
        /// </summary>
        public AIPoint getAIPointbyObjective(int objective)
        {
            return Find(p => p.Objective == objective);
        }

        public AIPoint getRandomAIPoint()
        {
            if (Count == 0)
                return null;
            return this[RandomMath.Random.Next(Count)];
        }

        /// <summary>
        /// A point that shares a road with both current and goal, so the route can change roads
        /// there; the goal itself when no such point exists.
        /// </summary>
        public AIPoint getNavigatorDirection(AIPoint current, AIPoint goal)
        {
            AIPoint best = goal;
            float bestDistance = float.MaxValue;
            foreach (AIPoint point in this)
            {
                if (point == current || FindCommonInt(point.Roads, current.Roads) < 0 || FindCommonInt(point.Roads, goal.Roads) < 0)
                    continue;
                float distance = Vector2.DistanceSquared(point.MapPosition, goal.MapPosition);
                if (distance < bestDistance)
                {
                    best = point;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// The point after current on the road it shares with target: of the points on that road,
        /// the one nearest to current among those nearer to target than current is. Returns
        /// target when there is none. The flag does not change the choice.
        /// </summary>
        public AIPoint getNextAIPoint(AIPoint current, AIPoint target, bool flag)
        {
            int road = FindCommonInt(current.Roads, target.Roads);
            float currentToTarget = Vector2.DistanceSquared(current.MapPosition, target.MapPosition);
            AIPoint next = target;
            float nextDistance = float.MaxValue;
            foreach (AIPoint point in this)
            {
                if (point == current || point == target || !point.Roads.Contains(road))
                    continue;
                if (Vector2.DistanceSquared(point.MapPosition, target.MapPosition) >= currentToTarget)
                    continue;
                float distance = Vector2.DistanceSquared(point.MapPosition, current.MapPosition);
                if (distance < nextDistance)
                {
                    next = point;
                    nextDistance = distance;
                }
            }
            return next;
        }
    }
}
