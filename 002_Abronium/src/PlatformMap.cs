/*
 * Builds a scripted camera track for a map: five camera moves across the map's race points 0, 2
 * and 1, paired with six banners, three of them with empty text. The last numeric argument sums to
 * 19 in both lists: 6 + 1.5 + 5 + 1.5 + 5 for the camera moves and 1 + 5 + 1.5 + 5 + 1.5 + 5 for
 * the banners. Reset runs only after both lists are filled.
 */
using System.Collections.Generic;
using Abronium;

internal sealed class PlatformMap : CameraTrack {
    public PlatformMap(Microsoft.Xna.Framework.Content.ContentManager content, AbroniumData.Map map) {
        this.CameraSteps = new List<CameraMover>();
        // Needs at least three race points, since index 2 is used before index 1.
        this.CameraSteps.Add(new CameraMover(map.RACEPoints[0].MapPosition, SpawnKind.PositionFixed, SettingPair.Empty(), 1f, 0f, 6f));
        this.CameraSteps.Add(new CameraMover(map.RACEPoints[2].MapPosition, SpawnKind.PositionToFixed, SettingPair.Empty(), 0.8f, 0f, 1.5f));
        this.CameraSteps.Add(new CameraMover(map.RACEPoints[2].MapPosition, SpawnKind.PositionFixed, SettingPair.Empty(), 2f, 0f, 5f));
        this.CameraSteps.Add(new CameraMover(map.RACEPoints[1].MapPosition, SpawnKind.PositionToFixed, SettingPair.Empty(), 1f, 0f, 1.5f));
        this.CameraSteps.Add(new CameraMover(map.RACEPoints[1].MapPosition, SpawnKind.PositionFixed, SettingPair.Empty(), 0.8f, 0f, 5f));
        this.DrawSteps = new List<Banner>();
        this.DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1f));
        // The resource key is a fixed prefix plus the lowercased map name. ResourceManager returns
        // null for a missing key, which falls back to a banner with empty text.
        string text = LocalizedStrings.ResourceManager.GetString(StringDecoder.GetString(279168577) + map.Name.ToLower());
        if (text == null) {
            text = string.Empty;
        }
        this.DrawSteps.Add(new Banner(new List<int>(), text, 5f));
        this.DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText093, 5f));
        this.DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.5f));
        this.DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText104, 5f));
        base.Reset();
    }
}
