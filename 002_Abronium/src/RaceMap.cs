/*
 * Builds the camera introduction for a race map as a list of camera moves and a list of text
 * banners, then calls Reset. Two opening moves come first, then one fixed move per race point,
 * then three closing moves. The banners include the map's localized description, looked up by
 * name, placed among empty and localized captions.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Abronium;

/// <summary>
/// The camera introduction that sweeps over the points of a race map.
/// </summary>
internal sealed class RaceMap : CameraTrack
{
    public RaceMap(ContentManager content, AbroniumData.Map map)
    {
        CameraSteps = new List<CameraMover>();
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 2f, 3f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.8f, 5f));

        // The point moves share a total of 6: four points get 1.5 each. With no points the
        // quotient is infinite, but the loop adds nothing, so it is never used.
        float pointDuration = 6f / map.RACEPoints.Count;

        foreach (AbroniumData.RACEPoint point in map.RACEPoints)
        {
            CameraSteps.Add(new CameraMover(point.MapPosition, SpawnKind.PositionToFixed, SettingPair.Empty(), 1f, 0f, pointDuration));
        }

        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 0.8f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1f, 3f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 3f, 5f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 3f));

        // The key is a fixed prefix plus the lowercase map name. ResourceManager.GetString returns
        // null for a missing key, and that becomes an empty banner.
        string mapDescription = LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279168577) + map.Name.ToLower());

        if (mapDescription == null)
        {
            mapDescription = string.Empty;
        }

        DrawSteps.Add(new Banner(new List<int>(), mapDescription, 5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 6f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText077, 4f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 5f));

        // Runs last, after both lists are filled.
        Reset();
    }
}
