/*
 * Builds a scripted menu sequence of camera moves and banners that the CameraTrack base plays
 * back. The number of camera steps depends on how many match players have a character.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Abronium;

sealed class MainMenuScreen3 : CameraTrack
{
    public MainMenuScreen3(Microsoft.Xna.Framework.Content.ContentManager contentManager)
    {
        Texture2D logo = contentManager.Load<Texture2D>(StringDecoder.GetString(279182766));

        base.CameraSteps = new List<CameraMover>();
        base.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        base.CameraSteps.Add(new CameraMover(Vector2.Zero, SpawnKind.PositionToDynamic, SettingPair.Empty(), 0f, 1.6f, 5f));
        int playerCount = 0;
        for (int i = 0; i < GameSession.Match.players.Length; i++)
        {
            if (GameSession.Match.players[i] != null && GameSession.Match.players[i].Character() != null)
            {
                playerCount++;
            }
        }
        // The three seconds are shared by the moves between players. With 4 counted players,
        // stepTime is 3 / 3 = 1 and the loop adds 3 target steps for indices 0, 1 and 2. With one
        // counted player the loop adds no target steps.
        float stepTime = 3f / (float)(playerCount - 1);
        for (int i = 0; i < playerCount - 1; i++)
        {
            base.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicTarget, new SettingPair(i, 0, 0, 0), 2f, stepTime));
        }
        base.CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 3f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, logo, 2.5f));
        List<int> iconIds = new List<int>();
        iconIds.Add(3);
        iconIds.Add(2);
        iconIds.Add(4);
        DrawSteps.Add(new Banner(iconIds, LocalizedStrings.LocalizedText083, 4f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText109, 4f));

        // Called last, once both step lists are assigned.
        Reset();
    }
}
