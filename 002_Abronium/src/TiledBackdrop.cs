/*
 * Draws a grid of atlas tiles as a background on layer 3, shifting at a fraction of the camera's
 * movement and optionally drifting in a slow circle. DATA holds one atlas index per cell, with 0
 * meaning empty; SetTile fills it, and Draw renders every non-zero cell inside the visible tile
 * range. Draw recomputes tile size, scale, tint and that range once it sees the camera's zoom or
 * position change, and on every frame when Move is set. Scroll advances the drift used with Move.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.SceneItems;

public sealed class TiledBackdrop
{
    /// <summary>
    /// Indexed [x][y], with x below count_X and y below count_Y; the constructor sets every cell to
    /// 0.
    /// </summary>
    int[][] DATA;

    SpriteAtlas Tilemap;

    int _Width;
    int _Height;
    int count_X;
    int count_Y;

    Vector2 _GridOrigin;

    /// <summary>
    /// Visible tile range in grid cells, written by CalculateViewableRegion and walked by the Draw
    /// loop.
    /// </summary>
    Rectangle Vertices;

    Boolean Move;

    float _F;
    Vector2 ConstantOffset;

    float _Scale;

    Vector2 CurrentOffset;

    float Scale;

    DrawRequest dr;

    Boolean ZoomChange;
    float lastZoom;
    Vector2 lastPos;

    float Width;
    float Height;

    Vector2 Ratio;

    Microsoft.Xna.Framework.Color _Tint = Microsoft.Xna.Framework.Color.White;

    public TiledBackdrop(int t_width, int t_height, int Xdim, int Ydim, Vector2 position, SpriteAtlas tilemap, bool moves, float Factor)
    {
        Tilemap = tilemap;
        count_X = Xdim;
        count_Y = Ydim;
        _Width = t_width;
        _Height = t_height;
        _GridOrigin = position;
        Move = moves;

        ConstantOffset = Vector2.Zero;

        _Scale = Factor;

        Vertices = new Rectangle(0, 0, count_X, count_Y);

        DATA = new int[count_X][];

        for (int i = 0; i < count_X; i++)
        {
            DATA[i] = new int[count_Y];
            for (int u = 0; u < count_Y; u++)
            {
                DATA[i][u] = 0;
            }
        }
        dr = new DrawRequest();

        dr.texture = tilemap.GetTexture();

        Ratio = Vector2.One;

        _Tint = new Color(1f, 1f, 1f) * 0.4f;
    }

    public void SetTint(Color tint)
    {
        _Tint = tint;
    }
    public Color GetTint()
    {
        return _Tint;
    }

    /// <summary>
    /// Adds gameTime to _F and returns the point on the unit circle at angle _F × speed.
    /// </summary>
    Vector2 GetOffSet(float gameTime, float speed)
    {
        _F += gameTime;
        Double val = _F * speed;
        float valx = (float)Math.Cos(val);
        float valy = (float)Math.Sin(val);
        return new Vector2(valx, valy);
    }

    public void Scroll(float gameTime)
    {
        // At speed 0.05 a full circle takes about 125.7 time units. The radius is 50 × (1 + 2 ×
        // _Scale), for example 100 when _Scale is 0.5.
        ConstantOffset = GetOffSet(gameTime, 0.05f);

        ConstantOffset.X *= 50 * (1 + 2 * _Scale);
        ConstantOffset.Y *= 50 * (1 + 2 * _Scale);
    }
    /// <summary>
    /// x and y must lie within the grid, or the array access throws.
    /// </summary>
    public void SetTile(int x, int y, int val)
    {
        DATA[x][y] = val;
    }

    /// <summary>
    /// Turns the visible area around CurrentOffset into a tile range. The half-size of the viewport
    /// is ViewPortSize / 2 / Scale; the corners are shifted by CurrentOffset, taken relative to the
    /// grid origin and divided by the tile size, and the +1 includes a partly visible last tile.
    /// Example: a 1280 by 720 viewport, Scale 2, zero offset, origin (-320, -180) and 64-unit tiles
    /// give X 0, width 11, Y 0 and height 6 before clamping.
    /// </summary>
    void CalculateViewableRegion(Camera var)
    {
        Vector2 pos1 = Vector2.Zero, pos2 = Vector2.Zero;
        Vector2 pos3 = Vector2.Zero, pos4 = Vector2.Zero;
        Vector2 pos5 = Vector2.Zero;
        pos5.X = var.ViewPortSize.X / 2 / Scale;
                    pos5.Y = var.ViewPortSize.Y / 2 / Scale;

        pos2.X = pos5.X;
        pos2.Y = -pos5.Y;
        pos3.X = -pos5.X;
        pos3.Y = pos5.Y;
        pos1.X = -pos5.X;
        pos1.Y = -pos5.Y;

        pos3.X += CurrentOffset.X;
        pos3.Y += CurrentOffset.Y;
        pos5.X += CurrentOffset.X;
        pos5.Y += CurrentOffset.Y;
        pos2.X += CurrentOffset.X;
        pos2.Y += CurrentOffset.Y;
        pos1.X += CurrentOffset.X;
        pos1.Y += CurrentOffset.Y;

        float Ymin = MathHelper.Min(MathHelper.Min(pos1.Y, pos5.Y), MathHelper.Min(pos2.Y, pos3.Y)) - _GridOrigin.Y;
        float Ymax = MathHelper.Max(MathHelper.Max(pos1.Y, pos5.Y), MathHelper.Max(pos2.Y, pos3.Y)) - _GridOrigin.Y;
        float Xmax = MathHelper.Max(MathHelper.Max(pos1.X, pos5.X), MathHelper.Max(pos2.X, pos3.X)) - _GridOrigin.X;
        float Xmin = MathHelper.Min(MathHelper.Min(pos1.X, pos5.X), MathHelper.Min(pos2.X, pos3.X)) - _GridOrigin.X;

        // The int casts truncate toward zero, so an edge slightly left of or above the grid origin
        // still maps to tile 0.
        Vertices.X = (int)(Xmin / Width);
        Vertices.Y = (int)(Ymin / Height);
        Vertices.Height = (int)(Ymax / Height) - Vertices.Y + 1;
        Vertices.Width = (int)(Xmax / Width) - Vertices.X + 1;

        // Clamping keeps Left at 0 or more and Right at count_X or less. A start past the grid
        // puts X at count_X, which leaves the draw loop empty.
        if (Vertices.X < 0)
            Vertices.X = 0;
        if (Vertices.X > count_X - 1)
            Vertices.X = count_X;
        if (Vertices.Y < 0)
            Vertices.Y = 0;
        if (Vertices.Y > count_Y - 1)
            Vertices.Y = count_Y;
        if (Vertices.Right > count_X - 1)
            Vertices.Width = count_X - Vertices.X;
        if (Vertices.Right < 0)
            Vertices.Width = 0;
        if (Vertices.Bottom > count_Y - 1)
            Vertices.Height = count_Y - Vertices.Y;
        if (Vertices.Bottom < 0)
            Vertices.Height = 0;
    }

    public void Draw(SpriteBatch SpriteBatch, Camera camera)
    {
        // lastZoom and lastPos start at zero, so the first Draw with a nonzero zoom or a moved
        // camera sets Width, Height and Scale before the region is computed from them.
        if (lastZoom != camera.Zoom.X || lastPos.X != camera.Position.X || lastPos.Y != camera.Position.Y)
        {
            ZoomChange = true;
            lastZoom = camera.Zoom.X;
            lastPos = camera.Position;
        }

        Vector2 ray = camera.ScreenCenter;

        if (ZoomChange)
        {
            Width = _Width * Ratio.X;
            Height = _Height * Ratio.Y;
            // Scale is the zoom plus _Scale; for example, zoom 1 with _Scale 0.5 gives 1.5.
            Scale = camera.Zoom.X + 1 * _Scale;

            // This replaces the tint from the constructor or SetTint with white times 2 / (2 ×
            // zoom + 0.5): zoom 1 gives 0.8, and zoom 0.75 gives 1.
            _Tint = new Color(1f, 1f, 1f) * (1 / ((2 * camera.Zoom.X + 0.5f) / 2));
        }

        if (ZoomChange || Move)
        {
            // Parallax: the offset is a third of the camera position times _Scale, so camera X 300
            // with _Scale 1 gives 99.
            CurrentOffset.X = camera.Position.X * 0.33f * _Scale;
            CurrentOffset.Y = camera.Position.Y * 0.33f * _Scale;
        }

        if (Move)
        {
            CurrentOffset.X += ConstantOffset.X;
            CurrentOffset.Y += ConstantOffset.Y;
            // The drift moves the view every frame, so the visible range is recomputed even when
            // the camera is still.
            ZoomChange = true;
        }

        if (ZoomChange)
            CalculateViewableRegion(camera);

        Rectangle Source = new Rectangle();

        Vector2 Scaleee = Vector2.One;

        for (int i = Vertices.Left; i < Vertices.Right; i++)
        {
            for (int u = Vertices.Top; u < Vertices.Bottom; u++)
            {
                if (DATA[i][u] != 0)
                {
                    Vector2 pivot = Vector2.Zero;

                    pivot.X = i * Width;
                    pivot.Y = u * Height;

                    Vector2.Add(ref pivot, ref _GridOrigin, out pivot);
                    // pivot becomes CurrentOffset minus the tile's world position, which is the
                    // grid origin plus column × Width and row × Height. Every tile gets the screen
                    // centre as its position.
                    Vector2.Subtract(ref CurrentOffset, ref pivot, out pivot);

                    // Tile scale is Ratio times Scale, and the camera's rotation is set on each
                    // tile directly because IgnoreCamera is on.
                    Vector2.Multiply(ref Ratio, Scale, out Scaleee);

                    // The cell's atlas index selects this tile's source rectangle in the atlas.
                    Tilemap.CopyRegion(ref DATA[i][u], out Source);

                    dr.scaleRatio = Scaleee;
                    dr.sourceRectangle = Source;
                    dr.tint = _Tint;
                    dr.position = ray;
                    dr.pivot = pivot;
                    dr.isPivotRelative = false;
                    dr.IgnoreCamera = true;
                    dr.rotation = camera.Rotation;

                    DrawingManager.DrawOnLayer(dr, 3, DrawingBlendingType.InAlphaOutAlpha);
                }
            }
        }
    }
}
