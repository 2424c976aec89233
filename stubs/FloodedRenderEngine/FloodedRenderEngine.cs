// Stands in for the maker's engine (FloodedRenderEngine), root namespace: scene items, assets,
// scenes and the engine core. Written from the game's calls only; it renders nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace FloodedRenderEngine
{
    /// <summary>
    /// Base of everything placed in a scene. Position and Velocity are virtual because game items
    /// keep them in their physics bodies.
    /// </summary>
    public class SceneItem
    {
        public virtual Vector2 Position { get; set; }

        public virtual Vector2 Velocity { get; set; }

        /// <summary>Index of the draw layer.</summary>
        public int Layer { get; set; }
    }

    public class FloodedAsset
    {
        public string Name { get; set; }

        public string Filename { get; set; }
    }

    /// <summary>How long an asset lives. The game only ever passes a cast number.</summary>
    public enum AssetScope
    {
    }

    /// <summary>A sprite sheet and the named tiles cut from it.</summary>
    public class Material : FloodedAsset
    {
        public Material()
        {
            Tiles = new List<MaterialTile>();
        }

        public Material(string name, Texture2D texture, AssetScope scope)
            : this()
        {
            Name = name;
            Texture = texture;
        }

        public Texture2D Texture { get; set; }

        public List<MaterialTile> Tiles { get; set; }

        /// <summary>Returns the first tile with that name, or null.</summary>
        public MaterialTile GetTileByName(string name)
        {
            return Tiles.Find(t => t.TileName == name);
        }
    }

    public class SceneBase
    {
        private readonly Dictionary<string, SceneItem> templateItems = new Dictionary<string, SceneItem>();

        public SceneBase()
        {
            Materials = new List<Material>();
            AnimatedTiles = new List<MaterialTile>();
        }

        public List<Material> Materials { get; set; }

        public List<MaterialTile> AnimatedTiles { get; set; }

        /// <summary>Returns the first material with that name, or null.</summary>
        public Material GetMaterial(string name)
        {
            return Materials.Find(m => m.Name == name);
        }

        /// <summary>
        /// Returns the template item stored under that name, or null. Templates come from scene
        /// files, which this stand-in cannot read, so the set stays empty.
        /// </summary>
        public SceneItem GetTemplateItem(string name)
        {
            SceneItem item;
            templateItems.TryGetValue(name, out item);
            return item;
        }
    }

    public class FloodedScene : SceneBase
    {
    }

    public static class SceneManager
    {
        public static SceneBase ActiveScene { get; set; }

        public static ParticleEffectManager ParticleEffectManager { get; set; }

        /// <summary>The stand-in has no embedded content, so there is nothing to load.</summary>
        public static void LoadEmbedded(ContentManager content, string path)
        {
        }
    }

    /// <summary>Per-frame engine entry points. Nothing is queued, so nothing is drawn.</summary>
    public static class FloodedCore
    {
        public static void UpdateIceCream(float elapsed)
        {
        }

        public static void DrawIceCreamScene(GraphicsDevice device, float elapsed, SceneBase scene)
        {
        }

        public static void RenderIceCream()
        {
        }
    }

    /// <summary>
    /// A list of scene items; the game only adds, clears and iterates it.
    /// </summary>
    public class BatchRemovalCollection<T> : List<T>
    {
    }

    public enum AnimationType
    {
        Emote1,
    }

    /// <summary>A gamer's avatar render. There is no avatar renderer, so it draws nothing.</summary>
    public class Avatar
    {
        public Avatar(PlayerIndex player, Point size)
        {
            PlayerIndex = player;
            Scale = Vector2.One;
        }

        public PlayerIndex PlayerIndex { get; set; }

        public bool IsLoadComplete { get; private set; }

        public bool NeedsNewAvatar { get; set; }

        public Vector2 Scale { get; set; }

        public AnimationType NextAvatarAnimation { get; set; }

        public void LoadContent(ContentManager content, GraphicsDevice device)
        {
            IsLoadComplete = true;
        }

        /// <summary>Takes the gamer as object: callers pass a Gamer or null.</summary>
        public void BeginGetAvatarDescription(object gamer)
        {
        }

        public void Update(float elapsed)
        {
        }

        public void Render()
        {
        }

        public void DrawOnHud(Vector2 position, Color tint, int layer)
        {
        }
    }

    public static class Extensions
    {
        public static int Count<T>(IEnumerable<T> items)
        {
            int count = 0;
            foreach (T item in items)
                count++;
            return count;
        }
    }
}
