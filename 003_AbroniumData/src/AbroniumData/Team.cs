using System;
using Microsoft.Xna.Framework;

namespace AbroniumData
{
    /// <summary>
    /// A team and its score for the current round and the whole session.
    /// </summary>
    public class Team
    {
        public int TeamNr { get; set; }
        public int TeamIndex { get; set; }
        public int Score { get; set; }
        public TimeSpan Time { get; set; }
        public int TotalScore { get; set; }
        public int PlayedMatches { get; set; }
        public bool Active { get; set; }
        public bool Hidden { get; set; }
        public Color Color { get; set; }

        /// <summary>
        /// A new team is active, and its index starts as its number.
        /// </summary>
        public Team(int teamNr, Color color)
        {
            TeamNr = teamNr;
            TeamIndex = teamNr;
            Color = color;
            Active = true;
        }
    }
}
