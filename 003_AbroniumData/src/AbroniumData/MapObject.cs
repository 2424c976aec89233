using System;
using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// A placed object slot of a map. Powerup is the entity living in the slot; while the slot
    /// is empty its respawn timer counts down from RespawnTime.
    /// </summary>
    public class MapObject
    {
        public string Name { get; set; }
        public Vector2 MapPosition { get; set; }
        public int SettingID { get; set; }
        public int Team { get; set; }
        public int ZIndex { get; set; }
        public float RespawnTime { get; set; }
        public PhysicsItem Powerup { get; set; }

        private float timer;

        /// <summary>
        /// Counts the timer down by elapsed seconds; true once it has run out.
        /// </summary>
        public bool RespawnNow(float elapsed)
        {
            timer = Math.Max(0f, timer - elapsed);
            return timer <= 0f;
        }

        public void ResetTimer()
        {
            timer = RespawnTime;
        }

        /// <summary>
        /// The seconds left until the respawn.
        /// </summary>
        public float TimerValue()
        {
            return timer;
        }

        internal MapObject Copy()
        {
            return (MapObject)MemberwiseClone();
        }
    }
}
