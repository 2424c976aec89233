/*
 * Builds a fixed intro sequence for a race level: eleven camera moves and eight timed banners,
 * then resets the track.
 */
using AbroniumData;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Abronium;

internal sealed class RaceLevel2 : CameraTrack
{
    public RaceLevel2(ContentManager contentLoader, Map levelMap)
    {
        CameraSteps = new List<CameraMover>();
        // Each entry is one step of the track; most follow the dynamic position or keep it
        // unchanged, while the two fixed-position steps target the level's first race point.
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 2f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.8f, 5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 2.18f, 1.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 2.18f, 3f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 0.7f, 1f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 0.7f, 5f));
        // Requires levelMap.RACEPoints to have an entry at index 0.
        CameraSteps.Add(new CameraMover(levelMap.RACEPoints[0].MapPosition, SpawnKind.PositionToFixed, SettingPair.Empty(), 2f, 0f, 1.5f));
        CameraSteps.Add(new CameraMover(levelMap.RACEPoints[0].MapPosition, SpawnKind.PositionFixed, SettingPair.Empty(), 2f, 0f, 5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1f, 1.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 3f, 5f));

        DrawSteps = new List<Banner>();
        // Banners with empty text alternate with the localized-text banners, each one carrying its
        // own time value as the third argument.
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 2.5f));
        // The resource key is a decoded prefix plus the map name in lower case; ResourceManager
        // returns null for a missing key, so the level-name banner falls back to empty text.
        string str = LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279168577) + levelMap.Name.ToLower());
        if (str == null)
        {
            str = string.Empty;
        }
        DrawSteps.Add(new Banner(new List<int>(), str, 5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 5.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText100, 5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText078, 5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 3.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 5f));
        // Reset is called last, after both CameraSteps and DrawSteps are fully built.
        Reset();
    }
}
