/*
 * A LitQuadRenderer that draws a texture. It starts at size 100 with 5 pixels per unit, position
 * (640,360,500) and rotation (0.3,0.3,0). It remembers the last texture size it saw, and when a
 * new texture's dimensions differ, it sets the scale and transform dirty flags so the base class
 * recomputes them. SetTexture swaps the stored texture. DrawTexture draws a per-frame texture
 * without storing it, and RenderFrame draws the stored one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

sealed class TexturedSprite:LitQuadRenderer
{
    private Texture2D texture;
    private Point textureSize;

    public TexturedSprite(Texture2D texture, GraphicsDevice device):base(device)
    {
        this.texture = texture;
        PixelsPerUnit = 5f;
        SetSize(100f);
        SetPosition(new Vector3(640f, 360f, 500f));
        SetRotation(new Vector3(0.3f, 0.3f, 0.0f));
    }

    /// <summary>
    /// Leaves the texture null until SetTexture supplies one.
    /// </summary>
    public TexturedSprite(GraphicsDevice device)
        : base(device)
    {
        PixelsPerUnit = 5f;
        SetSize(100f);
        SetPosition(new Vector3(640f, 360f, 500f));
        SetRotation(new Vector3(0.3f, 0.3f, 0.0f));
    }

    public Texture2D GetTexture()
    {
        return texture;
    }

    public void SetTexture(Texture2D newTexture)
    {
        // Passing the current texture again changes nothing and sets no dirty flags.
        if (newTexture == texture) return;
        texture = newTexture;
        // textureSize starts at (0,0), so the first non-empty texture always triggers a rescale.
        if (this.textureSize.X != texture.Width || this.textureSize.Y != texture.Height)
        {
            this.scaleDirty = true;
            this.transformDirty = true;

            this.textureSize = new Point(texture.Width, texture.Height);
        }
        // Set on every real swap, even when the size is unchanged.
        textureDirty = true;
    }

    public void DrawTexture(float elapsed, SpriteBatch spriteBatch, Texture2D frameTexture)
    {
        // Only the size is compared here, so textureDirty is raised only when the frame texture's
        // dimensions change.
        if (this.textureSize.X != frameTexture.Width || this.textureSize.Y != frameTexture.Height)
        {
            this.scaleDirty = true;
            this.transformDirty = true;
            textureDirty = true;

            this.textureSize = new Point(frameTexture.Width, frameTexture.Height);
        }
        base.Draw(elapsed, spriteBatch, frameTexture);
    }

    public override void RenderFrame(float elapsed, SpriteBatch spriteBatch)
    {
        base.Draw(elapsed, spriteBatch, texture);
    }
}
