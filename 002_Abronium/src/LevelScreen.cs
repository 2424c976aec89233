using AbroniumData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Collections.Generic;
using Abronium;

/// <summary>
/// Builds a fixed intro sequence of camera moves and banners; from the map, only its name is read.
/// </summary>
sealed class LevelScreen : CameraTrack
{
    public LevelScreen(ContentManager content, Map map)
    {
        // Three pairs of camera steps: the first pair starts at (1000, 1000), the others at
        // Vector2.Zero, and each pair ends with a (1, 1) step using 2f.
        CameraSteps = new List<CameraMover>();
        CameraSteps.Add(new CameraMover(new Vector2(1000f, 1000f), SpawnKind.PositionToFixed, SettingPair.Empty(), 0f, 0.5f, 5f));
        CameraSteps.Add(new CameraMover(new Vector2(1f, 1f), SpawnKind.PositionToFixed, SettingPair.Empty(), 0f, 2f, 5f));

        CameraSteps.Add(new CameraMover(Vector2.Zero, SpawnKind.PositionToFixed, SettingPair.Empty(), 0f, 0.5f, 5f));
        CameraSteps.Add(new CameraMover(new Vector2(1f, 1f), SpawnKind.PositionToFixed, SettingPair.Empty(), 0f, 2f, 5f));

        CameraSteps.Add(new CameraMover(Vector2.Zero, SpawnKind.PositionToFixed, SettingPair.Empty(), 0f, 0.5f, 5f));
        CameraSteps.Add(new CameraMover(new Vector2(1f, 1f), SpawnKind.PositionToFixed, SettingPair.Empty(), 0f, 2f, 5f));

        DrawSteps = new List<Banner>();
        DrawSteps.Add(new Banner(new List<int>(), StringDecoder.GetString(279168594), 3f));
        DrawSteps.Add(new Banner(new List<int>(), string.Empty, 3f));

        // Map name.
        string name = LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279168577) + map.Name.ToLower());
        // ResourceManager.GetString returns null for a missing key; the empty fallback keeps the
        // banner text non-null.
        if (name == null)
        {
            name = string.Empty;
        }
        DrawSteps.Add(new Banner(new List<int>(), name, 3f));

        List<int> cutLines = new List<int>();
        cutLines.Add(0);
        cutLines.Add(1);
        cutLines.Add(2);
        DrawSteps.Add(new Banner(cutLines, StringDecoder.GetString(279168609), 3f));

        // Shares the cutLines instance with the previous banner, so later edits to that list
        // affect both.
        DrawSteps.Add(new Banner(cutLines, string.Empty, 3f));

        DrawSteps.Add(new Banner(new List<int>(), StringDecoder.GetString(279168630), 3f));

        // Called only once both step lists are complete.
        Reset();
    }
}
