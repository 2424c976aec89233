/*
 * Declares an empty internal attribute with no data. Only its presence on a target carries
 * meaning, because it has no fields or constructor arguments.
 */
using System;
using Abronium;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.ScreenItems;
using Microsoft.Xna.Framework.Media;
using AbroniumData;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

internal sealed class MarkerAttribute : Attribute
{
	public MarkerAttribute()
	{
	}
}
