using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// A race checkpoint; LengthToThisPoint is the lap length up to it.
    /// </summary>
    public class RACEPoint
    {
        public int Nr { get; set; }
        public Vector2 MapPosition { get; set; }
        public float Size { get; set; }
        public float LengthToThisPoint { get; set; }
    }
}
