/*
 * Builds, for each map type, a preview texture and a localized label from a MapList and serves
 * them by MapTypes. The constructor keeps the first item seen for each map type and skips later
 * duplicates, so their GameMode preview is never loaded. A failed texture load leaves Preview null
 * instead of stopping construction. Clear empties every entry and then drops the dictionary
 * itself, so GetEntry cannot be used after it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AbroniumData;

/// <summary>
/// Holds preview textures and localized names of the available maps.
/// </summary>
public sealed class MapTextureCache
{
    private Dictionary<MapTypes, MapTextureEntry> entries;

    public MapTextureCache(ContentManager content, MapList mapList)
    {
        entries = new Dictionary<MapTypes, MapTextureEntry>();
        foreach (MapListItem item in mapList.Maps)
        {
            if (entries.ContainsKey(item.MapType))
                continue;

            MapTextureEntry entry = new MapTextureEntry();
            try
            {
                // The path is a fixed prefix plus the item's GameMode, not its MapType.
                entry.Preview = content.Load<Texture2D>(StringDecoder.GetString(279180571) + item.GameMode);
            }
            catch
            {
                // Any load exception is swallowed, so callers must handle a null Preview.
                entry.Preview = null;
            }
            entry.Label = MapName(item.MapType);
            entries.Add(item.MapType, entry);
        }
    }

    /// <summary>
    /// Static, so it can be used without a cache; map types without a case get an empty string.
    /// </summary>
    public static string MapName(MapTypes mapType)
    {
        switch (mapType)
        {
            case MapTypes.All:
                return LocalizedStrings.LocalizedText001;
            case MapTypes.CTF:
                return LocalizedStrings.LocalizedText005;
            case MapTypes.RACE:
                return LocalizedStrings.LocalizedText012;
            case MapTypes.LAPRACE:
                return LocalizedStrings.LocalizedText009;
            case MapTypes.DM:
                return LocalizedStrings.LocalizedText006;
            case MapTypes.FB:
                return LocalizedStrings.LocalizedText007;
            case MapTypes.CHASE:
                return LocalizedStrings.LocalizedText002;
            case MapTypes.FETCH:
                return LocalizedStrings.LocalizedText008;
            case MapTypes.CLAIM:
                return LocalizedStrings.LocalizedText004;
            case MapTypes.RECLAIM:
                return LocalizedStrings.LocalizedText013;
            case MapTypes.CHECKPOINTFREE:
                return LocalizedStrings.LocalizedText003;
            default:
                return string.Empty;
        }
    }

    public MapTextureEntry GetEntry(MapTypes mapType)
    {
        // The dictionary indexer throws KeyNotFoundException for a map type that was not in the
        // list.
        return entries[mapType];
    }

    public void Clear()
    {
        // The entries are cleared in place, so any code still holding a MapTextureEntry sees null
        // fields afterwards.
        foreach (MapTextureEntry entry in entries.Values)
        {
            entry.Preview = null;
            entry.Label = null;
        }
        entries.Clear();
        entries = null;
    }

    /// <summary>
    /// A mutable holder; GetEntry returns the stored instance itself, not a copy.
    /// </summary>
    public sealed class MapTextureEntry
    {
        public Texture2D Preview;
        public string Label;
    }
}
