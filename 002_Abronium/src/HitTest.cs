/*
 * Point-in-rectangle tests that include all four edges: for a 10 by 10 rectangle at (0, 0), the
 * point (10, 10) counts as inside.
 */
using System;
using Microsoft.Xna.Framework;

internal struct HitTest
{
    public static Boolean ContainsPoint(Vector2 vec, Rectangle rect)
    {
        if (vec.X >= rect.Left && vec.X <= (rect.Left + rect.Width) &&
            vec.Y >= rect.Top && vec.Y <= (rect.Top + rect.Height))
        {
            return true;
        }
        else
            return false;
    }
    public static Boolean ContainsPoint(Vector2 vec, Vector2 pos, int width, int height)
    {
        if (vec.X >= pos.X && vec.X <= (pos.X + width) &&
            vec.Y >= pos.Y && vec.Y <= (pos.Y + height))
        {
            return true;
        }
        else
            return false;
    }
}
