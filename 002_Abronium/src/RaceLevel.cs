/*
 * Sets up a race intro sequence. The camera moves to a dynamic position, visits each race point in
 * turn, holds, then returns. Banners shown in order carry a race banner, timed texts and one entry
 * with a non-empty int list. Reset is called once both lists are built.
 */
using System.Collections.Generic;
using AbroniumData;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Abronium;

internal sealed class RaceLevel : CameraTrack
{
	public RaceLevel(ContentManager content, Map map)
	{
		Texture2D texture2D = content.Load<Texture2D>(StringDecoder.GetString(279180608));
		CameraSteps = new List<CameraMover>();
		CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 0.6f, 3.33f));
		// A total of 7.08 is shared evenly among the points, so 4 points give 1.77 each. With no
		// points the float division gives infinity, but the loop then adds no steps.
		float num = 7.08f / (float)map.RACEPoints.Count;
		foreach (RACEPoint item in map.RACEPoints)
		{
			CameraSteps.Add(new CameraMover(item.MapPosition, SpawnKind.PositionDynamic, SettingPair.Empty(), 1f, 0f, num));
		}
		CameraSteps.Add(new CameraMover(SpawnKind.PositionFixed, SettingPair.Empty(), 0f, 1f));
		CameraSteps.Add(new CameraMover(SpawnKind.PositionToDynamic, SettingPair.Empty(), 1.6f, 3.33f));
		DrawSteps = new List<Banner>();
		DrawSteps.Add(new Banner(Banner.BannerStyle.Race, string.Empty, texture2D, 2.5f));
		DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1.04f));
		DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText080, 3.95f));
		List<int> list = new List<int>();
		// This is the only banner given a non-empty list.
		list.Add(1);
		DrawSteps.Add(new Banner(list, LocalizedStrings.LocalizedText112, 4.16f));
		DrawSteps.Add(new Banner(new List<int>(), string.Empty, 1f));
		DrawSteps.Add(new Banner(new List<int>(), LocalizedStrings.LocalizedText084, 3.33f));
		Reset();
	}
}
