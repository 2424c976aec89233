/*
 * Builds two fixed cutscene tracks, each as a list of camera steps and a list of banners, and
 * calls Reset once both lists are filled. The opening track aims two steps at the selected entry
 * of the match's effect pool and picks one of two texts from a config setting.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AbroniumData;
using Abronium;

#region Opening
internal sealed class OpeningScreen : CameraTrack
{
    public OpeningScreen(ContentManager content, Map map)
    {
        // Picture for the first, Race-style banner, the only banner in this track given a texture.
        Texture2D picture = content.Load<Texture2D>(StringDecoder.GetString(279171677));

        CameraSteps = new List<CameraMover>();
        // The track starts and ends on PositionToDynamic steps; the fixed-position pair in the
        // middle is the only part tied to a world point.
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2f));
        // Both this pan and the following zoom aim at the position of effectPool[effectPool.selectedIndex] as it is when the
        // track is built.
        CameraSteps.Add(new CameraMover(GameSession.Match.effectPool[GameSession.Match.effectPool.selectedIndex].Position, SpawnKind.PositionToFixed, SettingPair.Empty(), 1.3f, 0f, 2.5f));
        CameraSteps.Add(new CameraMover(GameSession.Match.effectPool[GameSession.Match.effectPool.selectedIndex].Position, SpawnKind.PositionFixed, SettingPair.Empty(), 1.3f, 0f, 5.875f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.3f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 4f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, picture, 2.5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.375f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText070, 5.125f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText071, 3.75f));
        // Config entry 2 picks text 072 when its value is 0 and text 073 for any other value; both
        // banners get the same 4f length.
        if (GameHost.Config[2].SettingValue == 0)
        {
            DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText072, 4f));
        }
        else
        {
            DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText073, 4f));
        }
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 4f));

        Reset();
    }
}
#endregion

#region Loading
internal sealed class LoadingScreen : CameraTrack
{
    public LoadingScreen(ContentManager content)
    {
        Texture2D picture = content.Load<Texture2D>(StringDecoder.GetString(279168457));

        CameraSteps = new List<CameraMover>();
        // The first two steps share SettingPair(1,0,1,0) and the next three share (0,1,0,0); only
        // the last step goes back to PositionToDynamic with an empty pair.
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(1, 0, 1, 0), 0.6f, 2.5f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(1, 0, 1, 0), 1.6f, 4f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamicChaser, new SettingPair(0, 1, 0, 0), 1.6f, 3.125f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(0, 1, 0, 0), 1.6f, 1f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionDynamicChaser, new SettingPair(0, 1, 0, 0), 1.2f, 4.375f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 5f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, picture, 2.5f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText087, 6.25f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1f));
        // The only banner in either track with an icon: a one-item list holding id 1.
        List<int> icons = new List<int>();
        icons.Add(1);
        DrawSteps.Add(new Banner(icons, LocalizedStrings.LocalizedText113, 3.75f));
        DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 5f));

        // The last numbers of the camera steps add up to 20, the same total as the banner lengths
        // (2.5 + 1.5 + 6.25 + 1 + 3.75 + 5).
        Reset();
    }
}
#endregion
