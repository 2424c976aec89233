/*
 * Event arguments carrying a map's identifier string and its map type. The constructor sets both,
 * and the get and set pairs let handlers read or replace either value.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using AbroniumData;

public sealed class MapEventArgs : EventArgs
{
    private string myID;
    private AbroniumData.MapTypes MyType;

    public MapEventArgs(string ID, AbroniumData.MapTypes type)
    {
        myID = ID;
        MyType = type;
    }
    public string GetMapName()
    {
        return myID;
    }
    public void SetMapName(string ID)
    {
        myID = ID;
    }
    public AbroniumData.MapTypes GetMapType()
    {
        return MyType;
    }
    public void SetMapType(AbroniumData.MapTypes mType)
    {
        MyType = mType;
    }
}
