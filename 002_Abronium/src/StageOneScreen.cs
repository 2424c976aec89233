/*
 * Defines a scripted camera track for one stage. The constructor loads a spawn texture and fills
 * CameraSteps with seven camera moves and DrawSteps with nine banners. It then calls Reset so the
 * track starts from a state built on both complete lists.
 */
#define TRACE
using System.Collections.Generic;
using Abronium;
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AbroniumData;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Третья миссия первого мода.
/// </summary>
internal sealed class StageOneScreen : CameraTrack
{
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="content">Менеджер контента.</param>
    /// <param name="map">Карта.</param>
    public StageOneScreen(ContentManager content, Map map)
    {
        Texture2D spawnTexture = content.Load<Texture2D>(StringDecoder.GetString(279169759));

        CameraSteps = new List<CameraMover>();
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.0f));

        // These two chaser steps pass an explicit all-zero SettingPair instead of
        // SettingPair.Empty(), unlike the steps around them.
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 1.3f, 3.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(0, 0, 0, 0), 1.3f, 8.0f));

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.0f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 4.0f));

        DrawSteps = new List<Banner>();
        // Only the opening banner uses the Race style and carries the loaded texture. Every later
        // banner gets a text, which may be empty, and its own new empty int list.
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, spawnTexture, 2.5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));

        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText089, 3.0f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 0.5f));

        // Each of these text banners is built with a separate new list, so no two banners share
        // one.
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText108, 4.0f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText075, 4.0f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText107, 4.0f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 0.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4.0f));

        // Reset is called last, after both lists are filled, so it sees every camera step and
        // banner.
        Reset();
    }
}
