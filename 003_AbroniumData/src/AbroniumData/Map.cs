using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AbroniumData
{
    /// <summary>
    /// A level as loaded from content. The statics hold the state of the round being played.
    /// </summary>
    public class Map : ICloneable
    {
        public static MapTypes currentGameMode;
        public static bool currentTeamMatch;
        public static TimeSpan startTicks;

        public string Name { get; set; }
        public MapTypes MapType { get; set; }
        public string GameMode { get; set; }
        public bool TeamMatch { get; set; }
        public int SettingsID { get; set; }
        public List<int> ObjectSettings { get; set; }
        public Teams Teams { get; set; }

        public Point MapDimensions { get; set; }
        public Point TileSize { get; set; }
        public List<MaterialInfo> Materials { get; set; }
        public List<MapLayer> Layers { get; set; }

        public List<MapObject> MapObjects { get; set; }
        public List<object> ModelObjects { get; set; }
        public List<SpawnMapPosition> SpawnMapPositions { get; set; }
        public List<EnergyBaseObject> EnergyBaseObjects { get; set; }
        public List<CollisionRectangleObject> CollisionRectangleObjects { get; set; }
        public List<VectorSprite> CollisionVectors { get; set; }
        public List<Asteroid> AsteroidObjects { get; set; }

        public List<RACEPoint> RACEPoints { get; set; }
        public float TotalLapLength { get; set; }

        public AIPoints AIPointsHolder { get; set; }
        /// <summary>
        /// Per tile: 0 open, 1 blocked, and n above 1 passable only at a search depth of n or
        /// more.
        /// </summary>
        public int[,] AIBlockTiles { get; set; }
        public int AIBlockMaxOverrideIndex { get; set; }

        public Texture2D IngameMap { get; set; }
        public float ZoomLevel { get; set; }
        public bool StarsBackground { get; set; }
        public string Clouds { get; set; }
        public Texture2D CloudTexture { get; set; }
        public float LightAmbience { get; set; }
        public LightSourceList LightSources { get; set; }
        public ConvexHullList ConvexHulls { get; set; }
        public string AmbienceCueName { get; set; }
        public string MusicCueName { get; set; }
        public float BaseDrag { get; set; }
        public TimeSpan StartTicks { get; set; }

        public Map()
        {
            ObjectSettings = new List<int>();
            Teams = new Teams();
            Materials = new List<MaterialInfo>();
            Layers = new List<MapLayer>();
            MapObjects = new List<MapObject>();
            ModelObjects = new List<object>();
            SpawnMapPositions = new List<SpawnMapPosition>();
            EnergyBaseObjects = new List<EnergyBaseObject>();
            CollisionRectangleObjects = new List<CollisionRectangleObject>();
            CollisionVectors = new List<VectorSprite>();
            AsteroidObjects = new List<Asteroid>();
            RACEPoints = new List<RACEPoint>();
            AIPointsHolder = new AIPoints();
            AIBlockTiles = new int[0, 0];
            Clouds = string.Empty;
            AmbienceCueName = string.Empty;
            LightSources = new LightSourceList();
            ConvexHulls = new ConvexHullList();
        }

        /// <summary>
        /// The race point after the one numbered nr; after the last comes point 0. Null when
        /// the map has no such point.
        /// </summary>
        public RACEPoint GetNextRacePoint(int nr)
        {
            if (RACEPoints.Count == 0)
                return null;
            int next = (nr + 1) % RACEPoints.Count;
            return RACEPoints.Find(p => p.Nr == next);
        }

        /// <summary>
        /// Where the energy base nearest to the position stands; the position itself when the
        /// map has none.
        /// </summary>
        public Vector2 GetClosestBase(Vector2 position)
        {
            Vector2 closest = position;
            float closestDistance = float.MaxValue;
            foreach (EnergyBaseObject energyBase in EnergyBaseObjects)
            {
                float distance = Vector2.DistanceSquared(position, energyBase.MapPosition);
                if (distance < closestDistance)
                {
                    closest = energyBase.MapPosition;
                    closestDistance = distance;
                }
            }
            return closest;
        }

        /// <summary>
        /// Orders race entries {laps, race point, remaining or finish time, player} by laps,
        /// most first, then by the third value, least first.
        /// </summary>
        public static int RACEPositionComparer(int[] a, int[] b)
        {
            if (a[0] != b[0])
                return b[0].CompareTo(a[0]);
            return a[2].CompareTo(b[2]);
        }

        /// <summary>
        /// The number of tile steps between two tiles when moving only along rows and columns.
        /// </summary>
        public static int StepDistance(Point from, Point to)
        {
            return Math.Abs(to.X - from.X) + Math.Abs(to.Y - from.Y);
        }

        public int StepDistanceToEnd(Point from, Point to)
        {
            return StepDistance(from, to);
        }

        /// <summary>
        /// The neighbours of a tile (below, above, right, left) that lie on the map and are open
        /// at that search depth. With forceExpand every neighbour that is not plainly blocked is
        /// open.
        /// </summary>
        public IEnumerable<Point> OpenMapTiles(Point tile, int depth, bool forceExpand)
        {
            Point[] neighbours = { new Point(tile.X, tile.Y + 1), new Point(tile.X, tile.Y - 1), new Point(tile.X + 1, tile.Y), new Point(tile.X - 1, tile.Y) };
            foreach (Point n in neighbours)
            {
                if (n.X < 0 || n.Y < 0 || n.X >= AIBlockTiles.GetLength(0) || n.Y >= AIBlockTiles.GetLength(1))
                    continue;
                int block = AIBlockTiles[n.X, n.Y];
                if (block == 0 || (block > 1 && (forceExpand || block <= depth)))
                    yield return n;
            }
        }

        /// <summary>
        /// Prepares the placed objects for the round: each empty slot starts with a full respawn
        /// timer.
        /// </summary>
        public void InitMapObjects(GraphicsDevice graphicsDevice)
        {
            foreach (MapObject mapObject in MapObjects)
                mapObject.ResetTimer();
        }

        /// <summary>
        /// A copy with its own placed objects and its own lists of what a round adds, sorts or
        /// clears, so the loaded map stays as it was.
        /// </summary>
        public object Clone()
        {
            Map copy = (Map)MemberwiseClone();
            copy.MapObjects = MapObjects.ConvertAll(o => o.Copy());
            copy.ModelObjects = new List<object>(ModelObjects);
            copy.SpawnMapPositions = new List<SpawnMapPosition>(SpawnMapPositions);
            copy.LightSources = new LightSourceList();
            copy.LightSources.AddRange(LightSources);
            return copy;
        }
    }
}
