/*
 * Holds a name with a base and an overlay texture. The name-only constructor leaves both textures
 * null, and ReleaseTextures only drops the two references, keeping Name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;
using AbroniumData;

public sealed class TextureSet
{
    public Texture2D BaseTexture;
    public Texture2D OverlayTexture;
    public string Name;
    public TextureSet(string name1, Texture2D name2, Texture2D name3)
    {
        BaseTexture = name2;
        this.OverlayTexture = name3;
        this.Name = name1;
    }
    public TextureSet(string name1)
    {
        this.Name = name1;
    }
    public void ReleaseTextures()
    {
        BaseTexture = null;
        OverlayTexture = null;
    }
}
