/*
 * Plain record of one map's stored results: name, medal, best score and best time. The best time
 * is kept as a tick count, and getBestTime turns it into a TimeSpan.
 */
using System;

namespace Abronium
{
    public class MapStats
    {
        public MapStats()
        {
        }

        public MapStats(string _mapName, int _medal, long _bestTime, int _bestScore )
        {
            mapName = _mapName;
            medal = _medal;
            bestTime = _bestTime;
            bestScore = _bestScore;
        }

        private string mapName;
        public string MapName
        {
            get { return mapName; }
            set { mapName = value; }
        }

        private int medal;
        public int Medal
        {
            get { return medal; }
            set { medal = value; }
        }

        private long bestTime;
        public long BestTime
        {
            get { return bestTime; }
            set { bestTime = value; }
        }
        public TimeSpan getBestTime()
        {
            // A tick is 100 nanoseconds, so 10,000,000 is one second and 600,000,000 is one
            // minute.
            return TimeSpan.FromTicks(bestTime);
        }

        private int bestScore;
        public int BestScore
        {
            get { return bestScore; }
            set { bestScore = value; }
        }
    }
}
