using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace AbroniumData
{
    /// <summary>
    /// One entry of the map catalogue.
    /// </summary>
    public class MapListItem
    {
        public string Name { get; set; }
        public string PrintName { get; set; }
        public string Description { get; set; }
        public MapTypes MapType { get; set; }
        public string GameMode { get; set; }
        public bool TeamMatch { get; set; }
        public int MedalsRequired { get; set; }
        public Texture2D OverviewTexture { get; set; }
    }

    /// <summary>
    /// The catalogue of playable maps and the selected one.
    /// </summary>
    public class MapList : ICloneable
    {
        public List<MapListItem> Maps { get; set; }
        public MapListItem SelectedMap { get; set; }

        /// <summary>
        /// The first maxCount maps; with filter set and a map type other than All, only the
        /// maps of that type.
        /// </summary>
        public List<MapListItem> GetFilteredMapList(bool filter, MapTypes mapType, int maxCount)
        {
            List<MapListItem> filtered = new List<MapListItem>();
            foreach (MapListItem item in Maps)
            {
                if (filtered.Count >= maxCount)
                    break;
                if (Matches(item, filter, mapType))
                    filtered.Add(item);
            }
            return filtered;
        }

        /// <summary>
        /// Selects the next map that passes the filter, after the last map the first; with no
        /// map selected, the first that passes.
        /// </summary>
        public void NextMap(bool filter, MapTypes mapType)
        {
            int start = Maps.IndexOf(SelectedMap);
            for (int step = 1; step <= Maps.Count; step++)
            {
                MapListItem item = Maps[(start + step) % Maps.Count];
                if (Matches(item, filter, mapType))
                {
                    SelectedMap = item;
                    return;
                }
            }
        }

        private static bool Matches(MapListItem item, bool filter, MapTypes mapType)
        {
            return !filter || mapType == MapTypes.All || item.MapType == mapType;
        }

        /// <summary>
        /// A copy with its own list of the same entries.
        /// </summary>
        public object Clone()
        {
            MapList copy = (MapList)MemberwiseClone();
            copy.Maps = new List<MapListItem>(Maps);
            return copy;
        }
    }
}
