using System.Collections.Generic;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// a helper class to load a font that is built of multiple sprites
/// </summary>
public sealed class BitmapFont
{
    //font data
    private Texture2D _fontTexture;
    /// <summary>
    /// Number of glyphs per row of the texture, used to turn a glyph index into a cell.
    /// </summary>
    private int _sizePerRow;
    public int glyphWidth;
    public int glyphHeight;
    private Dictionary<int, int> _fontCharacters;

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="ContentLoader">the ContentManager is used to load the texture, so use a good ContentManager</param>
    /// <param name="fontPath">path to the font texture, has to be a valid path for the ContentManager</param>
    /// <param name="width">width of the font</param>
    /// <param name="height">height of the font</param>
    public BitmapFont(ContentManager ContentLoader, string fontPath, int width, int height)
    {
        glyphWidth = width;
        glyphHeight = height;

        // The content path is a fixed prefix followed by fontPath.
        _fontTexture = ContentLoader.Load<Texture2D>(StringDecoder.GetString(279169942) + fontPath);
        // Integer division; a texture width not a multiple of the glyph width leaves its right
        // remainder unused.
        _sizePerRow = _fontTexture.Width / width;

        //connects ascii values to images on the fonttexture
        _fontCharacters = new Dictionary<int, int>();
        // Keys are character codes, values are glyph cells. Only '0'-'9', 'x', '+', '-', 'G', 'O'
        // and '!' exist; '-', 'G', 'O' and '!' all share cell 12.
        _fontCharacters.Add(48, 0);
        _fontCharacters.Add(49, 1);
        _fontCharacters.Add(50, 2);
        _fontCharacters.Add(51, 3);
        _fontCharacters.Add(52, 4);
        _fontCharacters.Add(53, 5);
        _fontCharacters.Add(54, 6);
        _fontCharacters.Add(55, 7);
        _fontCharacters.Add(56, 8);
        _fontCharacters.Add(57, 9);
        _fontCharacters.Add(120, 10);
        _fontCharacters.Add(43, 11);
        _fontCharacters.Add(45, 12);
        _fontCharacters.Add(71, 12);
        _fontCharacters.Add(79, 12);
        _fontCharacters.Add(33, 12);
    }

    public void Unload()
    {
    }

    /// <summary>
    /// returns the size used for the rendering process of text
    /// </summary>
    /// <param name="Text">the text that has to be renderd</param>
    /// <returns>text size</returns>
    public Vector2 MeasureString(string Text)
    {
        // Every glyph is the same width, so size is width times character count; scaling is not
        // applied.
        return new Vector2(glyphWidth * Text.Length, glyphHeight);
    }

    /// <summary>
    /// writes centered text onto the render layer
    /// </summary>
    /// <param name="Text">text to write</param>
    /// <param name="textposition">position where the text should be rendered to</param>
    /// <param name="Col">colour of the text</param>
    /// <param name="scaling">scaling for every dimension</param>
    public void DrawCentered(string Text, Vector2 textposition, Color Col, float scaling)
    {
        // Origin is half the unscaled text size, so the whole string is centred on textposition.
        Vector2 origin = new Vector2(glyphWidth * Text.Length, glyphHeight) * 0.5f;
        DrawGlyphs(null, Text, textposition, Rectangle.Empty, origin, Col, scaling, true, false);
    }

    /// <summary>
    /// writes centered text onto the render layer
    /// </summary>
    /// <param name="Text">text to write</param>
    /// <param name="textposition">position where the text should be rendered to</param>
    /// <param name="Col">colour of the text</param>
    /// <param name="scaling">scaling for every dimension</param>
    /// <param name="clippingRect">the text will be clipped to this rectangle</param>
    public void DrawCenteredClipped(string Text, Vector2 textposition, Rectangle clippingRect, Color Col, float scaling)
    {
        Vector2 origin = new Vector2(glyphWidth * Text.Length, glyphHeight) * 0.5f;
        DrawGlyphs(null, Text, textposition, clippingRect, origin, Col, scaling, true, false);
    }

    /// <summary>
    /// writes centered text onto the render layer
    /// </summary>
    /// <param name="Text">text to write</param>
    /// <param name="textposition">position where the text should be rendered to</param>
    /// <param name="Col">colour of the text</param>
    /// <param name="scaling">scaling for every dimension</param>
    /// <param name="useFloodedRenderEngine">activate FloodedRenderEngine</param>
    public void DrawCenteredOnLayer(string Text, Vector2 textposition, Color Col, float scaling, bool useFloodedRenderEngine)
    {
        Vector2 origin = new Vector2(glyphWidth * Text.Length, glyphHeight) * 0.5f;
        DrawGlyphs(null, Text, textposition, Rectangle.Empty, origin, Col, scaling, useFloodedRenderEngine, false);
    }

    /// <summary>
    /// writes text on a certain position inside another texture
    /// </summary>
    /// <param name="spriteBatch">the SpriteBatch the text is drawn with</param>
    /// <param name="Text">text to write</param>
    /// <param name="textposition">position where the text should be rendered to</param>
    /// <param name="Col">colour of the text</param>
    /// <param name="scaling">scaling for every dimension</param>
    public void DrawCenteredWithBatch(SpriteBatch spriteBatch, string Text, Vector2 textposition, Color Col, float scaling)
    {
        Vector2 origin = new Vector2(glyphWidth * Text.Length, glyphHeight) * 0.5f;
        DrawGlyphs(spriteBatch, Text, textposition, Rectangle.Empty, origin, Col, scaling, true, true);
    }

    /// <summary>
    /// writes text on a certain position inside another texture
    /// </summary>
    /// <param name="Text">text to write</param>
    /// <param name="textposition">position where the text should be rendered to</param>
    /// <param name="clippingRect">text will be clipped to this rectangle</param>
    /// <param name="origin">offset origin</param>
    /// <param name="Col">colour of the text</param>
    /// <param name="scaling">scaling for every dimension</param>
    public void DrawGlyphs(SpriteBatch spriteBatch, string Text, Vector2 textposition, Rectangle clippingRect, Vector2 origin, Color Col, float scaling, bool useFloodedRenderEngine, bool writeToSpriteBatch)
    {
        Vector2 curPos = textposition;

        foreach (char c in Text)
        {
            int txt = c;
            // A character missing from the map throws KeyNotFoundException.
            Rectangle src = this.GetRectangleFromInt(_fontCharacters[txt]);
           
            // A zero-height rectangle means no clipping; only vertical clipping is done.
            if (clippingRect.Height != 0)
            {
                // Assumes curPos is the glyph's vertical centre. Example: centre 100, glyph height
                // 20, clip top 95 gives deltaY = 100 - 10 - 95 = -5, so 5 rows are cut from the
                // top and the draw point moves down 5.
                int deltaY = (int)(curPos.Y - (glyphHeight * 0.5f) - clippingRect.Y);
                if (deltaY < 0)
                {
                    src.Y += (int)System.Math.Abs((float)deltaY);
                    src.Height += deltaY;
                    curPos.Y += System.Math.Abs((float)deltaY);
                }
                else
                {
                    // Only checked when the top fits; a glyph taller than the clip rectangle is
                    // trimmed at the top only.
                    deltaY = (int)(curPos.Y + (glyphHeight * 0.5f) - clippingRect.Bottom);
                    if (deltaY > 0)
                    {
                        src.Height -= deltaY;
                    }
                }
            }

            // A glyph wholly outside the clip rectangle gets zero or negative height and is
            // skipped, but the pen still advances.
            if (src.Height > 0 && src.Width > 0)
            {
                if (writeToSpriteBatch)
                {
                    // Only this path uses spriteBatch; the other paths pass null for it.
                    spriteBatch.Draw(_fontTexture, curPos, src, Col, 0.0f, origin, scaling, SpriteEffects.None, 0);
                }
                else
                {
                    DrawingManager.DrawOnLayer(new DrawRequest(_fontTexture, curPos, useFloodedRenderEngine, src, 0.0f, new Vector2(scaling), origin, false, Col, false, false, null), 1, DrawingBlendingType.NORMAL);
                }
            }

            // The advance is scaled but the clipping maths uses unscaled glyphHeight.
            curPos.X += glyphWidth * scaling;
        }
    }

    /// <summary>
    /// returns a single sprite from the fonttexture
    /// </summary>
    /// <param name="value">index, which sprite to load</param>
    /// <returns>the load sprite</returns>
    private Rectangle GetRectangleFromInt(int value)
    {
        // Row-major cells. Example: 10 glyphs per row, index 12 is column 2, row 1.
        return new Rectangle((value % _sizePerRow) * glyphWidth, (value / _sizePerRow) * glyphHeight, glyphWidth, glyphHeight);
    }
}
