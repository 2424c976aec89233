/*
 * Builds the race-mode intro as a CameraTrack: seven camera moves and six banners are added in
 * order, then Reset is called. The banners alternate empty pauses with text: the localized map
 * name, the time limit in minutes, and a closing message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using AbroniumData;
using Abronium;

sealed internal class RaceHud : CameraTrack
{
    public RaceHud(ContentManager Content, Map Map)
    {
        CameraSteps = new List<CameraMover>();

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 2.0f, 3.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.8f, 5.0f));
        // These two steps fix the camera on the first race point, so the map needs at least one
        // RACEPoints entry or indexing throws.
        CameraSteps.Add(new CameraMover(Map.RACEPoints[0].MapPosition, SpawnKind.PositionToFixed, SettingPair.Empty(), 2.0f, 0.0f, 1.5f));
        CameraSteps.Add(new CameraMover(Map.RACEPoints[0].MapPosition, SpawnKind.PositionFixed, SettingPair.Empty(), 2.0f, 0.0f, 4.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.0f, 1.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.0f, 1.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 3.0f, 5f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(new List<int>(), "", 3f));
        // The resource key is a decoded prefix plus the lower-case map name. A missing resource
        // returns null, which is replaced by an empty string because Banner.Draw reads
        // Text.Length.
        string MapName = LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279168577) + Map.Name.ToLower());
        if (MapName == null) MapName = "";
        DrawSteps.Add(new Banner(new List<int>(), MapName, 5f));
        DrawSteps.Add(new Banner(new List<int>(), "", 1.5f));
        DrawSteps.Add(new Banner(new List<int>(), String.Format(LocalizedStrings.LocalizedText094, MatchRules.TimeLimit.TotalMinutes.ToString()), 4f));
        DrawSteps.Add(new Banner(new List<int>(), "", 3f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 5f));

        Reset();
    }
}
