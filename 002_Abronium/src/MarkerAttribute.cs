using System;
using Abronium;
using Abronium.Support.Measurement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Abronium.UserInterface;
using Abronium.Rendering;
using Abronium.Rendering.SceneItems;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using Abronium.RenderEffects;
using FloodedRenderEngine.ScreenItems;
using DGame.UI;
using DGame.Gameplay.Items;
using DGame.Rendering;
using DGame.Gameplay.Effects;
using DGame.Support.Control;
using DGame.Networking;
using Microsoft.Xna.Framework.Media;
using AbroniumData;
using Microsoft.Xna.Framework.Audio;
using DGame.Gameplay;
using DGame.Screens;
using Microsoft.Xna.Framework.Graphics;
using AbroniumTypes;
using AbroniumTypes.Ranking;

/// <summary>
/// Attribute with no members or arguments; it only tags whatever it is applied to.
/// </summary>
internal sealed class MarkerAttribute : Attribute
{
	public MarkerAttribute()
	{
	}
}
