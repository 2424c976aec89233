/*
 * Builds the scripted intro for one map by filling the camera and banner lists of the CameraTrack
 * base. It adds nine CameraMover steps and eight Banner steps. It then calls Reset once both lists
 * are in place. Banner text comes from localized resources, including a description looked up
 * under a fixed prefix plus the map's lowercased name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using AbroniumData;
using Abronium;

/// <summary>
/// Scripted intro: camera moves paired with banners.
/// </summary>
internal sealed class LevelSetup : CameraTrack
{
    public LevelSetup(ContentManager content, Map map)
    {
        // The numeric arguments are passed through to CameraMover as they stand; the steps run in
        // the order they are added.
        CameraSteps = new List<CameraMover>();
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 2f, 3f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.8f, 5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 0.8f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 2.18f, 6f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(1, 0, 1, 1), 0.8f, 3f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 1f, 5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionUnchanged, SettingPair.Empty(), 0.8f, 3f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1f, 0.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 3f, 5f));

        DrawSteps = new List<Banner>();
        // Banners with string.Empty and an empty icon list still take up a slot in the sequence,
        // carrying only their number.
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 3f));

        // ResourceManager.GetString returns null when no resource matches the key, so a map
        // without a description entry ends up here as null.
        string mapDescription = LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279168577) + map.Name.ToLower());
        // Falls back to an empty string so the banner never receives null text.
        if (mapDescription == null)
            mapDescription = string.Empty;

        DrawSteps.Add(new Banner(new List<int>(), mapDescription, 5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 2.5f));

        // This is the only banner given an icon, with the single id 0.
        List<int> iconIds = new List<int>();
        iconIds.Add(0);
        DrawSteps.Add(new Banner(iconIds, LocalizedStrings.LocalizedText102, 6f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 3f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText068, 5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 3.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 5f));

        // Called last, once both CameraSteps and DrawSteps are filled.
        Reset();
    }
}
