// Stands in for the maker's engine (FloodedRenderEngine): cameras, the starfield backdrop and
// tile grids. Written from the game's calls only. Items keep what the game stores in them and
// draw nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FloodedRenderEngine.SceneItems
{
    /// <summary>
    /// A view onto the scene: Position is the world point at the centre of its viewport, and
    /// Zoom is screen pixels per world unit.
    /// </summary>
    public class Camera : SceneItem
    {
        public Camera()
        {
            Zoom = Vector2.One;
            ZoomTarget = Vector2.One;
            BaseZoom = Vector2.One;
        }

        public bool Enabled { get; set; }

        public Point ViewPortSize { get; set; }

        public Point ViewPortPosition { get; set; }

        public int ViewPortIndex { get; set; }

        public Vector2 Zoom { get; set; }

        public Vector2 ZoomTarget { get; set; }

        public Vector2 BaseZoom { get; set; }

        /// <summary>In degrees.</summary>
        public float Rotation { get; set; }

        /// <summary>The centre of the viewport, in the viewport's own pixels.</summary>
        public Vector2 ScreenCenter
        {
            get { return new Vector2(ViewPortSize.X, ViewPortSize.Y) * 0.5f; }
        }

        /// <summary>Orthographic, one unit per viewport pixel.</summary>
        public Matrix ProjectionMatrix3D
        {
            get { return Matrix.CreateOrthographic(ViewPortSize.X, ViewPortSize.Y, 0f, 1000000f); }
        }

        /// <summary>Whether a box of that size centred on the position overlaps the view.</summary>
        public bool OnScreen(Vector2 position, Vector2 size)
        {
            return OnScreen(position, size, 1f);
        }

        public bool OnScreen(Vector2 position, float radius)
        {
            return OnScreen(position, new Vector2(radius * 2f));
        }

        /// <summary>
        /// As OnScreen(position, size), with the position's distance from the camera scaled by
        /// the factor (for items drawn in a scaled space).
        /// </summary>
        public bool OnScreen(Vector2 position, Vector2 size, float factor)
        {
            Vector2 halfView = new Vector2(ViewPortSize.X / Zoom.X, ViewPortSize.Y / Zoom.Y) * 0.5f;
            Vector2 offset = (position - Position) * factor;
            return Math.Abs(offset.X) <= halfView.X + size.X * 0.5f
                && Math.Abs(offset.Y) <= halfView.Y + size.Y * 0.5f;
        }

        /// <summary>Takes the zoom the camera is easing to.</summary>
        public void Update(float elapsed)
        {
            Zoom = ZoomTarget;
        }
    }

    /// <summary>The star and nebula backdrop. It keeps its settings and draws nothing.</summary>
    public class Starfield : SceneItem
    {
        public Starfield(Vector2 position, int starCount)
        {
            Position = position;
        }

        public Effect CloudEffect { get; set; }

        public Material CloudMaterial { get; set; }

        public Material StarMaterial { get; set; }

        public Material NebulaMaterial { get; set; }

        public Vector2 StarFieldPosition { get; set; }

        public void Update(float elapsed)
        {
        }

        public void Draw(float elapsed)
        {
        }

        public void UnloadContent()
        {
        }
    }
}

namespace FloodedRenderEngine.SceneItems.TileGridClasses
{
    /// <summary>A tile map drawn from one material. It keeps its layers and draws nothing.</summary>
    public class TileGrid : SceneItem
    {
        public TileGrid()
        {
            TileLayers = new List<TileLayer>();
        }

        public string Name { get; set; }

        public Material Material { get; set; }

        public int TileRows { get; set; }

        public int TileCols { get; set; }

        public Point TileSize { get; set; }

        public List<TileLayer> TileLayers { get; private set; }

        public void Update(float elapsed)
        {
        }

        public void Draw(float elapsed)
        {
        }
    }

    public class TileLayer
    {
        /// <summary>Tiles[column][row].</summary>
        public TileLayer(int cols, int rows)
        {
            Tiles = new Tile[cols][];
            for (int c = 0; c < cols; c++)
                Tiles[c] = new Tile[rows];
        }

        public TileGrid Parent { get; set; }

        public bool Visible { get; set; }

        public string Name { get; set; }

        public Tile[][] Tiles { get; private set; }
    }

    /// <summary>One cell of a tile layer: the index of its material tile.</summary>
    public struct Tile
    {
        public int Index;
    }

    /// <summary>
    /// A tile sheet description. The game loads it as content; the stand-in has no reader for it.
    /// </summary>
    public class TileSet
    {
        public TileSet()
        {
            Tiles = new List<TileSetEntry>();
        }

        public string MaterialName { get; set; }

        public List<TileSetEntry> Tiles { get; private set; }
    }

    public class TileSetEntry
    {
        public int X { get; set; }

        public int Y { get; set; }

        public int W { get; set; }

        public int H { get; set; }

        public string TileName { get; set; }

        public TileAnimationProperties AnimationProperties { get; set; }
    }

    /// <summary>How a tile animates. None of its settings is read by the game.</summary>
    public class TileAnimationProperties
    {
    }

    /// <summary>A named sub-rectangle of a material's texture.</summary>
    public class MaterialTile
    {
        public TileAnimationProperties AnimationProperties { get; set; }

        public string TileName { get; set; }

        public bool IsAnimated
        {
            get { return AnimationProperties != null; }
        }

        public Rectangle SourceRectangle { get; private set; }

        public Rectangle RealSourceRectangle { get; private set; }

        public int TileIndex { get; private set; }

        public void Initialize(Material material, Rectangle source, int index)
        {
            SourceRectangle = source;
            RealSourceRectangle = source;
            TileIndex = index;
        }
    }
}
