/*
 * Builds the camera track for another stage in the same way as StageOneScreen: it loads a spawn
 * texture, adds twelve camera moves and eight banners, and finishes with Reset. Unlike
 * StageOneScreen, its constructor takes no map.
 */
#define TRACE
using System.Collections.Generic;
using Abronium;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Четвертая миссия первого мода.
/// </summary>
internal sealed class StageTwoScreen : CameraTrack
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="content">Менеджер контента.</param>
    public StageTwoScreen(ContentManager content)
    {
        // This texture is used only by the opening Race-style banner.
        Texture2D spawnTexture = content.Load<Texture2D>(StringDecoder.GetString(279167858));

        CameraSteps = new List<CameraMover>();
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.0f, 1.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.0f, 1.0f));

        // Five consecutive chaser steps follow, all passing SettingPair(1, 0, 0, 0), where
        // StageOneScreen passes all zeros.
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(1, 0, 0, 0), 1.0f, 3.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(1, 0, 0, 0), 1.0f, 1.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(1, 0, 0, 0), 1.7f, 1.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(1, 0, 0, 0), 1.7f, 3.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(1, 0, 0, 0), 1.0f, 1.0f));

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.0f, 3.0f));
        // This is the only step in either stage whose SettingPair has a non-zero third value.
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, new SettingPair(0, 0, 1, 0), 1.0f, 1.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.7f, 1.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.7f, 3.0f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, spawnTexture, 2.5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));

        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText099, 4.0f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.0f));
        // One list holding 0 is passed to two banners, so both refer to the same instance. A
        // change made through either banner would be seen by the other.
        List<int> waves = new List<int> { 0 };
        DrawSteps.Add(new Banner(waves, LocalizedStrings.LocalizedText101, 4.0f));

        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 0.5f));
        DrawSteps.Add(new Banner(waves, LocalizedStrings.LocalizedText067, 4.0f));

        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4.0f));

        // Reset runs after both lists are complete, so the track starts from its first camera step
        // and first banner.
        Reset();
    }
}
