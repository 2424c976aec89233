/*
 * Builds a fixed sequence for a CameraTrack: seven CameraMover steps in CameraSteps and six Banner
 * steps in DrawSteps, then calls Reset. The first banner uses the Race style with a texture loaded
 * through the content manager; the rest carry texts with empty int lists. Only the fifth banner
 * varies, choosing between two localized texts from a config setting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using AbroniumData;
using FarseerPhysics;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Serialization;
using GameTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Abronium;

internal sealed class SpawnSet : CameraTrack
{
    public SpawnSet(ContentManager content)
    {
        Texture2D texture2D = content.Load<Texture2D>(StringDecoder.GetString(279172344));
        this.CameraSteps = new List<CameraMover>();
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        // The only step given an explicit SettingPair, built from four zeros rather than
        // SettingPair.Empty().
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 0, 0, 0), 1.7f, 2f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicTarget, SettingPair.Empty(), 1.7f, 2f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicTarget, SettingPair.Empty(), 1f, 4f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicOpponentClosestToTarget, SettingPair.Empty(), 1f, 1.5f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1f, 2.5f));
        this.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.7f, 4f));
        this.DrawSteps = new List<Banner>();
        this.DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, texture2D, 2.5f));
        this.DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1f));
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText111, 3f));
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText098, 4f));
        // A SettingValue of zero picks LocalizedText095; any other value picks LocalizedText096.
        if (GameHost.Config[2].SettingValue == 0)
        {
            this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText095, 4f));
        }
        else
        {
            this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText096, 4f));
        }
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4f));
        // Runs only once both lists are filled, so Reset sees the complete CameraSteps and
        // DrawSteps.
        this.Reset();
    }
}
