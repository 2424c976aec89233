using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// A point where a ship of that team may spawn.
    /// </summary>
    public class SpawnMapPosition
    {
        public Vector2 MapPosition { get; set; }
        public int Team { get; set; }
    }

    /// <summary>
    /// Where an energy base of that setting stands.
    /// </summary>
    public class EnergyBaseObject
    {
        public Vector2 MapPosition { get; set; }
        public int SettingID { get; set; }
    }

    /// <summary>
    /// A static wall box, in map pixels.
    /// </summary>
    public class CollisionRectangleObject
    {
        public Rectangle CollisionRectangle { get; set; }
    }

    /// <summary>
    /// A static wall polygon, in map pixels.
    /// </summary>
    public class VectorSprite
    {
        public List<Vector2> VectorSpriteJoints { get; set; }
    }
}
