/*
 * Builds the standard intro as a CameraTrack of seven camera moves and seven banners, then calls
 * Reset. The first banner is Race style and shows the loaded picture over the rotating rings; the
 * rest are empty pauses or localized text.
 */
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

sealed internal class StandardHud : CameraTrack
{
    public StandardHud(ContentManager content, Map Map)
    {
        Texture2D tex = content.Load<Texture2D>(StringDecoder.GetString(279169759));

        CameraSteps = new List<CameraMover>();

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(0, 0, 0, 0), 1.3f, 5.875f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 4.0f));

        DrawSteps = new List<Banner>();
        // Banner durations add up to 21.75 time units: 2.5, 1.375, 5.125, 3.75, 4, 1 and 4.
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, "", tex, 2.5f));
        // An empty-text Start banner with no picture or icons draws nothing, so it acts as a timed
        // gap between messages.
        DrawSteps.Add(new Banner(new List<int>(), "", 1.375f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText089, 5.125f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText108, 3.75f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText074, 4f));
        DrawSteps.Add(new Banner(new List<int>(), "",  1f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4f));

        Reset();
    }
}
