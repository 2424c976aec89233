using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

/// <summary>
/// Helper class for static methods.
/// </summary>
public static class NumberText
{
    /// <summary>
    /// Both caches grow with every new value and are never cleared. They are static and not locked,
    /// so they are meant for one thread.
    /// </summary>
    static Dictionary<int, string> cachedTwoDigits = new Dictionary<int, string>();
    static Dictionary<int, string> cached = new Dictionary<int, string>();

    /// <summary>
    /// Returns the number as text with at least two digits, cached per value.
    /// </summary>
    /// <param name="input">Number to convert.</param>
    /// <returns>The number as text.</returns>
    public static string ToPaddedText(int input)
    {
        string value;
        // Caching means repeated calls for the same number return the same string, with no new
        // allocation each frame.
        if (!cachedTwoDigits.TryGetValue(input, out value))
        {
            value = input.ToString();
            // Only one-character results get a zero. 5 becomes "05", but 12 stays "12" and -5
            // stays "-5", because "-5" is already two characters.
            if (value.Length < 2)
            {
                value = "0" + value;
            }
            cachedTwoDigits[input] = value;
        }
        return value;
    }

    /// <summary>
    /// Returns the number as text, cached per value.
    /// </summary>
    /// <param name="input">Number to convert.</param>
    /// <returns>The number as text.</returns>
    public static string ToCachedText(int input)
    {
        string value;
        if (!cached.TryGetValue(input, out value))
        {
            value = input.ToString();
            cached[input] = value;
        }

        return value;
    }

    /// <summary>
    /// Static helper method to draw text with a drop shadow.
    /// </summary>
    /// <param name="spriteBatch">SpriteBatch to draw to.</param>
    /// <param name="spriteFont">SpriteFont to draw with.</param>
    /// <param name="text">Text to draw.</param>
    /// <param name="position">Where to draw.</param>
    /// <param name="textColor">Color to draw.</param>
    /// <param name="size">a float to define size of string.</param>
    public static void DrawShadowedText(SpriteBatch spriteBatch, SpriteFont spriteFont,
        string text, Vector2 position, Color textColor, float size)
    {
        // Offset our position by two pixels to draw the shadow
        position.X += 2;
        // The shadow keeps the text colour's alpha, so it fades along with the text.
        position.Y += 2;

        // The shadow is drawn first so that the text drawn next at the same depth lands on top.
        DrawingManager.DrawOnHudLayer(spriteFont, text, position, new Color(0, 0, 0, (int)textColor.A), 0, Vector2.Zero,
            size, SpriteEffects.None, 1f, 1);


        // Reset our position by two pixels
        position.X -= 2;
        position.Y -= 2;

        // Draw the text at our new position
        DrawingManager.DrawOnHudLayer(spriteFont, text, position, textColor, 0, Vector2.Zero, size, SpriteEffects.None, 1f, 1);
    }
}
