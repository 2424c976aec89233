/*
 * Lays out a string split on semicolons, where each token is either one of four icon keys or plain
 * text. The whole line is drawn once into its own render target, so later draws use a single
 * texture. The constructor measures each token and records where it starts. Render paints the
 * tokens with a drop shadow into the target, and DrawAt or DrawOnHud put that texture on screen.
 * LoadIcons must have run and Font must be set before constructing, and Render must run before
 * drawing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

/// <summary>
/// A line of text mixed with button icons, pre-rendered into a texture.
/// </summary>
public sealed class IconText
{
    public static SpriteFont Font;

    private float scale;
    private Texture2D texture;
    private RenderTarget2D renderTarget;
    private DrawRequest request;
    /// <summary>
    /// Right edge of the last token and bottom of the tallest one, in scaled pixels.
    /// </summary>
    private Vector2 size = Vector2.Zero;
    private List<string> parts = new List<string>();
    private List<Vector2> positions = new List<Vector2>();
    private List<bool> isIcon = new List<bool>();

    /// <summary>
    /// Shared by every instance and keyed by the icon tokens.
    /// </summary>
    private static Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();

    public IconText(string text, float scale, SpriteBatch spriteBatch)
    {
        this.scale = scale;

        string[] tokens = text.Split(new char[] { ';' });
        Vector2 cursor = Vector2.Zero;

        request = default(DrawRequest);
        request.scaleRatio = Vector2.One;

        foreach (string part in tokens)
        {
            bool partIsIcon = false;
            Vector2 start = cursor;

            // Tokens matching an icon key use the icon's size, and the rest are measured as text.
            // Each token starts where the previous one ended: at scale 0.5, a token 100 pixels
            // wide moves the cursor 50 to the right. All tokens share Y 0, so size.Y ends up as
            // the largest scaled height.
            if (part == StringDecoder.GetString(279179831) || part == StringDecoder.GetString(279179725) || part == StringDecoder.GetString(279179715) || part == StringDecoder.GetString(279179737))
            {
                partIsIcon = true;
                size.X = start.X + icons[part].Width * scale;

                if (size.Y < start.Y + icons[part].Height * scale)
                {
                    size.Y = start.Y + icons[part].Height * scale;
                }
            }
            else
            {
                size.X = start.X + Font.MeasureString(part).X * scale;

                if (size.Y < start.Y + Font.MeasureString(part).Y * scale)
                {
                    size.Y = start.Y + Font.MeasureString(part).Y * scale;
                }
            }

            cursor.X = size.X;

            parts.Add(part);
            isIcon.Add(partIsIcon);
            positions.Add(start);
        }
    }

    public Vector2 GetSize()
    {
        return size;
    }

    public static void LoadIcons(ContentManager content)
    {
        // Dictionary.Add throws on a repeated key, so a second call throws.
        icons.Add(StringDecoder.GetString(279179831), content.Load<Texture2D>(StringDecoder.GetString(279180932)));
        icons.Add(StringDecoder.GetString(279179725), content.Load<Texture2D>(StringDecoder.GetString(279180991)));
        icons.Add(StringDecoder.GetString(279179715), content.Load<Texture2D>(StringDecoder.GetString(279180890)));
        icons.Add(StringDecoder.GetString(279179737), content.Load<Texture2D>(StringDecoder.GetString(279180917)));
    }

    public void Render(SpriteBatch spriteBatch)
    {
        // Re-renders only when there is no texture yet or the device has lost the target's
        // contents.
        if (texture != null && !renderTarget.IsContentLost)
        {
            return;
        }

        Viewport viewport = spriteBatch.GraphicsDevice.Viewport;

        // Two spare pixels in each direction leave room for the text shadow, which is offset by
        // (2, 2).
        renderTarget = new RenderTarget2D(spriteBatch.GraphicsDevice, (int)(size.X + 2f), (int)(size.Y + 2f), false, SurfaceFormat.Color, DepthFormat.None);
        DrawingManager.RenderTargetManager.SwitchTo(renderTarget);
        spriteBatch.GraphicsDevice.Clear(Color.Transparent);

        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

        for (int index = 0; index < parts.Count; index++)
        {
            if (isIcon[index])
            {
                spriteBatch.Draw(icons[parts[index]], positions[index], null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            else
            {
                // A black copy 2 pixels down and right, with the white text drawn over it, forms
                // the shadow.
                spriteBatch.DrawString(Font, parts[index], positions[index] + new Vector2(2f, 2f), Color.Black, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, parts[index], positions[index], Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        spriteBatch.End();

        // Switches back to target 0, clears it to black, and restores the viewport saved before
        // rendering.
        DrawingManager.RenderTargetManager.SwitchTo((RenderTargetInstance)0);
        texture = renderTarget;

        spriteBatch.GraphicsDevice.Clear(Color.Black);
        spriteBatch.GraphicsDevice.Viewport = viewport;

        // DrawOnHud draws through this request, so Render must run before it.
        request.texture = texture;
    }

    public void DrawAt(SpriteBatch spriteBatch, Vector2 position, float alpha)
    {
        spriteBatch.Draw(texture, position, new Color(255, 255, 255) * alpha);
    }

    public void DrawOnHud(Vector2 position, float alpha, int layer)
    {
        request.position = position;
        request.tint = new Color(255, 255, 255) * alpha;
        request.IgnoreCamera = true;
        DrawingManager.DrawOnHudLayer(request, layer, (DrawingBlendingType)2);
    }
}
