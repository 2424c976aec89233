using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// A material a map draws its tiles from.
    /// </summary>
    public class MaterialInfo
    {
        public string TextureFileName { get; set; }
        public string MaterialDefinitionFilename { get; set; }
    }

    /// <summary>
    /// One tile layer of a map; LayerData holds the tile indices row by row.
    /// </summary>
    public class MapLayer
    {
        public string MaterialName { get; set; }
        public string LayerName { get; set; }
        public Vector2 Displacement { get; set; }
        public float Zindex { get; set; }
        public int[] LayerData { get; set; }
    }
}
