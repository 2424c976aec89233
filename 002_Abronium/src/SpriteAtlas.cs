/*
 * Maps integer ids to source rectangles within one shared texture.
 */
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

[System.Reflection.DefaultMemberAttribute("Item")]
public sealed class SpriteAtlas
{
    private Texture2D texture;
    private Dictionary<int, Rectangle> regions;

    public SpriteAtlas(Texture2D texture)
    {
        this.texture = texture;
        this.regions = new Dictionary<int, Rectangle>();
    }

    public void AddRegion(int id, Rectangle region)
    {
        // Dictionary.Add throws ArgumentException if the id is already registered.
        this.regions.Add(id, region);
    }

    public Texture2D GetTexture()
    {
        return this.texture;
    }

    public Rectangle GetRegion(int id)
    {
        // The dictionary indexer throws KeyNotFoundException for an unknown id.
        return this.regions[id];
    }

    /// <summary>
    /// Performs the same lookup as GetRegion, but writes the result through the out parameter. The
    /// id is read only.
    /// </summary>
    public void CopyRegion(ref int id, out Rectangle region)
    {
        region = this.regions[id];
    }
}
