/*
 * Scripts the camera and banners for a lap race map. The camera first makes a dynamic step, then
 * holds on each race point in turn, and ends with two more dynamic steps. A parallel list of six
 * banners supplies the on-screen text, and Reset runs last so playback starts from the first step.
 */
using System.Collections.Generic;
using AbroniumData;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abronium;

sealed class RaceMap2:CameraTrack
{
    public RaceMap2(ContentManager content,Map map) {
        Texture2D texture = content.Load<Texture2D>(@"Sprites/Squaritos/Arrow");

        CameraSteps=new List<CameraMover>();
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic,SettingPair.Empty(),0.6f,3.33f));
        // A fixed 7.08 seconds is split evenly across the race points, e.g. 4 points give 1.77
        // each. With no points the float division yields infinity, but the loop then adds no
        // steps, so the value is never used.
        float stepDuration = 7.08f / ((float)map.RACEPoints.Count);
        
        foreach(RACEPoint racePoint in map.RACEPoints)
        {
            CameraSteps.Add(new CameraMover(racePoint.MapPosition,SpawnKind.PositionToFixed,SettingPair.Empty(),1f,0f,stepDuration));
        }

        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic,SettingPair.Empty(),0f,1f));
        CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 3.33f));

        DrawSteps=new List<Banner>();
        DrawSteps.Add(new Banner(Banner.BannerStyle.Race,string.Empty,texture,2.5f));
        DrawSteps.Add(new Banner(new List<int>(),string.Empty,1.04f));
        DrawSteps.Add(new Banner(new List<int>(),LocalizedStrings.LocalizedText080,3.95f));

        // This banner is the only one given a non-empty list, holding the single value 1.
        List<int> list = new List<int>();
        list.Add(1);
        DrawSteps.Add(new Banner(list,LocalizedStrings.LocalizedText112,4.16f));
        DrawSteps.Add(new Banner(new List<int>(),string.Empty,1f));
        DrawSteps.Add(new Banner(new List<int>(),LocalizedStrings.LocalizedText084,3.33f));

        Reset();
    }
}
